using System;
using System.Windows.Forms;

namespace BelneLia.SLM.SLMCommute.View
{
    /// <summary>Holds the outcome of a background operation: its result, whether it was cancelled, or the error it raised.</summary>
    internal class ProgressDialogResult
    {
        /// <summary>Session result.</summary>
        public Object Result { get; private set; }
        /// <summary>Was the session cancelled.</summary>
        public Boolean Cancelled { get; private set; }
        /// <summary>Did the session fail</summary>
        public Exception Error { get; private set; }
        /// <summary>Operation failed.</summary>
        public Boolean OperationFailed { get { return Error != null; } }

        /// <summary>Constructor.</summary>
        public ProgressDialogResult(System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            // Cancelled and Error are checked before Result is read, because
            // RunWorkerCompletedEventArgs.Result throws when either is set.
            if (e.Cancelled) { Cancelled = true; return; }
            if (e.Error != null) { Error = e.Error; return; }
            Result = e.Result;
        }
    }
}
