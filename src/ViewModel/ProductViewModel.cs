/*
 * Wraps a Product model and builds one LicenseViewModel per model license, each linked back to
 * this product. Check state flows both ways: setting the product's box pushes a definite value
 * down to every license, and a license change calls VerifyCheckState, which turns the licenses'
 * states into one tri-state value for the product.
 */
using BelneLia.SLM.SLMCommute.Model;
using System.Collections.ObjectModel;

namespace BelneLia.SLM.SLMCommute.ViewModel
{
    public class ProductViewModel : ViewModelBase
    {
        private ObservableCollection<LicenseViewModel> _licenseCollection;
        public ObservableCollection<LicenseViewModel> LicenseCollection
        {
            get { return _licenseCollection; }
            // Replacing the collection does not raise a change notification.
            set
            {
                if (_licenseCollection != value)
                {
                    _licenseCollection = value;
                }
            }
        }

        public Model.Product Product { get; protected set; }

        public string Name
        {
            get
            {
                return Product.ProductName;
            }

            set
            {
                if (this.Product.ProductName != value)
                {
                    Product.ProductName = value;
                }
            }
        }

        private bool? _isChecked = false;
        public bool? IsChecked
        {
            get { return _isChecked; }
            set
            {
                SetIsChecked(value, true, true);
            }
        }

        /// <summary>
        /// Only a definite true or false is pushed down to the licenses; the indeterminate null is
        /// kept on the product alone. Licenses are updated with updateParent false so they do not
        /// call VerifyCheckState in the middle of the loop.
        /// </summary>
        public void SetIsChecked(bool? value, bool updateChildren, bool updateParent)
        {
            if (value == _isChecked)
                return;

            _isChecked = value;

            if (updateChildren && _isChecked.HasValue)
                foreach (LicenseViewModel license in LicenseCollection)
                    license.SetIsChecked(_isChecked, true, false);
                
            RaisePropertyChanged(() => IsChecked);
        }

        /// <summary>
        /// Takes the first license's state and falls back to null at the first one that differs.
        /// For example, true, true gives true; true, false gives null; an empty collection gives
        /// null.
        /// </summary>
        public void VerifyCheckState()
        {
            bool? state = null;
            for (int i = 0; i < LicenseCollection.Count; ++i)
            {
                bool? current = LicenseCollection[i].IsChecked;
                if (i == 0)
                    state = current;
                else if (state != current)
                {
                    state = null;
                    break;
                }
            }
            // updateChildren is false so the computed value does not overwrite the licenses it was
            // computed from.
            SetIsChecked(state, false, true);
        }

        public ProductViewModel(Model.Product product)
        {
            Product = product;

            LicenseCollection = new ObservableCollection<LicenseViewModel>();
            foreach (Model.License license in Product.Licenses)
            {
                // Passing this lets each license report its check changes back to this product.
                LicenseCollection.Add(new LicenseViewModel(license, this));
            }
        }
    }
}
