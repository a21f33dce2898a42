// Stand-in for Siemens.Automation.Setup.Core.Tools.RunningProcessList of the maker's library Siemens.Automation.Setup.Core (not served anywhere).
// The list of running processes, read with System.Diagnostics.Process.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;

namespace Siemens.Automation.Setup.Core.Tools
{
    /// <summary>Which processes a <see cref="RunningProcessList"/> holds.</summary>
    [Flags]
    public enum RunningProcessInfoFlags
    {
        /// <summary>Processes of the current session that can be read, except the current process.</summary>
        None = 0,
        /// <summary>Also the current process.</summary>
        IncludeCurrentProcess = 0x1,
        /// <summary>Also system processes whose program file cannot be read.</summary>
        IncludeKernelProcesses = 0x2,
        /// <summary>Also processes of other sessions (users).</summary>
        IncludeAllUsers = 0x4,
        /// <summary>Also processes of the test harness (vstest, xunit) that runs this code.</summary>
        IncludeExecTestProcesses = 0x8
    }

    /// <summary>
    /// A running process.
    /// </summary>
    public class RunningProcess
    {
        internal RunningProcess(Process process)
        {
            Id = process.Id;
            ProcessName = process.ProcessName;
            try
            {
                ProcessModule module = process.MainModule;
                FullPath = module.FileName;
                MainModuleName = module.ModuleName;
            }
            catch (Win32Exception) { }           // no access (system process or other user)
            catch (InvalidOperationException) { } // ended meanwhile
            catch (NotSupportedException) { }
            try { WindowTitle = process.MainWindowTitle; }
            catch (InvalidOperationException) { }
            catch (NotSupportedException) { }
            Name = string.IsNullOrEmpty(FullPath) ? ProcessName : Path.GetFileName(FullPath);
        }

        /// <summary>Process id.</summary>
        public int Id { get; private set; }
        /// <summary>File name of the program, e.g. "notepad.exe" (the process name if it cannot be read).</summary>
        public string Name { get; private set; }
        /// <summary>Module name of the main module.</summary>
        public string MainModuleName { get; private set; }
        /// <summary>Full path of the program file (null if it cannot be read).</summary>
        public string FullPath { get; private set; }
        /// <summary>Process name as the system shows it.</summary>
        public string ProcessName { get; private set; }
        /// <summary>Title of the main window (empty if none).</summary>
        public string WindowTitle { get; private set; }

        public override string ToString()
        {
            return string.Format("{0} ({1}): {2} '{3}'", Name, Id, FullPath, WindowTitle);
        }
    }

    /// <summary>
    /// The processes running now (read at creation and by <see cref="Refresh"/>).
    /// </summary>
    public class RunningProcessList : IEnumerable<RunningProcess>
    {
        #region private members
        private static readonly string[] s_TestProcesses = { "testhost", "vstest.console", "xunit.console", "dotnet" };
        private readonly RunningProcessInfoFlags m_Flags;
        private List<RunningProcess> m_Processes = new List<RunningProcess>();
        #endregion

        /// <summary>All processes of all users, including the current one.</summary>
        public RunningProcessList()
            : this(RunningProcessInfoFlags.IncludeCurrentProcess | RunningProcessInfoFlags.IncludeKernelProcesses
                   | RunningProcessInfoFlags.IncludeAllUsers | RunningProcessInfoFlags.IncludeExecTestProcesses)
        {
        }

        /// <summary>The processes selected by <paramref name="flags"/>.</summary>
        public RunningProcessList(RunningProcessInfoFlags flags)
        {
            m_Flags = flags;
            Refresh();
        }

        /// <summary>Reads the running processes again.</summary>
        public void Refresh()
        {
            List<RunningProcess> list = new List<RunningProcess>();
            int currentId;
            int currentSession;
            using (Process current = Process.GetCurrentProcess())
            {
                currentId = current.Id;
                currentSession = current.SessionId;
            }
            foreach (Process process in Process.GetProcesses())
            {
                using (process)
                {
                    if (process.Id == currentId && !Has(RunningProcessInfoFlags.IncludeCurrentProcess))
                        continue;
                    if (!Has(RunningProcessInfoFlags.IncludeAllUsers) && SessionOf(process) != currentSession)
                        continue;
                    RunningProcess info;
                    try
                    {
                        info = new RunningProcess(process);
                    }
                    catch (InvalidOperationException)
                    {
                        continue; // the process ended meanwhile
                    }
                    if (info.FullPath == null && !Has(RunningProcessInfoFlags.IncludeKernelProcesses))
                        continue;
                    if (!Has(RunningProcessInfoFlags.IncludeExecTestProcesses)
                        && Array.Exists(s_TestProcesses, t => string.Equals(t, info.ProcessName, StringComparison.OrdinalIgnoreCase)))
                        continue;
                    list.Add(info);
                }
            }
            m_Processes = list;
        }

        public IEnumerator<RunningProcess> GetEnumerator()
        {
            return m_Processes.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private bool Has(RunningProcessInfoFlags flag)
        {
            return (m_Flags & flag) == flag;
        }

        private static int SessionOf(Process process)
        {
            try { return process.SessionId; }
            catch (InvalidOperationException) { return -1; }
        }
    }
}
