/*
 * Static helpers that keep the program's XML files under a per-machine and a per-user application
 * data folder, and read and write them. A list of server names is stored in a per-user settings
 * file through LINQ to XML, and a product and license catalogue is read from config.xml in the
 * per-machine folder. License lists are saved to and loaded from separate files with
 * XmlSerializer. AddProductToBucket combines the catalogue with a bucket's licenses. There is no
 * shared in-memory state, only the files, and error handling differs by method: some log through
 * the trace switch, some show a message box and some let the exception reach the caller.
 */
using BelneLia.SLM.SLMCommute.Log;
using BelneLia.SLM.SLMCommute.Model;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Text;
using System.Windows;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace BelneLia.SLM.SLMCommute.ViewModel
{
    public static class XmlHelper
    {
        /// <summary>
        /// Builds the per-machine folder from CommonApplicationData and creates it if it is
        /// missing. Every file getter below calls this, so the folder is checked and, if needed,
        /// created on each call. If creation fails, the error is logged and an empty string is
        /// returned instead of throwing.
        /// </summary>
        public static string GetSLMCommonAppDataFolder()
        {
            string path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData);
            path += @"\BelneLia\SLM";
            if (!System.IO.Directory.Exists(path))
            {
                try
                {
                    System.IO.Directory.CreateDirectory(path);
                }
                catch (System.Exception ex)
                {
                    Trace.WriteLineIf(SLMTraceListener.TraceSwitch.TraceError, "ERROR" + ex.Message, "ERROR");
                    return string.Empty;
                }

            }
            return path;
        }

        /// <summary>
        /// The per-machine file read and written by DeserializeFromXML, SerializeToXML and
        /// DeleteXMLFile.
        /// </summary>
        public static string GetSLMDataFile()
        {
            return GetSLMCommonAppDataFolder() + "\\licenses.xml";
        }



        /// <summary>
        /// The per-machine file used by SerializeToRecentCommutedXML and
        /// DeserializeRecentCommutedFromXML.
        /// </summary>
        public static string GetRecentCommutedDataFile()
        {
            return GetSLMCommonAppDataFolder() + "\\commutedlicenses.xml";
        }

        /// <summary>
        /// Same create-if-missing and empty-on-failure pattern as GetSLMCommonAppDataFolder, but
        /// rooted in LocalApplicationData, so the folder is per user rather than per machine.
        /// </summary>
        public static string GetSLMLocalSettingFolder()
        {
            string path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);
            path += @"\BelneLia\SLM";
            if (!System.IO.Directory.Exists(path))
            {
                try
                {
                    System.IO.Directory.CreateDirectory(path);

                }
                catch (System.Exception ex)
                {
                    Trace.WriteLineIf(SLMTraceListener.TraceSwitch.TraceError, "ERROR" + ex.Message, "ERROR");
                    return string.Empty;
                }

            }
            return path;
        }


        /// <summary>
        /// The catalogue read by LoadLicenseXML and LoadProductXML. It is only read here, never
        /// written.
        /// </summary>
        public static string GetSLMConfigFile()
        {
            return GetSLMCommonAppDataFolder() + @"\config.xml";
        }

        /// <summary>
        /// get licenseInit file
        /// </summary>
        /// <returns></returns>
        public static string GetLicenseInitFile()
        {
            return GetSLMCommonAppDataFolder() + @"\licenseInit.xml";
        }

        /// <summary>
        /// The per-user file that holds the server list written by SaveServerXML and read by
        /// LoadServerXML.
        /// </summary>
        public static string GetSLMCommuteSetting()
        {
            return GetSLMLocalSettingFolder() + @"\SLMCommuteSetting.xml";
        }

        /// <summary>
        /// Replaces the stored server list with the given one. The file and its Configuration root
        /// are created first when missing, so the later load and the First() call have something to
        /// work on. Any exception is only traced, so the caller gets no signal that saving failed.
        /// </summary>
        public static void SaveServerXML(List<Server> servers)
        {
            try
            {
                string config = GetSLMCommuteSetting();
                if (!System.IO.File.Exists(config))
                {


                    // Creates a skeleton holding only an XML declaration and an empty
                    // Configuration element. It is saved straight away and then reloaded below as
                    // an XDocument.
                    XmlDocument document = new XmlDocument();
                    XmlDeclaration xmldecl = document.CreateXmlDeclaration("1.0", null, null);

                    document.AppendChild(xmldecl);
                    //create the root element
                    XmlElement root = document.CreateElement("Configuration");
                    document.AppendChild(root);

                    document.Save(GetSLMCommuteSetting());
                }
                XDocument xDocument = XDocument.Load(GetSLMCommuteSetting());

                XElement serverXML = xDocument.Descendants("Servers").FirstOrDefault();
                if (serverXML != null)
                {
                    // RemoveAll clears both the child Server elements and any attributes on
                    // Servers, so the old list is replaced, not merged.
                    serverXML.RemoveAll();

                    foreach (Server server in servers)
                    {
                        // Servers with a null or empty name are skipped, so they are never saved.
                        if (!string.IsNullOrEmpty(server.ServerName))
                        {
                            XElement licXML = new XElement("Server",
                                 new XAttribute("ServerName", server.ServerName));
                            serverXML.Add(licXML);
                        }
                    }

                }
                else
                {


                    serverXML = new XElement("Servers");

                    foreach (Server server in servers)
                    {
                        if (!string.IsNullOrEmpty(server.ServerName))
                        {
                            XElement licXML = new XElement("Server",
                                 new XAttribute("ServerName", server.ServerName));
                            serverXML.Add(licXML);
                        }
                    }
                    // Attaches the new Servers element to the first Configuration element. If the
                    // existing file has no Configuration element, First throws and the exception
                    // is only traced.
                    xDocument.Descendants("Configuration").First().Add(serverXML);

                }
                xDocument.Save(config);
            }
            catch (Exception ex)
            {
                Trace.WriteLineIf(SLMTraceListener.TraceSwitch.TraceError, "ERROR" + ex.Message, "ERROR");
            }
        }

        /// <summary>
        /// Reads the ServerName attribute of every Server element under the first Servers element
        /// and returns the trimmed names in document order. A missing file or a missing Servers
        /// element gives an empty list.
        /// </summary>
        public static List<string> LoadServerXML()
        {
            List<string> servers = new List<string>();
            try
            {
                if (System.IO.File.Exists(GetSLMCommuteSetting()))
                {
                    XElement serverXML = XDocument.Load(GetSLMCommuteSetting()).Descendants("Servers").FirstOrDefault();

                    if (serverXML != null)
                    {
                        // The projection is lazy. If a Server element lacks ServerName, the
                        // exception happens inside the loop below, and the catch returns the names
                        // already added before that element.
                        var servertags = serverXML.Descendants("Server").Select(server => new Pair<string>(server.Attribute("ServerName").Value));

                        foreach (var servertag in servertags)
                        {
                            servers.Add(servertag.Header.Trim());
                        }
                    }
                }
                return servers;
            }
            catch (Exception ex)
            {
                // On failure, the user is warned and the partial list is still returned, never
                // null.
                MessageBox.Show("Loading config.xml failed:" + ex.Message,
                                                        "SLM Commute",
                                                        MessageBoxButton.OK,
                                                        MessageBoxImage.Exclamation);
                return servers;
            }
        }

        /// <summary>
        /// Flattens the visible products in config.xml into one list of licenses, each named with
        /// the SLM_ prefix. If the file cannot be read or parsed, the user is warned and null is
        /// returned.
        /// </summary>
        public static List<License> LoadLicenseXML()
        {
            try
            {
                List<License> Licenses = new List<License>();
                // A product counts as visible when it has no Visibility attribute or its value is
                // anything other than exactly "Hide". The comparison is case-sensitive, so "hide"
                // still shows. If there is no Products element, FirstOrDefault yields null and the
                // next call throws, which lands in the catch.
                var productTypes = XDocument.Load(GetSLMConfigFile()).Descendants("Products").FirstOrDefault().Descendants("Product")
                                        .Where(product => (product.Attribute("Visibility") == null) || ((product.Attribute("Visibility") != null) && (product.Attribute("Visibility").Value != "Hide")))
                                        .Select(product => new Pair<string, IEnumerable<XElement>>
                                        (product.Attribute("ProductName").Value, product.Descendants("License"))
                                                    );
                StringBuilder licsString = new StringBuilder();
                List<Product> Products = new List<Product>();
                foreach (var productType in productTypes)
                {
                    Product tmpProduct = new Product(productType.Header.Trim());
                    licsString.AppendLine(productType.Header);
                    foreach (var licXML in productType.Children)
                    {
                        // Example: LicenseName "Pro " becomes "SLM_Pro". The prefix is added
                        // before Trim, so only surrounding spaces of the stored name are affected.
                        License tmpLic = new License(("SLM_" + licXML.Attribute("LicenseName").Value).Trim());
                        licsString.AppendLine("     " + licXML.Attribute("LicenseName").Value);
                        Licenses.Add(tmpLic);
                    }

                    tmpProduct.Licenses = Licenses;
                    Products.Add(tmpProduct);
                }

                return Licenses;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Loading config.xml failed:" + ex.Message,
                                                        "SLM Commute",
                                                        MessageBoxButton.OK,
                                                        MessageBoxImage.Exclamation);
                return null;
            }

        }



        /// <summary>
        /// Builds one Product per visible catalogue product, each with its own list of
        /// SLM_-prefixed licenses. Descendants("License") finds License elements at any depth under
        /// the product. It uses the same visibility filter as LoadLicenseXML and returns null after
        /// a message box on any failure, so callers such as AddProductToBucket must handle null.
        /// </summary>
        public static List<Product> LoadProductXML()
        {
            try
            {

                var productTypes = XDocument.Load(GetSLMConfigFile()).Descendants("Products").FirstOrDefault().Descendants("Product")
                                        .Where(product => (product.Attribute("Visibility") == null) || ((product.Attribute("Visibility") != null) && (product.Attribute("Visibility").Value != "Hide")))
                                        .Select(product => new Pair<string, IEnumerable<XElement>>
                                        (product.Attribute("ProductName").Value, product.Descendants("License"))
                                                    );
                StringBuilder licsString = new StringBuilder();

                List<Product> Products = new List<Product>();
                foreach (var productType in productTypes)
                {
                    Product tmpProduct = new Product(productType.Header.Trim());
                    licsString.AppendLine(productType.Header);
                    // A new list for each product keeps each product's licenses separate.
                    List<License> tmpLics = new List<License>();
                    foreach (var licXML in productType.Children)
                    {
                        License tmpLic = new License(("SLM_" + licXML.Attribute("LicenseName").Value).Trim());
                        licsString.AppendLine("     " + licXML.Attribute("LicenseName").Value);
                        tmpLics.Add(tmpLic);
                    }

                    tmpProduct.Licenses = tmpLics;
                    Products.Add(tmpProduct);
                }

                return Products;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Loading config.xml failed:" + ex.Message,
                                                        "SLM Commute",
                                                        MessageBoxButton.OK,
                                                        MessageBoxImage.Exclamation);
                return null;
            }

        }



        /// <summary>
        /// Loads licenses.xml with XmlSerializer. A missing file gives an empty list. There is no
        /// catch, so a malformed file or an I/O error reaches the caller.
        /// </summary>
        public static List<License> DeserializeFromXML()
        {
            List<License> lics = new List<License>();
            string dataFile = GetSLMDataFile();

            if (File.Exists(dataFile))
            {
                XmlSerializer reader = new XmlSerializer(typeof(List<License>));
                using (TextReader textReader = new StreamReader(dataFile))
                    lics = (List<License>)reader.Deserialize(textReader);
            }

            return lics;
        }

        /// <summary>
        /// Writes the whole list to licenses.xml. StreamWriter overwrites any existing file, and
        /// exceptions are not caught here.
        /// </summary>
        public static void SerializeToXML(List<License> lics)
        {
            string dataFile = GetSLMDataFile();
            XmlSerializer writer = new XmlSerializer(typeof(List<License>));
            using (TextWriter textWriter = new StreamWriter(dataFile))
                writer.Serialize(textWriter, lics);
        }



        /// <summary>
        /// deserialize the license initial info from the licenseInit.xml file
        /// </summary>
        /// <returns></returns>
        public static List<InitLicenseInfo> DeserializeInitLicFromXML()
        {
            // A missing licenseInit.xml gives an empty list. Read or parse errors are not caught
            // and reach the caller.
            List<InitLicenseInfo> lics = new List<InitLicenseInfo>();
            string dataFile = GetLicenseInitFile();

            if (File.Exists(dataFile))
            {
                XmlSerializer reader = new XmlSerializer(typeof(List<InitLicenseInfo>));
                using (TextReader textReader = new StreamReader(dataFile))
                    lics = (List<InitLicenseInfo>)reader.Deserialize(textReader);
            }

            return lics;
        }

        /// <summary>
        /// Counterpart of DeserializeInitLicFromXML. It overwrites licenseInit.xml, and unlike
        /// SerializeToXML it only traces failures.
        /// </summary>
        public static void SerializeInitLicsToXML(List<InitLicenseInfo> lics)
        {
            try
            {
                string dataFile = GetLicenseInitFile();
                XmlSerializer writer = new XmlSerializer(typeof(List<InitLicenseInfo>));
                using (TextWriter textWriter = new StreamWriter(dataFile))
                    writer.Serialize(textWriter, lics);
            }
            catch (Exception ex)
            {
                Trace.WriteLineIf(SLMTraceListener.TraceSwitch.TraceError, "ERROR" + ex.Message, "ERROR");

            }
        }




        /// <summary>
        /// Removes only licenses.xml. The config, init, commuted and settings files are left in
        /// place.
        /// </summary>
        public static void DeleteXMLFile()
        {
            string dataFile = GetSLMDataFile();
            if (File.Exists(dataFile))
            {
                File.Delete(dataFile);
            }

        }      

        /// <summary>
        /// Checks whether the current Windows identity is in the built-in Administrators role. Any
        /// exception while querying the identity is traced and answered with false.
        /// </summary>
        public static bool IsUserAdministrator()
        {
            try
            {
                WindowsIdentity identity = WindowsIdentity.GetCurrent();
                WindowsPrincipal principal = new WindowsPrincipal(identity);
                return principal.IsInRole(WindowsBuiltInRole.Administrator);
            }
            catch (UnauthorizedAccessException ex)
            {
                Trace.WriteLineIf(SLMTraceListener.TraceSwitch.TraceError, "ERROR" + ex.Message, "ERROR");

                return false;
            }
            catch (Exception ex)
            {
                Trace.WriteLineIf(SLMTraceListener.TraceSwitch.TraceError, "ERROR" + ex.Message, "ERROR");
                return false;
            }

        }     
      


        /// <summary>
        /// Sets bucket.Products to the catalogue products that have at least one license matching a
        /// license in the bucket, each holding those matched bucket licenses in name order. This
        /// changes the bucket's License objects and the Product objects from LoadProductXML. On any
        /// exception, including a null result from LoadProductXML, the error is traced and
        /// bucket.Products is left unchanged.
        /// </summary>
        public static void AddProductToBucket(string servername, Bucket bucket)
        {
            Trace.WriteLineIf(SLMTraceListener.TraceSwitch.TraceVerbose, "ENTER", "VERBOSE");
            try
            {
                var prodTypeList = LoadProductXML();

                List<Product> tmpProds = new List<Product>();

                foreach (var prodData in prodTypeList)
                {
                    List<License> tmpLics = new List<License>();
                    // Skips a product name already added. A repeated name can still be added later
                    // if its earlier occurrence had no matches, because only products with matches
                    // go into tmpProds.
                    if (!tmpProds.Select(data => data.ProductName).Contains(prodData.ProductName))
                    {
                        // Names are compared after dropping their first three characters. For
                        // example, catalogue "SLM_Pro" and bucket "SLM_Pro" both become "_Pro" and
                        // match. A name shorter than three characters makes Substring throw, which
                        // ends the whole method through the catch.
                        foreach (var licData in (from l in prodData.Licenses
                                                 join l2 in bucket.Licenses
                                                on l.LicenseName.Substring(3) equals l2.LicenseName.Substring(3)
                                                 select l2))
                        {
                            // The join can return the same bucket license more than once, so
                            // duplicates by LicenseName are dropped. The first match wins.
                            if (!tmpLics.Select(data => data.LicenseName).Contains(licData.LicenseName))
                            {
                                // Writes the product name back onto the bucket's own License
                                // object, so the change is visible wherever that object is used.
                                licData.IssuingProduct = prodData.ProductName;
                                tmpLics.Add(licData);
                            }
                        }

                        if (tmpLics.Count() > 0)
                        {
                            //order them by alphabetic order
                            prodData.Licenses = tmpLics.OrderBy(l => l.LicenseName).ToList();
                            tmpProds.Add(prodData);
                        }
                    }
                }
                bucket.Products = tmpProds;
            }
            catch (Exception ex)
            {
                Trace.WriteLineIf(SLMTraceListener.TraceSwitch.TraceError, "Exception:" + ex.Message, "ERROR");

            }
            Trace.WriteLineIf(SLMTraceListener.TraceSwitch.TraceVerbose, "EXIT", "VERBOSE");
        }

        /// <summary>
        /// Unwraps each view model's License and overwrites commutedlicenses.xml with that list.
        /// Failures are only traced.
        /// </summary>
        public static void SerializeToRecentCommutedXML(ObservableCollectionEx<LicenseViewModel> lics)
        {
            try
            {
                List<License> tmpLics = new List<License>();
                foreach (var lic in lics)
                {
                    tmpLics.Add(lic.License);
                }

                string dataFile = GetRecentCommutedDataFile();
                XmlSerializer writer = new XmlSerializer(typeof(List<License>));
                using (TextWriter textWriter = new StreamWriter(dataFile))
                    writer.Serialize(textWriter, tmpLics);
            }
            catch (Exception ex)
            {
                Trace.WriteLineIf(SLMTraceListener.TraceSwitch.TraceError, "Exception:" + ex.Message, "ERROR");

            }
        }

        /// <summary>
        /// Reads commutedlicenses.xml and wraps each License in a new LicenseViewModel. A missing
        /// file gives an empty collection. On failure the error is traced and the collection is
        /// returned with whatever it held so far, never null.
        /// </summary>
        public static ObservableCollectionEx<LicenseViewModel> DeserializeRecentCommutedFromXML()
        {
            ObservableCollectionEx<LicenseViewModel> commutedLicenses = new ObservableCollectionEx<LicenseViewModel>();
           
            try
            {
                string dataFile = GetRecentCommutedDataFile();
                List<License> lics = new List<License>();
                if (File.Exists(dataFile))
                {
                    XmlSerializer reader = new XmlSerializer(typeof(List<License>));
                    using (TextReader textReader = new StreamReader(dataFile))
                        lics = (List<License>)reader.Deserialize(textReader);
                }

                foreach (License lic in lics)
                {

                    LicenseViewModel licViewModel = new LicenseViewModel(lic);
                    commutedLicenses.Add(licViewModel);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLineIf(SLMTraceListener.TraceSwitch.TraceError, "Exception:" + ex.Message, "ERROR");

            }
            return commutedLicenses;
        }

      

    }
}
