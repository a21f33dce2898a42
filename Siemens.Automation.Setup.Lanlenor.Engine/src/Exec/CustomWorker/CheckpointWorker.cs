using System;
using System.Collections.Generic;
using System.Linq;

using Siemens.Automation.Setup.Core.Runtime.Worker;
using Siemens.Automation.Setup.Core;

namespace Siemens.Automation.Setup.Lanlenor.Engine.Exec.CustomWorker
{
    /// <summary>
    /// Checkpoint to decide if next StepArt has to be executed
    /// </summary>
    public class CheckpointWorker : InstallWorkerTemplate
    {

        /// <summary>
        /// Mode of operation for the Checkpoint
        /// </summary>
        private enum eMode
        {
            /// <summary>
            /// Checkpoint is disabled
            /// </summary>
            Disabled = 0x00,
            /// <summary>
            /// Checkpoint is looking for Error up to now
            /// </summary>
            Error = 0x01,
            /// <summary>
            /// Checkpoint is looking for Reboot requirement
            /// </summary>
            Reboot = 0x02,
            /// <summary>
            /// Checkpoint is looking for all
            /// </summary>
            All = 0x03
        }
        /// <summary>
        /// A bit set. All is Error | Reboot, and Disabled checks nothing.
        /// </summary>
        private eMode m_Mode;

        private List<ExecutionStep> m_Steps;
        /// <summary>
        /// Set to true when at least one Step wants a Reboot
        /// </summary>
        public bool RebootNecessary { get; private set; }
        /// <summary>
        /// Set to true when at least one Step has returned an Error
        /// </summary>
        public bool ErrorsFound { get; set; }
        /// <summary>
        /// Constructor for the Checkpoint
        /// </summary>
        /// <param name="steps"></param>
        /// <param name="stepInfo"></param>
        public CheckpointWorker(List<ExecutionStep> steps, string stepInfo)
        {
            m_Steps = steps;

            // get mode from stepInfo
            m_Mode = eMode.Disabled;

            // Set Default setting
            if (String.IsNullOrEmpty(stepInfo))
            {
                // A null or empty stepInfo enables both checks.
                stepInfo = "RE";
            }

            // Letters are matched case-insensitively anywhere in the string. For example, "r"
            // gives Reboot only, "xyz" falls back to both, and "ERROR" gives both because it
            // contains an R.
            stepInfo = stepInfo.ToUpper();
            if (!stepInfo.Contains("R") && !stepInfo.Contains("E"))
            {
                // if something went wrong in the Mode settings, use the default
                stepInfo = "RE";
            }

            if (stepInfo.Contains("R"))
            {
                m_Mode |= eMode.Reboot;
            }
            if (stepInfo.Contains("E"))
            {
                m_Mode |= eMode.Error;
            }
        }

        /// <summary>
        /// Checks if all previous steps are successful
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        protected override object DoWorkInternal(object[] args)
        {
            List<ExecutionStep> steps = args[0] as List<ExecutionStep>;
            eMode mode = m_Mode;
            // A non-null second argument overrides the mode set by the constructor.
            if (args[1] != null)
            {
                mode = (eMode)args[1];
            }
            // Reset on each run, so the flags describe only the steps checked now.
            ErrorsFound = false;
            RebootNecessary = false;
            // args[0] must be a List<ExecutionStep>; otherwise the loop throws. No early exit, so
            // every failing or rebooting step is logged.
            foreach (ExecutionStep step in steps)
            {
                if ((mode & eMode.Error) == eMode.Error)
                {
                    if (!step.Result.SetupSucceeded)
                    {
                        RaiseLogMessage(LogMessageSeverity.Error, "Further installation will be cancelled due to errors occured before the checkpoint: " + step.ToString());
                        ErrorsFound = true;
                    }
                }

                if ((mode & eMode.Reboot) == eMode.Reboot)
                {
                    if (step.Result.RebootRequest != RebootFlag.NotRequested)
                    {
                        RaiseLogMessage(LogMessageSeverity.Error, "An immediate reboot will be executed due to reboot necessity before the checkpoint: " + step.ToString());
                        RebootNecessary = true;
                    }
                }
            }

            // Always returns 0. The outcome is only in ErrorsFound and RebootNecessary.
            return 0;
        }
        /// <summary>
        /// Returns Step-List and Mode for the Checkpoint
        /// </summary>
        /// <returns></returns>
        protected override object[] GetStartArguments()
        {
            return new object[] { m_Steps, m_Mode };
        }
    }
}
