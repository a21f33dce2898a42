/*
 * Prepares an ExeWorker from exe-type worker arguments and decides whether it may run.
 * OnWorkerPrepare checks that the worker and arguments have the expected types and that any
 * StartAppl condition evaluated to True. It then copies the launch settings onto the worker,
 * resolves placeholders in them, and defaults an msiexec working directory to the system folder.
 * Its final result comes from CheckForRunningProcesses, which reports ProcessRunning while any
 * listed program file is found among the running processes. SplitCommandLine is a static helper
 * for derived classes that fills the path and arguments of an argument object from a single
 * command line.
 */
using System;
using System.Collections.Generic;

using Siemens.Automation.Setup.Core;
using Siemens.Automation.Setup.Core.Runtime.Worker;
using Siemens.Automation.Setup.Core.Tools;
using Siemens.Automation.Setup.Lanlenor.Engine.Environ;
using AdsLanlenorItems = Siemens.Automation.Setup.Lanlenor.Engine.Environ.AdsLanlenorItems;

namespace Siemens.Automation.Setup.Lanlenor.Engine.Exec.AdsWorker
{
    public abstract class AdsWorkerExe : AdsWorkerTemplate
    {
        /// <summary>
        /// Each instance is bound to a new ExeWorker, which OnWorkerPrepare later expects to
        /// receive back as baseWorker; any other worker type fails preparation with Error.
        /// </summary>
        public AdsWorkerExe()
            : base(new ExeWorker())
        {
        }

        /// <summary>
        /// Takes the program (quoted or not) and its arguments (empty without any) from an uninstall command line.
        /// </summary>
        protected static void SplitCommandLine(string commandLine, AdsWorkerArgumentsExe args)
        {
            string exePath;
            string arguments;
            // commandLine must not be null, since StartsWith is called on it directly. A quoted
            // path ends at the first quote that is followed by a space.
            if (commandLine.StartsWith("\"", StringComparison.OrdinalIgnoreCase))
            {
                int quoteIdx = commandLine.IndexOf("\" ");
                exePath = quoteIdx < 0 ? commandLine.Trim('"') : commandLine.Substring(1, quoteIdx - 1);
                arguments = quoteIdx < 0 ? string.Empty : commandLine.Substring(exePath.Length + 3);
            }
            else
            {
                int spaceIdx = commandLine.IndexOf(" ");
                exePath = spaceIdx < 0 ? commandLine : commandLine.Substring(0, spaceIdx);
                // Unlike the quoted branch, the separating space stays in the arguments: u.exe /x
                // gives exePath u.exe and arguments " /x". With no space the arguments are empty.
                arguments = commandLine.Substring(exePath.Length);
            }
            args.ExePath = exePath;
            args.Arguments = arguments;
        }



