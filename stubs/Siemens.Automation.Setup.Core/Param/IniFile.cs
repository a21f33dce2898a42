// Stand-in for Siemens.Automation.Setup.Core.Param.IniFile of the maker's library Siemens.Automation.Setup.Core (not served anywhere).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Siemens.Automation.Setup.Core;

namespace Siemens.Automation.Setup.Core.Param
{
    /// <summary>
    /// Reads and writes an ini file: <c>[SECTION]</c> headers, <c>key=value</c> lines and free lines
    /// (list sections), <c>;</c> comments. Section names and keys are case-insensitive; the first
    /// occurrence of a key counts. The file keeps the encoding it was read with (byte order mark),
    /// a new file is written in the system's default encoding.
    /// </summary>
    public class IniFile : MessageSender, IIniFile
    {
        #region private members
        private readonly List<IniSection> m_Sections = new List<IniSection>();
        private readonly Dictionary<string, IniSection> m_SectionsByName =
            new Dictionary<string, IniSection>(StringComparer.OrdinalIgnoreCase);
        private Encoding m_Encoding = Encoding.Default;
        #endregion

        #region constructors
        /// <summary>Creates an empty ini file.</summary>
        public IniFile()
        {
        }
        #endregion

        #region public properties
        /// <summary>Names of the sections, in file order.</summary>
        public List<string> SectionNames
        {
            get { return m_Sections.ConvertAll(s => s.Name); }
        }

        /// <summary>The section of that name; null if the file has none.</summary>
        public IIniSection this[string sectionName]
        {
            get { return FindSection(sectionName); }
        }
        #endregion

