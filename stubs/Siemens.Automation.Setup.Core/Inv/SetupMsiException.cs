// Stand-in for Siemens.Automation.Setup.Core.Msi.Interop.SetupMsiException of the maker's library Siemens.Automation.Setup.Core (not served anywhere).
namespace Siemens.Automation.Setup.Core.Msi.Interop
{
    /// <summary>
    /// A setup error caused by a failed Windows Installer call; carries the call's error code.
    /// </summary>
    public class SetupMsiException : SetupException
    {
        /// <summary>Creates the exception.</summary>
        /// <param name="error">the Windows Installer error code</param>
        /// <param name="message">the message</param>
        public SetupMsiException(MSIERROR error, string message)
            : base(message)
        {
            Error = error;
        }

        /// <summary>The Windows Installer error code.</summary>
        public MSIERROR Error { get; private set; }
    }
}
