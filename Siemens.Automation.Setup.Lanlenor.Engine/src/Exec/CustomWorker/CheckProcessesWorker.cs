using System.Collections.Generic;
using Siemens.Automation.Setup.Core;
using Siemens.Automation.Setup.Core.Runtime.Worker;
using Siemens.Automation.Setup.Lanlenor.Engine.Environ;
using Siemens.Automation.Setup.Lanlenor.Engine.Exec.AdsWorker;
using Siemens.Automation.Setup.Lanlenor.Engine.Prod;

namespace Siemens.Automation.Setup.Lanlenor.Engine.Exec.CustomWorker
{
    /// <summary>
    /// Execution step RunningProcesses: checks the blockers of all setup units that are going to change.
    /// Fails while a blocker is found; RunningProcesses then lists them for the user.
    /// </summary>
    public class CheckProcessesWorker : InstallWorkerTemplate
    {
        #region private members
        private readonly ProductEnvironment m_Environ;
        /// <summary>
        /// Starts empty so the property is never null before the first run.
        /// </summary>
        private string m_RunningProcesses = string.Empty;
        #endregion

        /// <summary>Creates the worker for the units of the product environment.</summary>
        public CheckProcessesWorker(ProductEnvironment env)
        {
            m_Environ = env;
        }

        /// <summary>The blockers found by the last run, one a line; empty if none.</summary>
        public string RunningProcesses
        {
            get { return m_RunningProcesses; }
        }

        protected override object[] GetStartArguments()
        {
            return new object[] { m_Environ };
        }

        protected override object DoWorkInternal(object[] args)
        {
            SetContext("DoWorkInternal()");
            ProductEnvironment env = args[0] as ProductEnvironment;
            // A null environment checks an empty unit list, so the step passes.
            List<SetupUnit> units = env != null ? env.GetChangedUnits() : new List<SetupUnit>();

            OperationResult<WorkerPrepareResult> check = CheckProcesses.CheckForRunningProcesses(units);
            InstallerError ret = InstallerError.Success;
            // Only ProcessRunning fails the step. Every other prepare result is treated as
            // success.
            if (check.Result == WorkerPrepareResult.ProcessRunning)
            {
                m_RunningProcesses = check.ErrorMessage;
                RaiseLogMessage(LogMessageSeverity.Error, "Running processes or locked files block the installation: " + m_RunningProcesses);
                ret = InstallerError.FunctionFailed;
            }
            else
            {
                // Cleared so a successful rerun drops the blockers of an earlier failed run.
                m_RunningProcesses = string.Empty;
                RaiseLogMessage("No blocking processes or locked files found for " + units.Count + " setup units");
            }
            RestoreContext();
            // The InstallerError is returned boxed as an int.
            return (int)ret;
        }
    }
}
