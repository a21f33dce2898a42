/*
 * Pauses and resumes the native-image queue of .NET Framework 2.0 by running its ngen.exe, but
 * only when the current user is an administrator. The static s_PausedByMe flag ties the two calls
 * together, so ResumeQueue continues the queue only after PauseQueue in this process has requested
 * a pause. Instances exist only so the commands can log through MessageSender.
 */
using System;
using System.IO;
using System.Diagnostics;

namespace Siemens.Automation.Setup.Lanlenor.Engine.Environ
{
    using Siemens.Automation.Setup.Core;
    using Siemens.Automation.Setup.Core.Tools;

    public class NGenHandler : MessageSender
    {
        /// <summary>
        /// Set by PauseQueue once the pause command has been issued, whether or not ngen.exe was
        /// found, and cleared by ResumeQueue.
        /// </summary>
        private static bool s_PausedByMe = false;

        private NGenHandler()
        {
        }

        #region API

        public static bool NeedToHandle
        {
            get
            {
                return General.UserIsAdministrator();
            }
        }

        public static void PauseQueue()
        {
            if (NGenHandler.NeedToHandle)
            {
                NGenHandler ngenHandler = new NGenHandler();
                ngenHandler.CallNGen("queue pause", false);
                s_PausedByMe = true;
            }
        }

        public static void ResumeQueue()
        {
            if (NGenHandler.NeedToHandle && s_PausedByMe)
            {
                NGenHandler ngenHandler = new NGenHandler();
                ngenHandler.CallNGen("queue continue", false);
                NGenHandler.s_PausedByMe = false;
            }
        }

        #endregion api

        private void CallNGen(string arguments, bool waitForExit)
        {
            SetContext("CallNGen()");

            try
            {
                // The parent of the system folder is the Windows directory. For example,
                // C:\Windows\System32 leads to
                // C:\Windows\Microsoft.NET\Framework\v2.0.50727\ngen.exe.
                string winDir = Environment.GetFolderPath(Environment.SpecialFolder.System);
                winDir = Path.GetDirectoryName(winDir);
                winDir = Path.Combine(winDir, @"Microsoft.NET\Framework\v2.0.50727\ngen.exe");

                if (File.Exists(winDir))
                {
                    RaiseLogMessage(LogMessageSeverity.Verbose,
                                    "Call " + winDir + " " + arguments);

                    ProcessStartInfo NGenInfo = new ProcessStartInfo(winDir, arguments);
                    NGenInfo.CreateNoWindow = true;
                    NGenInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    NGenInfo.RedirectStandardOutput = true;
                    NGenInfo.UseShellExecute = false;

                    Process NGenStart = Process.Start(NGenInfo);

                    // When no process is returned, the failure is logged and the context is
                    // restored before the early return, keeping it balanced with SetContext.
                    if (NGenStart == null)
                    {
                        RaiseLogMessage("Call to NGEN.exe was not succeeded!");
                        RestoreContext();
                        return;
                    }

                    // Output is read only after the process exits when waiting; both callers shown
                    // pass false.
                    if (waitForExit)
                    {
                        NGenStart.WaitForExit();
                        RaiseLogMessage("EXIT CODE of ngen.exe: " + NGenStart.ExitCode.ToString());
                        RaiseLogMessage(NGenStart.StandardOutput.ReadToEnd());
                    }
                    else
                    {
                        RaiseLogMessage("Won't wait till the end of NGEN.exe call");
                    }
                }
                else
                {
                    RaiseLogMessage("NGEN will be not executed because the file is not found. Probably we are running on the machine with .NET 4.0 only");
                }
            }
            catch (Exception ex)
            {
                // Any exception while locating or starting ngen.exe is logged and does not
                // propagate to PauseQueue or ResumeQueue.
                RaiseLogMessage(ex);
            }

            RestoreContext();
        }
    }
}
