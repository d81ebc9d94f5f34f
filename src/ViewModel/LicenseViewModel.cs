/*
 * Presents one license from the model as a bindable tree node: most properties read and write
 * straight through to the wrapped License, raising change notifications only when a value differs.
 * The check box state is kept in a nullable flag, mirrored into the model's CheckedCount and
 * IsSelected, and reported to the owning ProductViewModel so the product's tri-state box can be
 * recomputed. UpdateNodeState, SetToCommuted and SetToUncommuted turn the commuted and checked
 * flags into the LicenseNodeState shown by the tree. An IDataErrorInfo indexer validates the Name,
 * BucketName and Unit fields for input forms.
 */
using BelneLia.SLM.SLMCommute.Model;
using System;
using System.ComponentModel;
using System.Text.RegularExpressions;

namespace BelneLia.SLM.SLMCommute.ViewModel
{
    public class LicenseViewModel : ViewModelBase, IDataErrorInfo
    {
        /// <summary>
        /// Set only by the two-argument constructor; when null, check changes are not reported to
        /// any product.
        /// </summary>
        public ProductViewModel _parentProduct;

        /// <summary>
        /// The model object that almost every property reads and writes, so edits here change the
        /// License itself.
        /// </summary>
        public Model.License License { get; protected set; }
        
        /// <summary>
        /// Written by UpdateNodeState, SetToCommuted and the State setter; it is not derived from
        /// the model on read.
        /// </summary>
        private LicenseNodeState _state;

        private bool needToReturn = false;
        
        private bool needToRecommute = false;

        private bool canCommutebyToken = false;

        private bool? _isChecked = false;

        public LicenseViewModel(Model.License license)
        {
            License = license;
            // Because _isChecked already starts as false, this assignment returns early in
            // SetIsChecked and leaves the model's CheckedCount unchanged.
            IsChecked = false;
        }

        public LicenseViewModel(Model.License license, ProductViewModel p)
        {
            License = license;
            IsChecked = false;
            _parentProduct = p;
        }

        public string ServerName
        {
            get
            {
                return License.IssuingServer;
            }

            set
            {
                if (License.IssuingServer != value)
                {
                    License.IssuingServer = value;

                    RaisePropertyChanged(() => ServerName);
                }
            }
        }

        public string BucketName
        {
            get
            {
                return License.IssuingBucket;
            }

            set
            {
                if (License.IssuingBucket != value)
                {
                    License.IssuingBucket = value;

                    RaisePropertyChanged(() => BucketName);
                }
            }
        }

        public string ProductName
        {
            get
            {
                return License.IssuingProduct;
            }

            set
            {
                if (License.IssuingProduct != value)
                {
                    License.IssuingProduct = value;

                    RaisePropertyChanged(() => ProductName);
                }
            }
        }

        public DateTime StartDate
        {
            get
            {
                return License.BirthDate;
            }

            set
            {
                if (License.BirthDate != value)
                {
                    License.BirthDate = value;

                    RaisePropertyChanged(() => StartDate);
                }
            }
        }

        public DateTime EndDate
        {
            get
            {
                return License.ExpiryDate;
            }

            set
            {
                if (License.ExpiryDate != value)
                {
                    License.ExpiryDate = value;

                    RaisePropertyChanged(() => EndDate);
                }
            }
        }

        public string Name
        {
            get
            {
                return License.LicenseName;
            }

            set
            {
                if (License.LicenseName != value)
                {
                    License.LicenseName = value;

                    RaisePropertyChanged(() => Name);
                }
            }
        }

        public string Unit
        {
            get
            {
                return License.UnitReqd;
            }
            set
            {
                {
                    // The model is written only when the text differs, and the change notification
                    // is raised in either case.
                    if (License.UnitReqd != value)
                    {
                        License.UnitReqd = value;
                        RaisePropertyChanged(() => Unit);
                    }
                    RaisePropertyChanged(() => Unit);
                }
            }
        }

