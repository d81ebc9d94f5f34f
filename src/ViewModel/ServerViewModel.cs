/*
 * Represents a server node in a lazily loaded tree. The string constructor creates a placeholder
 * server holding a dummy bucket and the shared DummyChild. Expanding the node calls LoadChildren,
 * which asks a new Commuter for the server's licenses, replaces Server with the first result,
 * builds bucket view models, and then marks every already-commuted license as commuted.
 * UpdateLicenseTreeOnBuckets finds matching license nodes under buckets and their products and
 * switches them between the commuted and available states.
 */
using BelneLia.SLM.SLMCommute.Log;
using BelneLia.SLM.SLMCommute.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace BelneLia.SLM.SLMCommute.ViewModel
{
    public class ServerViewModel : ViewModelBase
    {
        /// <summary>
        /// A new Commuter is created on each LoadChildren call.
        /// </summary>
        private Commuter _commuter;

        /// <summary>
        /// Initialized here so the string constructor can add the dummy bucket at once; the model
        /// constructor replaces it with a fresh collection.
        /// </summary>
        private ObservableCollection<BucketViewModel> _bucketCollection = new ObservableCollection<BucketViewModel>();
        public ObservableCollection<BucketViewModel> BucketCollection
        {
            get
            {
                return _bucketCollection;
            }
            set
            {
                if (_bucketCollection != value)
                {
                    _bucketCollection = value;
                }
            }
        }

        public Model.Server Server { get; set; }
        
        public string Name
        {
            get
            {
                return this.Server.ServerName;
            }

            set
            {
                if (this.Server.ServerName != value)
                {
                    this.Server.ServerName = value;
                }
            }
        }

        /// <summary>
        /// Placeholder bucket that stays in BucketCollection until a load returns servers, when it
        /// is removed.
        /// </summary>
        private BucketViewModel dummyBucket = new BucketViewModel(new Model.Bucket("default"));

        /// <summary>
        /// Uses the parameterless base constructor, so Children stays null and this node never
        /// lazy-loads; its buckets come straight from the model.
        /// </summary>
        public ServerViewModel(Model.Server server)
        {
            Server = server;

            BucketCollection = new ObservableCollection<BucketViewModel>();
            foreach (Model.Bucket bucket in Server.Buckets)
            {
                BucketCollection.Add(new BucketViewModel(bucket));
            }
        }

        /// <summary>
        /// Passes lazyLoadChildren true, so the base adds DummyChild and the first expansion
        /// triggers LoadChildren.
        /// </summary>
        public ServerViewModel(string server)
            : base(null, true)
        {
            this.Server = new Model.Server(server);

            BucketCollection.Add(dummyBucket);
        }

        protected override void LoadChildren()
        {
            try
            {
                Trace.WriteLineIf(SLMTraceListener.TraceSwitch.TraceVerbose, "ENTER", "VERBOSE");
                // A wait cursor is shown during the server query; the finally block resets it on
                // every path.
                Mouse.OverrideCursor = Cursors.Wait;

                _commuter = new Commuter();
                string errorMsg = "";
                Trace.WriteLineIf(SLMTraceListener.TraceSwitch.TraceInfo, "Before GetCommuterLicensesOnServer", "INFO");
                List<Server> servers = _commuter.GetCommuterLicensesOnServer(Name, out errorMsg);
                Trace.WriteLineIf(SLMTraceListener.TraceSwitch.TraceInfo, "After GetCommuterLicensesOnServer", "INFO");
                
                // When the query fails or the server returns nothing, the dummy bucket stays, the
                // error is shown and the node collapses with DummyChild back, so the next expand
                // queries the server again.
                if (servers == null || servers.Count() == 0)
                {
                    if (!string.IsNullOrEmpty(errorMsg))
                        MessageBox.Show(errorMsg, "SLM Commute", MessageBoxButton.OK, MessageBoxImage.Warning);
                    IsExpanded = false;
                    Children.Add(DummyChild);
                    return;
                }
                // Only the first returned server is used, and it replaces the placeholder model.
                this.Server = servers[0];
                BucketCollection.Remove(dummyBucket);
                
                foreach (Bucket bucket in Server.Buckets)
                {
                    XmlHelper.AddProductToBucket(Name, bucket);
                    BucketCollection.Add(new BucketViewModel(bucket));
                    // The tree's Children get a separate BucketViewModel from the one in
                    // BucketCollection, though both wrap the same bucket model;
                    // UpdateLicenseTreeOnBuckets searches only BucketCollection.
                    this.Children.Add(new BucketViewModel(bucket));
                }
                
                // update uncommuted license tree based on issued list.
                foreach (Model.License license 
                    in _commuter.GetCommutedLicenses().SelectMany(data => data.Buckets.SelectMany(b => b.Licenses)))
                {
                    // The issuing server is normalized with DnsHelper.GetHostName before the
                    // license is matched against the tree.
                    license.IssuingServer = DnsHelper.GetHostName(license.IssuingServer);
                    LicenseViewModel lv = new LicenseViewModel(license);
                    // false selects the commuted branch, so matching nodes are marked commuted,
                    // checked and unavailable.
                    UpdateLicenseTreeOnBuckets(lv, false);
                }
            }
            catch (Exception ex)
            {
                // Exceptions are traced and not rethrown, so the node keeps whatever it loaded
                // before the failure.
                Trace.WriteLineIf(SLMTraceListener.TraceSwitch.TraceError, "error=" + ex.Message, "ERROR");
            }
            finally
            {
                Mouse.OverrideCursor = null;
                Trace.WriteLineIf(SLMTraceListener.TraceSwitch.TraceVerbose, "EXIT", "VERBOSE");
            }
        }

        /// <summary>
        /// A node matches when DnsHelper.GetServerMachineName gives the same result for both server
        /// names and the bucket and license names are equal. Both licenses directly under buckets
        /// and licenses under those buckets' products are searched.
        /// </summary>
        public void UpdateLicenseTreeOnBuckets(LicenseViewModel lv, bool available)
        {
            // find all the license nodes matching the given license, both directly under buckets and under products
            var bucketLicenses = BucketCollection.SelectMany(l => l.LicenseCollection)
                  .Where(lc => DnsHelper.GetServerMachineName(lc.ServerName) == DnsHelper.GetServerMachineName(lv.ServerName) 
                  && lc.BucketName == lv.BucketName
                  && lc.Name == lv.Name);

            var productLics = BucketCollection.SelectMany(p => p.ProductCollection)
                  .SelectMany(l => l.LicenseCollection)
                  .Where(lc => DnsHelper.GetServerMachineName(lc.ServerName) == DnsHelper.GetServerMachineName(lv.ServerName)
                  && lc.BucketName == lv.BucketName
                  && lc.Name == lv.Name);
            
            List<LicenseViewModel> matchingLicenses = new List<LicenseViewModel>();
            matchingLicenses.AddRange(bucketLicenses);
            matchingLicenses.AddRange(productLics);

            foreach (LicenseViewModel lnode in matchingLicenses)
            {
                if (available)
                {
                    // SetToUncommuted does not update the state icon; setting IsChecked afterwards
                    // adjusts the model's CheckedCount and notifies the parent product.
                    lnode.SetToUncommuted();
                    lnode.IsChecked = false;
                    lnode.IsAvailable = true;
                }
                else
                {
                    // Copies the unit count from the supplied license so each matching node shows
                    // the amount that was commuted.
                    lnode.Unit = lv.Unit;
                    lnode.SetToCommuted();
                    lnode.IsChecked = true;
                    lnode.IsAvailable = false;
                }
            }
        }
    }
}
