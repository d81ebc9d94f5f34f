/*
 * Wraps a COM licensing server to read, commute and uncommute licenses, turning its comma- and
 * pipe-delimited strings into Server, Bucket and License trees and back. One COM object is created
 * lazily and shared through a static field, and the commute interface is a per-instance cast of
 * it. Reads go from a COM string through Convert(string, bool) to servers grouped by bucket;
 * writes go from selected licenses through Convert(Server) to CommuteLicenses or
 * UnCommuteLicenses. The list overloads of Commute and Uncommute then set IsCommuted on the
 * selected licenses when the COM call returns an empty string. Many public methods catch
 * exceptions, trace them and return null, an empty value or false instead.
 */
using Interop.SLMCommuteLib;
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;
using System.Diagnostics;
using BelneLia.SLM.SLMCommute.Log;

namespace BelneLia.SLM.SLMCommute.Model
{
    public class Commuter
    {
        /// <summary>
        /// Name of both the registry value and the environment variable that GetMaxLicUnitFromReg
        /// reads for the MaxUnitAllowed limit.
        /// </summary>
        private const string strMAXCOMMUTERLICNUM = "SLMMAXCOMMUTERLICNUM";

        private const int VLS_LICENSE_VERSION_700 = 0x07000000;

        /// <summary>
        /// Static, so every Commuter instance shares one COM server object; volatile makes a write
        /// by one thread visible to other threads at the null check.
        /// </summary>
        private static volatile SecServer _mySecServer = null;

        /// <summary>
        /// Per-instance view of the shared server through its commute interface.
        /// </summary>
        private ICSSCommute _iCommute = null;

        protected SecServer MySecServer
        {
            get
            {
                // Created on first use from its COM class id; later calls reuse the same object
                // until a finalizer releases and clears it.
                if (_mySecServer == null)
                {
                    Type secServerType = Type.GetTypeFromCLSID(new Guid("1460FDB4-752B-11D4-B067-0090271CF383"));
                    _mySecServer = Activator.CreateInstance(secServerType) as SecServer;
                }
                return _mySecServer;
            }
        }

        protected ICSSCommute ICommute
        {
            get
            {
                // Casts the shared COM object rather than creating another one, so commute calls
                // and the license calls on MySecServer reach the same server instance.
                if (_iCommute == null)
                {
                    _iCommute = (ICSSCommute)MySecServer;
                }
                return _iCommute;
            }
        }

        public Commuter() 
        {
        
        }

        ~Commuter()
        {
            // Releases both runtime callable wrappers. Because _mySecServer is static, clearing it
            // here makes the next MySecServer access on any instance create a fresh COM object.
            if (_mySecServer != null)
            {
                System.Runtime.InteropServices.Marshal.ReleaseComObject(_mySecServer);
                _mySecServer = null;
            }
            if (_iCommute != null)
            {
                System.Runtime.InteropServices.Marshal.ReleaseComObject(_iCommute);
                _iCommute = null;
            }
        }

        /// <summary>
        /// Get all servers in the Configured Server List
        /// </summary>
        /// <returns></returns>
        public string[] GetConfiguredServers()
        {
            Trace.WriteLineIf(SLMTraceListener.TraceSwitch.TraceVerbose, ConstantDef.ENTER, ConstantDef.VERBOSE);
            string strError = "";
            try
            {
                // The list comes back comma-separated, e.g. "srvA,srvB" gives two entries; a null
                // result makes Split throw, so the method then returns an empty array.
                string strServers = ICommute.GetConfiguredServerList(out strError);
                Trace.WriteLineIf(SLMTraceListener.TraceSwitch.TraceInfo, "configservers:" + strServers, ConstantDef.INFO);
                Trace.WriteLineIf(SLMTraceListener.TraceSwitch.TraceVerbose, ConstantDef.EXIT, ConstantDef.VERBOSE);
                return strServers.Split(',');
            }
            catch (Exception ex)
            {
                Trace.WriteLineIf(SLMTraceListener.TraceSwitch.TraceError, ConstantDef.ERRORSTR+ex.Message, ConstantDef.ERRORSTR);
                return new string[] { };
            }

        }

       

