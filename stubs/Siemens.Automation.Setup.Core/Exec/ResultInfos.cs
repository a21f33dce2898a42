// Stand-in for Siemens.Automation.Setup.Core.Runtime.ResultInfos of the maker's library (not served anywhere).
namespace Siemens.Automation.Setup.Core.Runtime
{
    /// <summary>
    /// Result codes of runtime workers. The values are Windows Installer error codes, so that the engine,
    /// which reads worker results as InstallerError, recognizes them as failures.
    /// </summary>
    public enum ResultInfos
    {
        /// <summary>The licence transfer could not be done (ERROR_INSTALL_FAILURE).</summary>
        FatalError_LicenseTransferError = 1603
    }
}
