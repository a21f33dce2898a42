// Stand-in for the ALM licence interface DLL almesxapix.dll (Automation License Manager), which is not served anywhere.
// It ALWAYS REFUSES: every call returns a failure code and no licence is ever transferred or granted.
using System;
using System.IO;

namespace Siemens.Automation.Setup.Lanlenor.Engine.Exec.CustomWorker
{
    /// <summary>
    /// Calls of the ALM licence DLL. This stand-in never grants a licence: it returns failure codes
    /// and notes the refusal in the ALM log file.
    /// </summary>
    public static class LicenseDll
    {
        #region constants
        /// <summary>Failure code returned for the repository update (not done).</summary>
        public const int RepositoryUpdateRefused = 1;
        #endregion

        /// <summary>Repository update of ALM: refused; returns a failure code.</summary>
        public static int DoSetupUpdateRepository(string dllPath)
        {
            // Only the file's existence is checked. A missing file throws ApplicationException,
            // which the worker catches and logs as a warning.
            if (!File.Exists(dllPath))
                throw new ApplicationException("ALM interface DLL not found: " + dllPath);
            return RepositoryUpdateRefused;
        }

        /// <summary>
        /// Licence transfer of ALM: refused; returns LicensingResult.NoLicensesTransferred and writes
        /// the refusal into the given log file.
        /// </summary>
        public static int DoSetupLicensing(string dllPath, string setupXml, string logFile, int flags)
        {
            if (!File.Exists(dllPath))
                throw new ApplicationException("ALM interface DLL not found: " + dllPath);
            if (!string.IsNullOrEmpty(logFile))
            {
                try
                {
                    // Only IOException is swallowed here. Any other exception from AppendAllText
                    // reaches the caller.
                    File.AppendAllText(logFile, "Licence stand-in: licence transfer refused, no licences transferred." + Environment.NewLine);
                }
                catch (IOException)
                {
                    // the log is informative only
                }
            }
            // The worker maps this value (3) to FatalError_LicenseTransferError.
            return (int)LicenseTransferWorker.LicensingResult.NoLicensesTransferred;
        }
    }
}
