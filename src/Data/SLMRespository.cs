using BelneLia.SLM.SLMCommute.Model;
using System.Collections.Generic;

namespace BelneLia.SLM.SLMCommute.Data
{
    public class SLMRespository
    {
        public SLMRespository()
        {
        }

        /// <summary>
        /// Each server name must match a case in GetBuckets, or that server's Buckets becomes null.
        /// The result is 2 servers with 2 buckets each.
        /// </summary>
        public static List<Server> GetServers()
        {
            List<Server> servers = new List<Server>();

            Server server = new Server("server1");
            server.Buckets = SLMRespository.GetBuckets("server1");
            servers.Add(server);

            Server server2 = new Server("server2");
            server2.Buckets = SLMRespository.GetBuckets("server2");
            servers.Add(server2);

            return servers;
        }

        public static List<Bucket> GetBuckets(string serverName)
        {
            List<Bucket> buckets = new List<Bucket>();
            // Both servers use the bucket names "Default" and "2". Each call still builds new
            // lists, so the two servers share no Bucket or Product objects.
            switch (serverName)
            {
                // Only server1's buckets get Licenses: "Default" gets 3 and "2" gets 2.
                case "server1":
                    Bucket bucket1 = new Bucket("Default");
                    bucket1.Products = SLMRespository.GetProducts("Default");
                    bucket1.Licenses = SLMRespository.GetLicensesOnBucket("Default");
                    buckets.Add(bucket1);
                    Bucket bucket2 = new Bucket("2");
                    bucket2.Products = SLMRespository.GetProducts("2");
                    buckets.Add(bucket2);
                    bucket2.Licenses = SLMRespository.GetLicensesOnBucket("2");
                    return buckets;
                // server2's buckets get products but no Licenses assignment.
                case "server2":
                    Bucket bucket3 = new Bucket("Default");
                    bucket3.Products = SLMRespository.GetProducts("Default");
                    buckets.Add(bucket3);
                    Bucket bucket4 = new Bucket("2");
                    bucket4.Products = SLMRespository.GetProducts("2");
                    buckets.Add(bucket4);
                    return buckets;
                // An unknown name such as "Server1" or "server3" returns null, so callers must
                // check for null before iterating.
                default:
                    return null;
            }
        }

        public static List<Product> GetProducts(string bucket)
        {
            List<Product> products = new List<Product>();
            // For "Default" there are 3 products, and only Product1 gets its Licenses set (3
            // licences). For "2" there are 2 products and none of them gets Licenses.
            switch (bucket)
            {
                case "Default":
                    Product product = new Product("Product1");
                    product.Licenses = SLMRespository.GetLicenses("Product1");
                    products.Add(product);
                    products.Add(new Product("Product2"));
                    products.Add(new Product("Product3"));
                    return products;
                case "2":
                    products.Add(new Product("Product1"));
                    products.Add(new Product("Product2"));
                    return products;
                default:
                    return null;
            }
        }

        public static List<License> GetLicenses(string product)
        {
            List<License> licenses = new List<License>();
            // Product1 maps to 3 licences and Product2 to 2. Any other product, for example
            // Product3, returns null.
            switch (product)
            {
                case "Product1":
                    licenses.Add(new License("Test_One"));
                    licenses.Add(new License("Test_Two"));
                    licenses.Add(new License("Test_Three"));
                    return licenses;
                case "Product2":
                    licenses.Add(new License("Test_One"));
                    licenses.Add(new License("Test_Two"));
                    return licenses;
                default:
                    return null;
            }
        }

        /// <summary>
        /// The lookup is keyed by bucket name only, so it returns the same licence names whichever
        /// server asks.
        /// </summary>
        public static List<License> GetLicensesOnBucket(string bucket)
        {
            List<License> licenses = new List<License>();

            switch (bucket)
            {
                case "Default":
                    licenses.Add(new License("Test_One"));
                    licenses.Add(new License("Test_Two"));
                    licenses.Add(new License("Test_Three"));
                    return licenses;
                case "2":
                    licenses.Add(new License("Test_One"));
                    licenses.Add(new License("Test_Two"));
                    return licenses;
                default:
                    return null;
            }
        }
    }
}
