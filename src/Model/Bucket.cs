/*
 * Names one license bucket and holds lists of its products and licenses; both stay null until
 * assigned, as Commuter.Convert does for Licenses.
 */
using System.Collections.Generic;

namespace BelneLia.SLM.SLMCommute.Model
{
    public class Bucket
    {
        public Bucket() { }
        public Bucket(string bucketName)
        {

            BucketName = bucketName;

        }

        public string BucketName { get; set; }

        public List<Product> Products { get; set; }

        public List<License> Licenses { get; set; }

    }

}
