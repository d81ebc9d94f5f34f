using BelneLia.SLM.SLMCommute.Model;
using System.Collections.ObjectModel;

namespace BelneLia.SLM.SLMCommute.ViewModel
{
    /// <summary>
    /// Tree node for one bucket. Its children are its products and then its licenses, the same
    /// instances that ProductCollection and LicenseCollection hold, so updates through either
    /// reach the nodes on screen. A bucket without products or licenses gives empty collections.
    /// </summary>
    public class BucketViewModel : ViewModelBase
    {
        public Model.Bucket Bucket { get; protected set; }

        public ObservableCollection<ProductViewModel> ProductCollection { get; private set; }

        public ObservableCollection<LicenseViewModel> LicenseCollection { get; private set; }

        public string Name
        {
            get
            {
                return Bucket.BucketName;
            }
        }

        public BucketViewModel(Model.Bucket bucket)
            : base(null, false)
        {
            Bucket = bucket;

            ProductCollection = new ObservableCollection<ProductViewModel>();
            if (Bucket.Products != null)
            {
                foreach (Model.Product product in Bucket.Products)
                {
                    ProductViewModel productViewModel = new ProductViewModel(product);
                    ProductCollection.Add(productViewModel);
                    Children.Add(productViewModel);
                }
            }

            LicenseCollection = new ObservableCollection<LicenseViewModel>();
            if (Bucket.Licenses != null)
            {
                foreach (Model.License license in Bucket.Licenses)
                {
                    LicenseViewModel licenseViewModel = new LicenseViewModel(license);
                    LicenseCollection.Add(licenseViewModel);
                    Children.Add(licenseViewModel);
                }
            }
        }
    }
}
