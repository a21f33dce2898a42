using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Siemens.Automation.Setup.Core;
using Siemens.Automation.Setup.Lanlenor.Engine.Environ.AdsLanlenorItems;
using Siemens.Automation.Setup.Lanlenor.Engine.Exec.AdsWorker;
using Siemens.Automation.Setup.Lanlenor.Engine.Prod;

namespace Siemens.Automation.Setup.Lanlenor.Engine.Exec
{
    /// <summary>
    /// Finds the blockers (running processes, locked files) that the MSI packages of setup units declare
    /// in their table ADS_LANLENOR_FileProcessInUse.
    /// </summary>
    public static class CheckProcesses
    {
        #region public methods
        /// <summary>
        /// Checks the blockers of the given setup units. The result is ProcessRunning with the list of the
        /// blockers found as error message (one a line), or OK when nothing blocks.
        /// </summary>
        public static OperationResult<WorkerPrepareResult> CheckForRunningProcesses(List<SetupUnit> units)
        {
            MessageSender log = new MessageSender("CheckProcesses");
            log.SetContext("CheckForRunningProcesses()");
            // With /nolockcheck the result is always OK, and no process is listed and no file is
            // opened.
            if (Installer.CommandLine.NoLockCheck)
            {
                log.RaiseLogMessage("Blocking processes and locked files are not looked for (/nolockcheck)");
                log.RestoreContext();
                return new OperationResult<WorkerPrepareResult>(WorkerPrepareResult.OK);
            }

            List<string> blockers = new List<string>();
            // The process list is taken once for all units. The names are upper-cased so that the
            // Contains below ignores case.
            List<string> runningNames = GetRunningProcessNames();

            foreach (SetupUnit su in units)
            {
                MsiSetupPlus msi = su == null ? null : su.MsiSetup as MsiSetupPlus;
                if (msi == null || msi.FilesProcessesInUse == null)
                    continue;

                foreach (FileProcessInUse item in msi.FilesProcessesInUse)
                {
                    string blocker = null;
                    if (item.Type == FileOrProcessType.Process)
                    {
                        // ProcessName has no extension, so the declared name loses it before
                        // matching. For example, "Tool.exe" is compared as "TOOL".
                        string name = Path.GetFileNameWithoutExtension(item.Name ?? string.Empty);
                        if (!string.IsNullOrEmpty(name) && runningNames.Contains(name.ToUpperInvariant()))
                            blocker = string.IsNullOrEmpty(item.AppName) ? item.Name : item.AppName + " (" + item.Name + ")";
                    }
                    else
                    {
                        string file = GetFilePath(item);
                        if (IsFileLocked(file))
                            blocker = string.IsNullOrEmpty(item.AppName) ? file : item.AppName + " (" + file + ")";
                    }

                    // The same blocker text from several units or rows is listed once, and only
                    // its first occurrence is logged.
                    if (blocker != null && !blockers.Contains(blocker))
                    {
                        log.RaiseLogMessage(LogMessageSeverity.Warning, su.Name + " is blocked by: " + item.ToString());
                        blockers.Add(blocker);
                    }
                }
            }

            OperationResult<WorkerPrepareResult> result;
            if (blockers.Count > 0)
                result = new OperationResult<WorkerPrepareResult>(WorkerPrepareResult.ProcessRunning, string.Join(Environment.NewLine, blockers.ToArray()));
            else
                result = new OperationResult<WorkerPrepareResult>(WorkerPrepareResult.OK);

            log.RestoreContext();
            return result;
        }
        #endregion

        #region private methods
        private static List<string> GetRunningProcessNames()
        {
            List<string> names = new List<string>();
            foreach (Process p in Process.GetProcesses())
            {
                try
                {
                    // ProcessName throws InvalidOperationException once the process has exited, so
                    // such a process is left out of the list.
                    names.Add(p.ProcessName.ToUpperInvariant());
                }
                catch (InvalidOperationException)
                {
                    // the process has ended meanwhile
                }
                finally
                {
                    p.Dispose();
                }
            }
            return names;
        }

        private static string GetFilePath(FileProcessInUse item)
        {
            string path = item.Path;
            if (!string.IsNullOrEmpty(path) && Installer.BundleProperties != null)
                path = Installer.BundleProperties.ResolvePlaceholders(path);
            if (string.IsNullOrEmpty(path))
                return item.Name;
            // A path that resolves to an existing directory is combined with Name. Any other
            // non-empty path is taken as the full file path. An empty path falls back to Name
            // alone.
            if (Directory.Exists(path) && !string.IsNullOrEmpty(item.Name))
                return Path.Combine(path, item.Name);
            return path;
        }

        private static bool IsFileLocked(string file)
        {
            if (string.IsNullOrEmpty(file) || !File.Exists(file))
                return false;
            try
            {
                // Opening with FileShare.None fails while any other handle is open on the file. A
                // missing file counts as not locked, and a file whose access is denied counts as
                // locked.
                using (new FileStream(file, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                {
                }
                return false;
            }
            catch (IOException)
            {
                return true;
            }
            catch (UnauthorizedAccessException)
            {
                return true;
            }
        }
        #endregion
    }
}
