using System;
using System.Diagnostics;
using System.Linq;
using System.Management;
using Siemens.Automation.Setup.Core;
using Siemens.Automation.Setup.Core.Tools;
using HT = Siemens.Automation.Setup.Core.Tools;
using HSR = Siemens.Automation.Setup.Lanlenor.Engine.Exec.Result;

namespace Siemens.Automation.Setup.Lanlenor.Engine.Exec.Result
{
    #region --- InstallResultClassicComponent ---

    ///<summary>This components contains all information when a classic component was installed. Mostly it uses registry values of the installed/setup components registry.</summary>
    [DebuggerDisplay("InstallResultClassicComponent = {SPFCode}({Title})")]
    public class InstallResultClassicComponent : InstallResultClass 
    {
        ///<summary>Possible additional infomation e.g. if an 3010 happened</summary>
        private string m_WarningString = null;

        ///<summary>Possible additional infomation e.g. if an uninstalled happened but a setup_succceeded value of 2 happened</summary>
        private string m_InfoString = null;

        ///<summary>Last but not least the log file which contains the output of the install engine. it contains the path like a full qualified path from the root.</summary>
        private string m_LogFile;

        ///<summary>MSI Return value from launched msi process</summary>
        private string m_MsiReturn;

        /// <summary>return InfoString that refers to this component. Usually a text from a ini file to a SetupSucceeded - 
        /// information, or a WarningString, or an error string, depending on the result of the step.</summary>
        public string Info
        {
            get { return m_InfoString; }
        }

        /// <summary>return WarningString that refers to this component, depending on the SetupSucceeded value of the step.</summary>
        public string Warning
        {
            get { return m_WarningString; }
        }

        /// <summary>Get the return value from msi</summary>
        public string MsiReturn
        {
            get { return this.m_MsiReturn; }
            set { this.m_MsiReturn = value;  }
        }

        /// <summary>Get the return value from msi as integer</summary>
        public int ReturnValue
        {
            get 
            {
                // The result is 0 when MsiReturn is empty or not a whole number, so those cases
                // look the same as a real return value of 0.
                int i = 0;

                if (!string.IsNullOrEmpty(this.m_MsiReturn))
                {
                    int.TryParse(this.m_MsiReturn, out i);
                }

                return i;
            }
        }
        /// <summary>Get and set the logfile manually</summary>
        public string LogFile
        {
            get { return this.m_LogFile; }
            set { this.m_LogFile = value; }
        }

        /// <summary>Classic components call Restart.exe directly, hence there are only 2 ReqestFlags (Reboot called & nothing)</summary>
        /// <param name="request">Restart.exe result (0 reboot requested, 1 reboot immediately called)</param>
        public override void SetRebootRequest(int request)
        {
            this.RebootRequest = RebootFlag.None;

            // Any value other than 1, including 0 or a negative number, leaves the request at
            // None.
            if (request == 1)
            {
                this.RebootRequest = RebootFlag.RebootRequired;
            }
        }

        /// <summary>Display debug information instead of the value none</summary>
        /// <returns>The debug information</returns>
        public override string ToString()
        {
            return base.ToString() + string.Format(" Msi Return: {0}; Log File: '{1}'", this.m_MsiReturn, this.m_LogFile);
        }

        #region --- constructors ---

        /// <summary>Build a result based on the SPF-Code and the return value of setup/msi run. All other information are searched in the registry, 
        /// belonging to this SPF-Code TargetRegistry {HKEY_LOCAL_MACHINE\SOFTWARE\Siemens\Automation\SETUP\spf_code)</summary>
        /// <param name="spfCode">The spf code of the application</param>
        public InstallResultClassicComponent(string spfCode) : base(spfCode)
        {
            string sKeySetup = RegistryEx.GetKnownSiemensKey(RegistryEx.KnownSiemensKeys.Setup);
            sKeySetup = RegistryEx.GetRootKeyName(RegistryEx.MsiRootKey.LocalMachine) + @"\" + sKeySetup;
            // This is preset to Error, so a missing setup key or a missing SetupSucceeded value
            // leaves the result failed.
            this.ResultCode = ResultCodeType.Error;

            if (RegistryEx.KeyExists(sKeySetup))
            {
                int i = 0;
                // -100 marks a value that is absent. Only a value that is present changes the
                // reboot request or the result code.
                i = RegistryEx.GetValue<int>(sKeySetup + @"\Restart", -100);
                if (i != -100)
                {
                    // Restart must be read before MsiReturn below, because the 3010 check only
                    // applies when no reboot was requested here.
                    this.SetRebootRequest(i);
                }

                i = RegistryEx.GetValue<int>(sKeySetup + @"\SetupSucceeded", -100);
                if (i != -100)
                {
                    switch (i)
                    {
                        case 1:
                            this.ResultCode = ResultCodeType.Success; break;

                        case 2:
                            this.ResultCode = ResultCodeType.Success;
                            m_InfoString = "Return Value = 2 - Overinstallation";
                            // Details is still null here, so the appended text starts with a
                            // space.
                            this.Details = this.Details + " SetupSucceeded Value = 2 (overinstallation)";
                            break;

                        case -9:    // like 3010 reboot required
                            this.ResultCode = ResultCodeType.Warning;
                            m_WarningString = "Return Value = -9";
                            this.Details = this.Details + " SetupSucceeded Value = -9 (WARNING)";
                            break;
                        case -10:   // like 3010 restart required by installer
                            this.ResultCode = ResultCodeType.Warning;
                            m_WarningString = "Return Value = -10";
                            this.Details = this.Details + " SetupSucceeded Value = -10 (WARNING)";
                            break;
                        case -11:   // timeout issues
                            this.ResultCode = ResultCodeType.Error;
                            this.Details = this.Details + " Failed: Value = -11 (TIMEOUT)";
                            break;

                        // all other values increase the error count:
                        default:
                            this.ResultCode = ResultCodeType.Error;
                            break;
                    }
                }

                // Only a non-empty log path is added to RelevantLogs.
                this.m_LogFile = RegistryEx.GetValue<string>(sKeySetup + @"\LogFile", string.Empty);
                if (!string.IsNullOrEmpty(this.m_LogFile))
                {
                    this.RelevantLogs.Add(this.m_LogFile);
                }

                this.m_MsiReturn = RegistryEx.GetValue<string>(sKeySetup + @"\MsiReturn", string.Empty);
                // The item has no children yet, so RebootRequest is its own request. Example:
                // MsiReturn "3010" with Restart 0 gives RebootRequired.
                if (string.Compare(m_MsiReturn, "3010", StringComparison.OrdinalIgnoreCase) == 0 && this.RebootRequest == RebootFlag.None)
                {
                    this.RebootRequest = RebootFlag.RebootRequired; // If from metadata we got nothing, use at least the return value from the registry.                    
                }
            }
            else
            {
                // This replaces any existing details, since nothing could be read from the
                // registry.
                this.Details = "Cannot read registry key after installation: " + sKeySetup;
            }
        }
        #endregion
    }
    #endregion

}
