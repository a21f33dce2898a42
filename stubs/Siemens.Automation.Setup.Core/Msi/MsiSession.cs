// Stand-in for an install session of msi.dll (MsiOpenPackage handle) of the maker's library Siemens.Automation.Setup.Core (not served anywhere).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Siemens.Automation.Setup.Core.Msi.Interop;

namespace Siemens.Automation.Setup.Core.Msi
{
    /// <summary>
    /// An install session on a package: its properties (Property table, command line, what is recorded for the
    /// installed product), its features with their installed and action states, and the running of sequence tables.
    /// </summary>
    internal class MsiSession : MsiHandle
    {
        #region Fields

        private readonly Database m_Database;
        private readonly bool m_OwnsDatabase;
        private readonly Dictionary<string, string> m_Properties = new Dictionary<string, string>(StringComparer.Ordinal);
        private readonly List<string[]> m_Features = new List<string[]>(); // Feature, Feature_Parent, Level
        private readonly Dictionary<string, INSTALLSTATE> m_Installed = new Dictionary<string, INSTALLSTATE>(StringComparer.Ordinal);
        private readonly Dictionary<string, INSTALLSTATE> m_Action = new Dictionary<string, INSTALLSTATE>(StringComparer.Ordinal);
        private readonly Dictionary<string, List<string>> m_FeatureComponents = new Dictionary<string, List<string>>(StringComparer.Ordinal);

        #endregion

        #region Construction


        /// <summary>Opens a session on the database with the properties of the command line.</summary>
        public MsiSession(Database database, bool ownsDatabase, IDictionary<string, string> commandLine)
        {
            m_Database = database;
            m_OwnsDatabase = ownsDatabase;
            foreach (string[] row in Select("SELECT `Property`, `Value` FROM `Property`"))
                m_Properties[row[0]] = row[1];
            foreach (string[] row in Select("SELECT `Feature`, `Feature_Parent`, `Level` FROM `Feature`"))
                m_Features.Add(row);
            foreach (string[] row in Select("SELECT `Feature_`, `Component_` FROM `FeatureComponents`"))
            {
                if (!m_FeatureComponents.ContainsKey(row[0]))
                    m_FeatureComponents.Add(row[0], new List<string>());
                m_FeatureComponents[row[0]].Add(row[1]);
            }
            // Only these few built-in properties are set here, plus the directory properties
            // below; msi.dll also fills in system properties such as VersionNT, Privileged and
            // ComputerName, so conditions on them see an empty value in this stub.
            m_Properties["OriginalDatabase"] = database.FilePath;
            m_Properties["DATABASE"] = database.FilePath;
            m_Properties["UILevel"] = ((int)MsiH.UILevel).ToString();
            m_Properties["ProductState"] = ((int)INSTALLSTATE.INSTALLSTATE_UNKNOWN).ToString();
            string productCode = GetProperty("ProductCode");
            if (MsiProductStore.IsInstalled(productCode))
            {
                m_Properties["Installed"] = MsiProductStore.GetValue(productCode, MsiProductStore.InstallDate);
                m_Properties["ProductState"] = ((int)INSTALLSTATE.INSTALLSTATE_DEFAULT).ToString();
                foreach (KeyValuePair<string, string> p in MsiProductStore.GetProperties(productCode))
                {
                    if (!m_Properties.ContainsKey(p.Key))
                        m_Properties[p.Key] = p.Value;
                }
            }
            if (commandLine != null)
            {
                foreach (KeyValuePair<string, string> p in commandLine)
                    m_Properties[p.Key] = p.Value;
            }
            Dictionary<string, string[]> directories = new Dictionary<string, string[]>(StringComparer.Ordinal);
            foreach (string[] row in Select("SELECT `Directory`, `Directory_Parent`, `DefaultDir` FROM `Directory`"))
                directories[row[0]] = row;
            foreach (string directory in directories.Keys)
                ResolveDirectory(directory, directories);
            Cost();
        }

