// Stand-in for Siemens.Automation.Setup.Core.OperationProgressEventArgs of the maker's library Siemens.Automation.Setup.Core (not served anywhere).
using System;

namespace Siemens.Automation.Setup.Core
{
    /// <summary>
    /// Progress of an operation: a message and a percentage; a handler may ask to cancel.
    /// </summary>
    public class OperationProgressEventArgs : EventArgs
    {
        /// <summary>Creates the progress information.</summary>
        public OperationProgressEventArgs(string message, int progress)
        {
            Message = message;
            Progress = progress;
        }

        /// <summary>What is going on (or the remaining time).</summary>
        public string Message { get; set; }

        /// <summary>Progress in percent.</summary>
        public int Progress { get; set; }

        /// <summary>Set by a handler to cancel the operation.</summary>
        public bool Cancel { get; set; }

        public override string ToString()
        {
            return string.Format("{0}% {1}", Progress, Message);
        }
    }
}