        /// <summary>
        /// Get all servers in the Broadcast Server List
        /// </summary>
        /// <returns></returns>
        public string[] GetBroadcastServers()
        {
            Trace.WriteLineIf(SLMTraceListener.TraceSwitch.TraceVerbose, ConstantDef.ENTER, ConstantDef.VERBOSE);
            try
            {
                string strServers = ICommute.GetBroadcastServerList();
                // Unlike GetConfiguredServers, an empty list and a failure both return null here,
                // so callers must check for null rather than for an empty array.
                if (!string.IsNullOrEmpty(strServers))
                {
                    Trace.WriteLineIf(SLMTraceListener.TraceSwitch.TraceInfo, "broadcastservers:" + strServers, ConstantDef.INFO);
                    Trace.WriteLineIf(SLMTraceListener.TraceSwitch.TraceVerbose, ConstantDef.EXIT, ConstantDef.VERBOSE);
                    return strServers.Split(',');
                }
                else
                    return null;
            }
            catch (Exception ex)
            {
                Trace.WriteLineIf(SLMTraceListener.TraceSwitch.TraceError, ConstantDef.ERRORSTR+ex.Message, ConstantDef.ERRORSTR);
                return null;
            }

        }

        public bool IsBucketExist(Bucket bucket)
        {
            return false;

        }

        public static DateTime GetLocalTimeFromTimeT(string time_t)
        {
            // time_t counts seconds since 1970-01-01 UTC; multiplying by 10,000,000 gives
            // 100-nanosecond ticks, and adding 116444736000000000 moves the origin to the 1601
            // FILETIME epoch. For example "86400" becomes 116445600000000000, which FromFileTime
            // turns into 1970-01-02 00:00 UTC expressed in local time. long.Parse throws on
            // non-numeric text.
            long timet = long.Parse(time_t);
            return DateTime.FromFileTime((10000000 * timet) + 116444736000000000);
        }

        public static bool IsBaseLoadLicense(string licenseName)
        {
            // Names that end in an underscore after trimming whitespace count as base-load
            // licenses, so "featX_ " returns true; null or empty names return false.
            if (!string.IsNullOrEmpty(licenseName))
            {
                if (licenseName.Trim().EndsWith("_"))
                    return true;
                else
                    return false;
            }

            return false;
        }