        /// <summary>The path of a system folder of the Directory table; null for another directory.</summary>
        private static string SystemFolder(string name)
        {
            switch (name)
            {
                // The 32-bit and 64-bit folder names resolve to the same path here, while msi.dll
                // on 64-bit Windows gives ProgramFilesFolder and CommonFilesFolder the x86
                // folders.
                case "ProgramFilesFolder": case "ProgramFiles64Folder": return Folder(Environment.SpecialFolder.ProgramFiles, "ProgramFiles");
                case "CommonFilesFolder": case "CommonFiles64Folder": return Folder(Environment.SpecialFolder.CommonProgramFiles, "CommonProgramFiles");
                case "WindowsFolder": return Folder(Environment.SpecialFolder.Windows, "windir");
                case "SystemFolder": case "System64Folder": return Folder(Environment.SpecialFolder.System, "windir");
                case "CommonAppDataFolder": return Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                case "AppDataFolder": return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                case "TempFolder": return Path.GetTempPath();
                default: return null;
            }
        }

        private static string Folder(Environment.SpecialFolder folder, string variable)
        {
            string path = Environment.GetFolderPath(folder);
            return path.Length > 0 ? path : Environment.GetEnvironmentVariable(variable) ?? Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
        }

        /// <summary>
        /// Sets the property of a directory of the Directory table, as CostFinalize does, unless it is set: a system folder is the
        /// machine's (where Linux has none: %ProgramFiles%, %CommonProgramFiles%, %windir%, else the common application data),
        /// the root (TARGETDIR) is ROOTDRIVE, any other its parent's path plus its target name.
        /// </summary>
        private string ResolveDirectory(string name, Dictionary<string, string[]> directories)
        {
            string value;
            if (m_Properties.TryGetValue(name, out value) && value.Length > 0)
                return value;
            string[] row;
            string system = SystemFolder(name);
            if (system != null)
            {
                value = system;
            }
            else if (!directories.TryGetValue(name, out row) || string.IsNullOrEmpty(row[1]) || row[1] == name)
            {
                value = m_Properties.TryGetValue("ROOTDRIVE", out value) ? value : Path.GetPathRoot(Path.GetTempPath());
            }
            else
            {
                string target = row[2].Split(':')[0];
                target = target.Substring(target.IndexOf('|') + 1);
                value = ResolveDirectory(row[1], directories);
                if (target != "." && target != "SourceDir")
                    value = value.TrimEnd('\\', '/') + "\\" + target;
            }
            value = value.TrimEnd('\\', '/') + "\\";
            m_Properties[name] = value;
            return value;
        }

        #endregion

        #region Properties

        /// <summary>The package database.</summary>
        public Database Database
        {
            get { return m_Database; }
        }

        /// <summary>All properties of the session.</summary>
        public Dictionary<string, string> Properties
        {
            get { return m_Properties; }
        }

        /// <summary>True if the product of the package is installed.</summary>
        public bool IsInstalled
        {
            get { return m_Properties.ContainsKey("Installed"); }
        }

        /// <summary>Installed state of each feature.</summary>
        public Dictionary<string, INSTALLSTATE> InstalledStates
        {
            get { return m_Installed; }
        }

        /// <summary>Action state of each feature (INSTALLSTATE_UNKNOWN: no change).</summary>
        public Dictionary<string, INSTALLSTATE> ActionStates
        {
            get { return m_Action; }
        }

        #endregion

        #region Methods

        /// <summary>A property value ("" if not set).</summary>
        public string GetProperty(string name)
        {
            string value;
            return m_Properties.TryGetValue(name, out value) ? value : string.Empty;
        }

        /// <summary>True once the sequence ran the action ScheduleReboot: the installation ends with ERROR_SUCCESS_REBOOT_REQUIRED.</summary>
        public bool RebootScheduled { get; private set; }

