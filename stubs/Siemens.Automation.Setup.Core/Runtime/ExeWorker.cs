// Stand-in for Siemens.Automation.Setup.Core.Runtime.Worker.ExeWorker of the maker's library Siemens.Automation.Setup.Core (not served anywhere).
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Siemens.Automation.Setup.Core;

namespace Siemens.Automation.Setup.Core.Runtime.Worker
{
    /// <summary>
    /// Runs an executable. The result is its exit code (0 when it is not waited for),
    /// <see cref="FileNotFound"/> when the file is missing, <see cref="UnknownException"/> on any other failure,
    /// <see cref="Timeout"/> when it runs longer than <see cref="WaitForApplicationTime"/>.
    /// </summary>
    public class ExeWorker : InstallWorkerTemplate
    {
        #region constants
        /// <summary>Result when the executable is not found.</summary>
        public const int FileNotFound = -777;

        /// <summary>Result when starting or waiting failed with an exception.</summary>
        public const int UnknownException = -888;

        /// <summary>Result when the process did not end within <see cref="WaitForApplicationTime"/> (Windows ERROR_TIMEOUT).</summary>
        public const int Timeout = 1460;

        private const int s_ErrorFileNotFound = 2;
        private const int s_PollMilliseconds = 200;
        #endregion

        #region public properties
        /// <summary>The executable (full path, or a name found in <see cref="WorkDir"/> or on PATH).</summary>
        public string ExePath { get; set; }

        /// <summary>The command line arguments.</summary>
        public string Arguments { get; set; }

        /// <summary>The working directory; the current one if empty.</summary>
        public string WorkDir { get; set; }

        /// <summary>Semicolon-separated process names (e.g. "setup.exe") waited for after the started process ends.</summary>
        public string WaitForApplication { get; set; }

        /// <summary>True: start the process and do not wait for it.</summary>
        public bool NoWait { get; set; }

        /// <summary>True: run without a window.</summary>
        public bool Silent { get; set; }

        /// <summary>Maximum time in seconds to wait for the process and the <see cref="WaitForApplication"/> processes; no limit if &lt;= 0.</summary>
        public int WaitForApplicationTime { get; set; }
        #endregion

        #region constructors
        /// <summary>Creates the worker (no time limit).</summary>
        public ExeWorker()
        {
            WaitForApplicationTime = -1;
        }
        #endregion

        #region protected methods
        /// <summary>All settings, taken at start.</summary>
        protected override object[] GetStartArguments()
        {
            return new object[] { ExePath, Arguments, WorkDir, WaitForApplication, NoWait, Silent, WaitForApplicationTime };
        }

        /// <summary>Starts the process and waits as set; returns the exit code or an error value.</summary>
        protected override object DoWorkInternal(params object[] args)
        {
            string exePath = ((string)args[0] ?? string.Empty).Trim().Trim('"');
            string arguments = (string)args[1] ?? string.Empty;
            string workDir = (string)args[2];
            string waitFor = (string)args[3];
            bool noWait = (bool)args[4];
            bool silent = (bool)args[5];
            int seconds = (int)args[6];

            if (exePath.Length == 0 || (System.IO.Path.IsPathRooted(exePath) && !File.Exists(exePath)))
            {
                RaiseLogMessage(LogMessageSeverity.Error, "Executable not found: " + exePath);
                return FileNotFound;
            }
            if (!System.IO.Path.IsPathRooted(exePath) && !string.IsNullOrEmpty(workDir) && File.Exists(System.IO.Path.Combine(workDir, exePath)))
                exePath = System.IO.Path.Combine(workDir, exePath);

            ProcessStartInfo startInfo = new ProcessStartInfo(exePath, arguments);
            startInfo.UseShellExecute = false;
            startInfo.CreateNoWindow = silent;
            if (silent)
                startInfo.WindowStyle = ProcessWindowStyle.Hidden;
            if (!string.IsNullOrEmpty(workDir) && Directory.Exists(workDir))
                startInfo.WorkingDirectory = workDir;

            DateTime deadline = seconds > 0 ? DateTime.Now.AddSeconds(seconds) : DateTime.MaxValue;
            try
            {
                RaiseLogMessage(LogMessageSeverity.Information, string.Format("Starting \"{0}\" {1}", exePath, arguments));
                using (Process process = Process.Start(startInfo))
                {
                    if (noWait)
                    {
                        RaiseLogMessage(LogMessageSeverity.Information, "Started without waiting: " + exePath);
                        return 0;
                    }
                    if (!process.WaitForExit(Remaining(deadline)))
                    {
                        RaiseLogMessage(LogMessageSeverity.Warning, string.Format("\"{0}\" did not end within {1} s", exePath, seconds));
                        return Timeout;
                    }
                    int exitCode = process.ExitCode;
                    RaiseLogMessage(LogMessageSeverity.Information, string.Format("\"{0}\" ended with exit code {1}", exePath, exitCode));
                    if (!string.IsNullOrEmpty(waitFor))
                    {
                        foreach (string name in waitFor.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                        {
                            string processName = System.IO.Path.GetFileNameWithoutExtension(name.Trim());
                            if (!WaitUntil(() => Process.GetProcessesByName(processName).Length == 0, deadline))
                                RaiseLogMessage(LogMessageSeverity.Warning, string.Format("Process {0} still runs after {1} s", processName, seconds));
                        }
                    }
                    return exitCode;
                }
            }
            catch (Win32Exception ex)
            {
                if (ex.NativeErrorCode == s_ErrorFileNotFound)
                {
                    RaiseLogMessage(LogMessageSeverity.Error, "Executable not found: " + exePath);
                    return FileNotFound;
                }
                RaiseLogMessage(LogMessageSeverity.Error, "Executable failed: " + exePath, ex.ToString());
                return UnknownException;
            }
            catch (Exception ex)
            {
                RaiseLogMessage(LogMessageSeverity.Error, "Executable failed: " + exePath, ex.ToString());
                return UnknownException;
            }
        }
        #endregion

        #region private methods
        // Milliseconds left until the deadline (-1: no limit, as Process.WaitForExit takes it).
        private static int Remaining(DateTime deadline)
        {
            if (deadline == DateTime.MaxValue)
                return -1;
            return (int)Math.Max(0, Math.Min(int.MaxValue, (deadline - DateTime.Now).TotalMilliseconds));
        }

        // Polls the condition until it holds (true) or the deadline passes (false).
        private static bool WaitUntil(Func<bool> condition, DateTime deadline)
        {
            while (!condition())
            {
                if (DateTime.Now >= deadline)
                    return false;
                Thread.Sleep(s_PollMilliseconds);
            }
            return true;
        }
        #endregion
    }
}