        public static List<Server> Convert(string commuterLicStr, bool iscommuted=false)
        {
            Trace.WriteLineIf(SLMTraceListener.TraceSwitch.TraceVerbose, ConstantDef.ENTER, ConstantDef.VERBOSE);
            try
            {
                // Read once per call and copied onto every license as MaxUnitAllowed.
                string maxUnits = GetMaxLicUnitFromReg();
                List<Server> Servers = new List<Server>();
                List<LicStruct> licStructList = new List<LicStruct>();
                // Input holds comma-separated records of pipe-separated fields: server, license,
                // bucket, birth time_t, expiry time_t, then units for commuted data or license
                // version otherwise, then token value. A record with fewer than seven fields
                // throws, and any throw makes the whole method return an empty list.
                string[] arr = commuterLicStr.Split(',');
                foreach (string lic in arr)
                {
                    var a = lic.Split('|');
                    LicStruct licst = default(LicStruct);
                    licst.servername = a[0];
                    licst.licensename = a[1];
                    licst.bucketname = a[2];
                    licst.birthdate = Commuter.GetLocalTimeFromTimeT(a[3]);
                    licst.expirydate = Commuter.GetLocalTimeFromTimeT(a[4]);
                    // Commuted data carries the unit count in field 5; uncommuted data carries the
                    // license version there, and each license is offered with one unit. For
                    // example "srvA|featX|default|0|86400|3|2" gives units "3" when commuted, but
                    // units "1" and version 3 when not.
                    if (iscommuted)
                        licst.units = a[5];
                    else
                    {
                        //uncommuted license info
                        licst.units = "1";
                        licst.licenseVersion = Int32.Parse(a[5]);
                    }
                    licst.tokenValue = Int32.Parse(a[6]);
                    // Base-load licenses are dropped before grouping, so they never appear in the
                    // resulting tree.
                    if (!IsBaseLoadLicense(licst.licensename))
                        licStructList.Add(licst);
                }

                // Groups records by server and, within each server, by bucket; the final group
                // keys each server name to its bucket groups. GroupBy keeps first-appearance
                // order, so servers and buckets follow the input order until sorted below.
                var lics =
                    from serverGroup in licStructList.GroupBy(lic => { return lic.servername; })
                    from bucketGroup in serverGroup.GroupBy(lic => { return lic.bucketname; })
                    select new { serverGroup, bucketGroup }
                    into b
                    group b.bucketGroup by b.serverGroup.Key;



                foreach (var serverGroup in lics)
                {
                    Server server = new Server(serverGroup.Key);
                    List<Bucket> buckets = new List<Bucket>();
                    foreach (var bktGroup in serverGroup)
                    {
                        Bucket bucket = new Bucket(bktGroup.Key);
                        List<License> Licenses = new List<License>();
                        foreach (var bl in bktGroup)
                        {
                            License license = new License(bl.licensename);
                            license.BirthDate = bl.birthdate;
                            license.ExpiryDate = bl.expirydate;
                            // Start and end dates, and the file dates, all begin equal to the
                            // birth and expiry dates read from the record.
                            license.StartDate = bl.birthdate;
                            license.EndDate = bl.expirydate;
                            license.IssuingServer = bl.servername;
                            license.IssuingBucket = bl.bucketname;
                            license.IssuingProduct = bl.productname;
                            // Every license starts unselected; Convert(Server) later emits only
                            // those whose IsSelected is true.
                            license.IsSelected = false;
                            license.UnitReqd = bl.units;
                            license.MaxUnitAllowed = maxUnits;
                            license.TokenValue = bl.tokenValue;
                            license.LicenseVersion = bl.licenseVersion;
                            license.FileBirthDate = bl.birthdate;
                            license.FileExpiryDate = bl.expirydate;
                            Licenses.Add(license);
                        }
                        // Licenses inside a bucket are ordered by name with the default string
                        // comparer.
                        bucket.Licenses = Licenses.OrderBy((License l) => { return l.LicenseName; }).ToList<License>();
                        buckets.Add(bucket);
                    }
                    server.Buckets = buckets;
                    if (!iscommuted)
                    {
                        // For uncommuted data, buckets are sorted by name and the bucket named
                        // exactly "default" is moved to the front. First throws when no such
                        // bucket exists, and the catch then returns an empty list for all servers.
                        server.Buckets.Sort(delegate (Bucket b1, Bucket b2) { return b1.BucketName.CompareTo(b2.BucketName); });
                        Bucket defaultBucket = (from b in server.Buckets where (b.BucketName == "default") select b).First();
                        server.Buckets.Remove(defaultBucket);
                        server.Buckets.Insert(0, defaultBucket);
                    }                    

                    Servers.Add(server);
                    Commuter.Convert(server);
                }
                return Servers;

            }
            catch (Exception)
            {
                return new List<Server>();
            }

        }

        /// <summary>
        /// This function converts Commute/Uncommuter object structure into a string format
        /// </summary>
        /// <param name="server"></param>
        /// <returns></returns>
        public static string Convert(Server server)
        {
            Trace.WriteLineIf(SLMTraceListener.TraceSwitch.TraceVerbose, ConstantDef.ENTER, ConstantDef.VERBOSE);
            string commuterstr = "";
            string lic = "";
            string servername = server.ServerName;
            // Collects the licenses whose nullable IsSelected is true across all buckets, in
            // bucket then license order; null and false are both skipped.
            var alllicenses =
            from bucket in server.Buckets
            from lici in bucket.Licenses
            where lici.IsSelected==true
            select new { bucketname =bucket.BucketName, licensename=lici.LicenseName, unit=lici.UnitReqd};
            foreach(var licu in alllicenses)
            {
                string buc = licu.bucketname;
                string l = licu.licensename;
                string unit = licu.unit.ToString();
                // Each record has six pipe fields with both dates written as 0, e.g. server
                // "srvA", license "featX", bucket "default" and units "2" give
                // "srvA|featX|default|0|0|2".
                lic = servername + "|" + l + "|" + buc + "|" + "0" + "|" + "0" + "|" + unit;
                commuterstr = commuterstr + lic + ",";
            } 
                    


            // Drops the trailing comma; with no selected licenses the result is an empty string.
            commuterstr = commuterstr.TrimEnd(',');
            return commuterstr;
        }
        

