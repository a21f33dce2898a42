using System;
using System.Diagnostics;
using System.IO;

namespace Siemens.Automation.Setup.Lanlenor.Engine.Exec.Result
{
    /// <summary>
    /// Result of a classic product setup. Like a classic component it reads the result values the setup
    /// leaves in the Siemens Setup registry key; in addition it reads the licence key the setup found on the
    /// media from the OP (response) file: key LicenseKey in section [Results].
    /// </summary>
    [DebuggerDisplay("InstallResultClassicProduct = {SPFCode}({Title})")]
    public class InstallResultClassicProduct : InstallResultClassicComponent
    {
        #region constants
        private const string s_ResultsSection = "Results";
        private const string s_LicenseKey = "LicenseKey";
        #endregion

        private readonly string m_OpFile;

        /// <summary>Builds the result of the classic product; opFile may be null if none was written.</summary>
        public InstallResultClassicProduct(string opFile, string spfCode)
            : base(spfCode)
        {
            m_OpFile = opFile;
            // The licence key is read only when an OP file exists; otherwise the key keeps
            // whatever the base class set.
            if (!string.IsNullOrEmpty(opFile) && File.Exists(opFile))
            {
                p_LicenseKey = ReadIniValue(opFile, s_ResultsSection, s_LicenseKey);
            }
        }

        /// <summary>The OP file given to the setup.</summary>
        public string OpFile
        {
            get { return m_OpFile; }
        }

        public override string ToString()
        {
            return base.ToString() + string.Format(" OP file: '{0}'; License key: '{1}'", m_OpFile, LicenseKey);
        }

        /// <summary>
        /// A small INI reader. Section names and keys match case-insensitively and are trimmed, the
        /// first matching key wins, and null means no match. Example: a line "[ results ]" followed
        /// by " licensekey = value " gives "value".
        /// </summary>
        private static string ReadIniValue(string file, string section, string key)
        {
            bool inSection = false;
            foreach (string raw in File.ReadAllLines(file))
            {
                string line = raw.Trim();
                if (line.StartsWith("[", StringComparison.Ordinal) && line.EndsWith("]", StringComparison.Ordinal))
                {
                    inSection = string.Compare(line.Substring(1, line.Length - 2).Trim(), section, StringComparison.OrdinalIgnoreCase) == 0;
                }
                else if (inSection)
                {
                    int eq = line.IndexOf('=');
                    // eq > 0 skips lines without '=' and lines that start with '='.
                    if (eq > 0 && string.Compare(line.Substring(0, eq).Trim(), key, StringComparison.OrdinalIgnoreCase) == 0)
                        return line.Substring(eq + 1).Trim();
                }
            }
            return null;
        }
    }
}
