using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using Siemens.Automation.Setup.Core;
using Siemens.Automation.Setup.Core.Tools;
using Siemens.Automation.Setup.Lanlenor.Engine.AddOn;
using Siemens.Automation.Setup.Lanlenor.Engine.Environ;
using Siemens.Automation.Setup.Lanlenor.Engine.Exec;
using Siemens.Automation.Setup.Lanlenor.Engine.Param;
using Siemens.Automation.Setup.Lanlenor.Engine.Prod;
using Siemens.Automation.Setup.Lanlenor.Engine.Prop;

namespace Siemens.Automation.Setup.Lanlenor.Engine
{
    /// <summary>
    /// Coordinates the setup: creates the engine's parts from the command line and sets them going.
    /// </summary>
    public class Installer : MessageSender
    {
        #region private members
        private const string s_SummaryFileName = "Summary.log";
        private const string s_RecordFileName = "LANLENOR.rec";
        private static Installer s_Instance;
        private static Commandline s_CommandLine;
        private static LanlenorEnvironment s_LanlenorEnvironment;
        private static RuntimeConfig s_Parameterization;
        private static OS s_OperatingSystem;
        private static MsiEnvironment s_MsiEnvironment;
        private static ProductEnvironment s_ProductEnvironment;
        private static InterruptedInstallation s_InterruptedInstallation;
        private static SecurityEnvironment s_SecurityEnvironment;
        private static BundleProperties s_BundleProperties;
        private static NamedElements<ProductLanguage> s_ProductLanguages = new NamedElements<ProductLanguage>();
        private static RunningProcessList s_RunningProcesses;
        private static InstallerResult s_Result;
        private static string s_InstallDir;
        private static string s_SummaryFile;
        private static bool s_SystemHasBeenChanged;
        private static int s_SetupLanguageId;
        private static bool s_ConfigurationLoaded;
        #endregion

        #region public static properties
        /// <summary>The parsed command line of this setup run.</summary>
        public static Commandline CommandLine { get { return s_CommandLine; } }

        /// <summary>True once <see cref="InitInstaller"/> ran.</summary>
        public static bool IsInitialized { get { return s_CommandLine != null; } }

        /// <summary>Directories and bundle data of this run.</summary>
        public static LanlenorEnvironment LanlenorEnvironment { get { return s_LanlenorEnvironment; } }

        /// <summary>The bundle's configuration (LANLENOR2.ini, language deltas, MediaContent.xml).</summary>
        public static RuntimeConfig Parameterization { get { return s_Parameterization; } }

        /// <summary>The operating system.</summary>
        public static OS OperatingSystem { get { return s_OperatingSystem; } }

        /// <summary>The Windows Installer products of the system.</summary>
        public static MsiEnvironment MsiEnvironment { get { return s_MsiEnvironment; } }

        /// <summary>The products of the bundle and of the system.</summary>
        public static ProductEnvironment ProductEnvironment { get { return s_ProductEnvironment; } }

        /// <summary>The saved state of an installation interrupted by a reboot.</summary>
        public static InterruptedInstallation InterruptedInstallation
        {
            get { return s_InterruptedInstallation; }
            set { s_InterruptedInstallation = value; }
        }

        /// <summary>The security control (SeCon) environment.</summary>
        public static SecurityEnvironment SecurityEnvironment { get { return s_SecurityEnvironment; } }

        /// <summary>The global properties of the setup.</summary>
        public static GlobalProperties GlobalProperties { get { return GlobalProperties.GetInstance(); } }

        /// <summary>The properties of the bundle, including the global ones.</summary>
        public static BundleProperties BundleProperties
        {
            get
            {
                // This is created lazily from the current global properties. InitInstaller sets it
                // to null, so each run builds a fresh one.
                if (s_BundleProperties == null)
                    s_BundleProperties = new BundleProperties(GlobalProperties);
                return s_BundleProperties;
            }
        }