        /// <summary>
        /// Get licenses that has been commuted 
        /// </summary>
        /// <returns></returns>
        public List<Server> GetCommutedLicenses()
        {
            Trace.WriteLineIf(SLMTraceListener.TraceSwitch.TraceVerbose, ConstantDef.ENTER, ConstantDef.VERBOSE);
            try
            {
                List<Server> Servers = new List<Server>();

                // A null or empty string skips Convert and returns an empty list, while an
                // exception returns null, so callers must tell the two apart.
                string commutedLicenses = ICommute.GetCommutedLicenses();
                Trace.WriteLineIf(SLMTraceListener.TraceSwitch.TraceInfo, "commutedLicenses=" + commutedLicenses, ConstantDef.INFO);
                if (!string.IsNullOrEmpty(commutedLicenses))
                {
                    Servers = Convert(commutedLicenses, true);
                }
                Trace.WriteLineIf(SLMTraceListener.TraceSwitch.TraceVerbose, ConstantDef.EXIT, ConstantDef.VERBOSE);
                return Servers;
            }
            catch (Exception ex)
            {
                Trace.WriteLineIf(SLMTraceListener.TraceSwitch.TraceError, ConstantDef.ERRORSTR+ex.Message, ConstantDef.ERRORSTR);
                 return null;
            }
        }

        /// <summary>
        /// Get licenses that has been commuted 
        /// </summary>
        /// <returns></returns>
        public string GetCommutedLicenseStr()
        {
            Trace.WriteLineIf(SLMTraceListener.TraceSwitch.TraceVerbose, ConstantDef.ENTER, ConstantDef.VERBOSE);
            try
            {
                // Returns the raw commuted string without parsing it; on an exception the result
                // is an empty string.
                string commutedLicenses = ICommute.GetCommutedLicenses();
                Trace.WriteLineIf(SLMTraceListener.TraceSwitch.TraceInfo, "commutedLicenses=" + commutedLicenses, ConstantDef.INFO);
                return commutedLicenses;
            }
            catch (Exception ex)
            {
                Trace.WriteLineIf(SLMTraceListener.TraceSwitch.TraceError, ConstantDef.ERRORSTR+ex.Message, ConstantDef.ERRORSTR);
                return string.Empty;
            }
        }

        /// <summary>
        /// Get licenses of a server that can be commuted
        /// </summary>
        /// <param name="serverName"></param>
        /// <returns></returns>
        public List<Server> GetCommuterLicensesOnServer(string serverName, out string error)
        {
            Trace.WriteLineIf(SLMTraceListener.TraceSwitch.TraceVerbose, ConstantDef.ENTER, ConstantDef.VERBOSE);
            string commuterLicStr;
            List<Server> Servers = new List<Server>();
            try
            {
                // The COM call returns error text and hands the license data back through the out
                // parameter; the data is parsed as uncommuted records, so field 5 is read as a
                // license version.
                error = ICommute.GetCommuterLicensesOnServer(serverName, out commuterLicStr);
                Trace.WriteLineIf(SLMTraceListener.TraceSwitch.TraceInfo, "commuterLicStr=" + commuterLicStr, ConstantDef.INFO);
                Trace.WriteLineIf(SLMTraceListener.TraceSwitch.TraceError, "error=" + error, ConstantDef.INFO);
                if (!string.IsNullOrEmpty(commuterLicStr))
                {
                    Servers = Convert(commuterLicStr, false);
                }

                Trace.WriteLineIf(SLMTraceListener.TraceSwitch.TraceVerbose, ConstantDef.EXIT, ConstantDef.VERBOSE);
                return Servers;
            }
            catch (Exception ex)
            {
                Trace.WriteLineIf(SLMTraceListener.TraceSwitch.TraceError, ConstantDef.ERRORSTR+ex.Message, ConstantDef.ERRORSTR);
                // On an exception the message is passed back through error and the method returns
                // null instead of a list.
                error = ex.Message;
                return null;

            }

        }

