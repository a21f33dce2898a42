using System;
using System.Collections.Generic;
using Siemens.Automation.Setup.Core;
using Siemens.Automation.Setup.Core.Param;
using Siemens.Automation.Setup.Core.Runtime.Worker;
using Siemens.Automation.Setup.Lanlenor.Engine.Environ;
using Siemens.Automation.Setup.Lanlenor.Engine.Prod;

namespace Siemens.Automation.Setup.Lanlenor.Engine.Exec.CustomWorker
{
    /// <summary>
    /// Execution step Citamis: writes the start ("Before") and the end ("After") entry of the bundle
    /// into the Citamis file, when Citamis is active (Citamis.GetInstance() not null). The end entry says
    /// the run's result (from the steps that failed) and whether it ends in an immediate reboot.
    /// </summary>
    public class CitamisWorker : InstallWorkerTemplate
    {
        #region private members
        private readonly ProductEnvironment m_Environ;
        private readonly RuntimeConfig m_Config;
        private readonly string m_Context;
        #endregion

        /// <summary>Creates the worker; context is "Before" or "After".</summary>
        public CitamisWorker(ProductEnvironment env, RuntimeConfig config, string context)
        {
            m_Environ = env;
            m_Config = config;
            m_Context = context;
        }

        /// <summary>The steps that failed so far (set by the engine before the step starts).</summary>
        public List<StepArt> FailedSteps { get; set; }

        protected override object[] GetStartArguments()
        {
            return new object[] { m_Environ, m_Config, m_Context };
        }

        protected override object DoWorkInternal(object[] args)
        {
            SetContext("DoWorkInternal()");
            ProductEnvironment env = args[0] as ProductEnvironment;
            RuntimeConfig config = args[1] as RuntimeConfig;
            string context = args[2] as string;

            Citamis citamis = Citamis.GetInstance();
            // When Citamis is inactive, the step succeeds without writing anything.
            if (citamis == null)
            {
                RaiseLogMessage("Citamis is not active. Nothing to write.");
                RestoreContext();
                return (int)InstallerError.Success;
            }

            CitamisEntry entry = new CitamisEntry();
            entry.AddAttribute(Citamis.FormatTag.Action, GetBundleAction(env));
            entry.AddAttribute(Citamis.FormatTag.UnitType, "BU");
            if (config != null)
            {
                entry.AddAttribute(Citamis.FormatTag.Name, config.BundleTitleShort);
                // The Version attribute is added only when a release is set.
                if (config.BundleRelease != null)
                    entry.AddAttribute(Citamis.FormatTag.Version, config.BundleRelease.Complete);
                entry.AddAttribute(Citamis.FormatTag.ProductNo, config.BundleKey);
            }

            // Only "Before" (any case) writes the start entry. Any other context, including null,
            // writes the end entry.
            if (string.Compare(context, "Before", StringComparison.OrdinalIgnoreCase) == 0)
            {
                RaiseLogMessage("Writing Citamis start entry of the bundle");
                citamis.WriteEntryStart(entry);
            }
            else
            {
                RaiseLogMessage("Writing Citamis end entry of the bundle");
                // A null FailedSteps list counts as no failure.
                bool failed = FailedSteps != null && FailedSteps.Count > 0;
                // Result is "1" on failure and "0" otherwise. InstallException follows the same
                // flag.
                entry.AddAttribute(Citamis.FormatTag.Result, failed ? "1" : "0");
                entry.AddAttribute(Citamis.FormatTag.InstallException, failed ? "Yes" : "No");
                entry.AddAttribute(Citamis.FormatTag.Reboot, citamis.InstallReboot ? "Yes" : "No");
                citamis.WriteEntryEnd(entry);
            }
            RestoreContext();
            // Always succeeds, even when failed steps are reported.
            return (int)InstallerError.Success;
        }

        /// <summary>Install when any unit is added or repaired, Uninstall when units are only removed.</summary>
        private static string GetBundleAction(ProductEnvironment env)
        {
            // The first added or repaired unit returns "Install" at once. For example, one Remove
            // plus one AddLocal gives "Install". Only removals give "Uninstall", and no changes or
            // a null environment give "None".
            bool remove = false;
            if (env != null)
            {
                foreach (SetupUnit su in env.GetChangedUnits())
                {
                    if (su.Action == SelectionAction.AddLocal || su.Action == SelectionAction.Reinstall)
                        return "Install";
                    if (su.Action == SelectionAction.Remove)
                        remove = true;
                }
            }
            return remove ? "Uninstall" : "None";
        }
    }
}