        /// <summary>The product languages of the bundle.</summary>
        public static NamedElements<ProductLanguage> ProductLanguages { get { return s_ProductLanguages; } }

        /// <summary>The running processes of the system.</summary>
        public static RunningProcessList RunningProcesses
        {
            get
            {
                if (s_RunningProcesses == null)
                    s_RunningProcesses = new RunningProcessList();
                return s_RunningProcesses;
            }
        }

        /// <summary>The result tree of this run.</summary>
        public static InstallerResult Result
        {
            get
            {
                if (s_Result == null)
                    s_Result = new InstallerResult(InstallerAction.Global, InstallerError.Success);
                return s_Result;
            }
        }

        /// <summary>The language of the setup's texts (LCID).</summary>
        public static int SetupLanguageId
        {
            get
            {
                // The order is: a language set explicitly, then /lcid from the command line, then
                // 1033.
                if (s_SetupLanguageId > 0)
                    return s_SetupLanguageId;
                if (s_CommandLine != null && s_CommandLine.SetupLanguage > 0)
                    return s_CommandLine.SetupLanguage;
                return 1033;
            }
            set { s_SetupLanguageId = value; }
        }

        /// <summary>The installation directory of the products.</summary>
        public static string InstallDir
        {
            get { return s_InstallDir; }
            set { s_InstallDir = value; }
        }

        /// <summary>The installation directory without its trailing separator.</summary>
        public static string InstallDir_WOS
        {
            // Example: "C:\Prog\" becomes "C:\Prog" and "C:\" becomes "C:". A null or empty value
            // is returned unchanged.
            get { return string.IsNullOrEmpty(s_InstallDir) ? s_InstallDir : s_InstallDir.TrimEnd('\\', '/'); }
        }

        /// <summary>True while no product that fixes the installation directory is installed.</summary>
        public static bool InstallDirCanBeChanged
        {
            // This is true before the product environment exists, and afterwards only in Install
            // mode.
            get { return s_ProductEnvironment == null || s_ProductEnvironment.InstallationMode == ProductEnvironment.InstallMode.Install; }
        }

        /// <summary>The local drives of the system.</summary>
        public static DriveInfo[] InstallDrives
        {
            get { return DriveInfo.GetDrives(); }
        }

        /// <summary>True once a step changed the system (cached property values are read again).</summary>
        public static bool SystemHasBeenChanged
        {
            get { return s_SystemHasBeenChanged; }
            set { s_SystemHasBeenChanged = value; }
        }

        /// <summary>The reboot behavior asked for by the property REBOOT (Auto, User, Suppress).</summary>
        public static RebootBehavior RebootBehavior
        {
            get
            {
                string value;
                // A REBOOT value that is missing or not recognized gives None. ReallySuppress maps
                // to Suppress, and Force maps to Auto.
                if (s_CommandLine == null || !s_CommandLine.Properties.TryGetValue(WellKnownProperty.Reboot.FriendlyName, out value))
                    return RebootBehavior.None;
                if (string.Equals(value, Commandline.M_CPARAMVALUE_SUPPRESS, StringComparison.OrdinalIgnoreCase) || string.Equals(value, "ReallySuppress", StringComparison.OrdinalIgnoreCase))
                    return RebootBehavior.Suppress;
                if (string.Equals(value, Commandline.M_CPARAMVALUE_AUTO, StringComparison.OrdinalIgnoreCase) || string.Equals(value, "Force", StringComparison.OrdinalIgnoreCase))
                    return RebootBehavior.Auto;
                if (string.Equals(value, Commandline.M_CPARAMVALUE_USER, StringComparison.OrdinalIgnoreCase))
                    return RebootBehavior.User;
                return RebootBehavior.None;
            }
        }
        #endregion