        public string Commute(string serverName, string commuterStr, int dayToCommute)
        {
            Trace.WriteLineIf(SLMTraceListener.TraceSwitch.TraceVerbose, ConstantDef.ENTER, ConstantDef.VERBOSE);
            try
            {
                Trace.WriteLineIf(SLMTraceListener.TraceSwitch.TraceInfo, "serverName=" + serverName, ConstantDef.INFO);
                Trace.WriteLineIf(SLMTraceListener.TraceSwitch.TraceInfo, "commuterStr=" + commuterStr, ConstantDef.INFO);
            
                // Returns the COM result string unchanged; the list overload below treats an empty
                // result as success, and an exception here yields null.
                return ICommute.CommuteLicenses(serverName, commuterStr, dayToCommute);
            }
            catch (Exception ex)
            {
                Trace.WriteLineIf(SLMTraceListener.TraceSwitch.TraceError, ConstantDef.ERRORSTR + ex.Message, ConstantDef.ERRORSTR);
                return null;
            }
            finally
            {
                Trace.WriteLineIf(SLMTraceListener.TraceSwitch.TraceVerbose, ConstantDef.EXIT, ConstantDef.VERBOSE);
            }
        }

        public string Commute(string serverName, string commuterStr, int dayToCommute, int tokenToCommute)
        {
            Trace.WriteLineIf(SLMTraceListener.TraceSwitch.TraceVerbose, ConstantDef.ENTER, ConstantDef.VERBOSE);
            try
            {
                Trace.WriteLineIf(SLMTraceListener.TraceSwitch.TraceInfo, "serverName=" + serverName, ConstantDef.INFO);
                Trace.WriteLineIf(SLMTraceListener.TraceSwitch.TraceInfo, "commuterStr=" + commuterStr, ConstantDef.INFO);
                
                // Same as the overload above but commutes by token count; the COM call takes
                // tokens before days, the reverse of this method's parameter order.
                return ICommute.CommuteLicensesByTokens(serverName, commuterStr, tokenToCommute, dayToCommute);
            }
            catch (Exception ex)
            {
                Trace.WriteLineIf(SLMTraceListener.TraceSwitch.TraceError, ConstantDef.ERRORSTR + ex.Message, ConstantDef.ERRORSTR);
                return null;
            }
            finally
            {
                Trace.WriteLineIf(SLMTraceListener.TraceSwitch.TraceVerbose, ConstantDef.EXIT, ConstantDef.VERBOSE);
            }
        }

        public void Commute(List<Server> servers, int dayToCommute)
        {
            if (servers.Count() > 0)
            {
                foreach (Server server in servers)
                {
                    // Each server's selected licenses become one commuter string, and the call is
                    // made even when that string is empty. Exceptions are not caught here and
                    // reach the caller.
                    string commuterStr = Commuter.Convert(server);
                    string retvalue = ICommute.CommuteLicenses(server.ServerName, commuterStr, dayToCommute);
                    // An empty result is taken as success, and only then are the selected licenses
                    // marked as commuted so the model matches the server.
                    if (retvalue == "")
                    {
                        //make the selected licenses comuted in View
                        foreach (Bucket bucket in server.Buckets)
                        {
                            foreach (License license in bucket.Licenses)
                            {
                                if (license.IsSelected == true)
                                    license.IsCommuted = true;
                            }
                        }
                    }

                }

            }

        }

        public string Uncommute(List<Server> servers)
        {
            string strResult = "";
            foreach (Server server in servers)
            {
                string uncommuterStr = Commuter.Convert(server);
                // Servers with no selected licenses are skipped without a COM call.
                if (!string.IsNullOrEmpty(uncommuterStr))
                {
                    string retvalue = ICommute.UnCommuteLicenses(server.ServerName, uncommuterStr);
                    if (retvalue == "")
                    {
                        //make the selected licenses uncomuted in View
                        foreach (Bucket bucket in server.Buckets)
                        {
                            foreach (License license in bucket.Licenses)
                            {
                                if (license.IsSelected == true)
                                    license.IsCommuted = false;
                            }
                        }
                    }
                    // Return strings are concatenated across servers, so an empty result means
                    // every call returned an empty string or nothing was selected; exceptions
                    // reach the caller.
                    strResult += retvalue;
                }

            }
            return strResult;

        }

