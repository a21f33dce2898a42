using System;
using System.Collections.Generic;
using Siemens.Automation.Setup.Core.Runtime.Worker;
using Siemens.Automation.Setup.Core;
using System.IO;

namespace Siemens.Automation.Setup.Lanlenor.Engine.Exec.CustomWorker
{
    /// <summary>
    /// This Worker will be started just before the ExecutionEngine stops and indicates the successfully end of the setup
    /// before executing the last action called StepArt.SetupComplete
    /// </summary>
    public class SetupIsCompleteWorker : InstallWorkerTemplate
    {
        /// <summary>
        /// The engine is handed back through GetStartArguments and arrives in DoWorkInternal as
        /// args[0].
        /// </summary>
        private ExecutionEngine m_Engine;
        /// <summary>
        /// Constructor with startup details used to delete interrupted installation info and remove package cache content.
        /// </summary>
        /// <param name="engine"></param>
        public SetupIsCompleteWorker(ExecutionEngine engine)
        {
            m_Engine = engine;
        }

        /// <summary>
        /// Delete the interrupted installation empty message file on execution
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        protected override object DoWorkInternal(object[] args)
        {
            SetContext("SetupComplete()");
            // args must hold at least one element. A null or non-engine value skips only the
            // package cache cleanup, and the interrupted-installation cleanup still runs.
            ExecutionEngine execEngine = args[0] as ExecutionEngine;
            // Delete empty message file for Reboot in Interrupted Installation
            Installer.InterruptedInstallation.Remove();
            Installer.InterruptedInstallation = null; // its life ends here: the later steps write no progress for a next run to resume

            // Delete AutoLogon and (Re-)Boot Start
            Siemens.Automation.Setup.Lanlenor.Engine.Environ.InterruptedInstallation.RemoveRestartEntry();

            // delete entries in %ProgramData%\Siemens\Automation\PackageCache
            RaiseLogMessage(LogMessageSeverity.Debug, "START cleaning PackageCache");
            if (execEngine != null)
            {
                string packageCacheRoot = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                packageCacheRoot = Path.Combine(packageCacheRoot, "Siemens\\Automation\\PackageCache");
                // Each product folder is deleted on its own. One failure is logged at Info and
                // does not stop the rest.
                foreach (string productKey in execEngine.GetUninstalledEditionMain())
                {
                    try
                    {
                        // productKey is used as a folder name relative to the cache root.
                        string cacheFolder = Path.Combine(packageCacheRoot, productKey);
                        RaiseLogMessage(LogMessageSeverity.Info, String.Format("Try to clean msp package cache in folder: {0}", cacheFolder));
                        // first try to delete any folder; Systems are typically a subfolder of their Total System - so the directory could be only partly deleted
                        if (Directory.Exists(cacheFolder))
                            Directory.Delete(cacheFolder, true);
                    }
                    catch(Exception ex)
                    {
                        RaiseLogMessage(LogMessageSeverity.Info, String.Format("Exception while deleting occured: {0}", ex.Message));
                    }
                }
                // This runs after the per-product deletions so that a root they emptied can be
                // removed as well.
                try
                {
                    // if nothing else is contained in package cache root dir, delete the dir itself
                    if (Directory.Exists(packageCacheRoot) 
                        && Directory.GetFiles(packageCacheRoot).Length == 0
                        && Directory.GetDirectories(packageCacheRoot).Length == 0)
                    {
                        RaiseLogMessage(LogMessageSeverity.Info, String.Format("Try to delete empty cache folder {0}", packageCacheRoot));
                        // A non-recursive delete throws if anything appeared in the folder
                        // meanwhile. The catch below only logs it.
                        Directory.Delete(packageCacheRoot);
                    }
                }
                catch (Exception ex)
                {
                    RaiseLogMessage(LogMessageSeverity.Info, String.Format("Exception while deleting occured: {0}", ex.Message));
                }
            }
            RaiseLogMessage(LogMessageSeverity.DebugEnd, "END cleaning PackageCache");

            RestoreContext();
            // This always returns 0, so cleanup failures never fail the setup.
            return 0;
        }

        /// <summary>
        /// Returns the StepList
        /// </summary>
        /// <returns></returns>
        protected override object[] GetStartArguments()
        {
            return new object[]{ m_Engine };
        }
    }
}
