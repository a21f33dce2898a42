/*
 * Runs a foreign program through the exe worker base and turns its exit code into an install
 * result and a reboot request. OnWorkerPrepare skips removal unless a StartAppl entry is present.
 * Otherwise it fills the OK, error and reboot code lists and the Critical flag from the bundle
 * unit, the MSI cache unit or the StartAppl entry, resolves placeholders in them, and hands over
 * to the base preparation. OnWorkerCompleted reads these values when the program finishes: reboot
 * codes select a reboot flag, and for critical units the OK and error lists decide between success
 * and error, while non-critical units end as success. Both methods share the code lists and the
 * file-not-found switch held in the fields.
 */
using System;
using System.Collections.Generic;


using Siemens.Automation.Setup.Core;
using Siemens.Automation.Setup.Core.Runtime.Worker;
using Siemens.Automation.Setup.Lanlenor.Engine.Exec.Result;
using Siemens.Automation.Setup.Lanlenor.Engine.Prod;

namespace Siemens.Automation.Setup.Lanlenor.Engine.Exec.AdsWorker
{
    /// <summary>
    /// Executes a foreign program and evaluates its exit code against the configured OK, error and reboot values.
    /// </summary>
    public class AdsWorkerForeignExe : AdsWorkerExe
    {
        /// <summary>
        /// Semicolon-separated exit code lists, compared entry by entry as whole strings with the
        /// decimal exit code. Reboot entries may carry a leading or a trailing asterisk.
        /// </summary>
        private string m_ReturnOk;
        private string m_ReturnReboot;
        private string m_ReturnError;
        private bool m_Critical;
        /// <summary>
        /// Set only in OnWorkerPrepare, for a critical StartAppl entry during removal, and not
        /// cleared there. OnWorkerCompleted then accepts -777 for a critical unit.
        /// </summary>
        private bool m_IgnoreFileNotFound;


        /// <summary>
        /// When false, OnWorkerCompleted only logs the exit code and reports success; when true,
        /// the OK and error lists decide.
        /// </summary>
        public bool Critical
        {
            get { return m_Critical; }
            protected set { m_Critical = value; }
        }
        public string ReturnError
        {
            get { return m_ReturnError; }
            protected set { m_ReturnError = value; }
        }
        public string ReturnReboot
        {
            get { return m_ReturnReboot; }
            protected set { m_ReturnReboot = value; }
        }
        public string ReturnOk
        {
            get { return m_ReturnOk; }
            protected set { m_ReturnOk = value; }
        }

        /// <summary>
        /// Derived classes can override this function when they need some additional initialization
        /// </summary>
        protected override OperationResult<WorkerPrepareResult> OnWorkerPrepare(IInstallWorker baseWorker, AdsWorkerArguments args)
        {
            OperationResult<WorkerPrepareResult> result = new OperationResult<WorkerPrepareResult>(WorkerPrepareResult.Error);
            SetContext("OnWorkerPrepare()");

            // This is a direct cast, so arguments of another type throw InvalidCastException here.
            // Null passes on: it is skipped by the removal check below or else rejected with Error
            // by the base preparation.
            AdsWorkerArgumentsExe exeArgs = (AdsWorkerArgumentsExe)args;

            // Removal runs only when a StartAppl entry is given. Otherwise it is skipped without
            // calling the base preparation, so no process check happens.
            if (Action == SelectionAction.Remove && (exeArgs == null || (exeArgs != null && exeArgs.StartAppl == null)))
            {
                RaiseLogMessage(LogMessageSeverity.RawInfo, "Uninstall of the foreign product won't be executed, because the LANLENOR don't uninstall foreign products in general.");
                result = new OperationResult<WorkerPrepareResult>(WorkerPrepareResult.Skip);
                RestoreContext();
                return result;
            }

            if (exeArgs != null)
            {

                SetupUnitFromBundle fromBundle = exeArgs.SetupUnit as SetupUnitFromBundle;
                SetupUnitFromMsiCache fromMsiCache = exeArgs.SetupUnit as SetupUnitFromMsiCache;

                // Sources are tried in order: bundle unit, then MSI cache unit, then StartAppl
                // entry. With none of them, the properties keep their previous values.
                if (fromBundle != null)
                {
                    SetupUnitInfo info = new SetupUnitInfo(fromBundle); 
                    ReturnError = info.ReturnError;
                    ReturnOk = info.ReturnOk;
                    ReturnReboot = info.ReturnReboot;
                    Critical = info.Critical;
                }
                else if (fromMsiCache != null)
                {
                    // A cached MSI unit uses fixed codes: 0 and 3010 count as OK, and 3010 also
                    // requests RebootAfterAll. The unit is non-critical, so only the reboot list
                    // affects the result, and ReturnError is not assigned in this branch.
                    ReturnOk = "0;3010";
                    ReturnReboot = "3010";
                    Critical = false;
                }
                else if (exeArgs.StartAppl != null)
                {
                    ReturnError = exeArgs.StartAppl.ReturnError;
                    ReturnOk = exeArgs.StartAppl.ReturnOk;
                    ReturnReboot = exeArgs.StartAppl.ReturnReboot;
                    Critical = exeArgs.StartAppl.Critical;

                    // Removing through a critical StartAppl entry turns on the file-not-found
                    // tolerance read in OnWorkerCompleted.
                    if (Action == SelectionAction.Remove)
                    {
                        if (Critical)
                        {
                            m_IgnoreFileNotFound = true;
                        }
                    }
                }

                // Placeholders are resolved after the source is chosen, so values from all three
                // sources are expanded.
                if (exeArgs.PropertyResolver != null)
                {
                    ReturnError = exeArgs.PropertyResolver.ResolvePlaceholders(ReturnError);
                    ReturnOk = exeArgs.PropertyResolver.ResolvePlaceholders(ReturnOk);
                    ReturnReboot = exeArgs.PropertyResolver.ResolvePlaceholders(ReturnReboot);
                }
            }

            // The base preparation validates the worker and arguments, copies the launch settings
            // and checks for running processes. Its result is returned unchanged.
            result = base.OnWorkerPrepare(baseWorker, exeArgs);
            RestoreContext();

            return result;
        }