        #region public static methods
        /// <summary>
        /// Runs the setup the command line asks for and returns its exit code.
        /// </summary>
        /// <param name="args">the command line arguments</param>
        public static int Run(string[] args)
        {
            // InitInstaller runs outside the try, so its exceptions reach the caller without a
            // summary or cleanup.
            InitInstaller(args);
            s_Instance.SetContext("Run()");
            try
            {
                Install();
            }
            catch (Exception e)
            {
                // An exception from Install becomes a FunctionFailed child result, so the summary
                // and exit code still reflect the failure.
                s_Instance.RaiseLogMessage(e);
                Result.ChildResults.Add(new InstallerResult(InstallerAction.Global, InstallerError.FunctionFailed, e.Message));
            }
            Result.PrintOutSummary();
            int exitCode = InstallerResult.GetExitCode(Result);
            s_Instance.RaiseLogMessage(LogMessageSeverity.Exit, "LANLENOR ends with exit code " + exitCode);
            // Cleanup runs after the exit code is logged, because it hands files, possibly
            // including the log, to a process that outlives this one.
            CleanUpOnFinish();
            s_Instance.RestoreContext();
            return exitCode;
        }

        /// <summary>
        /// Initializes the installer from the command line: the log file, the bundle's environment and configuration,
        /// the state of an interrupted installation and the operating system.
        /// </summary>
        /// <param name="args">the command line arguments</param>
        public static void InitInstaller(string[] args)
        {
            // Every static is reset so that a second call in the same process starts from nothing.
            s_Instance = new Installer();
            s_Result = null;
            s_BundleProperties = null;
            s_ProductEnvironment = null;
            s_MsiEnvironment = null;
            s_InstallDir = null;
            s_SetupLanguageId = 0;
            s_ProductLanguages = new NamedElements<ProductLanguage>();
            LogFile log = LogFile.GetInstance(); // keeps what is reported until the log file is opened
            s_CommandLine = new Commandline(args ?? new string[0]);
            // The answers file is merged before the command line is logged, so the logged line
            // already includes its parameters.
            if (s_CommandLine.PlayMode)
                ApplyPlayFile(s_CommandLine.PlayModeFile);
            s_Instance.SetContext("InitInstaller()");
            s_Instance.RaiseLogMessage(LogMessageSeverity.Startup, "LANLENOR started: " + s_CommandLine);

            string installDir;
            if (s_CommandLine.Properties.TryGetValue(WellKnownProductProperty.InstallDir.FriendlyName, out installDir))
                s_InstallDir = installDir.Trim('"');
            s_LanlenorEnvironment = new LanlenorEnvironment(s_CommandLine);
            s_Parameterization = new RuntimeConfig();
            s_ConfigurationLoaded = s_Parameterization.Initialize(s_LanlenorEnvironment);
            // A command line log level of 0 or more wins over the configuration's level.
            log.LogLevel = s_CommandLine.LogLevel >= 0 ? s_CommandLine.LogLevel : s_Parameterization.Logfile_Level;
            // The log is opened only after the configuration has loaded, because NewLogFile reads
            // the folder, name and count from it.
            log.Open(!string.IsNullOrEmpty(s_CommandLine.LogFile) ? s_CommandLine.LogFile : NewLogFile());
            s_OperatingSystem = new OS();
            List<string> languages = new List<string>(s_Parameterization.SetupLanguageOrder.Split(';'));
            // An empty SetupLanguageOrder splits to a single empty entry, so no language is set
            // and the SetupLanguageId fallback applies.
            if (s_CommandLine.SetupLanguage <= 0 && languages[0].Length > 0) // the user's UI language if the bundle offers it, else its first
                s_SetupLanguageId = int.Parse(languages.Contains(s_OperatingSystem.LcidUserUi.ToString()) ? s_OperatingSystem.LcidUserUi.ToString() : languages[0]);
            // This must follow opening the log and choosing the language, because it stores the
            // log path, the log level and SetupLanguageId.
            InitBundleProperties();
            s_InterruptedInstallation = new InterruptedInstallation();
            s_SecurityEnvironment = new SecurityEnvironment();
            // Without a loaded configuration, the OS is initialized with an empty section.
            s_OperatingSystem.Initialize(s_ConfigurationLoaded ? s_Parameterization.GetOsSection() : new Dictionary<string, string>());
            s_Instance.RestoreContext();
        }

