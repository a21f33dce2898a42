// Stand-in for Siemens.Automation.Setup.Core.Runtime.Worker.MsiWorker of the maker's library Siemens.Automation.Setup.Core (not served anywhere).
using System;
using System.Collections.Generic;
using System.Text;
using Siemens.Automation.Setup.Core;
using Siemens.Automation.Setup.Core.Msi.Interop;

namespace Siemens.Automation.Setup.Core.Runtime.Worker
{
    /// <summary>
    /// Installs, repairs or removes an MSI package: the command line is built from <see cref="Properties"/>
    /// (<c>NAME="value" ...</c>; a value the caller quoted goes as it is), logging goes to <see cref="MsiLogFile"/> and the result is the MSIERROR as int.
    /// </summary>
    public class MsiWorker : InstallWorkerTemplate
    {
        #region private members
        private readonly Dictionary<string, string> m_Properties = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        #endregion

        #region public properties
        /// <summary>Path of the package (or product code) the action runs on.</summary>
        public string MsiFile { get; set; }

        /// <summary>Path of the Windows Installer log; no log if empty.</summary>
        public string MsiLogFile { get; set; }

        /// <summary>The properties passed on the command line (names case-insensitive).</summary>
        public Dictionary<string, string> Properties
        {
            get { return m_Properties; }
        }

        /// <summary>The command line built from <see cref="Properties"/>.</summary>
        public string CommandLine
        {
            get
            {
                StringBuilder commandLine = new StringBuilder();
                foreach (KeyValuePair<string, string> property in m_Properties)
                {
                    if (commandLine.Length > 0)
                        commandLine.Append(' ');
                    string value = property.Value ?? string.Empty;
                    if (value.Length > 1 && value.StartsWith("\"") && value.EndsWith("\""))
                        commandLine.Append(property.Key).Append('=').Append(value); // already quoted by the caller (PATCH="a.msp";"b.msp")
                    else
                        commandLine.Append(property.Key).Append("=\"").Append(value.Replace("\"", "\"\"")).Append('"');
                }
                return commandLine.ToString();
            }
        }
        #endregion

        #region public methods
        /// <summary>Sets a property for the command line (replacing an earlier value).</summary>
        public void AddProperty(string name, string value)
        {
            m_Properties[name] = value;
        }
        #endregion

        #region protected methods
        /// <summary>Runs the Windows Installer action; the base installs/configures the product with MsiInstallProduct.</summary>
        protected virtual MSIERROR DoMsiAction(string msiFile, string commandLine)
        {
            return MsiH.MsiInstallProduct(msiFile, commandLine);
        }

        /// <summary>Package, command line and log file, taken at start.</summary>
        protected override object[] GetStartArguments()
        {
            return new object[] { MsiFile, CommandLine, MsiLogFile };
        }

        /// <summary>Enables the log, runs <see cref="DoMsiAction"/> and returns its MSIERROR.</summary>
        protected override object DoWorkInternal(params object[] args)
        {
            string msiFile = (string)args[0];
            string commandLine = (string)args[1];
            string logFile = (string)args[2];
            if (!string.IsNullOrEmpty(logFile))
            {
                INSTALLOGMODE mode = INSTALLOGMODE.FATALEXIT | INSTALLOGMODE.ERROR | INSTALLOGMODE.WARNING | INSTALLOGMODE.USER
                    | INSTALLOGMODE.INFO | INSTALLOGMODE.OUTOFDISKSPACE | INSTALLOGMODE.ACTIONDATA | INSTALLOGMODE.PROGRESS
                    | INSTALLOGMODE.FILEFLUSH;
                MsiH.MsiEnableLog(mode, logFile, INSTALLLOGATTRIBUTES.NONE);
            }
            RaiseLogMessage(LogMessageSeverity.Information, string.Format("Windows Installer action on {0}: {1}", msiFile, commandLine));
            MSIERROR result = DoMsiAction(msiFile, commandLine);
            RaiseLogMessage(LogMessageSeverity.Information, string.Format("Windows Installer action on {0} returned {1} ({2})", msiFile, (int)result, result));
            return (int)result;
        }
        #endregion
    }
}
