// Stand-in for Siemens.Automation.Setup.Core.Runtime.Worker.OperationCompletedEventArgs of the maker's library Siemens.Automation.Setup.Core (not served anywhere).
using System;

namespace Siemens.Automation.Setup.Core.Runtime.Worker
{
    /// <summary>
    /// The end of an asynchronous operation: its return value, the exception it ended with, or its cancellation.
    /// </summary>
    public class OperationCompletedEventArgs<T> : EventArgs
    {
        #region private members
        private readonly T m_ReturnValue;
        private readonly Exception m_Error;
        private readonly bool m_Cancelled;
        #endregion

        /// <summary>Creates the event data.</summary>
        /// <param name="returnValue">the operation's result</param>
        /// <param name="error">the exception the operation ended with, null if none</param>
        /// <param name="cancelled">true if the operation was cancelled</param>
        public OperationCompletedEventArgs(T returnValue, Exception error, bool cancelled)
        {
            m_ReturnValue = returnValue;
            m_Error = error;
            m_Cancelled = cancelled;
        }

        /// <summary>The operation's result.</summary>
        public T ReturnValue { get { return m_ReturnValue; } }

        /// <summary>The exception the operation ended with; null if none.</summary>
        public Exception Error { get { return m_Error; } }

        /// <summary>True if the operation was cancelled.</summary>
        public bool Cancelled { get { return m_Cancelled; } }
    }
}
