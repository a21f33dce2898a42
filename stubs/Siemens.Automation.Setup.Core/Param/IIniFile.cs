// Stand-in for Siemens.Automation.Setup.Core.Param.IIniFile of the maker's library Siemens.Automation.Setup.Core (not served anywhere).
using System.Collections.Generic;

namespace Siemens.Automation.Setup.Core.Param
{
    /// <summary>
    /// An ini file: sections of <c>key=value</c> lines or free lines. Section names and keys are case-insensitive.
    /// </summary>
    public interface IIniFile
    {
        /// <summary>Names of the sections, in file order.</summary>
        List<string> SectionNames { get; }

        /// <summary>The section of that name; null if the file has none.</summary>
        IIniSection this[string sectionName] { get; }

        /// <summary>Reads the file; false if it does not exist or cannot be read.</summary>
        bool LoadFile(string path);

        /// <summary>Writes the content to the file; false on failure.</summary>
        bool WriteFile(string path);

        /// <summary>True if the file has the section.</summary>
        bool ContainsSection(string sectionName);

        /// <summary>The lines of the section; empty if the file has none.</summary>
        List<string> ReadSection(string sectionName);

        /// <summary>The value of the key; null if it is missing.</summary>
        string ReadValue(string sectionName, string key);

        /// <summary>The value converted to T; <paramref name="defaultValue"/> if it is missing or does not convert.</summary>
        T ReadSectionValue<T>(string sectionName, string key, T defaultValue);

        /// <summary>The value of a defined key converted to T; <paramref name="defaultValue"/> if it is missing or does not convert.</summary>
        T ReadSectionValue<T>(SectionValueDefinition value, T defaultValue);

        /// <summary>Sets the value of the key, adding the section and the key as needed.</summary>
        void WriteValue(string sectionName, string key, string value);

        /// <summary>Sets the value of a defined key.</summary>
        void WriteValue(SectionValueDefinition value, string newValue);

        /// <summary>The whole content as lines of an ini file.</summary>
        List<string> GetContent();
    }
}
