/*
 * Worker step that marks the installation as needing an immediate reboot: unless reboots are
 * suppressed it records a restart entry so the interrupted installation can continue, then adds a
 * reboot-required child result while still reporting success itself.
 */
using System.Collections.Generic;
using Siemens.Automation.Setup.Core.Runtime.Worker;
using Siemens.Automation.Setup.Lanlenor.Engine.Environ;

namespace Siemens.Automation.Setup.Lanlenor.Engine.Exec.CustomWorker
{
    public class ImmediateRebootWorker : InstallWorkerTemplate
    {
        #region [PROTECTED] Members

        /// <summary>
        /// Steps passed in at construction and handed out again by GetStartArguments.
        /// </summary>
        private List<ExecutionStep> m_Steps;

        #endregion

        #region [PUBLIC] Construction

        public ImmediateRebootWorker (List<ExecutionStep> steps)
            : base()
        {
            m_Steps = steps;
        }

        #endregion

        #region [PRIVATE] Methods

        protected override object DoWorkInternal (object[] args)
        {
            List<ExecutionStep> steps = args[0] as List<ExecutionStep>;
            if (Installer.RebootBehavior != RebootBehavior.Suppress)
            {
                // The restart entry is written only when reboot behavior is not Suppress; the
                // reboot-required child result is added in either case.
                InterruptedInstallation.CreateRestartEntry();
            }
            Installer.Result.ChildResults.Add(new InstallerResult(InstallerAction.ImmediateReboot, InstallerError.NotCompleteRebootRequired));

            // The worker itself succeeds; the pending reboot is reported only through the child
            // result added above.
            return (int) InstallerError.Success;
        }

        protected override object[] GetStartArguments()
        {
            return new object[] {m_Steps};
        }
        #endregion
    }
}