        /// <summary>Runs the rows of a sequence table in order; returns the first failure.</summary>
        public MSIERROR RunSequence(string table)
        {
            if (!m_Database.TableExists(table))
            {
                MsiH.Log(INSTALLOGMODE.ERROR, "Sequence table " + table + " does not exist.");
                return MSIERROR.ERROR_FUNCTION_FAILED;
            }
            // Rows with sequence 0 or below are left out; msi.dll runs the rows numbered -1, -2
            // and -3 when the sequence ends in success, cancellation or failure, and this stub
            // never does.
            List<string[]> rows = Select("SELECT `Action`, `Condition`, `Sequence` FROM `" + table + "` WHERE `Sequence` > 0 ORDER BY `Sequence`");
            foreach (string[] row in rows)
            {
                int condition = EvaluateCondition(row[1]);
                if (condition == 0)
                {
                    MsiH.Log(INSTALLOGMODE.INFO, "Skipping action: " + row[0] + " (condition is false)");
                    continue;
                }
                if (condition == 3)
                {
                    MsiH.Log(INSTALLOGMODE.ERROR, "Bad condition of action " + row[0] + ": " + row[1]);
                    return MSIERROR.ERROR_INSTALL_FAILURE;
                }
                MsiH.Log(INSTALLOGMODE.INFO | INSTALLOGMODE.ACTIONSTART, string.Format("Action start {0:HH:mm:ss}: {1}.", DateTime.Now, row[0]));
                MSIERROR result = DoAction(row[0]);
                MsiH.Log(INSTALLOGMODE.INFO | INSTALLOGMODE.ACTIONSTART, string.Format("Action ended {0:HH:mm:ss}: {1}. Return value {2}.", DateTime.Now, row[0], result == MSIERROR.ERROR_SUCCESS ? 1 : 3));
                if (result != MSIERROR.ERROR_SUCCESS)
                    return result;
            }
            return MSIERROR.ERROR_SUCCESS;
        }

        /// <summary>Evaluates a condition on the session (MSICONDITION value).</summary>
        public int EvaluateCondition(string condition)
        {
            return MsiCondition.Evaluate(condition, Resolve);
        }

        /// <summary>Resolves [Property], [%ENV], [\c] and [~] in a formatted string.</summary>
        public string Format(string text)
        {
            if (string.IsNullOrEmpty(text))
                return text ?? string.Empty;
            // A literal bracket written as [\[] is not matched by this pattern and stays as it is,
            // whereas msi.dll turns it into "[".
            return Regex.Replace(text, @"\[([^\[\]]+)\]", m =>
            {
                string name = m.Groups[1].Value;
                if (name == "~")
                    return "\0";
                if (name.StartsWith("\\"))
                    return name.Substring(1);
                if (name.StartsWith("%"))
                    return Environment.GetEnvironmentVariable(name.Substring(1)) ?? string.Empty;
                if ("#!$".IndexOf(name[0]) >= 0)
                    return string.Empty; // file and component paths are not resolved by the stand-in
                return GetProperty(name);
            });
        }

        /// <summary>Components of the features with the given action state whose Condition holds.</summary>
        public List<string> ComponentsOf(INSTALLSTATE action)
        {
            List<string> result = new List<string>();
            foreach (KeyValuePair<string, INSTALLSTATE> f in m_Action)
            {
                List<string> components;
                if (f.Value == action && m_FeatureComponents.TryGetValue(f.Key, out components))
                {
                    foreach (string c in components)
                    {
                        if (!result.Contains(c))
                            result.Add(c);
                    }
                }
            }
            return result;
        }

        /// <summary>Rows of a query as strings (no rows if a table is missing).</summary>
        public List<string[]> Select(string query)
        {
            List<string[]> rows = new List<string[]>();
            Match table = Regex.Match(query, @"FROM `([^`]+)`");
            if (table.Success && !m_Database.TableExists(table.Groups[1].Value))
                return rows;
            using (View view = m_Database.OpenExecuteView(query))
            {
                Record record;
                while (view.Fetch(out record))
                {
                    string[] row = new string[record.FieldCount];
                    for (int i = 0; i < row.Length; i++)
                        row[i] = record.GetString(i + 1);
                    rows.Add(row);
                    record.Close();
                }
            }
            return rows;
        }

