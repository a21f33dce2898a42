/*
 * Saves the state of a setup run under one registry key so that an interrupted installation can be
 * detected and resumed, and it registers or removes what restarts the setup after a reboot. The
 * public read/write properties hold the state. Serialize reflects over them and writes strings,
 * lists and dictionaries in different layouts. Deserialize, called by the constructor, reads those
 * layouts back after ClearFields resets everything. AddReadyRunSetupUnit and
 * AddAlreadyProgressPercentage each write a single value between full saves. The static restart
 * methods derive one shared name from the bundle key, so creating and removing an entry always
 * address the same task, link or Run value.
 */
namespace Siemens.Automation.Setup.Lanlenor.Engine.Environ
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Reflection;
    using Siemens.Automation.Setup.Core;
    using Siemens.Automation.Setup.Core.Param;
    using Siemens.Automation.Setup.Core.Tools;
    using Siemens.Automation.Setup.Lanlenor.Engine.Prod;
    using Siemens.Automation.Setup.Lanlenor.Engine.Param;

    /// <summary>
    /// Adding a public property automatically adds it to the registry data written by Serialize and
    /// to the string representation, because both reflect over every public property.
    /// </summary>
    public class InterruptedInstallation : IHaveStringRepresentation
    {
        /// <summary>
        /// The trailing backslash lets callers append a property name directly. Simple values land
        /// at the root of this key, and each dictionary goes into a subkey named after its
        /// property.
        /// </summary>
        private const string s_RegKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Siemens\Automation\Global\LANLENOR\" +
                                        @"InterruptedInstallation\";

        private string m_LanlenorSessionID;

        // Install dir could be changed in the productselection dialog.
        private string m_InstallDir;

        private int m_SetupLanguage;
        
        private string m_CreateDesktopIcon;

        /// <summary>
        /// Only Deserialize sets this flag. The property has no setter, so Deserialize never
        /// restores it from the registry, although Serialize still writes it as a root value.
        /// </summary>
        private bool m_InterruptedInstallationDetected;

        private string m_BundleTitle = string.Empty;

        private string m_TimeStamp = string.Empty;

        private string m_BundleReleaseString = string.Empty;

        /// <summary>
        /// Stored as one root value joined with ';', for example the languages 1031 and 1033 become
        /// "1031;1033".
        /// </summary>
        private List<int> m_ProductLanguages;

        private Dictionary<string, SelectionAction> m_SetupUnits;

        /// <summary>
        /// Grows through AddReadyRunSetupUnit as units finish, and each addition is written to the
        /// registry immediately.
        /// </summary>
        private Dictionary<string, SelectionAction> m_SetupUnitsAlreadyRun;

        private Dictionary<string, SelectionAction> m_Features;

        private bool m_IsSilent;

        private bool m_IsUnattended;

        /// <summary>
        /// Saved as a subkey of name/value pairs. On load it is replaced only when that subkey
        /// holds at least one value.
        /// </summary>
        private Dictionary<string, string> m_commandLine;

        private int m_ProgressPercentage;

        public InterruptedInstallation()
        {
            // Loading happens at construction, so each new instance reflects the registry at that
            // moment, or the empty state in record mode.
            this.Deserialize();
        }

        public Dictionary<string, string> CommandLine
        {
            get { return m_commandLine; }
            set { m_commandLine = value; }
        }

        public bool IsUnattended
        {
            get { return m_IsUnattended; }
            set { m_IsUnattended = value; }
        }
        
        public bool IsSilent
        {
            get { return m_IsSilent; }
            set { m_IsSilent = value; }
        }
        
        public Dictionary<string, SelectionAction> Features
        {
            get { return m_Features; }
            set { m_Features = value; }
        }

        public string BundleReleaseString
        {
            get { return m_BundleReleaseString; }
            set { m_BundleReleaseString = value; }
        }

        public string TimeStamp
        {
            get { return m_TimeStamp; }
            set { m_TimeStamp = value; }
        }

        public string BundleTitle
        {
            get { return m_BundleTitle; }
            set { m_BundleTitle = value; }
        }

        public string LanlenorSessionID
        {
            get { return m_LanlenorSessionID; }
            set { m_LanlenorSessionID = value; }
        }
        
        public bool InterruptedInstallationDetected
        {
            get { return m_InterruptedInstallationDetected; }
        }

        public string CreateDesktopIcon
        {
            get { return m_CreateDesktopIcon; }
            set { m_CreateDesktopIcon = value; }
        }
        
        public Dictionary<string, SelectionAction> SetupUnits
        {
            get { return m_SetupUnits; }
            set { m_SetupUnits = value; }
        }
        
        public Dictionary<string, SelectionAction> SetupUnitsAlreadyRun
        {
            get { return m_SetupUnitsAlreadyRun; }
            set { m_SetupUnitsAlreadyRun = value; }
        }

        public int SetupLanguage
        {
            get { return m_SetupLanguage; }
            set { m_SetupLanguage = value; }
        }

        public int ProgressPercentage
        {
            get { return m_ProgressPercentage; }
            set { m_ProgressPercentage = value; }
        }

        public List<int> ProductLanguages
        {
            get { return m_ProductLanguages; }
            set { m_ProductLanguages = value; }
        }

        public string InstallDir
        {
            get { return m_InstallDir; }
            set { m_InstallDir = value; }
        }

        /// <summary>
        /// Removes all entries of the "resume from failure" detection.
        /// </summary>
        public void Remove()
        {
            // The existence check uses the path with its trailing backslash, while DeleteKey
            // receives the same path trimmed so it ends in "InterruptedInstallation".
            if (RegistryEx.KeyExists(s_RegKey))
            {
                RegistryEx.DeleteKey(s_RegKey.TrimEnd('\\'), true);
            }
        }

        public void Deserialize()
        {
            // Resetting first ensures that properties with no stored value keep their empty
            // defaults rather than values from an earlier load.
            ClearFields();
            // In record mode no earlier state is loaded and no interruption is reported.
            if (Installer.CommandLine.RecordMode)
            {
                m_InterruptedInstallationDetected = false;
                return;
            }
            if (RegistryEx.KeyExists(s_RegKey))
            {
                List<string> valueNames;
                // Registry names are matched to public property names, so renaming a property
                // leaves its stored value unread.
                PropertyInfo[] properties = GetType().GetProperties();

                valueNames = RegistryEx.GetValueNames(s_RegKey);
                // Any value at the root marks the installation as interrupted, even one that
                // matches no property.
                if (valueNames.Count > 0)
                {
                    // only entries in the registry root inidicate an interrupted installation.
                    m_InterruptedInstallationDetected = true;
                    
                    // A1.1 only values at the root of the registry key "InterruptedInstallation" will be saved.
                    foreach (PropertyInfo property in properties)
                    {
                        // Read-only properties are skipped. Only int, bool, string and List<int>
                        // are restored from root values; any other type is ignored here.
                        if (property.CanWrite && valueNames.Contains(property.Name))
                        {
                            string registryValue = RegistryEx.GetValue(s_RegKey + @"\" + property.Name, string.Empty);
                            if (property.PropertyType == typeof(int))
                            {
                                // The stored text is converted with 0 passed as the fallback to
                                // General.ConvertString.
                                int value = General.ConvertString(registryValue, 0);
                                property.SetValue(this, value, null);
                            }
                            else if (property.PropertyType == typeof(bool))
                            {
                                // The stored text is converted with false passed as the fallback,
                                // mirroring the int case.
                                bool value = General.ConvertString(registryValue, false);
                                property.SetValue(this, value, null);
                            }
                            else if (property.PropertyType == typeof(string))
                            {
                                property.SetValue(this, registryValue, null);
                            }
                            else if (property.PropertyType == typeof(List<int>))
                            {
                                List<int> value = new List<int>();
                                // An empty stored value yields an empty list. Without this guard,
                                // splitting it would produce one element and therefore one
                                // converted entry.
                                if (!String.IsNullOrEmpty(registryValue))
                                {
                                    // For example, "1031;1033" becomes the list [1031, 1033].
                                    string[] values = registryValue.Split(';');
                                    foreach (string s in values)
                                    {
                                        value.Add(General.ConvertString(s, 0));
                                    }
                                }

                                property.SetValue(this, value, null);
                            }
                        }
                    }
                }

                // B1 a dictionary will be written with the propertyname as a key and name-value-pairs within
                // this subkey.
                valueNames = RegistryEx.GetSubKeyNames(s_RegKey);
                // Subkeys alone are enough to flag an interruption. For example, only
                // SetupUnitsAlreadyRun may exist after AddReadyRunSetupUnit has written to it.
                if (valueNames.Count > 0)
                {
                    m_InterruptedInstallationDetected = true;

                    foreach (PropertyInfo property in properties)
                    {
                        if (valueNames.Exists(n => string.Equals(n, property.Name, StringComparison.OrdinalIgnoreCase))) // Mono keeps registry key names in lower case
                        {
                            // Each value name in the property's subkey becomes a dictionary key,
                            // and its data is parsed into the action.
                            if (property.PropertyType == typeof(Dictionary<string, SelectionAction>))
                            {
                                Dictionary<string, SelectionAction> loadProductUnitsDib =
                                    new Dictionary<string, SelectionAction>();
                                List<string> keys = RegistryEx.GetValueNames(
                                    s_RegKey + @"\" + property.Name);
                                foreach (string value in keys)
                                {
                                    // A value that cannot be read falls back to the text
                                    // "AddLocal".
                                    string registryValue = RegistryEx.GetValue(string.Format(@"{0}\{1}\{2}",
                                                                                             s_RegKey, property.Name,
                                                                                             value),
                                        SelectionAction.AddLocal.ToString());
                                    // Enum.Parse throws if the stored text is not a
                                    // SelectionAction name, and nothing in this method catches
                                    // that exception.
                                    SelectionAction selectionAction =
                                        (SelectionAction) Enum.Parse(typeof(SelectionAction), registryValue);

                                    loadProductUnitsDib.Add(value, selectionAction);
                                }

                                // The dictionary is assigned even when the subkey holds no values,
                                // replacing the empty default with another empty dictionary.
                                property.SetValue(this, loadProductUnitsDib, null);
                            }
                            else if (property.PropertyType == typeof(Dictionary<string, string>))
                            {
                                List<string> keys = RegistryEx.GetValueNames(
                                    s_RegKey + @"\" + property.Name);
                                // Unlike the SelectionAction dictionaries, the command line is
                                // replaced only when the subkey holds at least one entry.
                                if (keys.Count > 0)
                                {
                                    Dictionary<string, string> commandline = new Dictionary<string, string>();
                                    foreach (string key in keys)
                                    {
                                        commandline.Add(key, RegistryEx.GetValue(string.Format(@"{0}\{1}\{2}",
                                                                                               s_RegKey, property.Name,
                                                                                               key), ""));
                                    }
                                    property.SetValue(this, commandline, null);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Defines the empty state: empty strings, zero, false and new empty collections for every
        /// field, so no collection property is null after a reset.
        /// </summary>
        public void ClearFields()
        {
            m_LanlenorSessionID = string.Empty;
            m_InterruptedInstallationDetected = false;
            m_CreateDesktopIcon = string.Empty;
            m_InstallDir = string.Empty;
            m_SetupLanguage = 0;
            m_BundleReleaseString = string.Empty;
            m_BundleTitle = string.Empty;
            m_TimeStamp = string.Empty;
            m_ProductLanguages = new List<int>();
            m_SetupUnits = new Dictionary<string, SelectionAction>();
            m_SetupUnitsAlreadyRun = new Dictionary<string, SelectionAction>();
            m_Features = new Dictionary<string, SelectionAction>();
            m_IsSilent = false;
            m_IsUnattended = false;
            m_commandLine = new Dictionary<string, string>();
            m_ProgressPercentage = 0;
        }

        /// <summary>
        /// Writes a full snapshot. Deleting the key first means properties that are now empty, or
        /// entries removed from a dictionary, leave no stale values behind for Deserialize to find.
        /// </summary>
        public void Serialize()
        {
            // Remove all other InterruptedInstallation entries.
            this.Remove();

            // Every public property is written, including read-only ones such as
            // InterruptedInstallationDetected.
            PropertyInfo[] properties = GetType().GetProperties();

            foreach (PropertyInfo property in properties)
            {
                // A null value, for example a string property set to null, matches none of the
                // casts below and is written as an empty string by the final branch.
                object value = property.GetValue(this, null);

                string stringValue = value as string;
                IEnumerable enumValue = value as IEnumerable;
                IDictionary dictValue = value as IDictionary;

                // The string test must come before the IEnumerable test because a string is itself
                // enumerable. The dictionary test must also precede it because dictionaries are
                // enumerable too. Otherwise strings would be written as ';'-joined characters and
                // dictionaries as joined pairs.
                if (stringValue != null)
                {
                    // Write simple values 
                    RegistryEx.WriteValue(s_RegKey + property.Name, stringValue);
                }
                else if (dictValue != null)
                {
                    // Write dictionary entries into a subkey
                    foreach (object key in dictValue.Keys)
                    {
                        // Each entry becomes a value named by its key inside a subkey named by the
                        // property, for example SetupUnits\UnitA = AddLocal. This is the layout
                        // Deserialize reads back.
                        RegistryEx.WriteValue(s_RegKey + property.Name + "\\" + key.ToString(),
                                              string.Format("{0}", dictValue[key]));
                    }
                }
                else if (enumValue != null)
                {
                    // Write list values as strings
                    var arguments = new List<string>();
                    foreach (object category in enumValue)
                    {
                        arguments.Add(string.Format("{0}", category));
                    }
                    
                    // For example, ProductLanguages [1031, 1033] is written as the single root
                    // value "1031;1033".
                    RegistryEx.WriteValue(s_RegKey + property.Name, string.Join(";", arguments.ToArray()));
                }
                else
                {
                    // Write all other non-string values default behaviour. 
                    RegistryEx.WriteValue(s_RegKey + property.Name, string.Format("{0}", value));
                }
            }
        }

        /// <summary>
        /// Produces one log line per property, using the same type tests in the same order as
        /// Serialize. Dictionaries instead expand into a block: a "LIST: SetupUnits" header, one
        /// tab-indented "key (action)" line per entry, and an "END of LIST: SetupUnits" footer.
        /// </summary>
        public List<string> GetStringRepresentation()
        {
            var st = new List<string>();
            PropertyInfo[] properties = GetType().GetProperties();

            foreach (PropertyInfo property in properties)
            {
                object value = property.GetValue(this, null);

                string stringValue = value as string;
                IEnumerable enumValue = value as IEnumerable;
                IDictionary dictValue = value as IDictionary;

                if (stringValue != null)
                {
                    // Write simple values 
                    st.Add(string.Format("{0} = {1}", property.Name, stringValue));
                }
                else if (dictValue != null)
                {
                    st.Add("LIST: " + property.Name);
                    
                    foreach (object key in dictValue.Keys)
                    {
                        st.Add(string.Format("\t{0} ({1})", key, string.Format("{0}", dictValue[key])));
                    }
                    
                    st.Add("END of LIST: " + property.Name);
                }
                else if (enumValue != null)
                {
                    // Write list values as strings
                    var arguments = new List<string>();
                    foreach (object category in enumValue)
                    {
                        arguments.Add(string.Format("{0}", category));
                    }
                    
                    st.Add(string.Format("{0} = {1}", property.Name, string.Join(";", arguments.ToArray())));
                }
                else
                {
                    // Write all other non-string values default behaviour. 
                    st.Add(string.Format("{0} = {1}", property.Name, string.Format("{0}", value)));
                }
            }

            return st;
        }

        /// <summary>
        /// Add one readysetupunit from the Installer.Installation to the resume list.
        /// </summary>
        public void AddReadyRunSetupUnit(SetupUnit su)
        {
            // Records a finished unit both in memory and in the registry, so the record survives
            // an interruption without a full Serialize. A null unit or a name already present is
            // ignored, so the first action stored for a name is kept.
            if (m_SetupUnitsAlreadyRun != null && su != null && !m_SetupUnitsAlreadyRun.ContainsKey(su.Name))
            {
                m_SetupUnitsAlreadyRun.Add(su.Name, su.Action);
                // The path uses the same subkey layout that Serialize writes and Deserialize
                // reads.
                RegistryEx.WriteValue(s_RegKey + @"SetupUnitsAlreadyRun\" + su.Name, string.Format("{0}", su.Action));
            }
        }

        public void AddAlreadyProgressPercentage(int percentage)
        {
            // Only this one root value is written, and the int branch of Deserialize restores it.
            ProgressPercentage = percentage;
            RegistryEx.WriteValue(s_RegKey + @"ProgressPercentage", string.Format("{0}", ProgressPercentage));
        }

        public static void RemoveRestartEntry()
        {
            // Undoes every restart mechanism CreateRestartEntry might have used. It checks the
            // scheduled task, the startup link and the Run value independently, so it works
            // whichever one was created on this system and only logs when an entry is absent.
            MessageSender msg = new MessageSender("InterruptedInstallation");
            msg.SetContext("RemoveRestartEntryStartup()");
            msg.RaiseLogMessage(LogMessageSeverity.Information, "START removing restart entry");

            var config = Installer.Parameterization;
            // The same derived name locates all three kinds of entry.
            string taskName = GetTaskNameForInterruptedLanlenor(config);
            msg.RaiseLogMessage("Task name in the task scheduler: " + taskName);
            // The directory is only logged here; nothing is removed from it.
            string sourceDir = GetDirectoryPathForInterruptedLanlenor(config);
            msg.RaiseLogMessage("Installation directory for interrupted LANLENOR: " + sourceDir);
            string linkPath = GetLinkPathForStartupEntry(taskName);
            msg.RaiseLogMessage("Startup link for LANLENOR: " + linkPath);
            var registryPath = GetRegistryPathForRun(taskName);
            msg.RaiseLogMessage("Registry Run entry: " + registryPath);

            // remove task
            if (TaskScheduler.TaskExists(taskName))
            {
                msg.RaiseLogMessage("Task exists. Trying to delete...");
                if (TaskScheduler.DeleteTask(taskName))
                {
                    msg.RaiseLogMessage("Task successfully deleted.");
                }
                else
                {
                    msg.RaiseLogMessage(LogMessageSeverity.Warning, "Task could not be deleted.");
                }
            }
            else
            {
                msg.RaiseLogMessage("Task doesn't exist.");
            }

            // remove .lnk link from the startup directory
            if (System.IO.File.Exists(linkPath))
            {
                msg.RaiseLogMessage("Startup link exists. Trying to delete...");
                System.IO.File.Delete(linkPath);
                msg.RaiseLogMessage("Startup link deleted.");
            }
            else
            {
                msg.RaiseLogMessage("Startup link doesn't exist.");
            }

            // remove registry entry to start via registry run key
            if (RegistryEx.ValueExists(registryPath))
            {
                msg.RaiseLogMessage("Registry Run entry exists. Trying to delete...");
                RegistryEx.DeleteValue(registryPath);
                msg.RaiseLogMessage("Registry Run entry deleted.");
            }
            else
            {
                msg.RaiseLogMessage("Registry Run entry doesn't exist.");
            }

            msg.RaiseLogMessage(LogMessageSeverity.Information, "END removing restart entry");
            msg.RestoreContext();
        }

        private static string GetTaskNameForInterruptedLanlenor(RuntimeConfig config)
        {
            // For example, a BundleKey of ABC gives "ContinueAfterReboot_ABC". That string serves
            // as the task name, the Run value name and the link file name.
            return "ContinueAfterReboot_" + config.BundleKey;
        }

        private static string GetDirectoryPathForInterruptedLanlenor(RuntimeConfig config)
        {
            return config.LanlenorEnvironment.ArpDir;
        }

        /// <summary>
        /// registers LANLENOR exe with argument /afterreboot to be started again after a restart
        /// </summary>
        public static void CreateRestartEntry()
        {
            MessageSender msg = new MessageSender("InterruptedInstallation");
            msg.SetContext("CreateRestartEntryStartup()");
            msg.RaiseLogMessage(LogMessageSeverity.Information, "START creating restart entry");

            // Without an initialized installer there is no configuration to read, so nothing is
            // registered and only a log line records this.
            if (Installer.IsInitialized)
            {
                var config = Installer.Parameterization;
                string sourceDir = GetDirectoryPathForInterruptedLanlenor(config);

                InstallerError copyResult = InstallerError.Success;

                if (copyResult == InstallerError.Success)
                {
                    string lanlenorEXEName = "Start.exe";
                    // The executable name is read from the starter entry of the ini file when one
                    // is loaded, with "Start.exe" passed as the fallback. It is also the name used
                    // when no ini is loaded.
                    if (config.LanlenorIniInstance != null)
                    {
                        lanlenorEXEName = config.LanlenorIniInstance.ReadSectionValue<string>(LanlenorIni.Definition.Starter.LANLENORStarter, "Start.exe");
                    }
                    // For example, an ArpDir of C:\X with "Start.exe" gives C:\X\Start.exe.
                    lanlenorEXEName = System.IO.Path.Combine(sourceDir, lanlenorEXEName);
                    msg.RaiseLogMessage("Executable to use after restart: " + lanlenorEXEName);

                    string jobName = GetTaskNameForInterruptedLanlenor(config);

                    // The bundle directory is passed in quotes. The scheduled-task form puts a
                    // backslash before each quote, giving /afterreboot /bundlepath=\"C:\B\". The
                    // Run form uses plain quotes.
                    string args;
                    // Major version 6 and above get a scheduled task; older systems get a value
                    // under the Run key.
                    if (System.Environment.OSVersion.Version.Major >= 6)
                    {
                        // Windows Vista or greater
                        args = string.Format(@"/afterreboot /bundlepath=\""{0}\""", config.LanlenorEnvironment.BundleDir);
                        msg.RaiseLogMessage("Using Task Scheduler 2.0 approach: " + System.Environment.OSVersion.Version.ToString());

                        CreateRestartEntryTaskScheduler(msg, config, lanlenorEXEName, jobName, args);
                    }
                    else
                    {
                        // Windows XP or lower
                        args = string.Format("/afterreboot /bundlepath=\"{0}\"", config.LanlenorEnvironment.BundleDir);
                        msg.RaiseLogMessage("Using Registry Run approach: " + System.Environment.OSVersion.Version.ToString());

                        CreateRestartEntryRun(msg, config, lanlenorEXEName, jobName, args);
                    }
                }
                else
                {
                    msg.RaiseLogMessage("Error copying LANLENOR into restart directory. Quitting...");
                }
            }
            else
            {
                msg.RaiseLogMessage("Installer is not initialized. Quitting...");
            }

            msg.RaiseLogMessage(LogMessageSeverity.Information, "END creating restart entry");
            msg.RestoreContext();
        }

        private static void CreateRestartEntryTaskScheduler(MessageSender msg, RuntimeConfig config, string lanlenorExeName, string taskName, string args)
        {
            msg.RaiseLogMessage(string.Format(@"Start creating task in the task scheduler. Name: {0}; EXE: {1}; ARGS: {2}", taskName, lanlenorExeName, args));
            // Success or failure is only logged, and CreateRestartEntry returns no result to its
            // caller.
            bool succeed = TaskScheduler.CreateTask(taskName, lanlenorExeName, args);

            if (succeed)
            {
                msg.RaiseLogMessage("Task successfully created.");
            }
            else
            {
                msg.RaiseLogMessage(LogMessageSeverity.Warning, "Task creation failed.");
            }
        }

        private static void CreateRestartEntryRun(MessageSender msg, RuntimeConfig config, string lanlenorExeName, string taskName, string args)
        {
            // Quoting the executable keeps paths that contain spaces intact, for example
            // "C:\Program Files\X\Start.exe" /afterreboot /bundlepath="C:\B".
            string value = string.Format(@"""{0}"" {1}", lanlenorExeName, args);
            string path = GetRegistryPathForRun(taskName);
            msg.RaiseLogMessage(string.Format("Creating registry value: {0}={1}", path, value));

            // The value name is the task name, so RemoveRestartEntry finds it through
            // GetRegistryPathForRun.
            bool succeed = RegistryEx.WriteValue(path, value);
            if (succeed)
            {
                msg.RaiseLogMessage("Value successfully written.");
            }
            else
            {
                msg.RaiseLogMessage(LogMessageSeverity.Warning, "Write value failed.");
            }
        }

        private static string GetRegistryPathForRun(string taskName)
        {
            // The value lives under the machine-wide Run key, which Windows processes at each user
            // logon.
            return General.CombinePath(@"HKEY_LOCAL_MACHINE\Software\Microsoft\Windows\CurrentVersion\Run", taskName);
        }

        /// <summary>
        /// creates a link to LANLENOR exe with argument /afterreboot to the startup directory
        /// </summary>
        private static void CreateRestartEntryStartup(MessageSender msg, RuntimeConfig config, string lanlenorExeName, string taskName, string args)
        {
            string startupLinkPath = GetLinkPathForStartupEntry(taskName);
            msg.RaiseLogMessage("StartUp link path: " + startupLinkPath);

            // The COM shell-link object is configured through IShellLink and then saved through
            // its IPersistFile interface.
            IShellLink link = (IShellLink)new CShellLink();

            // set the path to the shortcut target and add the arguments 
            msg.RaiseLogMessage("Setting EXE path: " + lanlenorExeName);
            link.SetPath(lanlenorExeName);

            msg.RaiseLogMessage("Setting arguments: " + args);
            link.SetArguments(args);

            // save the shortcut via the IPersistFile::Save member function
            ((IPersistFile)link).Save(startupLinkPath, false);
        }

        private static string GetLinkPathForStartupEntry(string taskName)
        {
            // The placeholder resolves to the all-users startup folder. The link is named after
            // the task plus ".lnk", which is exactly the path RemoveRestartEntry checks and
            // deletes.
            var startupDir = Installer.GlobalProperties.ResolvePlaceholders("[CSIDL_COMMON_STARTUP]");

            return System.IO.Path.Combine(startupDir, taskName + ".lnk");
        }
    }
}