        /// <summary>
        /// The LCIDs of the product languages that are to be installed.
        /// </summary>
        public static List<string> ProductLanguagesToInstall()
        {
            List<string> result = new List<string>();
            foreach (ProductLanguage pl in s_ProductLanguages)
            {
                if (pl.IntendsToBeInstalled())
                    result.Add(pl.Name);
            }
            return result;
        }

        /// <summary>
        /// Replaces the start of a path by the placeholder of the well known folder it lies in.
        /// </summary>
        public static string CreateEnvironmentPlaceholder(string path)
        {
            // The first folder in this order whose value starts the path wins. Example: with
            // ProgramFilesFolder "C:\Program Files\", the path "C:\Program Files\A\b.dll" becomes
            // "[ProgramFilesFolder]A\b.dll".
            if (string.IsNullOrEmpty(path))
                return path;
            WellKnownProperty[] folders = { WellKnownProperty.ProgramFilesFolder, WellKnownProperty.CommonFilesFolder, WellKnownProperty.CommonAppDataFolder, WellKnownProperty.WindowsFolder };
            foreach (WellKnownProperty folder in folders)
            {
                string value = GlobalProperties.Contains(folder.FriendlyName) ? GlobalProperties[folder.FriendlyName].Value : null;
                if (!string.IsNullOrEmpty(value) && path.StartsWith(value, StringComparison.OrdinalIgnoreCase))
                    return "[" + folder.FriendlyName + "]" + path.Substring(value.Length);
            }
            return path;
        }

        /// <summary>
        /// Checks whether the drives have room for the selected products.
        /// </summary>
        /// <param name="showMessage">true to show a message (there is no dialog in this program: it is logged)</param>
        public static bool IsDiskCostSufficient(bool showMessage)
        {
            // When anything needed is unknown, the check passes.
            if (s_ProductEnvironment == null || s_Parameterization == null || s_Parameterization.MediaContent == null || string.IsNullOrEmpty(s_InstallDir))
                return true;
            CostingSize cost = s_ProductEnvironment.GetDiskCost(s_Parameterization.MediaContent, s_ProductLanguages, s_InstallDir);
            // Example: "D:\Apps\X" gives "D:\", which is compared with DriveInfo.Name.
            string root = Path.GetPathRoot(Path.GetFullPath(s_InstallDir));
            DriveInfo drive = Array.Find(InstallDrives, d => string.Equals(d.Name, root, StringComparison.OrdinalIgnoreCase));
            // An unknown cost, a drive that isn't listed, or a drive that isn't ready all count as
            // sufficient.
            bool sufficient = cost == null || drive == null || !drive.IsReady || drive.AvailableFreeSpace >= cost.TotalSize;
            if (!sufficient)
                MessageSender.RaiseLogMessage("Installer", LogMessageSeverity.Error, "Not enough disk space on " + root, "needed: " + cost.TotalSize, "IsDiskCostSufficient()");
            return sufficient;
        }

        /// <summary>
        /// Registers a pending file operation, so that the system knows a reboot is pending.
        /// </summary>
        public static void CreatePendingFileOperation()
        {
            const string sessionManager = @"SYSTEM\CurrentControlSet\Control\Session Manager";
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(sessionManager))
            {
                // Entries already queued by others are kept; the value is extended, never
                // replaced.
                List<string> operations = new List<string>((key.GetValue("PendingFileRenameOperations") as string[]) ?? new string[0]);
                // Windows reads this value as source/target pairs, and an empty target means the
                // source is deleted at the next boot. The \??\ prefix is the native path form the
                // value uses.
                string marker = @"\??\" + Path.Combine(Path.GetTempPath(), "LanlenorReboot.tmp");
                // The marker is added only once, so repeated calls don't grow the list.
                if (!operations.Contains(marker))
                {
                    operations.Add(marker);
                    operations.Add(string.Empty);
                    key.SetValue("PendingFileRenameOperations", operations.ToArray(), RegistryValueKind.MultiString);
                }
            }
        }