        public int TokenValue
        {
            get
            {
                return License.TokenValue;
            }

            set
            {
                if (License.TokenValue != value)
                {
                    License.TokenValue = value;

                    RaisePropertyChanged(() => TokenValue);
                }
            }
        }

        /// <summary>
        /// Builds the state from two inputs: not commuted and checked gives NeedToCommute, not
        /// commuted and unchecked gives NotCommute, commuted and checked gives NeedToCheckin,
        /// commuted and unchecked gives IsCommuted. Only an IsChecked of exactly true counts as
        /// checked, so the indeterminate null is treated like false.
        /// </summary>
        public void UpdateNodeState()
        {
            if (!License.IsCommuted)
            {
                if (IsChecked == true)
                {
                    _state = LicenseNodeState.NeedToCommute;
                }
                else
                {
                    _state = LicenseNodeState.NotCommute;
                }
            }
            else
            {
                if (IsChecked == true)
                {
                    // need to return
                    _state = LicenseNodeState.NeedToCheckin;
                }
                else
                {
                    // commuted already.
                    _state = LicenseNodeState.IsCommuted;
                }
            }

            RaisePropertyChanged(() => State);
        }

        /// <summary>
        /// Sets the state field directly without raising State, marks the model commuted and makes
        /// the node unavailable. IsAvailable is raised again after the setter, so listeners are
        /// notified even when it was already false.
        /// </summary>
        public void SetToCommuted()
        {
            _state = LicenseNodeState.IsCommuted;
            License.IsCommuted = true;
            IsAvailable = false;

            RaisePropertyChanged(() => IsAvailable);
        }

        /// <summary>
        /// Clears the commuted and selected flags on the model and makes the node available again,
        /// but leaves _state as it was; callers refresh it with UpdateNodeState.
        /// </summary>
        public void SetToUncommuted()
        {
            License.IsCommuted = false;
            License.IsSelected = false;
            IsAvailable = true;

            RaisePropertyChanged(() => IsAvailable);
        }

        public LicenseNodeState State
        {
            get
            {
                return _state;
            }
            set
            {
                // Unlike most setters here, this one raises the notification even when the value
                // is unchanged.
                _state = value;
                RaisePropertyChanged(() => State);
            }
        }

        public bool? IsChecked
        {
            get
            {
                return _isChecked;
            }
            set
            {
                SetIsChecked(value, true, true);
            }

        }

        /// <summary>
        /// A value equal to the current one does nothing, which also stops the loop between a
        /// license and its product. Each change to true adds one to the model's CheckedCount, and
        /// each change to anything else subtracts one. IsSelected is set on every change to true,
        /// but cleared only when the count reaches zero. For example, if two view models wrap the
        /// same License and both are checked, the count is 2; unchecking one gives 1 and IsSelected
        /// stays true, and unchecking the other gives 0 and IsSelected becomes false. The
        /// updateChildren argument is not read.
        /// </summary>
        public void SetIsChecked(bool? value, bool updateChildren, bool updateParent)
        {
            if (value == _isChecked)
                return;

            _isChecked = value;

            if (_isChecked == true)
            {
                License.CheckedCount += 1;
                License.IsSelected = value;
            }
            else
            {
                License.CheckedCount -= 1;
                if (License.CheckedCount == 0)
                {
                    License.IsSelected = value;
                }
            }

            // Lets the product recompute its own tri-state box from all of its licenses.
            // ProductViewModel passes false here when it pushes a value down, so that loop does
            // not call back into the product.
            if (updateParent && _parentProduct != null)
                _parentProduct.VerifyCheckState();

            RaisePropertyChanged(() => IsChecked);
        }

        public void VerifyCheckState()
        {
            // Forces the indeterminate value and still notifies the parent product.
            SetIsChecked(null, false, true);
        }

