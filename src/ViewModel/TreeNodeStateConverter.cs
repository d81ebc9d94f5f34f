/*
 * Converts a LicenseNodeState into the relative path of the image the tree shows for that state.
 * Binding can only go one way, because ConvertBack throws.
 */
using System;
using System.Windows.Data;

namespace BelneLia.SLM.SLMCommute.ViewModel
{
    public class TreeNodeStateConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            // The bound value must be a boxed LicenseNodeState; any other type makes this cast
            // throw InvalidCastException.
            LicenseNodeState state = (LicenseNodeState)value;
            switch (state)
            {
                case LicenseNodeState.NotCommute:
                    return "Image/checkbox_no.png";
                case LicenseNodeState.NeedToCommute:
                    return "Image/checkbox_yes.png";
                case LicenseNodeState.NeedToCheckin:
                    return "Image/needtoch.ico";
                case LicenseNodeState.IsCommuted:
                    return "Image/iscommut.ico";
                default:
                    // Reached for any enum value not listed above.
                    return "Image/notused.ico";
            }
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.NotImplementedException();
        }
    }
}
