namespace BelneLia.SLM.SLMCommute.View
{
    /// <summary>Options of a ProgressDialog.</summary>
    internal class ProgressDialogSettings
    {
        /// <summary>Shows, under the label, the text that ProgressDialog.Report sends.</summary>
        public static readonly ProgressDialogSettings WithSubLabel = new ProgressDialogSettings(true);

        /// <summary>Is the sub label shown.</summary>
        public bool ShowSubLabel { get; private set; }

        /// <summary>Constructor.</summary>
        public ProgressDialogSettings(bool showSubLabel)
        {
            ShowSubLabel = showSubLabel;
        }
    }
}