        #region file access
        /// <summary>
        /// Reads the file, replacing the current content. False if the file does not exist or cannot be read.
        /// </summary>
        public virtual bool LoadFile(string path)
        {
            m_Sections.Clear();
            m_SectionsByName.Clear();
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                RaiseLogMessage(LogMessageSeverity.Error, "Ini file not found: " + path);
                return false;
            }
            try
            {
                using (StreamReader reader = new StreamReader(path, Encoding.Default, true))
                {
                    IniSection current = null;
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        current = ParseLine(line.Trim(), current);
                    }
                    m_Encoding = reader.CurrentEncoding;
                }
            }
            catch (Exception ex)
            {
                RaiseLogMessage(LogMessageSeverity.Error, "Ini file cannot be read: " + path, ex.ToString());
                return false;
            }
            return true;
        }

        /// <summary>Writes the content to the file (replacing it). False on failure.</summary>
        public virtual bool WriteFile(string path)
        {
            try
            {
                File.WriteAllLines(path, GetContent().ToArray(), m_Encoding);
                return true;
            }
            catch (Exception ex)
            {
                RaiseLogMessage(LogMessageSeverity.Error, "Ini file cannot be written: " + path, ex.ToString());
                return false;
            }
        }

        /// <summary>The whole content as the lines of an ini file.</summary>
        public List<string> GetContent()
        {
            List<string> content = new List<string>();
            foreach (IniSection section in m_Sections)
            {
                if (content.Count > 0)
                    content.Add(string.Empty);
                content.Add("[" + section.Name + "]");
                content.AddRange(section.Lines);
            }
            return content;
        }
        #endregion

        #region reading
        /// <summary>True if the file has the section.</summary>
        public bool ContainsSection(string sectionName)
        {
            return FindSection(sectionName) != null;
        }

        /// <summary>The lines of the section (<c>key=value</c> and free lines); empty if the file has none.</summary>
        public List<string> ReadSection(string sectionName)
        {
            IniSection section = FindSection(sectionName);
            return section != null ? section.Lines : new List<string>();
        }

        /// <summary>The value of the key; null if it is missing.</summary>
        public string ReadValue(string sectionName, string key)
        {
            IniSection section = FindSection(sectionName);
            return section != null ? section.GetValue(key, null) : null;
        }

        /// <summary>The value converted to T; <paramref name="defaultValue"/> if it is missing or does not convert.</summary>
        public T ReadSectionValue<T>(string sectionName, string key, T defaultValue)
        {
            return ConvertValue(ReadValue(sectionName, key), defaultValue);
        }

        /// <summary>The value of a defined key converted to T; <paramref name="defaultValue"/> if it is missing or does not convert.</summary>
        public T ReadSectionValue<T>(SectionValueDefinition value, T defaultValue)
        {
            return ReadSectionValue(value.SectionName, value.FriendlyName, defaultValue);
        }
        #endregion

        #region writing
        /// <summary>Sets the value of the key, adding the section and the key as needed.</summary>
        public void WriteValue(string sectionName, string key, string value)
        {
            IniSection section = FindSection(sectionName);
            if (section == null)
                section = AddSection(sectionName);
            section.SetValue(key, value ?? string.Empty);
        }

        /// <summary>Sets the value of a defined key.</summary>
        public void WriteValue(SectionValueDefinition value, string newValue)
        {
            WriteValue(value.SectionName, value.FriendlyName, newValue);
        }
        #endregion

        #region value conversion
        /// <summary>
        /// Converts an ini value to T: bool takes 1/0, true/false, yes/no, on/off; numbers are read
        /// invariantly (ints also as 0x hex); enums by name or number. Returns <paramref name="defaultValue"/>
        /// for a null value, an empty non-string value or a value that does not convert.
        /// </summary>
        public static T ConvertValue<T>(string value, T defaultValue)
        {
            if (value == null)
                return defaultValue;
            Type type = typeof(T);
            if (type == typeof(string) || type == typeof(object))
                return (T)(object)value;
            value = value.Trim();
            if (value.Length == 0)
                return defaultValue;
            Type target = Nullable.GetUnderlyingType(type) ?? type;
            try
            {
                if (target == typeof(bool))
                {
                    switch (value.ToLowerInvariant())
                    {
                        case "1": case "true": case "yes": case "on": return (T)(object)true;
                        case "0": case "false": case "no": case "off": return (T)(object)false;
                        default: return defaultValue;
                    }
                }
                if (target.IsEnum)
                    return (T)Enum.Parse(target, value, true);
                if (target == typeof(int) && value.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
                    return (T)(object)int.Parse(value.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                return (T)Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }
        #endregion

        #region private methods
        private IniSection FindSection(string sectionName)
        {
            IniSection section;
            if (sectionName != null && m_SectionsByName.TryGetValue(sectionName.Trim(), out section))
                return section;
            return null;
        }

        private IniSection AddSection(string sectionName)
        {
            IniSection section = new IniSection(sectionName.Trim());
            m_Sections.Add(section);
            m_SectionsByName.Add(section.Name, section);
            return section;
        }

        private IniSection ParseLine(string line, IniSection current)
        {
            if (line.Length == 0 || line[0] == ';')
                return current;
            if (line[0] == '[' && line.IndexOf(']') > 0)
            {
                string name = line.Substring(1, line.IndexOf(']') - 1).Trim();
                return FindSection(name) ?? AddSection(name);
            }
            if (current == null)
            {
                RaiseLogMessage(LogMessageSeverity.Verbose, "Ini line outside of a section ignored: " + line);
                return null;
            }
            current.AddLine(line);
            return current;
        }
        #endregion

        #region nested class IniSection
        /// <summary>One section: its lines in file order, each a key/value pair or a free line.</summary>
        private class IniSection : IIniSection
        {
            private readonly string m_Name;
            // Key null = free line (Value holds the line).
            private readonly List<KeyValuePair<string, string>> m_Entries = new List<KeyValuePair<string, string>>();

            public IniSection(string name)
            {
                m_Name = name;
            }

            public string Name
            {
                get { return m_Name; }
            }

            public ICollection<string> Keys
            {
                get
                {
                    List<string> keys = new List<string>();
                    foreach (KeyValuePair<string, string> entry in m_Entries)
                    {
                        if (entry.Key != null && !keys.Exists(k => string.Equals(k, entry.Key, StringComparison.OrdinalIgnoreCase)))
                            keys.Add(entry.Key);
                    }
                    return keys;
                }
            }

            public List<string> Lines
            {
                get { return m_Entries.ConvertAll(e => e.Key != null ? e.Key + "=" + e.Value : e.Value); }
            }

            public void AddLine(string line)
            {
                int pos = line.IndexOf('=');
                if (pos > 0)
                    m_Entries.Add(new KeyValuePair<string, string>(line.Substring(0, pos).Trim(), line.Substring(pos + 1).Trim()));
                else
                    m_Entries.Add(new KeyValuePair<string, string>(null, line));
            }

            public void SetValue(string key, string value)
            {
                key = key.Trim();
                int index = IndexOf(key);
                if (index < 0)
                    m_Entries.Add(new KeyValuePair<string, string>(key, value));
                else
                    m_Entries[index] = new KeyValuePair<string, string>(m_Entries[index].Key, value);
            }

            public bool ContainsKey(string key)
            {
                return IndexOf(key) >= 0;
            }

            public T GetValue<T>(string key, T defaultValue)
            {
                return ConvertValue(GetValue(key, null), defaultValue);
            }

            public string GetValue(string key, string defaultValue)
            {
                int index = IndexOf(key);
                return index >= 0 ? m_Entries[index].Value : defaultValue;
            }

            private int IndexOf(string key)
            {
                if (key == null)
                    return -1;
                key = key.Trim();
                return m_Entries.FindIndex(e => e.Key != null && string.Equals(e.Key, key, StringComparison.OrdinalIgnoreCase));
            }
        }
        #endregion
    }
}
