/*
 * Names one license server and owns its buckets; the bucket list starts empty rather than null,
 * and Commuter.Convert replaces it with the parsed, sorted buckets.
 */
using BelneLia.SLM.SLMCommute.Log;
using Interop.SLMCommuteLib;
using System.Collections.Generic;

namespace BelneLia.SLM.SLMCommute.Model
{
    public class Server
    {
        public string LicenseVersion;

        public Server()
        {
        }

        public string ServerName
        {
            get;
            set;
        }

        public Server(string serverName)
        {
            ServerName = serverName;
        }

        private List<Bucket> _buckets = new List<Bucket>();
        public List<Bucket> Buckets
        {
            get { return _buckets; }
            set { _buckets = value; }
        }

    }

}
