// Stand-in for Siemens.Automation.Setup.Core.Param.Citamis of the maker's library Siemens.Automation.Setup.Core (not served anywhere).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Siemens.Automation.Setup.Core;

namespace Siemens.Automation.Setup.Core.Param
{
    /// <summary>
    /// The machine's setup history <c>Citamis.str</c> in the Windows folder: one line per event,
    /// <c>KIND;Tag=value;...</c> (kinds SETUPSTART, SETUPEND, START, END), appended by every setup.
    /// </summary>
    public class Citamis : MessageSender
    {
        #region nested types
        /// <summary>The attributes of a Citamis line, in the order they are written.</summary>
        public enum FormatTag
        {
            Date,
            Time,
            Action,
            Name,
            UnitType,
            Version,
            ProductNo,
            Result,
            InstallException,
            Warning,
            Reboot
        }
        #endregion

        #region private members
        private const string s_FileName = "Citamis.str";
        private static readonly object s_Lock = new object();
        private static Citamis s_Instance;
        private readonly string m_FilePath;
        #endregion

        #region constructors
        private Citamis(string filePath)
        {
            m_FilePath = filePath;
        }
        #endregion

        #region public properties
        /// <summary>Set when the setup ends with an immediate reboot; the bundle's end entry writes it (Reboot).</summary>
        public bool InstallReboot { get; set; }
        #endregion

        #region public methods
        /// <summary>
        /// The history of this machine; null when there is no Windows folder (neither the special folder nor %windir%/%SystemRoot%).
        /// </summary>
        public static Citamis GetInstance()
        {
            lock (s_Lock)
            {
                if (s_Instance == null)
                {
                    string windowsFolder = Environment.GetFolderPath(Environment.SpecialFolder.Windows);
                    if (string.IsNullOrEmpty(windowsFolder))
                        windowsFolder = Environment.GetEnvironmentVariable("windir");
                    if (string.IsNullOrEmpty(windowsFolder))
                        windowsFolder = Environment.GetEnvironmentVariable("SystemRoot");
                    if (!string.IsNullOrEmpty(windowsFolder))
                        s_Instance = new Citamis(System.IO.Path.Combine(windowsFolder, s_FileName));
                }
                return s_Instance;
            }
        }

        /// <summary>Writes the line of a setup unit's start.</summary>
        public void WriteEntryStart(CitamisEntry entry)
        {
            WriteLine("START", entry);
        }

        /// <summary>Writes the line of a setup unit's end (with its result).</summary>
        public void WriteEntryEnd(CitamisEntry entry)
        {
            WriteLine("END", entry);
        }
        #endregion

        #region private methods
        private void WriteLine(string kind, CitamisEntry entry)
        {
            DateTime now = DateTime.Now;
            if (!entry.Contains(FormatTag.Date))
                entry.AddAttribute(FormatTag.Date, now.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
            if (!entry.Contains(FormatTag.Time))
                entry.AddAttribute(FormatTag.Time, now.ToString("HH:mm:ss", CultureInfo.InvariantCulture));
            string line = kind + ";" + entry.ToString() + Environment.NewLine;
            lock (s_Lock)
            {
                try
                {
                    File.AppendAllText(m_FilePath, line, Encoding.Default);
                }
                catch (Exception ex)
                {
                    RaiseLogMessage(LogMessageSeverity.Warning, "Citamis entry not written to " + m_FilePath + ": " + ex.Message);
                }
            }
        }
        #endregion
    }

    /// <summary>
    /// The attributes of one Citamis line.
    /// </summary>
    public class CitamisEntry
    {
        #region private members
        private readonly SortedDictionary<Citamis.FormatTag, string> m_Attributes = new SortedDictionary<Citamis.FormatTag, string>();
        #endregion

        /// <summary>Sets an attribute (the value's string form; ';' is replaced by ',' to keep the line's format).</summary>
        public void AddAttribute(Citamis.FormatTag tag, object value)
        {
            string text = value != null ? Convert.ToString(value, CultureInfo.InvariantCulture) : string.Empty;
            m_Attributes[tag] = text.Replace(';', ',').Replace('\r', ' ').Replace('\n', ' ');
        }

        /// <summary>True if the attribute is set.</summary>
        public bool Contains(Citamis.FormatTag tag)
        {
            return m_Attributes.ContainsKey(tag);
        }

        /// <summary>The attributes as <c>Tag=value;...</c> in tag order.</summary>
        public override string ToString()
        {
            List<string> parts = new List<string>();
            foreach (KeyValuePair<Citamis.FormatTag, string> attribute in m_Attributes)
                parts.Add(attribute.Key + "=" + attribute.Value);
            return string.Join(";", parts.ToArray());
        }
    }
}
