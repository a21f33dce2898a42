// Stand-in for Siemens.Automation.Setup.Core.Msi.Interop.SetupMsiException of the maker's library Siemens.Automation.Setup.Core (not served anywhere).
namespace Siemens.Automation.Setup.Core.Msi.Interop
{
    /// <summary>
    /// A Windows Installer function failed; ErrorCode is the MSIERROR value.
    /// </summary>
    public class SetupMsiException : System.Runtime.InteropServices.ExternalException
    {
        /// <summary>Creates the exception for an error code.</summary>
        public SetupMsiException(MSIERROR error, string message)
            : base(message, (int)error)
        {
        }

        /// <summary>The error code as MSIERROR.</summary>
        public MSIERROR Error
        {
            get { return (MSIERROR)ErrorCode; }
        }
    }
}
