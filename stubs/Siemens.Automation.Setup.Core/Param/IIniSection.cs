// Stand-in for Siemens.Automation.Setup.Core.Param.IIniSection of the maker's library Siemens.Automation.Setup.Core (not served anywhere).
using System.Collections.Generic;

namespace Siemens.Automation.Setup.Core.Param
{
    /// <summary>
    /// One section of an ini file. Keys are case-insensitive.
    /// </summary>
    public interface IIniSection
    {
        /// <summary>Name of the section (without brackets).</summary>
        string Name { get; }

        /// <summary>The keys of the <c>key=value</c> lines, in file order.</summary>
        ICollection<string> Keys { get; }

        /// <summary>All lines of the section (comments and empty lines left out), as written in the file.</summary>
        List<string> Lines { get; }

        /// <summary>True if the section holds the key.</summary>
        bool ContainsKey(string key);

        /// <summary>The value of the key converted to T; <paramref name="defaultValue"/> if it is missing or does not convert.</summary>
        T GetValue<T>(string key, T defaultValue);

        /// <summary>The value of the key; <paramref name="defaultValue"/> if it is missing.</summary>
        string GetValue(string key, string defaultValue);
    }
}