        /// <summary>Writes the global properties and the command line into the log.</summary>
        public static void PrintOutStatusLog()
        {
            s_Instance.SetContext("PrintOutStatusLog()");
            s_Instance.RaiseLogMessage(LogMessageSeverity.Header, "Command line: " + s_CommandLine);
            foreach (Property p in GlobalProperties)
                s_Instance.RaiseLogMessage(LogMessageSeverity.Verbose, p.Name + " = " + p.Value);
            s_Instance.RestoreContext();
        }

        /// <summary>Starts the summary file beside the log file.</summary>
        public static void InitializeSummaryLog()
        {
            string logPath = LogFile.GetInstance().FullPath;
            // Without a log path, the summary goes to the temp folder.
            s_SummaryFile = Path.Combine(string.IsNullOrEmpty(logPath) ? Path.GetTempPath() : Path.GetDirectoryName(logPath), s_SummaryFileName);
            // Any earlier summary in that place is overwritten.
            File.WriteAllText(s_SummaryFile, DateTime.Now.ToString(LogFile.s_TimeStampFormat) + " | Summary of " + s_CommandLine + Environment.NewLine);
        }

        /// <summary>Writes a line into the summary file.</summary>
        public static void WriteIntoSummaryFile(string line)
        {
            // Before InitializeSummaryLog runs, lines are dropped.
            if (!string.IsNullOrEmpty(s_SummaryFile))
                File.AppendAllText(s_SummaryFile, line + Environment.NewLine);
        }

        /// <summary>Writes the count of errors and warnings of the log into the summary file.</summary>
        public static void WriteErrorsIntoSummaryFile()
        {
            WriteIntoSummaryFile(string.Format("Errors: {0}, Warnings: {1}", LogFile.GetInstance().Errors, LogFile.GetInstance().Warnings));
        }

        /// <summary>Writes an exit code into the summary file.</summary>
        public static void WriteExitCodeIntoSummaryLog(string text, int exitCode)
        {
            WriteIntoSummaryFile(string.Format("{0}: {1}", text, exitCode));
        }
        #endregion

