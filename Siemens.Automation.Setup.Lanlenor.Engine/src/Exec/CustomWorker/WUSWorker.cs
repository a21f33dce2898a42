/*
 * Writes an embedded executable resource to the temp folder and starts it with the worker's
 * command string as its only argument, without waiting for it to finish. When the process exits,
 * the Exited handler deletes the temp copy. DoWorkInternal returns 0 on every path, so write or
 * start failures show up only in the log.
 */
using System;
using System.Diagnostics;
using System.IO;
using Siemens.Automation.Setup.Core.Runtime.Worker;
using Siemens.Automation.Setup.Core.Msi;
using Siemens.Automation.Setup.Core;

namespace Siemens.Automation.Setup.Lanlenor.Engine.Exec.CustomWorker
{
    /// <summary>
    /// Worker whose single start argument is the command string passed to the helper executable.
    /// </summary>
    internal class WUSWorker : InstallWorkerTemplate
    {
        /// <summary>
        /// Set only by the constructor; GetStartArguments passes it at index 0.
        /// </summary>
        public string WUSCommand { get; private set; }

        public WUSWorker(string command)
        {
            WUSCommand = command;
        }

        #region InstallWorkerTemplate
        /// <summary>
        /// If args is empty or its first item is not a string, wusArg ends up empty or null, and
        /// the context then reads "WUS_()".
        /// </summary>
        protected override object DoWorkInternal(object[] args)
        {
            string wusArg = string.Empty;
            if (args.Length > 0)
                wusArg = args[0] as string;

            SetContext(string.Format("WUS_{0}()", wusArg));

            string tempdir = Path.GetTempPath();
            // The file name is fixed, so any earlier copy in the temp folder is replaced by
            // StreamOutFile.
            string fpath = Path.Combine(tempdir, "WinUpdPause.exe");

            try
            {
                // A copy that cannot be deleted makes StreamOutFile rethrow, and the call is then
                // skipped here with a warning.
                StreamOutFile(fpath, Siemens.Automation.Setup.Lanlenor.Engine.Properties.Resources.WinUpdPause);
            }
            catch (Exception e)
            {
                RaiseLogMessage(LogMessageSeverity.Warning, String.Format("WUSFile could not be written. Call skipped: {0} ({1})", fpath, e.Message));
                RestoreContext();
                return 0;
            }

            if (File.Exists(fpath))
            {
                try
                {
                    // The bool result is not used. The process runs on, and its file is removed
                    // later by Process_Exited.
                    CallWUPAsynchron(fpath, wusArg);
                }
                catch (Exception e)
                {
                    RaiseLogMessage(LogMessageSeverity.Information, String.Format("{0} throws exception: {1}", fpath, e.Message));
                }
            }
            else
            {
                RaiseLogMessage(LogMessageSeverity.Warning, "WUSFile could not be found. Call skipped: " + fpath);
            }
            RestoreContext();
            return 0;
        }

        protected override object[] GetStartArguments()
        {
            // DoWorkInternal reads this string as args[0].
            return new object[] {WUSCommand};
        }

        #endregion // InstallWorkerTemplate

        #region Helper methods

        /// <summary>
        /// Unlike the static variant, this version rethrows when the old file cannot be deleted. It
        /// calls RestoreContext first so that the context set on entry is still undone.
        /// </summary>
        private void StreamOutFile(string filePath, byte[] fileContent)
        {
            SetContext("StreamOutFile()");
            string fileName = Path.GetFileName(filePath);

            RaiseLogMessage(LogMessageSeverity.Verbose, "Streamin out file into path: " + filePath);
            if (File.Exists(filePath))
            {
                RaiseLogMessage(LogMessageSeverity.Verbose, "File is already present. Tryning to cleanup...");
                try
                {
                    File.Delete(filePath);
                }
                catch (Exception ex)
                {
                    RaiseLogMessage(LogMessageSeverity.Warning, "Existing file could not be deleted: " + ex.Message);
                    RestoreContext();
                    throw;
                }
            }

            if (!File.Exists(filePath))
            {
                using (FileStream fs = new FileStream(filePath, FileMode.Create))
                {
                    int bufSize = 2048;
                    int bytesWritten = 0;
                    // Same chunked write as the static helper: at most 2048 bytes per write, with
                    // the last write trimmed to the remaining length.
                    while (bytesWritten < fileContent.Length)
                    {
                        if (bufSize > (fileContent.Length - bytesWritten))
                        {
                            bufSize = fileContent.Length - bytesWritten;
                        }

                        fs.Write(fileContent, bytesWritten, bufSize);
                        bytesWritten += bufSize;
                    }
                }
            }

            RestoreContext();
        }

        #endregion // Internal methods

        #region Call executables

        /// <summary>
        /// Starts the executable and returns at once. It returns true only when a Process object
        /// was obtained, and any start exception is logged and turned into false.
        /// </summary>
        private bool CallWUPAsynchron(string pathtoexe, string arg1)
        {
            bool success = false;
            SetContext(string.Format("CallWUPAsynchron_{0}", arg1));
            try
            {
                ProcessStartInfo psi = new ProcessStartInfo();
                psi.FileName = pathtoexe;
                psi.Arguments = arg1;
                Process proc = Process.Start(psi);
                if (proc != null)
                {
                    RaiseLogMessage(LogMessageSeverity.Verbose, string.Format("Call succeeded: {0} arg1={1}", pathtoexe.ToString(), arg1));
                    // activate the Exited event, and set the EnableRaisingEvents to true    
                    proc.EnableRaisingEvents = true;
                    // The handler deletes the executable after the process ends, using the path
                    // stored in the process's StartInfo.
                    proc.Exited += new EventHandler(Process_Exited);
                    success = true;
                }
                else
                {
                    RaiseLogMessage(LogMessageSeverity.Verbose, string.Format("Call failed: {0} arg1={1}", pathtoexe.ToString(), arg1));
                }
            }
            catch (Exception ex)
            {
                RaiseLogMessage(LogMessageSeverity.Information, string.Format("{0} throws exception: {1}", pathtoexe.ToString(), ex.Message));
            }

            RestoreContext();
            return success;
        }

        /// <summary>
        /// Runs when the started process exits. It deletes the file named in the process's
        /// StartInfo if it still exists and logs any error, because nothing up the call stack
        /// catches it.
        /// </summary>
        private void Process_Exited(object sender, EventArgs e)
        {
            SetContext(String.Format("Process_Exited", new object[0]));
            try
            {
                Process p = (Process)sender;
                if (p != null)
                {
                    string pathtoexe = p.StartInfo.FileName;

                    if (File.Exists(pathtoexe))
                    {
                        RaiseLogMessage(LogMessageSeverity.Verbose, "Process exited. Tryning to cleanup temp file: " + pathtoexe);
                        File.Delete(pathtoexe);
                    }
                }
            }
            catch (Exception ex)
            {
                RaiseLogMessage(LogMessageSeverity.Information, String.Format("Process_Exited throws exception while deleting tempfile: {0}", ex.Message));
            }
            RestoreContext();
        }
        #endregion // Call WUPExecutable
    }
}