        /// <summary>
        /// Computes the installed and action state of each feature: installed states from what was recorded;
        /// requested from REMOVE, ADDLOCAL/ADDSOURCE/ADDDEFAULT (lists or ALL), or for a first install from the feature
        /// levels (Condition table applied) against INSTALLLEVEL.
        /// </summary>
        public void Cost()
        {
            string productCode = GetProperty("ProductCode");
            Dictionary<string, INSTALLSTATE> recorded = MsiProductStore.GetFeatureStates(productCode);
            Dictionary<string, int> levels = new Dictionary<string, int>(StringComparer.Ordinal);
            foreach (string[] f in m_Features)
            {
                int level;
                int.TryParse(f[2], out level);
                levels[f[0]] = level;
            }
            foreach (string[] c in Select("SELECT `Feature_`, `Level`, `Condition` FROM `Condition`"))
            {
                if (levels.ContainsKey(c[0]) && EvaluateCondition(c[2]) == 1)
                    levels[c[0]] = int.Parse(c[1]);
            }
            int installLevel;
            if (!int.TryParse(GetProperty("INSTALLLEVEL"), out installLevel))
                installLevel = 1;

            // ADDSOURCE and ADDDEFAULT are treated like ADDLOCAL, and a feature ends up only local
            // or absent; msi.dll can also give run-from-source and advertised states.
            List<string> add = FeatureList("ADDLOCAL", "ADDSOURCE", "ADDDEFAULT");
            List<string> remove = FeatureList("REMOVE");
            bool listed = add.Count > 0 || remove.Count > 0 || GetProperty("REINSTALL").Length > 0;
            Dictionary<string, bool> wanted = new Dictionary<string, bool>(StringComparer.Ordinal);
            foreach (string[] f in m_Features)
            {
                INSTALLSTATE installed;
                if (!recorded.TryGetValue(f[0], out installed))
                    installed = INSTALLSTATE.INSTALLSTATE_ABSENT;
                m_Installed[f[0]] = installed;
                bool want = installed == INSTALLSTATE.INSTALLSTATE_LOCAL;
                if (!IsInstalled && !listed)
                    want = levels[f[0]] > 0 && levels[f[0]] <= installLevel;
                if (add.Contains(f[0]) || add.Contains("ALL"))
                    want = levels[f[0]] > 0; // a disabled feature (level 0) is not installed, even when listed
                if (remove.Contains(f[0]) || remove.Contains("ALL"))
                    want = false;
                wanted[f[0]] = want;
            }
            // a feature needs its parent; a removed parent takes its children along
            bool changed = true;
            while (changed)
            {
                changed = false;
                foreach (string[] f in m_Features)
                {
                    if (string.IsNullOrEmpty(f[1]) || !wanted.ContainsKey(f[1]) || !wanted[f[0]] || wanted[f[1]])
                        continue;
                    if (add.Contains(f[0]))
                        wanted[f[1]] = true;
                    else
                        wanted[f[0]] = false;
                    changed = true;
                }
            }
            foreach (string[] f in m_Features)
            {
                INSTALLSTATE target = wanted[f[0]] ? INSTALLSTATE.INSTALLSTATE_LOCAL : INSTALLSTATE.INSTALLSTATE_ABSENT;
                m_Action[f[0]] = target != m_Installed[f[0]] ? target : INSTALLSTATE.INSTALLSTATE_UNKNOWN;
            }
        }

        /// <inheritdoc/>
        protected override void OnClose()
        {
            if (m_OwnsDatabase)
                m_Database.Close();
        }

        private List<string> FeatureList(params string[] properties)
        {
            List<string> result = new List<string>();
            foreach (string p in properties)
            {
                foreach (string f in GetProperty(p).Split(','))
                {
                    if (f.Trim().Length > 0)
                        result.Add(f.Trim());
                }
            }
            return result;
        }

