/*
 * Round-trips the program's XML files through XmlHelper: the saved server list, the license list,
 * the recently commuted list and the license init list. It also checks the empty results when a
 * file is absent. The files are written to the real locations that XmlHelper returns.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using BelneLia.SLM.SLMCommute.Model;
using BelneLia.SLM.SLMCommute.ViewModel;
using Xunit;

namespace BelneLia.SLM.SLMCommute.Tests
{
    /// <summary>
    /// Works on the program's own files; each folder that the tests create is removed again, and
    /// in a folder that was there before only the files are.
    /// </summary>
    public class XmlHelperTests : IDisposable
    {
        /// <summary>
        /// Both folders come from well-known special folders, so these tests touch the machine's
        /// real data locations.
        /// </summary>
        readonly string _commonFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\BelneLia";
        readonly string _localFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\BelneLia";
        readonly bool _commonExisted;
        readonly bool _localExisted;

        public XmlHelperTests()
        {
            // Recorded when the instance is built, before any test writes, because xUnit builds a
            // new instance for each test.
            _commonExisted = Directory.Exists(_commonFolder);
            _localExisted = Directory.Exists(_localFolder);
        }

        public void Dispose()
        {
            // All four files are deleted whichever test ran, since File.Delete raises no error for
            // a missing file in an existing folder. The folders are then removed recursively, only
            // if they were absent before.
            foreach (string file in new[] { XmlHelper.GetSLMCommuteSetting(), XmlHelper.GetSLMDataFile(), XmlHelper.GetRecentCommutedDataFile(), XmlHelper.GetLicenseInitFile() })
                File.Delete(file);
            if (!_commonExisted)
                Directory.Delete(_commonFolder, true);
            if (!_localExisted)
                Directory.Delete(_localFolder, true);
        }

        static IEnumerable<string> SavedServers()
        {
            // Reads the settings file back, expects exactly one Servers element, and takes the
            // ServerName of each Server under it.
            return XDocument.Load(XmlHelper.GetSLMCommuteSetting()).Descendants("Servers").Single()
                .Elements("Server").Select(s => s.Attribute("ServerName").Value);
        }

        [Fact]
        public void SaveServerXML_WritesNamedServersAndReplacesTheEarlierList()
        {
            // The server with an empty name is not written, and the second save replaces the list
            // rather than adding to it.
            XmlHelper.SaveServerXML(new List<Server> { new Server("alpha"), new Server(""), new Server("beta") });
            Assert.Equal(new[] { "alpha", "beta" }, SavedServers());

            XmlHelper.SaveServerXML(new List<Server> { new Server("gamma") });
            Assert.Equal(new[] { "gamma" }, SavedServers());
        }

        [Fact]
        public void LicensesFile_RoundTripsAndIsDeleted()
        {
            XmlHelper.SerializeToXML(new List<License> { new License("SLM_A") { IssuingServer = "srv", IssuingBucket = "default", UnitReqd = "3" } });

            // All four fields that were written come back unchanged, compared as one joined text.
            License license = XmlHelper.DeserializeFromXML().Single();
            Assert.Equal("SLM_A|srv|default|3", license.LicenseName + "|" + license.IssuingServer + "|" + license.IssuingBucket + "|" + license.UnitReqd);

            XmlHelper.DeleteXMLFile();
            // After DeleteXMLFile, reading gives an empty list.
            Assert.Empty(XmlHelper.DeserializeFromXML());
        }

        [Fact]
        public void RecentCommutedFile_RoundTripsAndMissingFileGivesEmptyList()
        {
            // This check runs before any write, so it relies on the file being absent at the
            // start.
            Assert.Empty(XmlHelper.DeserializeRecentCommutedFromXML());

            ObservableCollectionEx<LicenseViewModel> recent = new ObservableCollectionEx<LicenseViewModel>();
            recent.Add(new LicenseViewModel(new License("SLM_A") { UnitReqd = "2" }));
            recent.Add(new LicenseViewModel(new License("SLM_B")));
            XmlHelper.SerializeToRecentCommutedXML(recent);

            // SLM_B had no UnitReqd set and comes back with Unit 1.
            Assert.Equal(new[] { "SLM_A:2", "SLM_B:1" }, XmlHelper.DeserializeRecentCommutedFromXML().Select(l => l.Name + ":" + l.Unit));
        }

        [Fact]
        public void InitLicenseFile_RoundTripsAndMissingFileGivesEmptyList()
        {
            Assert.Empty(XmlHelper.DeserializeInitLicFromXML());

            XmlHelper.SerializeInitLicsToXML(new List<InitLicenseInfo> { new InitLicenseInfo { LicName = "SLM_A", Bucket = "default", Status = "Success" } });

            InitLicenseInfo info = XmlHelper.DeserializeInitLicFromXML().Single();
            Assert.Equal("SLM_A|default|Success", info.LicName + "|" + info.Bucket + "|" + info.Status);
        }
    }
}
