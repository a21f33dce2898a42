using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Siemens.Automation.Setup.Core;

namespace Siemens.Automation.Setup.Lanlenor.Engine.Exec.Result
{
    /// <summary>
    /// Result of a SetupPackage (MSI) run: the return value of Windows Installer together with the result
    /// file the package writes to the path given in the MSI property ADS_SIARESULT_FILE. The result file
    /// holds one entry a line (empty lines and lines starting with ';' are skipped):
    /// <c>Reboot=&lt;RebootFlag as int&gt;</c>, <c>LicenseKey=&lt;key&gt;</c>, <c>LogFile=&lt;path&gt;</c>,
    /// <c>Message=&lt;Info|Warning|Error&gt;;&lt;message resource id&gt;;&lt;text&gt;</c>.
    /// </summary>
    [DebuggerDisplay("InstallResultSetupPackage = {SPFCode}({Title})")]
    public class InstallResultSetupPackage : InstallResultClass, IInstallResultSetupPackage
    {
        #region nested types
        /// <summary>A message that the package wrote into its result file.</summary>
        public class SetupPackageMessage
        {
            private readonly string m_Severity;
            private readonly int m_ResourceId;
            private readonly string m_Text;

            /// <summary>Creates a message.</summary>
            public SetupPackageMessage(string severity, int resourceId, string text)
            {
                m_Severity = severity;
                m_ResourceId = resourceId;
                m_Text = text;
            }

            /// <summary>Info, Warning or Error.</summary>
            public string Severity { get { return m_Severity; } }

            /// <summary>Id of the message resource, 0 if none.</summary>
            public int ResourceId { get { return m_ResourceId; } }

            /// <summary>The message text.</summary>
            public string Text { get { return m_Text; } }

            /// <summary>True for an error message.</summary>
            public bool IsError
            {
                get { return string.Compare(m_Severity, "Error", StringComparison.OrdinalIgnoreCase) == 0; }
            }

            /// <summary>True for a warning message.</summary>
            public bool IsWarning
            {
                get { return string.Compare(m_Severity, "Warning", StringComparison.OrdinalIgnoreCase) == 0; }
            }

            public override string ToString()
            {
                return string.Format("{0} ({1}): {2}", m_Severity, m_ResourceId, m_Text);
            }
        }
        #endregion

        #region private members
        private readonly int m_ReturnValue;
        private readonly string m_ResultFile;
        private readonly List<SetupPackageMessage> m_Messages = new List<SetupPackageMessage>();
        #endregion

        /// <summary>
        /// Builds the result from the return value of the MSI run and the result file (which may be missing).
        /// With logErrors false, error messages of the result file are not logged as errors.
        /// </summary>
        public InstallResultSetupPackage(string resultFile, string spfCode, string title, ResultActionType action, int returnValue, bool logErrors)
            : base(spfCode, ResultCodeType.Success, action, null, title)
        {
            m_ReturnValue = returnValue;
            m_ResultFile = resultFile;
            SetContext("InstallResultSetupPackage()");

            // 3010 and 1641 still count as success. Any reboot request is taken from the result
            // file's Reboot entry.
            switch (returnValue)
            {
                case 0:      // ERROR_SUCCESS
                case 3010:   // ERROR_SUCCESS_REBOOT_REQUIRED
                case 1641:   // ERROR_SUCCESS_REBOOT_INITIATED
                    ResultCode = ResultCodeType.Success;
                    break;
                case 1602:   // ERROR_INSTALL_USEREXIT
                    ResultCode = ResultCodeType.Cancel;
                    Details = "Installation cancelled by the user (1602). ";
                    break;
                default:
                    ResultCode = ResultCodeType.Error;
                    Details = "Windows Installer returned " + returnValue + ". ";
                    break;
            }

            // The result file is read after the return value is mapped, so an Error message can
            // turn a success into an error and a Warning can turn it into a warning.
            if (!string.IsNullOrEmpty(resultFile) && File.Exists(resultFile))
            {
                ReadResultFile(resultFile, logErrors);
            }
            RestoreContext();
        }

        #region properties
        /// <summary>The return value of Windows Installer.</summary>
        public int ReturnValue
        {
            get { return m_ReturnValue; }
        }

        /// <summary>The messages of the result file.</summary>
        public List<SetupPackageMessage> Messages
        {
            get { return m_Messages; }
        }
        #endregion

        public override string ToString()
        {
            return base.ToString() + string.Format(" Return value: {0}; Result file: '{1}'; Messages: {2}", m_ReturnValue, m_ResultFile, m_Messages.Count);
        }

        #region private methods
        private void ReadResultFile(string resultFile, bool logErrors)
        {
            foreach (string raw in File.ReadAllLines(resultFile))
            {
                string line = raw.Trim();
                // Keys are matched case-insensitively. Unknown keys are ignored, and so are lines
                // with no '=' or with '=' first.
                if (line.Length == 0 || line.StartsWith(";", StringComparison.Ordinal))
                    continue;
                int eq = line.IndexOf('=');
                if (eq <= 0)
                    continue;
                string key = line.Substring(0, eq).Trim();
                string value = line.Substring(eq + 1).Trim();

                if (string.Compare(key, "Reboot", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    int request;
                    // A Reboot value that isn't an int is ignored.
                    if (int.TryParse(value, out request))
                        SetRebootRequest(request);
                }
                else if (string.Compare(key, "LicenseKey", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    // If LicenseKey appears more than once, the last one wins.
                    p_LicenseKey = value;
                }
                else if (string.Compare(key, "LogFile", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    // Each log path is added once; an empty value is ignored.
                    if (value.Length > 0 && !RelevantLogs.Contains(value))
                        RelevantLogs.Add(value);
                }
                else if (string.Compare(key, "Message", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    AddMessage(value, logErrors);
                }
            }
        }

        private void AddMessage(string value, bool logErrors)
        {
            // The split yields at most three parts, so the text may contain ';'. Example:
            // "Error;1234;Disk; full" gives severity "Error", id 1234 and text "Disk; full".
            string[] parts = value.Split(new char[] { ';' }, 3);
            int id = 0;
            // A missing or non-numeric id leaves 0, because TryParse sets its out value to 0 on
            // failure.
            if (parts.Length > 1)
                int.TryParse(parts[1], out id);
            SetupPackageMessage msg = new SetupPackageMessage(parts[0], id, parts.Length > 2 ? parts[2] : string.Empty);
            m_Messages.Add(msg);
            // Only positive ids are collected, and each only once.
            if (id > 0 && !MessageResourceIds.Contains(id))
                MessageResourceIds.Add(id);

            if (msg.IsError)
            {
                ResultCode = ResultCodeType.Error;
                Details += msg.Text + " ";
                // logErrors false lowers only the log severity. The result code still becomes
                // Error.
                RaiseLogMessage(logErrors ? LogMessageSeverity.Error : LogMessageSeverity.Info, "Setup package error: " + msg.Text);
            }
            else if (msg.IsWarning)
            {
                // A warning only downgrades Success, so an earlier Error or Cancel is kept.
                if (ResultCodeCurrent == ResultCodeType.Success)
                    ResultCode = ResultCodeType.Warning;
                Details += msg.Text + " ";
                RaiseLogMessage(LogMessageSeverity.Warning, "Setup package warning: " + msg.Text);
            }
            else
            {
                RaiseLogMessage("Setup package message: " + msg.Text);
            }
        }
        #endregion
    }
}
