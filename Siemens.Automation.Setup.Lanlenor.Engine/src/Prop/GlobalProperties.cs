using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;

namespace Siemens.Automation.Setup.Lanlenor.Engine.Prop
{
    /// <summary>
    /// The setup's global properties (one instance per process): the machine's folders, the operating system,
    /// the user, the setup's own version and session, and the NAME=VALUE properties of the command line.
    /// Bundle and product properties include this list.
    /// </summary>
    public class GlobalProperties : PropertyList
    {
        #region private members
        /// <summary>
        /// One instance per process, created lazily under this lock.
        /// </summary>
        private static readonly object s_SyncRoot = new object();
        private static GlobalProperties s_Instance;
        #endregion

        #region constructor

        private GlobalProperties()
        {
            // CommonFilesFolder has to be added before CommonDir is built from its value below.
            AddFolder(WellKnownProperty.ProgramFilesFolder, Environment.SpecialFolder.ProgramFiles);
            AddFolder(WellKnownProperty.CommonFilesFolder, Environment.SpecialFolder.CommonProgramFiles);
            AddFolder(WellKnownProperty.CommonAppDataFolder, Environment.SpecialFolder.CommonApplicationData);
            AddFolder(WellKnownProperty.PersonalFolder, Environment.SpecialFolder.Personal);
            AddFolder(WellKnownProperty.WindowsFolder, Environment.SpecialFolder.Windows);
            AddFolder(WellKnownProperty.SYSTEMFOLDER, Environment.SpecialFolder.System);
            // SYSTEMFOLDER and System32Folder get the same path.
            AddFolder(WellKnownProperty.System32Folder, Environment.SpecialFolder.System);
            new Property(WellKnownProperty.TempFolder, WithBackslash(Path.GetTempPath()), this);
            new Property("CSIDL_COMMON_STARTUP", Environment.GetFolderPath(Environment.SpecialFolder.CommonStartup), this);
            // The folder value ends with a backslash, so Path.Combine appends "Siemens" without
            // adding a second separator on Windows.
            new Property(WellKnownProperty.CommonDir, Path.Combine(this[WellKnownProperty.CommonFilesFolder.FriendlyName].Value, "Siemens"), this);

            OperatingSystem os = Environment.OSVersion;
            new Property(WellKnownProperty.OsPlatform, Environment.Is64BitOperatingSystem ? "x64" : "x86", this);
            new Property(WellKnownProperty.OsName, os.Platform.ToString(), this);
            new Property(WellKnownProperty.OsDescription, os.VersionString, this);
            new Property(WellKnownProperty.OsServicePack, os.ServicePack, this);
            new Property(WellKnownProperty.OsVersionString, string.Format("{0}.{1}", os.Version.Major, os.Version.Minor), this);
            new Property(WellKnownProperty.OsVersionMajor, os.Version.Major.ToString(CultureInfo.InvariantCulture), this);
            new Property(WellKnownProperty.OsVersionMinor, os.Version.Minor.ToString(CultureInfo.InvariantCulture), this);
            // Version reports -1 for an undefined build or revision; clamped to 0.
            new Property(WellKnownProperty.OsVersionBuild, Math.Max(0, os.Version.Build).ToString(CultureInfo.InvariantCulture), this);
            new Property(WellKnownProperty.OsVersionRevision, Math.Max(0, os.Version.Revision).ToString(CultureInfo.InvariantCulture), this);
            // LCIDs are stored as decimal numbers in invariant culture.
            new Property(WellKnownProperty.OsLanguageSystem, CultureInfo.InstalledUICulture.LCID.ToString(CultureInfo.InvariantCulture), this);
            new Property(WellKnownProperty.OsLanguageUi, CultureInfo.CurrentUICulture.LCID.ToString(CultureInfo.InvariantCulture), this);
            new Property(WellKnownProperty.OsLanguageLocale, CultureInfo.CurrentCulture.LCID.ToString(CultureInfo.InvariantCulture), this);
            // Without /proc/meminfo no Ram property is added, so conditions see it as absent.
            string ram = GetRamMegaBytes();
            if (ram != null)
            {
                new Property(WellKnownProperty.Ram, ram, this);
            }

            new Property("USERNAME", Environment.UserName, this);
            new Property("USERDOMAIN", Environment.UserDomainName, this);
            new Property("COMPUTERNAME", Environment.MachineName, this);
            new Property(WellKnownProperty.UserNameLoggedIn, Environment.UserName, this); // as USERNAME unless the setup runs impersonated
            new Property(WellKnownProperty.ComputerNameIsAlphaNum, IsAlphaNumeric(Environment.MachineName) ? "1" : "0", this);

            new Property(WellKnownProperty.LanlenorVersion, Assembly.GetExecutingAssembly().GetName().Version.ToString(), this);
            // A new GUID per process, in "B" format (braces) and upper case.
            new Property(WellKnownProperty.LanlenorSessionID, Guid.NewGuid().ToString("B").ToUpperInvariant(), this);

            // Runs last, so every built-in property already exists when the command line
            // properties are set.
            if (Installer.CommandLine != null)
            {
                foreach (KeyValuePair<string, string> pair in Installer.CommandLine.Properties)
                {
                    SetPropertyValue(pair.Key, pair.Value);
                }
            }
        }

