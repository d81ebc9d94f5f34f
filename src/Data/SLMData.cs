/*
 * Creates a COM SecServer object, reaches its ICSSCommute interface, and runs one fixed sequence
 * of calls: list queries, a commute of one licence entry, then an uncommute of that same entry.
 * The server name passed in is used only for the two per-server queries. Any exception from the
 * COM calls is caught and its message is written to the console.
 */
using BelneLia.SLM.SLMCommute.Model;
using Interop.SLMCommuteLib;
using System;
using System.Collections.Generic;

namespace BelneLia.SLM.SLMCommute.Data
{
    public class SLMData
    {
        List<Server> servers;

        public SLMData()
        {
        }

        public void GetLicensesOnServer(string serverName)
        {
            SecServer secserver = new SecServer();
            try
            {
                // These casts query the COM object for each interface. If it does not implement
                // one, the cast throws InvalidCastException, which the catch below reports.
                var slmUtility = (ISLMUtility)secserver;
                var cssCommute = (ICSSCommute)secserver;
                cssCommute.GetCommutedLicenseList();
                cssCommute.GetServerLicenseList(serverName);

                // GetConfiguredServerList returns a second string through its out parameter.
                cssCommute.GetConfiguredServerList(out string forceServer);
                cssCommute.GetCommutedLicenseList();

                cssCommute.GetCommuterLicensesOnServer(serverName, out string licenses);

                // A licence entry is "server|licence|bucket|0|0|count", and several entries are
                // separated by commas.
                licenses = "dev-server.example|SLM_ACM_MODEL_EXPORT|default|0|0|1";
                // The third argument fills the days parameter of CommuteLicenses, here 1.
                cssCommute.CommuteLicenses("dev-server.example", licenses, 1);

                cssCommute.GetCommutedLicenses();

                // The licence commuted above is returned.
                cssCommute.UnCommuteLicenses("dev-server.example", licenses);

                cssCommute.GetCommutedLicenses();
            }
            catch (Exception e)
            {
                Console.WriteLine("Error {0}", e.Message);
            }
            finally
            {
                // This only drops the local reference; the COM object is released when the runtime
                // collects its wrapper.
                secserver = null;
            }
        }
    }
}
