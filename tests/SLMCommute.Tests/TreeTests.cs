/*
 * Builds license trees from the repository's sample servers or from Convert output and checks the
 * view-model layer. It covers the server, bucket, product and license shape and how both update
 * methods mark nodes as commuted and free them again. It also covers the token totals after
 * SelectLicenseCommand, the check state that products and licenses share, and the filtering done
 * by WasLicenseInited. Matching nodes are searched both among a bucket's direct licenses and under
 * its products, because one license name can appear in both places.
 */
using System.Collections.Generic;
using System.Linq;
using BelneLia.SLM.SLMCommute.Data;
using BelneLia.SLM.SLMCommute.Model;
using BelneLia.SLM.SLMCommute.ViewModel;
using Xunit;

namespace BelneLia.SLM.SLMCommute.Tests
{
    public class TreeTests
    {
        /// <summary>
        /// The sample tree, with every license naming its server and bucket as Convert does.
        /// </summary>
        static LicenseTreeViewModel SampleTree()
        {
            // Every license, direct or under a product, gets its server and bucket name, so each
            // node carries the values that the update tests pass in.
            List<Server> servers = SLMRespository.GetServers();
            foreach (Server server in servers)
                foreach (Bucket bucket in server.Buckets)
                    foreach (License license in (bucket.Licenses ?? new List<License>()).Concat(bucket.Products.SelectMany(p => p.Licenses)))
                    {
                        license.IssuingServer = server.ServerName;
                        license.IssuingBucket = bucket.BucketName;
                    }
            return new LicenseTreeViewModel(servers);
        }

        static LicenseViewModel Borrowed(string server, string bucket, string name, string units)
        {
            return new LicenseViewModel(new License(name) { IssuingServer = server, IssuingBucket = bucket, UnitReqd = units });
        }

        static IEnumerable<LicenseViewModel> Nodes(BucketViewModel bucket, string name)
        {
            // Gathers every node with that name in one bucket, both the direct licenses and those
            // under its products.
            return bucket.LicenseCollection.Concat(bucket.ProductCollection.SelectMany(p => p.LicenseCollection)).Where(l => l.Name == name);
        }

        [Fact]
        public void Tree_BuildsServersBucketsProductsAndLicenses()
        {
            LicenseTreeViewModel tree = SampleTree();

            Assert.Equal(new[] { "server1", "server2" }, tree.ServerCollection.Select(s => s.Name));
            BucketViewModel bucket = tree.ServerCollection[0].BucketCollection[0];
            Assert.Equal(new[] { "Default", "2" }, tree.ServerCollection[0].BucketCollection.Select(b => b.Name));
            Assert.Equal(new[] { "Product1", "Product2", "Product3" }, bucket.ProductCollection.Select(p => p.Name));
            Assert.Equal(3, bucket.ProductCollection[0].LicenseCollection.Count);
            Assert.Equal(3, bucket.LicenseCollection.Count);
            // Children holds the products first and then the direct licenses, and they are the
            // same instances as in the two collections.
            Assert.Equal(bucket.ProductCollection.Cast<ViewModelBase>().Concat(bucket.LicenseCollection), bucket.Children);
            Assert.Empty(tree.ServerCollection[1].BucketCollection[0].LicenseCollection);
        }

        [Fact]
        public void UpdateLicenseTree_MarksAndFreesEveryMatchingNode()
        {
            LicenseTreeViewModel tree = SampleTree();
            BucketViewModel bucket = tree.ServerCollection[0].BucketCollection[0];
            // The server is given with a domain suffix while the tree names it server1. The
            // asserts show that the update still matches, and that nodes in bucket 2 stay
            // untouched.
            LicenseViewModel borrowed = Borrowed("server1.corp.example", "Default", "Test_One", "4");

            tree.UpdateLicenseTree(borrowed, false);

            List<LicenseViewModel> nodes = Nodes(bucket, "Test_One").ToList();
            // Test_One appears twice in the Default bucket, so both nodes must be marked.
            Assert.Equal(2, nodes.Count);
            Assert.All(nodes, n => Assert.True(n.IsCommuted && n.IsChecked == true && !n.IsAvailable && n.Unit == "4"));
            Assert.All(Nodes(tree.ServerCollection[0].BucketCollection[1], "Test_One"), n => Assert.False(n.IsCommuted));

            // Passing true frees the nodes again: they become available and unchecked, and Unit
            // returns to 1.
            tree.UpdateLicenseTree(borrowed, true);

            Assert.All(nodes, n => Assert.True(!n.IsCommuted && n.IsChecked == false && n.IsAvailable && n.Unit == "1"));
        }