        private string Resolve(char prefix, string name)
        {
            INSTALLSTATE state;
            switch (prefix)
            {
                case '%':
                    return Environment.GetEnvironmentVariable(name);
                case '&':
                    return m_Action.TryGetValue(name, out state) ? ((int)state).ToString() : null;
                case '!':
                    return m_Installed.TryGetValue(name, out state) ? ((int)state).ToString() : null;
                case '$':
                case '?':
                    return ((int)ComponentState(name, prefix == '$')).ToString();
                default:
                    return GetProperty(name);
            }
        }

        private INSTALLSTATE ComponentState(string component, bool action)
        {
            INSTALLSTATE result = action ? INSTALLSTATE.INSTALLSTATE_UNKNOWN : INSTALLSTATE.INSTALLSTATE_ABSENT;
            foreach (KeyValuePair<string, List<string>> fc in m_FeatureComponents)
            {
                if (!fc.Value.Contains(component))
                    continue;
                INSTALLSTATE s = action ? m_Action[fc.Key] : m_Installed[fc.Key];
                if (s == INSTALLSTATE.INSTALLSTATE_LOCAL || result == INSTALLSTATE.INSTALLSTATE_UNKNOWN)
                    result = s;
            }
            return result;
        }

        private MSIERROR DoAction(string action)
        {
            List<string[]> custom = Select("SELECT `Type`, `Source`, `Target` FROM `CustomAction` WHERE `Action`='" + action + "'");
            if (custom.Count > 0)
            {
                // Only the base type in the low six bits is read, so scheduling and in-script
                // flags are ignored and types 51, 35 and 19 take effect at once; every other type,
                // such as DLL, EXE or script actions, returns success without running, while
                // msi.dll runs it and passes its failure on.
                int type = int.Parse(custom[0][0]) & 0x3F;
                switch (type)
                {
                    case 51: // set a property
                    case 35: // set a directory
                        m_Properties[Format(custom[0][1])] = Format(custom[0][2]);
                        MsiH.Log(INSTALLOGMODE.INFO, "PROPERTY CHANGE: Modifying " + custom[0][1] + " property. Its new value: '" + m_Properties[Format(custom[0][1])] + "'.");
                        return MSIERROR.ERROR_SUCCESS;
                    case 19: // error message and end
                        MsiH.SetLastError(Format(custom[0][2]));
                        MsiH.Log(INSTALLOGMODE.ERROR, Format(custom[0][2]));
                        return MSIERROR.ERROR_INSTALL_FAILURE;
                    default:
                        MsiH.Log(INSTALLOGMODE.WARNING, "Custom action " + action + " of type " + type + " is not run by the Windows Installer stand-in.");
                        return MSIERROR.ERROR_SUCCESS;
                }
            }
            switch (action)
            {
                case "CostInitialize":
                case "CostFinalize":
                    Cost();
                    return MSIERROR.ERROR_SUCCESS;
                case "ScheduleReboot":
                    RebootScheduled = true;
                    return MSIERROR.ERROR_SUCCESS;
                case "LaunchConditions":
                    foreach (string[] lc in Select("SELECT `Condition`, `Description` FROM `LaunchCondition`"))
                    {
                        if (EvaluateCondition(lc[0]) == 0)
                        {
                            MsiH.SetLastError(Format(lc[1]));
                            MsiH.Log(INSTALLOGMODE.ERROR, Format(lc[1]));
                            return MSIERROR.ERROR_INSTALL_FAILURE;
                        }
                    }
                    return MSIERROR.ERROR_SUCCESS;
                // Standard actions other than the four above change nothing here; msi.dll performs
                // them, for example copying files or writing registry values.
                default:
                    MsiH.Log(INSTALLOGMODE.INFO, "Action " + action + " has nothing to do in the Windows Installer stand-in.");
                    return MSIERROR.ERROR_SUCCESS;
            }
        }

        #endregion
    }
}
