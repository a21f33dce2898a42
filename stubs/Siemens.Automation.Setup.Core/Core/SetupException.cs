// Stand-in for Siemens.Automation.Setup.Core.SetupException of the maker's library Siemens.Automation.Setup.Core (not served anywhere).
using System;

namespace Siemens.Automation.Setup.Core
{
    /// <summary>
    /// Error of the setup logic.
    /// </summary>
    [Serializable]
    public class SetupException : Exception
    {
        /// <summary>Creates the exception with a message.</summary>
        public SetupException(string message)
            : base(message)
        {
        }
    }
}
