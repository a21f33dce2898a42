using System;
using System.Security.AccessControl;

namespace Siemens.Automation.Setup.Lanlenor.Engine.AddOn
{
    /// <summary>
    /// Context in which a notification is sent to an AddOn.
    /// </summary>
    public enum AddOnNotificationContext
    {
        /// <summary>
        /// directly before an event is executed, after the corresponding engine function,
        /// i.e. before loading the file into memory.
        /// </summary>
        Start = 0,
        /// <summary>
        /// While the event is executed so far, but not yet completed.
        /// </summary>
        Progress,
        /// <summary>
        /// After the execution was done, directly behind the execution of the corresponding engine function, i.e. after loading the file into memory.
        /// </summary>
        Finish,
    }
}
