/*
 * Groups one licence's names, server, product, dates, units, token value and version; as a struct,
 * it is copied on assignment.
 */
using System;

namespace BelneLia.SLM.SLMCommute.Model
{
    public struct LicStruct {
        public string licensename;	
        public string bucketname;	
        public string servername;	
        public string productname;
        public DateTime birthdate;	
        public DateTime expirydate;	
        public string units;	
        public int tokenValue;	
        public int licenseVersion;  
    };
}