        public bool IsAvailable
        {
            get
            {
                return License.IsAvailable;
            }
            set
            {
                if (License.IsAvailable != value)
                {
                    License.IsAvailable = value;

                    RaisePropertyChanged(() => IsAvailable);
                }
            }
        }

        public bool IsCommuted
        {
            get
            {
                return License.IsCommuted;
            }
            set
            {
                if (License.IsCommuted != value)
                {
                    License.IsCommuted = value;

                    RaisePropertyChanged(() => IsCommuted);
                }
            }
        }

        public Boolean NeedToReturn
        {
            get
            {
                return this.needToReturn;
            }
 
            // Stores the flag with no check against the current value and always raises the
            // change; the same holds for NeedToRecommute and CanCommutebyToken.
            set
            {
                this.needToReturn = value;
                RaisePropertyChanged(() => NeedToReturn);
            }
        }

        public Boolean NeedToRecommute
        {
            get
            {
                return this.needToRecommute;
            }

            set
            {
                this.needToRecommute = value;
                RaisePropertyChanged(() => NeedToRecommute);
            }
        }

        public Boolean CanCommutebyToken
        {
            get
            {
                return this.canCommutebyToken;
            }

            set
            {
                this.canCommutebyToken = value;
                RaisePropertyChanged(() => CanCommutebyToken);
            }
        }

        #region Validate inputs
        public string Error
        {
            get { throw new NotImplementedException(); }
        }

        /// <summary>
        /// WPF data-binding validation calls this for each bound property; a null or empty string
        /// means the value is valid. Only Name, BucketName and Unit are known, and any other
        /// property name throws ApplicationException.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                string result = null;
                switch (columnName)
                {
                    case "Name":
                        result = ValidateName();
                        break;
                    case "BucketName":
                        result = ValidateBucketName();
                        break;
                    case "Unit":
                        result = ValidateUnit();
                        break;
                    default:
                        throw new ApplicationException("Unknown Property being validated on License.");
                }
                return result;
            }
        }

        /// <summary>
        /// An empty name gets the "needs to be entered" message. Names shorter than five characters
        /// are rejected, so "abcd" fails and "abcde" passes.
        /// </summary>
        private string ValidateName()
        {
            if (String.IsNullOrEmpty(Name))
            {
                return ("License Name needs to be entered.");
            }
            else if (Name.Length < 5)
            {
                return "License Name should have more than 5 letters.";
            }
            return String.Empty;
        }

        private string ValidateBucketName()
        {
            if (String.IsNullOrEmpty(BucketName))
            {
                return ("Bucket Name needs to be entered.");
            }

            return String.Empty;
        }

        private string ValidateUnit()
        {
            // Accepts an optional minus sign followed by digits only, so "12" and "-3" match while
            // "12a" and "1.5" do not.
            Regex validRegex = new Regex(@"^-?\d+$");
            if (!validRegex.IsMatch(Unit.ToString()))
            {
                return "The number of licenses should be integers.";
            }

            int result;

            // Text that passed the regex but does not fit in an int, such as "99999999999", makes
            // TryParse fail and falls through to the range message.
            if (int.TryParse(Unit, out result))
            {
                // Catches negative and zero counts that passed the regex; for example "-3" parses
                // to -3 and is rejected here.
                if (result <= 0)
                {
                    return "The number of licenses should be greater than 0.";
                }

                // When the model supplies an upper limit as text, that limit is parsed and
                // compared; with MaxUnitAllowed "10", a Unit of "12" is rejected and "10" is
                // accepted.
                if (License.MaxUnitAllowed != null)
                {
                    if (result > int.Parse(License.MaxUnitAllowed))
                    {
                        return "The number of licenses should not be greater than "
                            + License.MaxUnitAllowed;
                    }
                }
            }
            else
            {
                return ("The number of license should be between 1 and 32766");
            }

            return String.Empty;
        }
        #endregion
    }
}
