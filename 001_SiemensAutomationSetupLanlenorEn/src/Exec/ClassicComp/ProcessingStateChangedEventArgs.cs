namespace Siemens.Automation.Setup.Lanlenor.Engine.Exec.ClassicComp
{
    /// <summary>
    /// Change of the processing state of the classic component management.
    /// </summary>
    public class ProcessingStateChangedEventArgs : System.EventArgs
    {
        #region private members
        private readonly ProcessingState m_OldState;
        private readonly ProcessingState m_NewState;
        #endregion

        /// <summary>Creates the event data.</summary>
        public ProcessingStateChangedEventArgs(ProcessingState oldState, ProcessingState newState)
        {
            m_OldState = oldState;
            m_NewState = newState;
        }

        /// <summary>The state before the change.</summary>
        public ProcessingState OldState
        {
            get { return m_OldState; }
        }

        /// <summary>The state after the change.</summary>
        public ProcessingState NewState
        {
            get { return m_NewState; }
        }
    }
}
