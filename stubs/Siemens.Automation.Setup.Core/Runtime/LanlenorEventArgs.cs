// Stand-in for Siemens.Automation.Setup.Core.Runtime.Worker.LanlenorEventArgs of the maker's library Siemens.Automation.Setup.Core (not served anywhere).
using System;

namespace Siemens.Automation.Setup.Core.Runtime.Worker
{
    /// <summary>
    /// Event data of an event about one object (e.g. an execution step).
    /// </summary>
    public class LanlenorEventArgs<T> : EventArgs
    {
        /// <summary>Creates the event data for <paramref name="value"/>.</summary>
        public LanlenorEventArgs(T value)
        {
        }
    }
}
