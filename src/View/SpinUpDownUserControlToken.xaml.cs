using System.Windows;
using System.Windows.Controls;
using BelneLia.SLM.SLMCommute.ViewModel;

namespace BelneLia.SLM.SLMCommute.View
{
    /// <summary>
    /// Spin control for the number of tokens to commute. Every change, typed or stepped, ends in
    /// PerformAdjustTokenCommand, which keeps the value between the minimum and the maximum.
    /// </summary>
    public partial class SpinUpDownUserControlToken : UserControl
    {
        public SpinUpDownUserControlToken()
        {
            InitializeComponent();
        }

        private void UpButton_Click(object sender, RoutedEventArgs e)
        {
            AdjustToken(1);
        }

        private void DownButton_Click(object sender, RoutedEventArgs e)
        {
            AdjustToken(-1);
        }

        /// <summary>
        /// The typed value is written to the view model first, so the command adjusts that value.
        /// </summary>
        private void TokenBox_LostFocus(object sender, RoutedEventArgs e)
        {
            TokenBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            AdjustToken(0);
        }

        private void AdjustToken(int step)
        {
            LicenseTreeViewModel model = this.DataContext as LicenseTreeViewModel;
            if (model != null)
            {
                model.TokenToCommute += step;
                if (model.PerformAdjustTokenCommand.CanExecute(null))
                    model.PerformAdjustTokenCommand.Execute(null);
            }
        }
    }
}
