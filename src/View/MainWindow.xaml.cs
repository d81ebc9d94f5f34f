using System.Windows;

namespace BelneLia.SLM.SLMCommute.View
{
    /// <summary>
    /// The main window; its DataContext, a LicenseTreeViewModel, is set in the XAML.
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }
    }
}