        public string Uncommute(string server, string uncommuterStr)
        {
            Trace.WriteLineIf(SLMTraceListener.TraceSwitch.TraceVerbose, ConstantDef.ENTER, ConstantDef.VERBOSE);
            try
            {
                string retvalue = ICommute.UnCommuteLicenses(server, uncommuterStr);
                // The result is traced at error level whatever it is, including an empty string.
                Trace.WriteLineIf(SLMTraceListener.TraceSwitch.TraceError, "ICommute.UnCommuteLicenses Error:" + retvalue, ConstantDef.ERRORSTR);
                return retvalue;
            }
            catch(Exception ex)
            {
                Trace.WriteLineIf(SLMTraceListener.TraceSwitch.TraceError, "Exception Error:" + ex.Message, ConstantDef.ERRORSTR);
                return null;
            }

        }

        public void InitLicense(License lic, string error)
        {
            Trace.WriteLineIf(SLMTraceListener.TraceSwitch.TraceVerbose, ConstantDef.ENTER, ConstantDef.VERBOSE);
            try
            {
                string licName = lic.LicenseName;
                string bucName = lic.IssuingBucket;
                // A bucket named Default in any letter case is passed as an empty bucket name;
                // other names pass through unchanged.
                if (lic.IssuingBucket.Equals("Default", StringComparison.OrdinalIgnoreCase))
                    bucName = "";

                MySecServer.InitStandaloneSystem(licName, bucName, error);

                Trace.WriteLineIf(SLMTraceListener.TraceSwitch.TraceError, "InitStandaloneSystem ERROR:" + error, ConstantDef.ERRORSTR);
                Trace.WriteLineIf(SLMTraceListener.TraceSwitch.TraceVerbose, ConstantDef.EXIT, ConstantDef.VERBOSE);
            }
            catch (Exception ex)
            {
                error = ex.Message;
                Trace.WriteLineIf(SLMTraceListener.TraceSwitch.TraceError, ConstantDef.ERRORSTR+ex.Message, ConstantDef.ERRORSTR);
            }

        }

        public SecServer GetLocalSecServer()
        {
            // Sets LSFORCEHOST to this machine's name for the whole process before creating a new
            // COM object; unlike MySecServer this instance is not shared, and ReleaseSecServer
            // releases it.
            Environment.SetEnvironmentVariable("LSFORCEHOST", Environment.MachineName, EnvironmentVariableTarget.Process);
            Type secServerType = Type.GetTypeFromCLSID(new Guid("1460FDB4-752B-11D4-B067-0090271CF383"));
            return Activator.CreateInstance(secServerType) as SecServer;
        }

        public void ReleaseSecServer(SecServer secSrv)
        {
            // Null is ignored; otherwise the wrapper is released.
            if (secSrv != null)
            {
                System.Runtime.InteropServices.Marshal.ReleaseComObject(secSrv);
                secSrv = null;
            }
        }