        #region private static methods
        /// <summary>
        /// Analyses the bundle and the system and executes the selected changes.
        /// </summary>
        private static void Install()
        {
            // Each failed check adds a child result and returns before any installer data is
            // gathered. The order decides which failure is reported.
            if (!s_ConfigurationLoaded)
            {
                Result.ChildResults.Add(new InstallerResult(InstallerAction.InitInstaller, InstallerError.ResourcesFailed,
                    "The configuration " + s_LanlenorEnvironment.LanlenorIniPath + " could not be loaded"));
                return;
            }
            if (!s_CommandLine.NoOSCheck && !s_CommandLine.ARPMode && s_OperatingSystem.ShowError) // ARP mode: no bundle ini, only what is installed
            {
                Result.ChildResults.Add(new InstallerResult(InstallerAction.PrerequisitesAnalyze, InstallerError.InstallPlatformUnsupported,
                    "The operating system is not supported: " + s_OperatingSystem.DisplayName));
                return;
            }
            if (s_Parameterization.General_CheckAdmin && !General.UserIsAdministrator())
            {
                Result.ChildResults.Add(new InstallerResult(InstallerAction.PrerequisitesAnalyze, InstallerError.AccessDenied, "The setup needs administrator rights"));
                return;
            }
            if (s_Parameterization.IE_Check && s_Parameterization.IE_MinVersion != null && InternetExplorerVersion() < s_Parameterization.IE_MinVersion)
            {
                Result.ChildResults.Add(new InstallerResult(InstallerAction.PrerequisitesAnalyze, InstallerError.InvalidIeVersion,
                    "Internet Explorer " + InternetExplorerVersion() + " is older than " + s_Parameterization.IE_MinVersion));
                return;
            }
            if (!s_CommandLine.NoTermsCheck && !CheckBundleTerms())
                return;

            // In ARP mode no bundle files are read; only installed packages are used.
            s_MsiEnvironment = new MsiEnvironment();
            s_MsiEnvironment.Initialize();

            List<ProductDs> productXmls = new List<ProductDs>();
            InstallableItemList setupUnits = new InstallableItemList();
            if (!s_CommandLine.ARPMode)
            {
                string resources = Path.Combine(s_LanlenorEnvironment.BundleDir, LanlenorEnvironment.s_ResourcesDir);
                foreach (string xml in Directory.GetFiles(resources, "Product*.xml"))
                {
                    ProductDs ds = new ProductDs();
                    ds.ReadXml(xml);
                    productXmls.Add(ds);
                }
                foreach (string spfPath in Directory.GetFiles(s_LanlenorEnvironment.BundleDir, "*.spf", SearchOption.AllDirectories))
                {
                    SpfFile spf = new SpfFile();
                    SetupUnitFromBundle unit = spf.LoadFile(spfPath) ? SetupUnitFactory.GetSetupUnit(spf) : null;
                    // Units without an .msi are kept even when InitializeMsi fails.
                    if (unit != null && unit.Initialize(spf) && (unit.InitializeMsi(s_MsiEnvironment) || string.IsNullOrEmpty(unit.MsiFilePath))) // foreign and classic units have no .msi
                        setupUnits.Add(unit);
                    else
                        s_Instance.RaiseLogMessage(LogMessageSeverity.Error, "Setup unit could not be initialized: " + spfPath);
                }
            }

            // installed packages that the bundle does not bring (all of them in ARP mode) come from the Windows Installer cache
            foreach (IMsiSetup installed in new List<IMsiSetup>(s_MsiEnvironment.KnownProducts))
            {
                // A copy of KnownProducts is iterated. Only cached packages whose name the bundle
                // doesn't already supply are added.
                if (installed.IsFromMsiCache && !setupUnits.Contains(installed.Name))
                    setupUnits.Add(new SetupUnitFromMsiCache(installed));
            }

            s_ProductEnvironment = new ProductEnvironment();
            InstallerResult productResult = s_ProductEnvironment.Initialize(productXmls, setupUnits);
            Result.ChildResults.Add(productResult);
            // Products are only executed if their initialization didn't fail.
            if (InstallerResult.GetWorstResult(productResult).Failed)
                return;
            // Without INSTALLDIR on the command line, the first product's default directory is
            // used.
            if (string.IsNullOrEmpty(s_InstallDir) && s_ProductEnvironment.Products.Count > 0)
                s_InstallDir = s_ProductEnvironment.Products[0].DefaultInstallDir;

            AddOnCollector.Initialize(s_Instance);

            // Record mode writes the answers file and stops without executing anything.
            if (s_CommandLine.RecordMode)
            {
                RecordPlayFile record = new RecordPlayFile();
                record.refreshConfiguration();
                string folder = !string.IsNullOrEmpty(s_CommandLine.DestinationPath) ? s_CommandLine.DestinationPath : Path.GetDirectoryName(LogFile.GetInstance().FullPath);
                // Without a destination path, the answers file goes beside the log.
                string recordPath = Path.Combine(folder, s_RecordFileName);
                if (!record.WriteFile(recordPath))
                    Result.ChildResults.Add(new InstallerResult(InstallerAction.Global, InstallerError.FunctionFailed, "The answers file could not be written: " + recordPath));
                return;
            }

            ExecutionEngine engine = new ExecutionEngine();
            InstallerResult executionResult = engine.Initialize(s_ProductEnvironment);
            // The engine starts only when its initialization succeeded.
            if (!executionResult.Failed)
                engine.Start();
        }

