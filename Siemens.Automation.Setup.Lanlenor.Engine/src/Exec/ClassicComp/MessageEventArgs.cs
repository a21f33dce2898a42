using System;

namespace Siemens.Automation.Setup.Lanlenor.Engine.Exec.ClassicComp
{
    /// <summary>
    /// A message of the classic component management about a relation of a plus package (PP)
    /// and a global component (GC).
    /// </summary>
    public class MessageEventArgs : EventArgs
    {
        #region private members
        private readonly bool m_IsError;
        private readonly string m_Details;
        private readonly string m_SPFCodePP;
        private readonly string m_SPFCodeGC;
        private readonly ProcessingState m_ExecutionState;
        #endregion

        /// <summary>Creates the message.</summary>
        public MessageEventArgs(ProcessingState executionState, bool isError, string details, string spfCodePP, string spfCodeGC)
        {
            // All fields are readonly and are set only here, so a message cannot change after it
            // is sent. The state is the phase of the ExecutionManager at send time.
            m_ExecutionState = executionState;
            m_IsError = isError;
            m_Details = details;
            m_SPFCodePP = spfCodePP;
            m_SPFCodeGC = spfCodeGC;
        }

        /// <summary>True if the message reports an error.</summary>
        public bool IsError
        {
            get { return m_IsError; }
        }

        /// <summary>The text of the message.</summary>
        public string Details
        {
            get { return m_Details; }
        }

        /// <summary>SPF code of the plus package, if any.</summary>
        public string SPFCodePP
        {
            get { return m_SPFCodePP; }
        }

        /// <summary>SPF code of the global component, if any.</summary>
        public string SPFCodeGC
        {
            get { return m_SPFCodeGC; }
        }

        /// <summary>The processing state in which the message was sent.</summary>
        public ProcessingState ExecutionState
        {
            get { return m_ExecutionState; }
        }
    }
}
