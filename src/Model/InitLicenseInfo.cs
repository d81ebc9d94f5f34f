/*
 * Holds one licence's name, bucket and status as three strings.
 */
namespace BelneLia.SLM.SLMCommute.Model
{
    public struct InitLicenseInfo
    {
        public string LicName;
        public string Bucket;
        public string Status;
    };
}