        #endregion

        #region public methods

        /// <summary>
        /// The one instance of the global properties (created on first use).
        /// </summary>
        public static GlobalProperties GetInstance()
        {
            // The constructor reads Installer.CommandLine only here, on the first call; command
            // line properties set later never reach this list.
            lock (s_SyncRoot)
            {
                if (s_Instance == null)
                {
                    s_Instance = new GlobalProperties();
                }
                return s_Instance;
            }
        }

        #endregion

        #region private methods

        private void AddFolder(WellKnownProperty property, Environment.SpecialFolder folder)
        {
            string path = Environment.GetFolderPath(folder);
            // The fallbacks apply only when the platform reports no path for the folder.
            if (string.IsNullOrEmpty(path) && (folder == Environment.SpecialFolder.Windows || folder == Environment.SpecialFolder.System))
            {
                // no Windows folder on Linux: %windir% or the common application data (where the Windows Installer stand-in keeps its cache)
                path = Environment.GetEnvironmentVariable("windir") ?? Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            }
            else if (string.IsNullOrEmpty(path) && folder == Environment.SpecialFolder.CommonProgramFiles)
            {
                // no Common Files folder on Linux: as LanlenorEnvironment's ARP folder
                path = Environment.GetEnvironmentVariable("CommonProgramFiles") ?? Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            }
            new Property(property, WithBackslash(path), this);
        }

        /// <summary>
        /// Null becomes empty; paths already ending in "\" or "/" are kept, e.g. "C:\Temp" becomes
        /// "C:\Temp\" and "/tmp/" stays as is.
        /// </summary>
        private static string WithBackslash(string folder)
        {
            if (string.IsNullOrEmpty(folder) || folder.EndsWith(@"\", StringComparison.Ordinal) || folder.EndsWith("/", StringComparison.Ordinal))
            {
                return folder ?? string.Empty;
            }
            return folder + @"\";
        }

        /// <summary>
        /// An empty name counts as alphanumeric. char.IsLetterOrDigit accepts non-ASCII letters,
        /// while a hyphen gives "0".
        /// </summary>
        private static bool IsAlphaNumeric(string name)
        {
            foreach (char c in name)
            {
                if (!char.IsLetterOrDigit(c))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>Physical memory in MB: from /proc/meminfo where the platform has it, else unknown (null).</summary>
        private static string GetRamMegaBytes()
        {
            const string memInfo = "/proc/meminfo";
            if (File.Exists(memInfo))
            {
                foreach (string line in File.ReadAllLines(memInfo))
                {
                    if (line.StartsWith("MemTotal:", StringComparison.Ordinal))
                    {
                        // Example: "MemTotal:       16314660 kB" gives 16314660 / 1024 = 15932
                        // (integer division).
                        string[] parts = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                        long kb;
                        if (parts.Length > 1 && long.TryParse(parts[1], out kb))
                        {
                            return (kb / 1024).ToString(CultureInfo.InvariantCulture);
                        }
                    }
                }
            }
            return null;
        }

        #endregion
    }
}
