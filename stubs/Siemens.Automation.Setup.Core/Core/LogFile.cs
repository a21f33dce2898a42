// Stand-in for Siemens.Automation.Setup.Core.LogFile of the maker's library Siemens.Automation.Setup.Core (not served anywhere).
// The setup's log: listens to MessageSender.AllMessages and writes every message whose severity is within LogLevel.
// Messages sent before Open() are kept in memory and those within LogLevel written when the file is opened.
using System;
using System.Collections.Generic;
using System.IO;
using Siemens.Automation.Setup.Core.Msi.Interop;

namespace Siemens.Automation.Setup.Core
{
    /// <summary>
    /// The log file of the setup (singleton).
    /// </summary>
    public class LogFile
    {
        #region public types and constants
        /// <summary>UI level of the installation; the values are those of Windows Installer's INSTALLUILEVEL.</summary>
        public enum UniInstallLevel
        {
            NoChange = 0,
            Default = 1,
            Silent = 2,
            Unattended = 3,
            Reduced = 4,
            Full = 5
        }

        /// <summary>Format of the time stamps in the log and the summary.</summary>
        public const string s_TimeStampFormat = "yyyy-MM-dd HH:mm:ss.fff";
        #endregion

        #region private members
        private static readonly object s_Lock = new object();
        private static LogFile s_Instance;

        private readonly List<KeyValuePair<int, string>> m_PendingLines = new List<KeyValuePair<int, string>>();
        private readonly Stack<string> m_Sections = new Stack<string>();
        private StreamWriter m_Writer;
        private string m_FullPath = Path.Combine(Path.GetTempPath(), "LANLENOR.log");
        private int m_LogLevel = 3;
        private int m_Errors;
        private int m_Warnings;
        private DateTime m_InstallationStart;
        #endregion

        #region construction
        private LogFile()
        {
            MessageSender.AllMessages += OnMessage;
        }

        /// <summary>The log file of this process.</summary>
        public static LogFile GetInstance()
        {
            lock (s_Lock)
            {
                if (s_Instance == null)
                    s_Instance = new LogFile();
                return s_Instance;
            }
        }
        #endregion

        #region properties
        /// <summary>Path of the log file (until Open: %TEMP%\LANLENOR.log).</summary>
        public string FullPath
        {
            get { return m_FullPath; }
        }

        /// <summary>Messages up to this severity level are written (0 errors ... 4 debug).</summary>
        public int LogLevel
        {
            get { return m_LogLevel; }
            set { m_LogLevel = value; }
        }

        /// <summary>Number of error messages so far.</summary>
        public int Errors
        {
            get { return m_Errors; }
        }

        /// <summary>Number of warning messages so far.</summary>
        public int Warnings
        {
            get { return m_Warnings; }
        }
        #endregion

        #region methods
        /// <summary>Creates the folder of <paramref name="fullPath"/>, opens the file for appending and writes the messages kept so far that are within LogLevel.</summary>
        public void Open(string fullPath)
        {
            lock (s_Lock)
            {
                string dir = Path.GetDirectoryName(Path.GetFullPath(fullPath));
                if (!string.IsNullOrEmpty(dir))
                    Directory.CreateDirectory(dir);
                if (m_Writer != null)
                    m_Writer.Dispose();
                FileStream stream = new FileStream(fullPath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete);
                m_Writer = new StreamWriter(stream) { AutoFlush = true };
                m_FullPath = fullPath;
                foreach (KeyValuePair<int, string> line in m_PendingLines)
                {
                    if (line.Key <= m_LogLevel)
                        m_Writer.WriteLine(line.Value);
                }
                m_PendingLines.Clear();
            }
        }

        /// <summary>Writes the start of the installation.</summary>
        public void InstallationStarts()
        {
            m_InstallationStart = DateTime.Now;
            WriteLine(string.Format("{0} | ===== Installation started =====", m_InstallationStart.ToString(s_TimeStampFormat)));
        }

        /// <summary>Writes the end of the installation with its duration and the numbers of errors and warnings.</summary>
        public void InstallationFinished()
        {
            DateTime now = DateTime.Now;
            TimeSpan duration = m_InstallationStart == DateTime.MinValue ? TimeSpan.Zero : now - m_InstallationStart;
            WriteLine(string.Format("{0} | ===== Installation finished (duration {1:hh\\:mm\\:ss}; errors: {2}; warnings: {3}) =====",
                now.ToString(s_TimeStampFormat), duration, m_Errors, m_Warnings));
        }

        /// <summary>Writes the start of a named section.</summary>
        public void WriteStartSection(string name)
        {
            lock (s_Lock)
            {
                m_Sections.Push(name);
            }
            WriteLine(string.Format("{0} | ----- START {1} -----", DateTime.Now.ToString(s_TimeStampFormat), name));
        }

        /// <summary>Writes the end of the section started last.</summary>
        public void WriteEndSection()
        {
            string name;
            lock (s_Lock)
            {
                name = m_Sections.Count > 0 ? m_Sections.Pop() : string.Empty;
            }
            WriteLine(string.Format("{0} | ----- END {1} -----", DateTime.Now.ToString(s_TimeStampFormat), name));
        }

        /// <summary>Windows Installer logging mode that matches the log level (msi.h INSTALLLOGMODE bits).</summary>
        public INSTALLOGMODE GetMsiLogAttributes()
        {
            // FATALEXIT, ERROR, WARNING, USER, INFO, OUTOFDISKSPACE, ACTIONSTART, ACTIONDATA, PROPERTYDUMP, COMMONDATA
            int mode = 0x1 | 0x2 | 0x4 | 0x8 | 0x10 | 0x80 | 0x100 | 0x200 | 0x400 | 0x800;
            if (m_LogLevel >= 3)
                mode |= 0x1000; // VERBOSE
            if (m_LogLevel >= 4)
                mode |= 0x2000; // EXTRADEBUG
            return (INSTALLOGMODE)mode;
        }
        #endregion

        #region private methods
        private void OnMessage(object sender, MessageEventArgs e)
        {
            int level = (int)e.Severity;
            lock (s_Lock)
            {
                if (level == (int)LogMessageSeverity.Error)
                    m_Errors++;
                else if (level == (int)LogMessageSeverity.Warning)
                    m_Warnings++;
            }
            if (level > m_LogLevel && m_Writer != null)
                return;

            string text = e.Message;
            if (!string.IsNullOrEmpty(e.Detail))
                text += " - " + e.Detail;
            WriteLine(string.Format("{0} | {1,-7} | {2} | {3} | {4}", e.Time.ToString(s_TimeStampFormat), LevelName(level),
                e.Sender, e.Context, text), level);
        }

        private static string LevelName(int level)
        {
            switch (level)
            {
                case 0: return "ERROR";
                case 1: return "WARNING";
                case 2: return "INFO";
                case 3: return "VERBOSE";
                case 4: return "DEBUG";
                default: return string.Empty;
            }
        }

        private void WriteLine(string line, int level = -1)
        {
            lock (s_Lock)
            {
                if (m_Writer != null)
                    m_Writer.WriteLine(line);
                else
                    m_PendingLines.Add(new KeyValuePair<int, string>(level, line));
            }
        }
        #endregion
    }
}
