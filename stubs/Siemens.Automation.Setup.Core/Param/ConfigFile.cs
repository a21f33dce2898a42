// Stand-in for Siemens.Automation.Setup.Core.Param.ConfigFile of the maker's library Siemens.Automation.Setup.Core (not served anywhere).
using System;
using System.Collections.Generic;
using System.Reflection;
using Siemens.Automation.Setup.Core;

namespace Siemens.Automation.Setup.Core.Param
{
    /// <summary>
    /// An ini file whose sections and keys are defined by a class derived from <see cref="SectionDefinition"/>
    /// (its <c>public static readonly</c> fields, found by reflection). Loading checks the file against the
    /// definitions: a missing required section or a version below the minimal version fails the load;
    /// obsolete, unknown and missing optional entries are logged.
    /// </summary>
    public class ConfigFile : IniFile
    {
        #region private members
        private readonly List<SectionDefinition> m_Definitions = new List<SectionDefinition>();
        private readonly Dictionary<SectionDefinition, List<SectionValueDefinition>> m_Values =
            new Dictionary<SectionDefinition, List<SectionValueDefinition>>();
        private readonly string m_MinimalVersion;
        private readonly SectionValueDefinition m_VersionValue;
        private string m_Path;
        #endregion

        #region constructors
        /// <summary>A configuration file without version check.</summary>
        /// <param name="definitionType">the class whose public static fields define the sections</param>
        public ConfigFile(Type definitionType)
            : this(definitionType, null, null)
        {
        }

        /// <summary>A configuration file whose version key must hold at least <paramref name="minimalVersion"/>.</summary>
        /// <param name="definitionType">the class whose public static fields define the sections</param>
        /// <param name="minimalVersion">lowest accepted version, e.g. "1.0.0.0"</param>
        /// <param name="versionValue">the key that holds the file's version</param>
        public ConfigFile(Type definitionType, string minimalVersion, SectionValueDefinition versionValue)
        {
            m_MinimalVersion = minimalVersion;
            m_VersionValue = versionValue;
            const BindingFlags flags = BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy;
            foreach (FieldInfo field in definitionType.GetFields(flags))
            {
                SectionDefinition section = typeof(SectionDefinition).IsAssignableFrom(field.FieldType)
                    ? field.GetValue(null) as SectionDefinition : null;
                if (section == null)
                    continue;
                List<SectionValueDefinition> values = new List<SectionValueDefinition>();
                if (section.ValuesType != null)
                {
                    foreach (FieldInfo valueField in section.ValuesType.GetFields(flags))
                    {
                        SectionValueDefinition value = typeof(SectionValueDefinition).IsAssignableFrom(valueField.FieldType)
                            ? valueField.GetValue(null) as SectionValueDefinition : null;
                        if (value != null && value.FriendlyName != "Empty")
                            values.Add(value);
                    }
                }
                m_Definitions.Add(section);
                m_Values[section] = values;
            }
        }
        #endregion

        #region public properties
        /// <summary>Path of the loaded file; null before <see cref="LoadFile"/>.</summary>
        public string Path
        {
            get { return m_Path; }
        }
        #endregion

        #region IniFile
        /// <summary>Reads the file and checks it against the definitions. False if it cannot be read or does not pass.</summary>
        public override bool LoadFile(string path)
        {
            SetContext("LoadFile()");
            m_Path = path;
            bool loaded = base.LoadFile(path) && Validate();
            RestoreContext();
            return loaded;
        }
        #endregion

        #region protected methods
        /// <summary>True for sections whose names are made at run time (e.g. language sections); they are not reported as unknown.</summary>
        protected virtual bool IsDynamicSection(string sectionName)
        {
            return false;
        }
        #endregion

        #region private methods
        private bool Validate()
        {
            bool valid = true;
            foreach (SectionDefinition definition in m_Definitions)
            {
                IIniSection section = this[definition.SectionName];
                if (section == null)
                {
                    if (!definition.IsOptional)
                    {
                        RaiseLogMessage(LogMessageSeverity.Error, string.Format("Required section [{0}] missing in {1}", definition.SectionName, Path));
                        valid = false;
                    }
                    continue;
                }
                if (definition.IsObsolete)
                    RaiseLogMessage(LogMessageSeverity.Warning, string.Format("Section [{0}]: {1}", definition.SectionName, definition.ObsoleteMessage));
                List<SectionValueDefinition> values = m_Values[definition];
                foreach (SectionValueDefinition value in values)
                {
                    if (!section.ContainsKey(value.FriendlyName))
                    {
                        if (!value.IsOptional)
                            RaiseLogMessage(LogMessageSeverity.Warning, string.Format("Key [{0}] {1} missing in {2}", definition.SectionName, value.FriendlyName, Path));
                    }
                    else if (value.IsObsolete)
                    {
                        RaiseLogMessage(LogMessageSeverity.Warning, string.Format("Key [{0}] {1}: {2}", definition.SectionName, value.FriendlyName, value.ObsoleteMessage));
                    }
                }
                if (!definition.IsList && values.Count > 0)
                {
                    foreach (string key in section.Keys)
                    {
                        if (!values.Exists(v => string.Equals(v.FriendlyName, key, StringComparison.OrdinalIgnoreCase)))
                            RaiseLogMessage(LogMessageSeverity.Verbose, string.Format("Unknown key [{0}] {1} in {2}", definition.SectionName, key, Path));
                    }
                }
            }
            foreach (string name in SectionNames)
            {
                if (!m_Definitions.Exists(d => string.Equals(d.SectionName, name, StringComparison.OrdinalIgnoreCase)) && !IsDynamicSection(name))
                    RaiseLogMessage(LogMessageSeverity.Verbose, string.Format("Unknown section [{0}] in {1}", name, Path));
            }
            if (m_VersionValue != null && !string.IsNullOrEmpty(m_MinimalVersion))
            {
                string version = ReadSectionValue<string>(m_VersionValue, null);
                int comparison;
                if (!TryCompareVersions(version, m_MinimalVersion, out comparison))
                {
                    RaiseLogMessage(LogMessageSeverity.Error, string.Format("Key [{0}] {1} has no valid version ('{2}') in {3}", m_VersionValue.SectionName, m_VersionValue.FriendlyName, version, Path));
                    valid = false;
                }
                else if (comparison < 0)
                {
                    RaiseLogMessage(LogMessageSeverity.Error, string.Format("Version {0} of {1} is lower than the required {2}", version, Path, m_MinimalVersion));
                    valid = false;
                }
            }
            return valid;
        }

        // Compares dotted numeric versions part by part (missing parts count as 0).
        private static bool TryCompareVersions(string version, string other, out int comparison)
        {
            comparison = 0;
            if (string.IsNullOrEmpty(version))
                return false;
            string[] left = version.Trim().Split('.');
            string[] right = other.Trim().Split('.');
            for (int i = 0; i < Math.Max(left.Length, right.Length); i++)
            {
                int l = 0, r = 0;
                if ((i < left.Length && !int.TryParse(left[i], out l)) || (i < right.Length && !int.TryParse(right[i], out r)))
                    return false;
                if (l != r)
                {
                    comparison = l.CompareTo(r);
                    return true;
                }
            }
            return true;
        }
        #endregion
    }
}