        /// <summary>
        /// Checks the terms of the bundle's [TERMS] section: a failed error term fails the run, failed warning and information terms
        /// are logged. Their texts are the values of the setup language in LANLENOR2.ini (else the term's name).
        /// </summary>
        private static bool CheckBundleTerms()
        {
            CheckTerms terms = new CheckTerms();
            // A passing check needs no texts.
            if (terms.Check(s_Parameterization.TermsList))
                return true;
            PropertyList texts = new PropertyList(BundleProperties);
            // Placeholders in the messages resolve to the text for the setup language, or to the
            // term's name if there is none.
            foreach (string term in Property.FindPlaceholders(terms.ErrorMessage + terms.WarningMessage + terms.InformationMessage))
                new Property(term, s_Parameterization.LanlenorIniInstance.ReadLanguageDependentValue(SetupLanguageId, term, term), texts);
            // Only an error term fails the run. Warnings and information are logged, and the run
            // goes on.
            if (!string.IsNullOrEmpty(terms.ErrorMessage))
            {
                Result.ChildResults.Add(new InstallerResult(InstallerAction.PrerequisitesAnalyze, InstallerError.PrerequisitesFailure, terms.ResolveMessage(texts)));
                return false;
            }
            s_Instance.RaiseLogMessage(string.IsNullOrEmpty(terms.WarningMessage) ? LogMessageSeverity.Info : LogMessageSeverity.Warning, terms.ResolveMessage(texts));
            return true;
        }

        /// <summary>The version of Internet Explorer that the registry holds (svcVersion, else Version); 0 without one.</summary>
        private static CVersion InternetExplorerVersion()
        {
            const string ieKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Internet Explorer";
            // svcVersion is read first because newer Internet Explorer versions keep their real
            // version there. With neither value, or an invalid one, the result is zero.
            string version = (Registry.GetValue(ieKey, "svcVersion", null) ?? Registry.GetValue(ieKey, "Version", null)) as string;
            return CVersion.IsValidVersionString(version) ? new CVersion(version) : CVersion.Zero;
        }

        /// <summary>
        /// A new log file in the folder and under the name of the bundle's [LOGFILE] section; the oldest logs there are deleted,
        /// so that no more than its FileCount are kept.
        /// </summary>
        private static string NewLogFile()
        {
            string folder = s_Parameterization.Logfile_Path, name = s_Parameterization.Logfile_Name;
            // The names carry a sortable timestamp, so after sorting the oldest logs come first.
            List<string> logs = new List<string>(Directory.Exists(folder) ? Directory.GetFiles(folder, name + "_*.log") : new string[0]);
            logs.Sort();
            // Count - FileCount + 1 files are deleted to leave room for the new one. Example: 5
            // logs and FileCount 3 delete three, leaving 2 plus the new log.
            for (int i = 0; i <= logs.Count - s_Parameterization.Logfile_FileCount; i++)
                File.Delete(logs[i]);
            return Path.Combine(folder, name + DateTime.Now.ToString("_yyyyMMdd_HHmmss") + ".log");
        }

        /// <summary>
        /// The bundle's properties the engine resolves: its folders, titles, log file and setup language.
        /// </summary>
        private static void InitBundleProperties()
        {
            BundleProperties props = BundleProperties;
            new Property(WellKnownBundleProperty.ArpFolder, s_LanlenorEnvironment.ArpDir, props);
            new Property(WellKnownBundleProperty.ResourcesFolder, s_LanlenorEnvironment.ResourcesDir, props);
            new Property(WellKnownBundleProperty.BundleFolder, s_LanlenorEnvironment.BundleDir, props);
            new Property(WellKnownBundleProperty.BundleTitle, s_LanlenorEnvironment.BundleTitle ?? string.Empty, props);
            new Property(WellKnownBundleProperty.BundleTitleShort, s_LanlenorEnvironment.BundleTitleShort ?? string.Empty, props);
            new Property(WellKnownBundleProperty.LogFileName, LogFile.GetInstance().FullPath, props);
            new Property(WellKnownBundleProperty.LogLevel, LogFile.GetInstance().LogLevel.ToString(), props);
            new Property(WellKnownBundleProperty.OpFile, Path.Combine(Path.GetTempPath(), "op.ini"), props);
            new Property(WellKnownBundleProperty.SetupLanguage, SetupLanguageId.ToString(), props);
        }

