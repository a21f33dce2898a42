// Stand-in for Siemens.Automation.Setup.Core.Runtime.Worker.LanlenorEventArgs of the maker's library Siemens.Automation.Setup.Core (not served anywhere).
using System;

namespace Siemens.Automation.Setup.Core.Runtime.Worker
{
    /// <summary>
    /// Event data that carries one object (e.g. the execution step an event is about).
    /// </summary>
    public class LanlenorEventArgs<T> : EventArgs
    {
        private readonly T m_Value;

        /// <summary>Creates the event data for <paramref name="value"/>.</summary>
        public LanlenorEventArgs(T value)
        {
            m_Value = value;
        }

        /// <summary>The object the event is about.</summary>
        public T Value { get { return m_Value; } }
    }
}