        public bool ValidateLicenseEx(License lic, ref string err, SecServer mySecServer)
        {
            Trace.WriteLineIf(SLMTraceListener.TraceSwitch.TraceVerbose, ConstantDef.ENTER, ConstantDef.VERBOSE);

            bool isValidate = false;
            ISecCallback pCallback = null;
            LicenseImportance_enum reqImportance = LicenseImportance_enum.liNotCritical;
            string licName = lic.LicenseName;
            string bucName = lic.IssuingBucket;
            int licHandle;
            int validateInfo = 0;
            try
            {
                // Checkout returns error text; any value other than an empty string, null
                // included, ends the check as not valid.
                err = mySecServer.CheckoutLicense(licName, bucName, out licHandle, pCallback, reqImportance);
                if (err != string.Empty)
                {
                    Trace.WriteLineIf(SLMTraceListener.TraceSwitch.TraceError, "CheckoutLicense ERROR:" + err, ConstantDef.ERRORSTR);
                    return isValidate;
                }

                // A non-zero result from ValidateLicense counts as valid; the handle is released
                // afterwards whether or not it validated.
                if (mySecServer.ValidateLicense(licHandle, validateInfo) != 0)
                {
                    Trace.WriteLineIf(SLMTraceListener.TraceSwitch.TraceInfo, "License Validated ", ConstantDef.INFO);
                    isValidate = true;
                }

                mySecServer.ReleaseLicense(licHandle);
            }
            catch (Exception ex)
            {
                // An exception leaves the result false, with err holding what checkout returned,
                // or the caller's value if checkout itself threw.
                Trace.WriteLineIf(SLMTraceListener.TraceSwitch.TraceError, ConstantDef.ERRORSTR+ex.Message, ConstantDef.ERRORSTR);
            }

            Trace.WriteLineIf(SLMTraceListener.TraceSwitch.TraceVerbose, ConstantDef.EXIT, ConstantDef.VERBOSE);
            return isValidate;

        }

        public bool ValidateLicense(License lic, ref string err)
        {
            Trace.WriteLineIf(SLMTraceListener.TraceSwitch.TraceVerbose, ConstantDef.ENTER, ConstantDef.VERBOSE);
            // Same steps as ValidateLicenseEx but on the shared MySecServer, after first setting
            // LSFORCEHOST to this machine's name; the variable stays set for the rest of the
            // process.
            Environment.SetEnvironmentVariable("LSFORCEHOST", Environment.MachineName, EnvironmentVariableTarget.Process);

            bool isValidate = false;
            ISecCallback pCallback = null;
            LicenseImportance_enum reqImportance = LicenseImportance_enum.liNotCritical;
            string licName = lic.LicenseName;
            string bucName = lic.IssuingBucket;
            int licHandle;
            int validateInfo = 0;
            try
            {
                err = MySecServer.CheckoutLicense(licName, bucName, out licHandle, pCallback, reqImportance);
                if (err != string.Empty)
                {
                    Trace.WriteLineIf(SLMTraceListener.TraceSwitch.TraceError, "CheckoutLicense ERROR:" + err, ConstantDef.ERRORSTR);
                    return isValidate;
                }

                if (MySecServer.ValidateLicense(licHandle, validateInfo) != 0)
                {
                    Trace.WriteLineIf(SLMTraceListener.TraceSwitch.TraceInfo, "License Validated ", ConstantDef.INFO);
                    isValidate = true;
                }

                MySecServer.ReleaseLicense(licHandle);
            }
            catch (Exception ex)
            {
                Trace.WriteLineIf(SLMTraceListener.TraceSwitch.TraceError, ConstantDef.ERRORSTR+ex.Message, ConstantDef.ERRORSTR);
            }

            Trace.WriteLineIf(SLMTraceListener.TraceSwitch.TraceVerbose, ConstantDef.EXIT, ConstantDef.VERBOSE);
            return isValidate;
        }

       
        public bool IsVM()
        {
            try
            {
                // Any exception from the COM call is reported as not running in a virtual machine.
                if (ICommute.IsInsideVirtualMachine())
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static string GetMaxLicUnitFromReg()
        {
            // 32766 is the fallback when neither the registry nor the environment gives a value.
            int max = 32766;
            string maxunits = max.ToString();
            using (RegistryKey baseKeyRoot = Registry.LocalMachine.OpenSubKey(@"Software\BelneLia\SLM\Configuration"))
            {
                // Lookup order is the registry value under the HKLM configuration key, then the
                // environment variable of the same name, then the fallback; a null or empty string
                // at one step moves on to the next. The value stays text and is not parsed as a
                // number here.
                maxunits = baseKeyRoot != null ? (string)baseKeyRoot.GetValue(strMAXCOMMUTERLICNUM) : null;
                if(string.IsNullOrEmpty(maxunits))
                {
                    maxunits = Environment.GetEnvironmentVariable(strMAXCOMMUTERLICNUM);
                }

                if(string.IsNullOrEmpty(maxunits))
                {
                    maxunits = max.ToString();
                }
            }

            return maxunits;
        }

    }
}