        /// <summary>
        /// Derived classes can override this function when they need some additional initialization
        /// </summary>
        protected override OperationResult<WorkerPrepareResult> OnWorkerPrepare(IInstallWorker baseWorker, AdsWorkerArguments args)
        {
            // Every return path below calls RestoreContext to undo this SetContext.
            SetContext("OnWorkerPrepare()");
            WorkerPrepareResult checkResult = WorkerPrepareResult.Error;
            ExeWorker worker = baseWorker as ExeWorker;
            AdsWorkerArgumentsExe wargs = args as AdsWorkerArgumentsExe;

            if (worker == null)
            {
                RaiseLogMessage(LogMessageSeverity.LogError, "'baseWorker' parameter is either null or not of type ExeWorker");
                RestoreContext();
                return new OperationResult<WorkerPrepareResult>(checkResult);
            }
            if (wargs == null)
            {
                RaiseLogMessage(LogMessageSeverity.LogError, "'args' parameter is either null or not of type AdsWorkerArgumentsExe");
                RestoreContext();
                return new OperationResult<WorkerPrepareResult>(checkResult);
            }

            // A non-empty Condition that did not evaluate to True fails preparation with Error. A
            // missing StartAppl or an empty Condition skips this check.
            if (wargs.StartAppl != null && !String.IsNullOrEmpty(wargs.StartAppl.Condition) && wargs.StartAppl.EvaluatedCondition != AdsLanlenorItems.ConditionReturnValue.True)
            {
                RaiseLogMessage(LogMessageSeverity.LogError, "'Condition' evaluated is: " + wargs.StartAppl.EvaluatedCondition.ToString());
                RestoreContext();
                return new OperationResult<WorkerPrepareResult>(checkResult);
            }

            // Only the four string settings pass through the property resolver below; NoWait,
            // Silent and WaitForApplicationTime are copied as they are.
            worker.ExePath = wargs.ExePath;
            worker.Arguments = wargs.Arguments;
            worker.WorkDir = wargs.WorkDir;
            worker.WaitForApplication = wargs.WaitForApplication;
            worker.NoWait = wargs.NoWait;
            worker.Silent = wargs.Silent;
            worker.WaitForApplicationTime = wargs.WaitForApplicationTime;

            if (wargs.PropertyResolver != null)
            {
                worker.ExePath = wargs.PropertyResolver.ResolvePlaceholders(worker.ExePath);
                worker.Arguments = wargs.PropertyResolver.ResolvePlaceholders(worker.Arguments);
                worker.WorkDir = wargs.PropertyResolver.ResolvePlaceholders(worker.WorkDir);
                worker.WaitForApplication = wargs.PropertyResolver.ResolvePlaceholders(worker.WaitForApplication);
            }

            // For MSIEXEC workdir must be system folder. Otherwise an error will occur.
            if (worker.ExePath.StartsWith("msiexec", StringComparison.OrdinalIgnoreCase) && String.IsNullOrEmpty(worker.WorkDir))
            {
                // The test uses the resolved ExePath, so a placeholder that expands to msiexec
                // also gets the system folder. An explicitly given WorkDir is kept.
                worker.WorkDir = Environment.GetFolderPath(Environment.SpecialFolder.System);
            }
            // Once the earlier checks pass, the method returns only what this check gives: OK or
            // ProcessRunning.
            checkResult = CheckForRunningProcesses(worker.WaitForApplication);
            RestoreContext();

            return new OperationResult<WorkerPrepareResult>(checkResult);
        }

        /// <summary>
        /// checks for running processes specified in the WaitForApplication LANLENOR property
        /// </summary>
        /// <param name="waitForApplications">semicolon separated list of waitfor resources</param>
        /// <returns>whether processes are running ore not.</returns>
        private WorkerPrepareResult CheckForRunningProcesses(string waitForApplications)
        {
            // Null, empty or separator-only lists such as ";;" (the split drops empty entries)
            // need no process scan and return OK.
            if (String.IsNullOrEmpty(waitForApplications))
            {
                return WorkerPrepareResult.OK;
            }
            // split strings in some detailed array of strings
            string[] strWaitForApplications = waitForApplications.Split(";".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            // no more applications to wait for
            if (strWaitForApplications.Length == 0)
            {
                return WorkerPrepareResult.OK;
            }

            WorkerPrepareResult result = WorkerPrepareResult.Error;
            SetContext("CheckForRunningProcesses()");

            // Collects the requested names that match a running process file, for the log message.
            List<string> workList = new List<string>();

            // create a list of the files of the running processes.
            List<string> processFileList =
                General.GetRunningProcessFiles(
                RunningProcessInfoFlags.IncludeKernelProcesses
                | RunningProcessInfoFlags.IncludeExecTestProcesses
                | RunningProcessInfoFlags.IncludeAllUsers
                | RunningProcessInfoFlags.IncludeCurrentProcess);

            // Names are matched whole and case-insensitively, so they must have the same form as
            // the entries from GetRunningProcessFiles. The inner loop stops at the first match.
            // Example: "a.exe;b.exe" with only A.EXE running adds a.exe and leads to
            // ProcessRunning.
            foreach (string process in strWaitForApplications)
            {
                if (!workList.Contains(process))
                {
                    foreach (string processfile in processFileList)
                    {
                        if (String.Compare(process, processfile, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            workList.Add(process);
                            break;
                        }
                    }
                }
            }

            // Any match yields ProcessRunning and is logged as an error with the comma-joined
            // names; otherwise the result is OK.
            if (workList.Count > 0)
            {
                string processes = String.Join(",", workList.ToArray());
                RaiseLogMessage(LogMessageSeverity.LogError, "There are running processes or locked files: " + processes);
                result = WorkerPrepareResult.ProcessRunning;
            }
            else
            {
                RaiseLogMessage(LogMessageSeverity.Verbose, "No forbidden processes or locked files found.");
                result = WorkerPrepareResult.OK;
            }

            return result;
        }
    }
}
