using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using Siemens.Automation.Setup.Core;

namespace Siemens.Automation.Setup.Lanlenor.Engine.Exec.PlugIn
{
    /// <summary>
    /// Calls the SeCon (security controller) program. The caller sets ProcessProperties.FileName (and the
    /// working directory); CallFunction starts the program as
    /// <c>&lt;program&gt; &lt;FunctionName&gt; "&lt;opFile&gt;"</c> and returns its exit code.
    /// </summary>
    public static class SeconExe
    {
        #region enums
        /// <summary>The functions of SeCon.</summary>
        public enum FunctionName
        {
            Null,
            ApplyFeatures,
            UninstallFeatures,
            CancelSetFeatures,
            ReturnFeatures
        }
        #endregion

        #region constants
        /// <summary>Returned when the program does not exist.</summary>
        public const int FileNotFound = -777;
        /// <summary>Returned when the program could not be started.</summary>
        public const int StartFailed = -888;
        /// <summary>Returned when the program did not end within the timeout and was stopped.</summary>
        public const int TimedOut = -999;
        #endregion

        #region private members
        /// <summary>
        /// One shared instance serves every caller. CallFunction copies only FileName and
        /// WorkingDirectory from it, so other settings made here have no effect.
        /// </summary>
        private static readonly ProcessStartInfo s_ProcessProperties = new ProcessStartInfo();
        #endregion

        /// <summary>Start information of the SeCon program (FileName, WorkingDirectory).</summary>
        public static ProcessStartInfo ProcessProperties
        {
            get { return s_ProcessProperties; }
        }

        /// <summary>
        /// Runs the SeCon function on the OP file and waits for the end; timeout in minutes (0 or less: no limit).
        /// Returns the exit code of SeCon, or FileNotFound, StartFailed, TimedOut.
        /// </summary>
        public static int CallFunction(FunctionName function, string opFile, int timeout)
        {
            MessageSender log = new MessageSender("SeconExe");
            log.SetContext("CallFunction()");
            int ret;
            string fileName = s_ProcessProperties.FileName;
            // File.Exists is also false for a directory or an inaccessible path, which likewise
            // yields FileNotFound.
            if (string.IsNullOrEmpty(fileName) || !File.Exists(fileName))
            {
                log.RaiseLogMessage(LogMessageSeverity.Error, "SeCon program not found: " + fileName);
                log.RestoreContext();
                return FileNotFound;
            }

            // The function goes on the command line as its enum member name, so renaming a member
            // changes what SeCon receives.
            ProcessStartInfo info = new ProcessStartInfo(fileName, string.Format("{0} \"{1}\"", function, opFile));
            info.WorkingDirectory = s_ProcessProperties.WorkingDirectory;
            // Shell execution is off so the file is started directly and CreateNoWindow is
            // honored.
            info.UseShellExecute = false;
            info.CreateNoWindow = true;
            log.RaiseLogMessage("Starting SeCon: " + info.FileName + " " + info.Arguments);
            try
            {
                using (Process process = Process.Start(info))
                {
                    // Minutes are converted to milliseconds for WaitForExit.
                    bool ended = timeout > 0 ? process.WaitForExit(timeout * 60 * 1000) : WaitForever(process);
                    if (ended)
                    {
                        ret = process.ExitCode;
                    }
                    else
                    {
                        log.RaiseLogMessage(LogMessageSeverity.Error, "SeCon did not end within " + timeout + " minutes and is stopped");
                        // The process is killed without waiting, and TimedOut is returned in place
                        // of an exit code.
                        process.Kill();
                        ret = TimedOut;
                    }
                }
            }
            catch (Win32Exception ex)
            {
                log.RaiseLogMessage(LogMessageSeverity.Error, "SeCon could not be started: " + ex.Message);
                ret = StartFailed;
            }
            catch (InvalidOperationException ex)
            {
                log.RaiseLogMessage(LogMessageSeverity.Error, "SeCon could not be started: " + ex.Message);
                ret = StartFailed;
            }
            log.RestoreContext();
            return ret;
        }

        /// <summary>
        /// Wraps the unbounded wait to match the bool result of the timed overload; always returns
        /// true.
        /// </summary>
        private static bool WaitForever(Process process)
        {
            process.WaitForExit();
            return true;
        }
    }
}
