/*
 * Checks Commuter's conversions between text records and Server, Bucket and License objects, its
 * epoch-time conversion, and where it looks up the maximum unit count. A record is pipe-separated
 * fields, and records are separated by commas. The tests set an environment variable and may
 * create a key under HKLM. Dispose clears the variable and removes the key tree only if it was
 * absent before. Test parallelization is turned off for the whole assembly because these tests
 * share process-wide and machine-wide state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelneLia.SLM.SLMCommute.Model;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BelneLia.SLM.SLMCommute.Tests
{
    public class CommuterTests : IDisposable
    {
        const string MaxUnitsName = "SLMMAXCOMMUTERLICNUM";
        const string ConfigurationKey = @"Software\BelneLia\SLM\Configuration";
        /// <summary>
        /// xUnit builds a new instance for each test, so this is read before each test writes
        /// anything.
        /// </summary>
        readonly bool _belneLiaKeyExisted = Registry.LocalMachine.OpenSubKey(@"Software\BelneLia") != null;

        public void Dispose()
        {
            Environment.SetEnvironmentVariable(MaxUnitsName, null);
            if (!_belneLiaKeyExisted)
                Registry.LocalMachine.DeleteSubKeyTree(@"Software\BelneLia", false);
        }

        [Fact]
        public void Convert_GroupsServerListIntoSortedServersBucketsAndLicenses()
        {
            Environment.SetEnvironmentVariable(MaxUnitsName, "17");
            // The input lists B, A and Base_, then buckets zeta and alpha, then a second server.
            // The asserts below expect names sorted with default first, and SLM_Base_ missing from
            // the default bucket's licenses.
            List<Server> servers = Commuter.Convert(
                "srv1|SLM_B|default|0|86400|117440512|3,srv1|SLM_A|default|0|0|1|2,srv1|SLM_Base_|default|0|0|1|1," +
                "srv1|SLM_C|zeta|0|0|1|1,srv1|SLM_D|alpha|0|0|1|1,srv2|SLM_E|default|0|0|1|1");

            Assert.Equal(new[] { "srv1", "srv2" }, servers.Select(s => s.ServerName));
            Assert.Equal(new[] { "default", "alpha", "zeta" }, servers[0].Buckets.Select(b => b.BucketName));
            List<License> licenses = servers[0].Buckets[0].Licenses;
            Assert.Equal(new[] { "SLM_A", "SLM_B" }, licenses.Select(l => l.LicenseName));
            License second = licenses[1];
            Assert.Equal(117440512, second.LicenseVersion);
            Assert.Equal(3, second.TokenValue);
            Assert.Equal("1", second.UnitReqd);
            // With no registry value present, this is the 17 set in the variable above; it is not
            // taken from the record.
            Assert.Equal("17", second.MaxUnitAllowed);
            Assert.Equal("srv1", second.IssuingServer);
            Assert.Equal("default", second.IssuingBucket);
            Assert.Equal(Commuter.GetLocalTimeFromTimeT("86400"), second.ExpiryDate);
        }

        [Fact]
        public void Convert_CommutedFormKeepsUnitsAndNeedsNoDefaultBucket()
        {
            // The second argument selects the commuted form. Field six, 5, becomes UnitReqd, the
            // version stays 0, and a bucket other than default is accepted.
            License license = Commuter.Convert("srv1|SLM_A|b2|0|0|5|1", true)[0].Buckets[0].Licenses[0];

            Assert.Equal("5", license.UnitReqd);
            Assert.Equal(0, license.LicenseVersion);
        }

        [Fact]
        public void Convert_ShortRecordOrMissingDefaultBucketGivesEmptyList()
        {
            // A single five-field record empties the whole result, not only that record. A list
            // with no default bucket also gives an empty result.
            Assert.Empty(Commuter.Convert("srv1|SLM_A|default|0|0|1|1,srv1|SLM_B|default|0|0"));
            Assert.Empty(Commuter.Convert("srv1|SLM_A|b1|0|0|1|1"));
        }

        [Fact]
        public void ConvertServer_WritesOnlySelectedLicenses()
        {
            Server server = new Server("srv");
            server.Buckets.Add(new Bucket("default") { Licenses = new List<License> {
                new License("SLM_A") { IsSelected = true, UnitReqd = "2" }, new License("SLM_B") { IsSelected = false } } });
            server.Buckets.Add(new Bucket("b") { Licenses = new List<License> {
                new License("SLM_C") { IsSelected = true, UnitReqd = "1" } } });

            // One six-field record is written per selected license, ending with UnitReqd; the
            // unselected SLM_B is left out.
            Assert.Equal("srv|SLM_A|default|0|0|2,srv|SLM_C|b|0|0|1", Commuter.Convert(server));
        }

        [Fact]
        public void GetLocalTimeFromTimeT_CountsSecondsFromUnixEpoch()
        {
            Assert.Equal(new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc), Commuter.GetLocalTimeFromTimeT("0").ToUniversalTime());
        }

        [Fact]
        public void GetMaxLicUnitFromReg_RegistryBeforeEnvironmentBeforeDefault()
        {
            // The steps depend on their order. With neither a registry value nor the variable set,
            // the default 32766 comes back; the variable then wins over the default, and the
            // registry value wins over the variable.
            Assert.Equal("32766", Commuter.GetMaxLicUnitFromReg());

            Environment.SetEnvironmentVariable(MaxUnitsName, "40");
            Assert.Equal("40", Commuter.GetMaxLicUnitFromReg());

            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(ConfigurationKey))
                key.SetValue(MaxUnitsName, "12");
            Assert.Equal("12", Commuter.GetMaxLicUnitFromReg());
        }
    }
}
