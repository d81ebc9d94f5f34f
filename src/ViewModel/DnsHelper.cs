using BelneLia.SLM.SLMCommute.Log;
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;

namespace BelneLia.SLM.SLMCommute.ViewModel
{
    /// <summary>
    /// This helper class get the IPAddress/Hostname
    /// </summary>
    public static class DnsHelper
    {
        /// <summary>
        /// This method take in the IP Address and return HostName of the address.
        /// </summary>
        /// <param name="ip">IP Address</param>
        /// <returns>Hostname</returns>
        public static string GetHostName(string ip)
        {
            string hostName = "";

            try
            {
                IPHostEntry ipHostEntry = System.Net.Dns.GetHostByAddress(ip);
                if (ipHostEntry != null)
                {
                    hostName = ipHostEntry.HostName.ToString();
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLineIf(SLMTraceListener.TraceSwitch.TraceError, "ERROR" + ex.Message, "ERROR");
                // On a failed reverse lookup the address itself is returned, so callers still get
                // displayable text.
                return ip;
            }

            // Stays empty if the lookup produced no entry.
            return hostName;
        }

        /// <summary>
        /// This method take in the Hostname and return IP Address of the Hostname.
        /// </summary>
        /// <param name="hostname">Hostname</param>
        /// <returns>IP Address</returns>
        public static string GetIPAddress(string hostname)
        {
            // Text that already parses as an address is returned unchanged, with no lookup.
            if (IsValidIPAddress(hostname))
            {
                return hostname;
            }

            string ipAddr = "";
            try
            {
                IPHostEntry ipHostEntry = System.Net.Dns.GetHostEntry(hostname);

                // A single address is returned whatever its family. With several, only the first
                // IPv4 address in a private range is returned; if none qualifies, or the list is
                // empty, the result is an empty string.
                if (ipHostEntry.AddressList.Length == 1)
                {
                    ipAddr = ipHostEntry.AddressList[0].ToString();
                }
                else
                {
                    foreach (IPAddress tempIP in ipHostEntry.AddressList)
                    {
                        if (tempIP.AddressFamily == AddressFamily.InterNetwork &&
                            IsLocal(tempIP))
                        {
                            return tempIP.ToString();
                        }
                    }
                }
                return ipAddr;
            }
            catch (Exception ex)
            {
                Trace.WriteLineIf(SLMTraceListener.TraceSwitch.TraceError, hostname + " ERROR: " + ex.Message, "ERROR");
                // Failure yields an empty string, whereas GetHostName hands back its input.
                return string.Empty;
            }
        }

        /// <summary>
        /// This method take in either Hostname or IP Address. If it is IP Address, it will attempts to
        /// convert to Hostname. It then extract out the Service Machine from the Hostname.
        /// </summary>
        /// <param name="hostname">IP address or Hostname</param>
        /// <returns>Machine name in Hostname</returns>
        public static string GetServerMachineName(string hostname)
        {
            IPAddress ip = null;

            //Split the string if this is a fullname. Take the 1st
            string servername = "";
            try
            {
                if (IPAddress.TryParse(hostname, out ip))
                {
                    hostname = GetHostName(hostname);
                }
                // Keeps the part before the first dot, e.g. "server01.corp.example" gives
                // "server01". An address that found no name is kept whole.
                servername = IPAddress.TryParse(hostname, out ip) ? hostname : hostname.Split('.')[0];
            }
            catch (Exception ex)
            {
                Trace.WriteLineIf(SLMTraceListener.TraceSwitch.TraceError, "ERROR" + ex.Message, "ERROR");
                // A null input throws inside the try and is returned as null.
                return hostname;
            }
            return servername;
        }

        /// <summary>
        /// This method is used to check for Local IP Address
        /// </summary>
        /// <param name="address">IP Address</param>
        /// <returns>True - IP is LocalIP Address, False - not LocalIP Address</returns>
        public static bool IsLocal(IPAddress address)
        {
            // Rejected before GetAddressBytes is reached.
            if (address == null)
            {
                throw new ArgumentNullException("address");
            }

            // 10.0.0.0    - 10.255.255.255  (10/8 prefix)
            // 172.16.0.0  - 172.31.255.255  (172.16/12 prefix)
            // 192.168.0.0 - 192.168.255.255 (192.168/16 prefix)

            Byte[] ip = address.GetAddressBytes();

            return ip[0] == 10 ||
                   (ip[0] == 192 && ip[1] == 168) ||
                   (ip[0] == 172 && (ip[1] >= 16 && ip[1] <= 31));
        }

        /// <summary>
        /// This method is used to check for Terminal Session
        /// </summary>
        /// <returns>True - Terminal Session, False - Not Terminal Session</returns>
        public static bool IsTerminalServerSession()
        {
            // Read on every call, so it follows the session the process runs in.
            return SystemInformation.TerminalServerSession;
        }

        /// <summary>
        /// This method is used to check for Valid IP Address
        /// </summary>
        /// <param name="myIpaddress">IP Address</param>
        /// <returns>True - Is valid IP Address, False- Not valid IP Address</returns>
        public static bool IsValidIPAddress(string myIpaddress)
        {
            IPAddress ip = null;
            return IPAddress.TryParse(myIpaddress, out ip);
        }
    }
}
