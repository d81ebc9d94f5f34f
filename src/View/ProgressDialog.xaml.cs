using System;
using System.ComponentModel;
using System.Windows;

namespace BelneLia.SLM.SLMCommute.View
{
    /// <summary>
    /// Modal dialog that runs an operation on a BackgroundWorker, shows a label and an
    /// indeterminate progress bar while it runs, and closes itself when the work ends.
    /// </summary>
    internal partial class ProgressDialog : Window
    {
        private readonly BackgroundWorker _worker = new BackgroundWorker();
        private ProgressDialogResult _result;

        private ProgressDialog(Window owner, string label, Action<BackgroundWorker, DoWorkEventArgs> operation, ProgressDialogSettings settings)
        {
            InitializeComponent();
            Owner = owner;
            Label.Text = label;
            if (settings != null && settings.ShowSubLabel)
                SubLabel.Visibility = Visibility.Visible;

            _worker.WorkerReportsProgress = true;
            _worker.DoWork += (s, e) => operation(_worker, e);
            _worker.ProgressChanged += (s, e) => SubLabel.Text = e.UserState as string;
            _worker.RunWorkerCompleted += (s, e) =>
            {
                _result = new ProgressDialogResult(e);
                Close();
            };
        }

        /// <summary>Runs the operation while the dialog is shown, and returns how it ended.</summary>
        internal static ProgressDialogResult Execute(Window owner, string label, Action<BackgroundWorker, DoWorkEventArgs> operation, ProgressDialogSettings settings = null)
        {
            ProgressDialog dialog = new ProgressDialog(owner, label, operation, settings);
            dialog.ShowDialog();
            return dialog._result;
        }

        /// <summary>Sends a text to the sub label from inside the operation.</summary>
        internal static void Report(BackgroundWorker worker, string format, params object[] args)
        {
            worker.ReportProgress(0, string.Format(format, args));
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            _worker.RunWorkerAsync();
        }

        /// <summary>The dialog stays open until the operation has ended.</summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            e.Cancel = _worker.IsBusy;
        }
    }
}