        [Fact]
        public void UpdateLicenseTreeOnBuckets_MarksAndFreesNodesOfOneServer()
        {
            ServerViewModel server = SampleTree().ServerCollection[0];
            LicenseViewModel borrowed = Borrowed("server1", "2", "Test_Two", "3");

            server.UpdateLicenseTreeOnBuckets(borrowed, false);

            LicenseViewModel node = Nodes(server.BucketCollection[1], "Test_Two").Single();
            Assert.True(node.IsCommuted && node.IsChecked == true && !node.IsAvailable && node.Unit == "3");
            Assert.All(Nodes(server.BucketCollection[0], "Test_Two"), n => Assert.False(n.IsCommuted));

            server.UpdateLicenseTreeOnBuckets(borrowed, true);

            Assert.True(!node.IsCommuted && node.IsChecked == false && node.IsAvailable);
        }

        [Fact]
        public void SelectLicense_TotalsTokensAndFlagsCrossBucketOnlyForSeveralBuckets()
        {
            // Three licenses with token values 2, 3 and 5: A and B are in default, C is in other.
            List<Server> servers = Commuter.Convert("srv|SLM_A|default|0|0|117440512|2,srv|SLM_B|default|0|0|1|3,srv|SLM_C|other|0|0|1|5");
            // As AddProductToBucket leaves them when config.xml names none of these licences.
            servers[0].Buckets.ForEach(b => b.Products = new List<Product>());
            LicenseTreeViewModel tree = new LicenseTreeViewModel(servers);
            tree.AppInitializer();
            List<LicenseViewModel> defaults = tree.ServerCollection[0].BucketCollection[0].LicenseCollection.ToList();
            defaults.ForEach(l => l.IsChecked = true);

            tree.SelectLicenseCommand.Execute(null);

            // With A and B checked, the total is 2+3=5, with a minimum of 3 and a maximum of 5.
            // Within a single bucket, adjusting and commuting by token are both allowed.
            Assert.Equal(new[] { 5, 3, 5 }, new[] { tree.TokenToCommute, tree.MinTokenToCommute, tree.MaxTokenToCommute });
            Assert.Equal(30, tree.MaxCommuterDay);
            Assert.True(tree.CanAdjustToken() && tree.CanCommuteByToken && !tree.IsCrossBucket);

            tree.ServerCollection[0].BucketCollection[1].LicenseCollection[0].IsChecked = true;
            tree.SelectLicenseCommand.Execute(null);

            // Adding C from a second bucket raises the maximum to 2+3+5=10. It also sets
            // IsCrossBucket and turns off both token adjustment and commuting by token.
            Assert.Equal(10, tree.MaxTokenToCommute);
            Assert.True(!tree.CanAdjustToken() && !tree.CanCommuteByToken && tree.IsCrossBucket);
        }

        [Fact]
        public void CheckState_ProductAndLicensesFollowEachOther()
        {
            ProductViewModel product = SampleTree().ServerCollection[0].BucketCollection[0].ProductCollection[0];

            product.IsChecked = true;
            // Checking a product checks every license node under it and marks each License as
            // selected.
            Assert.All(product.LicenseCollection, l => Assert.True(l.IsChecked == true && l.License.IsSelected == true));

            product.LicenseCollection[0].IsChecked = false;
            // Unchecking one license leaves the product indeterminate, shown as null.
            Assert.Null(product.IsChecked);
        }

        [Fact]
        public void CheckState_LicenseStaysSelectedUntilAllItsNodesAreUnchecked()
        {
            // Two nodes share one License. IsSelected stays true while any node is checked and
            // clears only when the last one is unchecked.
            License license = new License("SLM_Shared");
            LicenseViewModel first = new LicenseViewModel(license);
            LicenseViewModel second = new LicenseViewModel(license);

            first.IsChecked = true;
            second.IsChecked = true;
            first.IsChecked = false;
            Assert.True(license.IsSelected);

            second.IsChecked = false;
            Assert.False(license.IsSelected);
        }

        [Fact]
        public void WasLicenseInited_TrueForSuccessFalseAndRemovedForFailure()
        {
            LicenseTreeViewModel tree = new LicenseTreeViewModel(new List<Server>());
            List<InitLicenseInfo> inited = new List<InitLicenseInfo>
            {
                new InitLicenseInfo { LicName = "SLM_A", Bucket = "default", Status = "Success" },
                new InitLicenseInfo { LicName = "SLM_B", Bucket = "default", Status = "Failed" },
            };

            // The bucket comparison ignores case, so DEFAULT finds default. A failed entry returns
            // false and is also removed from the list passed in.
            Assert.True(tree.WasLicenseInited("SLM_A", "DEFAULT", inited));
            Assert.False(tree.WasLicenseInited("SLM_B", "default", inited));
            Assert.Equal(new[] { "SLM_A" }, inited.Select(i => i.LicName));
        }
    }
}