        /// <summary>
        /// An article was installed. Now we can look for the return value (file not found or execution succeeded or reboot is required).
        /// </summary>
        protected override void OnWorkerCompleted(object sender, OperationCompletedEventArgs<int> e)
        {
            // Cancelled or failed runs skip the evaluation and leave InstallResult untouched
            // before the base handler runs.
            if (e.Cancelled == false && e.Error == null)
            {
                // This is the default result, replaced at the end of this block once the exit code
                // is classified.
                InstallResult = new InstallResultClass(
                    Name,
                    ResultCodeType.Error,
                    ResultActionType.StartAppl,
                    "Unknown error");

                SetContext("GetInstallResult()");
                RebootFlag reboot = RebootFlag.None;
                char sep = ';';

                // The lists are matched against this decimal string, so an entry such as " 3010"
                // with a space never matches. Negative codes match entries like -777.
                string returnValueString = e.ReturnValue.ToString();
                int returnValue = e.ReturnValue;


                // Test Reboot Values
                if (!String.IsNullOrEmpty(ReturnReboot))
                {

                    // Split keeps empty entries, but these cannot equal a decimal code. "N*" wins
                    // over "*N", and a plain "N" also overrides "*N". Example with ReturnReboot
                    // "3010;*1641": exit 1641 gives CallCurrentAfterReboot, exit 3010 gives
                    // RebootAfterAll, and exit 0 leaves None.
                    List<string> list = new List<string>(ReturnReboot.Split(sep));
                    if (list.Contains("*" + returnValueString))
                    {
                        RaiseLogMessage(LogMessageSeverity.Info, returnValueString + ": this value is in the list of REBOOT-values. Setting CallCurrentAfterReboot Flag...");
                        reboot = RebootFlag.CallCurrentAfterReboot;
                    }

                    if (list.Contains(returnValueString + "*"))
                    {
                        RaiseLogMessage(LogMessageSeverity.Info, returnValueString + ": this value is in the list of REBOOT-values. Setting CallNextAfterReboot Flag...");
                        reboot = RebootFlag.CallNextAfterReboot;
                    }
                    else if (list.Contains(returnValueString))
                    {
                        RaiseLogMessage(LogMessageSeverity.Info, returnValueString + ": this value is in the list of REBOOT-values. Setting RebootAfterAll Flag...");
                        reboot = RebootFlag.RebootAfterAll;
                    }
                }


                int logValue = returnValue;
                string logMessage = null;
                LogMessageSeverity severity = LogMessageSeverity.Info;

                // Non-critical units never reach Error severity. Any exit code, including -777 and
                // -888, therefore ends as a Success result with only an annotated log line.
                if (Critical == false)
                {
                    logMessage = returnValueString + ": return value of the 'NON CRITICAL' unit.";

                    if (returnValue == -777)
                    {
                        logMessage += " (FILE_NOT_FOUND)";
                    }
                    else if (returnValue == -888)
                    {
                        logMessage += " (UNKNOWN_EXCEPTION)";
                    }

                    // Exit code 0 is logged at RawInfo, and other codes at Info.
                    if (returnValue == 0)
                    {
                        severity = LogMessageSeverity.RawInfo;
                    }
                }
                else
                {
                    bool okFound = false;
                    bool errorFound = false;

                    bool okValueExist = !String.IsNullOrEmpty(ReturnOk);
                    bool errorValueExist = !String.IsNullOrEmpty(ReturnError);

                    // Test Error Values
                    if (errorValueExist)
                    {
                        // errorFound takes precedence below, so a code in both lists counts as an
                        // error.
                        List<string> list = new List<string>(ReturnError.Split(sep));
                        if (list.Contains(returnValueString))
                        {
                            errorFound = true;
                        }
                    }

                    // Test Ok Values
                    if (okValueExist)
                    {
                        List<string> list = new List<string>(ReturnOk.Split(sep));
                        if (list.Contains(returnValueString))
                        {
                            okFound = true;
                        }
                    }

                    // Precedence: listed error, listed OK, -777 (FILE_NOT_FOUND), then rules for
                    // unlisted codes depending on which lists exist. Example: ReturnOk "0;3010"
                    // with no ReturnError makes exit 1 an error. ReturnError "1603" alone makes
                    // exit 5 OK. With neither list, only exit 0 is OK.
                    if (errorFound)
                    {
                        logMessage = returnValueString + ": ExitCode is in the list of known ERROR-values";
                        severity = LogMessageSeverity.Error;
                    }
                    else if (okFound)
                    {
                        logMessage = returnValueString + ": ExitCode is in the list of known OK-values";
                    }
                    else if (returnValue == -777) // FILE_NOT_FOUND
                    {
                        // This branch is reached only when -777 is in neither list. It is
                        // tolerated only if OnWorkerPrepare enabled the switch; otherwise
                        // FILE_NOT_FOUND is an error.
                        if (m_IgnoreFileNotFound)
                        {
                            logMessage = returnValueString + ": FILE_NOT_FOUND error will be ignored for Critical StartAppl entry during uninstall";
                        }
                        else
                        {
                            severity = LogMessageSeverity.Error;
                            logMessage = returnValueString + ": FILE_NOT_FOUND";
                        }
                    }
                    else if (okValueExist && errorValueExist)
                    {
                        severity = LogMessageSeverity.Error;
                        logMessage = returnValueString + ": assuming unknown error, because return value is either in OK-list nor in ERROR-list";
                    }
                    else if (okValueExist)
                    {
                        severity = LogMessageSeverity.Error;
                        logMessage = returnValueString + ": assuming unknown error, because return value is not in OK-list which is only defined";
                    }
                    else if (errorValueExist)
                    {
                        logMessage = returnValueString + ": assuming OK value, because return value is not in ERROR-list which is only defined";
                    }
                    else if (returnValue == 0)
                    {
                        logMessage = returnValueString + ": assuming OK value, because return value = 0 and either OK- nor ERROR-values are defined";
                    }
                    else
                    {
                        severity = LogMessageSeverity.Error;
                        logMessage = returnValueString + ": assuming unknown error, because return value <> 0 and either OK- nor ERROR-values are defined";
                    }


                }

                if (!String.IsNullOrEmpty(logMessage))
                {
                    // Error messages get a pointer to the program's log file before being written.
                    if (severity == LogMessageSeverity.Error)
                    {
                        logMessage += ". Please check the corresponding log file for more detailed information";
                    }

                    // An exit code equal to InstallerError.InstallServiceFailure is logged as
                    // LogError with a repeat notice, whatever its severity. The result below still
                    // follows the severity.
                    if (logValue == (int)InstallerError.InstallServiceFailure)
                    {
                        RaiseLogMessage(LogMessageSeverity.LogError, logMessage);
                        RaiseLogMessage(LogMessageSeverity.LogError, "LANLENOR will try to repeat this installation step...");
                    }
                    else
                    {
                        RaiseLogMessage(severity, logMessage);
                    }
                }

                // The result code follows the severity: Error maps to Error, Warning to Warning,
                // and Info or RawInfo to Success, with the log message as its text.
                if (severity == LogMessageSeverity.Error)
                {
                    InstallResult = new Siemens.Automation.Setup.Lanlenor.Engine.Exec.Result.InstallResultClass(
                            Name, ResultCodeType.Error, ResultActionType.StartAppl, logMessage);
                }
                else if (severity == LogMessageSeverity.Warning)
                {
                    InstallResult = new Siemens.Automation.Setup.Lanlenor.Engine.Exec.Result.InstallResultClass(
                            Name, ResultCodeType.Warning, ResultActionType.StartAppl, logMessage);
                }
                else
                {
                    InstallResult = new Siemens.Automation.Setup.Lanlenor.Engine.Exec.Result.InstallResultClass(
                            Name, ResultCodeType.Success, ResultActionType.StartAppl, logMessage);
                }
                // The reboot request is attached whatever the result code, so an error code that
                // is also listed as a reboot value still asks for a reboot.
                InstallResult.RebootRequest = reboot;
                RestoreContext();
            }

            // Runs on every completion, after InstallResult has been set when the run finished
            // normally.
            base.OnWorkerCompleted(sender, e);
        }
    }
}