        /// <summary>
        /// Takes the command line parameters of an answers file written by /record; those of the command line win.
        /// </summary>
        private static void ApplyPlayFile(string path)
        {
            RecordPlayFile play = new RecordPlayFile();
            if (!play.LoadFile(path))
            {
                s_CommandLine.RaiseLogMessage(LogMessageSeverity.Error, "The answers file could not be read: " + path);
                return;
            }
            List<string> args = new List<string>();
            foreach (RecordPlayFile.Parameter parameter in Enum.GetValues(typeof(RecordPlayFile.Parameter)))
            {
                string value = play.ReadValue(RecordPlayFile.Section.COMMANDLINEPARAMETER, parameter);
                // Parameters already given on the command line are skipped, so the command line
                // wins.
                if (string.IsNullOrEmpty(value) || s_CommandLine.Properties.ContainsKey(parameter.ToString()))
                    continue;
                // lcid is passed as the /lcid= switch; the others are passed as NAME=value without
                // quotes.
                args.Add(parameter == RecordPlayFile.Parameter.lcid ? "/lcid=" + value : parameter + "=" + value.Trim('"'));
            }
            s_CommandLine.ParseCommandLineArgs(args.ToArray());
        }

        /// <summary>
        /// Hands the files that are to be deleted after the end of this process (the list of /deleteonfinish= and the
        /// entries collected during the run) to GalneVik, which waits for this process to end.
        /// </summary>
        private static void CleanUpOnFinish()
        {
            LanlenorCleanup cleanup = LanlenorCleanup.GetInstance();
            string siwaList = s_CommandLine.SiWaCleanUpFile;
            bool hasSiwaList = !string.IsNullOrEmpty(siwaList) && File.Exists(siwaList);
            // With nothing to delete, no helper is started.
            if (cleanup.Entries.Count == 0 && !hasSiwaList)
                return;

            // The folder is named after the process id, so concurrent runs don't share a list or a
            // helper.
            string folder = Path.Combine(Path.GetTempPath(), "LanlenorCleanUp_" + Process.GetCurrentProcess().Id);
            Directory.CreateDirectory(folder);
            string listFile = Path.Combine(folder, "GalneVik.lst");
            cleanup.WriteListFile(listFile);
            if (hasSiwaList)
                File.AppendAllLines(listFile, File.ReadAllLines(siwaList));

            string galneVik = Path.Combine(folder, "GalneVik.exe");
            // The helper and its config are written out of this assembly's resources next to the
            // list.
            File.WriteAllBytes(galneVik, Properties.Resources.GalneVik);
            File.WriteAllBytes(galneVik + ".config", Properties.Resources.GalneVik_config);
            string logDir = Path.GetDirectoryName(LogFile.GetInstance().FullPath);
            // The helper gets this process's id, so it can wait for this process to end before
            // deleting.
            ProcessStartInfo info = new ProcessStartInfo(galneVik,
                string.Format("/pid {0} /lstfile \"{1}\" /logdir \"{2}\"", Process.GetCurrentProcess().Id, listFile, logDir));
            // This starts the exe directly, without the shell.
            info.UseShellExecute = false;
            Process.Start(info);
            s_Instance.RaiseLogMessage(LogMessageSeverity.Info, "GalneVik started to delete the entries of " + listFile);
        }
        #endregion
    }
}
