/*
 * Carries a selection state together with the request and action from before and after a change,
 * as event data. All values are fixed at construction and only exposed for reading.
 */
using System;

namespace Siemens.Automation.Setup.Lanlenor.Engine.Prod
{
	public class SelectionStateChangedEventArgs : EventArgs
    {
		#region Own Attributes
		SelectionAction m_OldRequest;
		SelectionAction m_OldAction;
		SelectionAction m_NewRequest;
		SelectionAction m_NewAction;
        SelectionState m_State;
        #endregion

        #region C'tors
        /// <summary>
        /// Arguments run state first, then old request and action, then new request and action; the
        /// four SelectionAction arguments share one type, so swapping two of them still compiles.
        /// </summary>
        public SelectionStateChangedEventArgs(SelectionState state, SelectionAction oldRequest, SelectionAction oldAction, SelectionAction newRequest, SelectionAction newAction)
        {
            m_OldRequest = oldRequest;
            m_OldAction = oldAction;
            m_NewAction = newAction;
            m_NewRequest = newRequest;
            m_State = state;
        }
        #endregion C'tors

        #region Properties
        /// <summary>
        /// A single state value, not split into old and new like the request and action.
        /// </summary>
        public SelectionState State
        {
            get
            {
                return m_State;
            }
        }
        public SelectionAction OldAction
        {
            get
            {
                return m_OldAction;
            }
        }
        public SelectionAction OldRequest
        {
            get
            {
                return m_OldRequest;
            }
        }
        /// <summary>
        /// Prohibit to directly set actions from within the system.
        /// The consequence would be a double execution of the on following changes or simply an overwriting. 
        /// </summary>
        public SelectionAction NewAction
        {
            get
            {
                return m_NewAction;
            }
        }
        public SelectionAction NewRequest
        {
            get
            {
                return m_NewRequest;
            }
        }
        #endregion Properties
	}
}
