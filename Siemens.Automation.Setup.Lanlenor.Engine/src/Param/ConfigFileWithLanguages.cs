using System;
using System.Text.RegularExpressions;
using System.Collections.Generic;

using Siemens.Automation.Setup.Core.Param;

namespace Siemens.Automation.Setup.Lanlenor.Engine.Param
{
    public class ConfigFileWithLanguages : ConfigFile
    {
        #region Constructor

        public ConfigFileWithLanguages(
            Type sectionsDefinition,
            string minimalVersion,
            SectionValueDefinition versionValue)
            : base(sectionsDefinition, minimalVersion, versionValue)
        {
        }

        #endregion Constructor

        #region ConfigFile

        /// <summary>
        /// Any name containing four consecutive digits anywhere counts as dynamic, not only exactly
        /// four-digit names.
        /// </summary>
        protected override bool IsDynamicSection(string sectionName)
        {
            // we just test if the section name contains 4 digits
            return Regex.IsMatch(sectionName, @"\d{4}");
        }

        #endregion ConfigFile

        #region Public methods

        /// <summary>
        /// Reads a language independent value from the current configuration.
        /// The neutral (0000) section is searched first, then the default (1033) section and any other language sections.
        /// </summary>
        public T ReadLanguageIndependentValue<T>(string key, T defaultValue)
        {
            // An lcid of -1 makes the first candidate section "-1", so the search effectively
            // starts at the neutral section.
            return ReadLanguageDependentValue<T>(-1, key, defaultValue);
        }

        /// <summary>
        /// Starts reading in the section which is identified by lcid. If no value can be found, then reading continues
        /// with the neutral (0000), the default (1033) and any other language dependent (NNNN) sections.
        /// </summary>
        public T ReadLanguageDependentValue<T>(int lcid, string key, T defaultValue)
        {
            T retVal = defaultValue;
            List<string> search = new List<string>();
            // Order matters: the first section that holds the key wins. Duplicates, such as lcid
            // 1033, are harmless because of the break.
            search.Add(lcid.ToString());
            search.Add("0000");
            search.Add("1033");
            foreach (string name in SectionNames)
            {
                // Only names that are exactly four digits are added, in SectionNames order.
                if (name != "0000" && name != "1033" && name.Length == 4 && Regex.IsMatch(name, @"\d{4}"))
                {
                    search.Add(name);
                }
            }
            foreach (string name in search)
            {
                // If no section holds the key, defaultValue is returned unchanged.
                if (ContainsSection(name) && this[name].ContainsKey(key))
                {
                    retVal = ReadSectionValue<T>(name, key, defaultValue);
                    break;
                }
            }
            return retVal;
        }

        #endregion Public methods
    }
}
