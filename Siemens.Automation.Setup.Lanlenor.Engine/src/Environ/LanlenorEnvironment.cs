using System;
using System.IO;
using System.Reflection;
using Microsoft.Win32;
using Siemens.Automation.Setup.Core;
using Siemens.Automation.Setup.Core.Param;
using Siemens.Automation.Setup.Core.Tools;
using Siemens.Automation.Setup.Lanlenor.Engine.Param;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace Siemens.Automation.Setup.Lanlenor.Engine.Environ
{
    /// <summary>
    /// This class helps finding the path to used directories.
    /// @1 - single location - LANLENOR.ini
    /// @2 - single location - Arp directory
    /// Any directory used by Bundle has to be a subdirectory of one of \
    /// these two directories.
    /// </summary>
    public class LanlenorEnvironment : MessageSender
    {
        /// <summary>
        /// A subfolder of ResourcesDir, used in ARP mode and debug mode; Combine puts it under the
        /// bundle or executable directory.
        /// </summary>
        public const string s_ResourcesDir   = "Resources";
        public const string s_LanlenorIniName     = "LANLENOR2.ini";
        public const string s_LanlenorArpIco      = "ARP.ico";
        public const string s_LanlenorARPFolder   = @"Siemens\Automation\Siemens Installer Assistant";
        public const string s_LanlenorTbRCacheDir = @"Siemens\Automation\TbRSetupCache";

        private string m_BundleDir;       // potentially different from current dire for Online ent Offline bundle

        private string m_ArpDir;          // CommonApplicationData/CommonProgramFiles/<LanlenorArpFolder>. Containing sub directories for different editions of LANLENOR dynamic resources.
        private string m_ResourcesDir;    // .../<LanlenorArpFolder>/<edition>.  Containing dynamic version of LANLENOR resources. If not existing ResourcesDir is the dir containing LANLENOR.exe 
        private string m_ExecutableDir;   // THIS directory - dir containing LANLENOR.exe

        private bool   m_DebugMode;       // Support of debugging scenario with visual studio.
        private string m_LanlenorIniPath;      // = resource directory (is the concatenation of m_ResourcesDir \ LANLENOR.ini). 

        private string m_LanlenorTbRCachePath; // CommonApplicationData/<LanlenorTbRCacheDir>. Containing all downloaded add-on setup(s) organized in sub-directories named by Id and Lcid.

        private bool   m_LanlenorTbRCacheIsValid;
        private string m_LanlenorTbrBundleCachePath;

        private string m_BundleTitle;
        private string m_BundleTitleShort;
        private string m_BundleRelease;
        private int  m_InvalidAddOnFormSignatureError;

        private List<string>     m_ResourcesDirOptional   = new List<string>();
        List<int>                m_ProductLanguageIDsTbRCache   = new List<int>();

        /// <summary>
        /// Used when the ini file lacks Paths.InstDirMax or gives a value below 10, and also when
        /// no ini is loaded.
        /// </summary>
        public const int s_InstDirMaxDefault = 89; // SP3: 89, SP2: 64+16=80, SP1: 40+40=160
        private int      m_InstDirMax;

        public LanlenorEnvironment(Commandline cmd)
        {
            SetContext("LanlenorEnvironment()");
            RaiseLogMessage(LogMessageSeverity.StartProcessing, "START determining lanlenor environment directories");

            var thisAssembly = System.Reflection.Assembly.GetExecutingAssembly();
            var thisVersion  = FileVersionInfo.GetVersionInfo(thisAssembly.Location);
            m_ExecutableDir  = Path.GetDirectoryName(thisAssembly.Location);

            m_LanlenorTbRCachePath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            if (!string.IsNullOrEmpty(m_LanlenorTbRCachePath))
            {
                m_LanlenorTbRCachePath = Path.Combine(m_LanlenorTbRCachePath, s_LanlenorTbRCacheDir);
            }

            // A debugger or configurator mode turns on the debug resource override further down.
            m_DebugMode = System.Diagnostics.Debugger.IsAttached || cmd.ConfiguratorMode;
            m_ArpDir = Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles);
            if (string.IsNullOrEmpty(m_ArpDir)) // no Common Files folder on Linux
                m_ArpDir = Environment.GetEnvironmentVariable("CommonProgramFiles") ?? Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            m_ArpDir = General.CombinePath(m_ArpDir, s_LanlenorARPFolder);
            // The file major version of this assembly becomes a subfolder, so each major version
            // keeps its own ARP tree.
            m_ArpDir = Path.Combine(m_ArpDir, thisVersion.FileMajorPart.ToString());

            if (!cmd.ARPMode)
            {
                m_BundleDir = cmd.BundleDir;
                if (!string.IsNullOrEmpty(m_BundleDir))
                {
                    // verified in InitEngineProperties()
                    m_ResourcesDir = Path.Combine(m_BundleDir, s_ResourcesDir);
                }
                // For now this holds only a directory. It becomes a file path at the ini step, or
                // stays null when no BundleDir was passed, which skips ini loading.
                m_LanlenorIniPath = m_ResourcesDir;
            }
            else
            {
                m_BundleDir = m_ExecutableDir;
                m_ResourcesDir = m_ExecutableDir;
                // Left empty in ARP mode so the ini block is skipped. Titles then stay null, and
                // InstDirMax stays 0, which the getter turns into the default.
                m_LanlenorIniPath = string.Empty;
                var key = string.Empty;

                // ARPMode: $(var.LanlenorExecutableDir)\Resources must not exist. We need to determine currect Resources dir
                // in this case out of other information. The context info is calculated here and store in EditionKey
                // by ARPWizard. If set its bundle title created based on Edition informaion will be taken. If not cmd.BundleTitle
                // is taken to to show (arp name, icon).
                cmd.Properties.TryGetValue("EditionKey", out key);
                if (!string.IsNullOrEmpty(key))
                {
                    // Only the file name of EditionKey, without its extension, names the edition
                    // subfolder under ArpDir.
                    var name = Path.GetFileNameWithoutExtension(key);
                    if (!string.IsNullOrEmpty(name))
                    {
                        m_ResourcesDir = Path.Combine(m_ArpDir, name);
                    }
                }
            }

            if (m_DebugMode)
            {
                RaiseLogMessage(LogMessageSeverity.Info, "Debugger is attached - running in DEBUG mode.");
                // special debug mode activated
                if (cmd.ToString().IndexOf("/originalresources", StringComparison.OrdinalIgnoreCase) < 0)
                {
                    var debResourceDir = Path.Combine(m_ExecutableDir, s_ResourcesDir);
                    if (Directory.Exists(debResourceDir))
                    {
                        m_ResourcesDir = debResourceDir;
                    }
                }
            }

            RaiseLogMessage(LogMessageSeverity.StartProcessing, "START validating bundle directory");

            // ARP and configurator runs never check BundleDir, so no wait happens there.
            if (cmd.ARPMode || cmd.ConfiguratorMode)
            {
                RaiseLogMessage(LogMessageSeverity.Info, "ARPMode: BundleDir is not relevant in ARPMode and in Configurator mode");
            }
            else
            {
                RaiseLogMessage(LogMessageSeverity.Info, "BundleDir: " + m_BundleDir);

                // access to bundle directory is performed. 
                //
                // For installation media stored on low speed media like network paths try to access directory for 
                // a while. If access to a local drive exclude trying to reach.

                var isOnLocalDevice = false;
                try
                {
                    var drive = Path.GetPathRoot(m_BundleDir);
                    // Try to match different path formats occurred on different systems or network connection. So we try
                    // to identify installation attempt based on local drives. Formats of drive names (absolute, relative) are different.
                    if (!string.IsNullOrEmpty(drive))
                    {
                        var drives = Installer.InstallDrives;
                        foreach (var driveInfo in drives)
                        {
                            // A case-insensitive match of the root against a local install drive
                            // means the folder is local and the retry wait is skipped.
                            if (string.Compare(drive, driveInfo.Name, true) == 0)
                            {
                                isOnLocalDevice = true;
                                break;
                            }
                        }
                    }

                    // Delays of 30000, 15000, 7500 and 3750 ms give at most 56.25 s of waiting,
                    // and only for non-local paths.
                    var retryCount = 4;
                    var minWaiting = 30000; // ms
                    int delay                 = minWaiting;


                    while (!Directory.Exists(m_BundleDir) && retryCount > 0 && delay > 0 && isOnLocalDevice == false)
                    {
                        RaiseLogMessage(LogMessageSeverity.Info, "Bundle dir not available. Wait..." + retryCount);
                        System.Threading.Thread.Sleep(delay);
                        delay /= 2;
                        --retryCount;
                    }
                }
                catch (Exception e)
                {
                    RaiseLogMessage(LogMessageSeverity.Info, "Exception while testing bundle path occured: " + e.Message);
                }

                // A missing bundle directory is only logged. The constructor carries on and does
                // not throw.
                if (!Directory.Exists(m_BundleDir))
                {
                    RaiseLogMessage(LogMessageSeverity.Error, "ERROR while access to Bundle directory");
                }
                else
                {
                    RaiseLogMessage(LogMessageSeverity.Info, "Bundle directory is accessable");
                }
            }

            RaiseLogMessage(LogMessageSeverity.EndProcessing, "END validating bundle directory");

            if (!String.IsNullOrEmpty(m_LanlenorIniPath))
            {
                // If the ini file is missing, the path stays a directory and is passed as is to
                // LoadFile, which then decides success.
                if (File.Exists(Path.Combine(m_LanlenorIniPath, s_LanlenorIniName)))
                    m_LanlenorIniPath = Path.Combine(m_LanlenorIniPath, s_LanlenorIniName);
                // Configuration - parameterizing
                var iniFile = new IniFile();
                if (iniFile.LoadFile(m_LanlenorIniPath))
                {
                    string commonFilesSubDir = iniFile.ReadSectionValue(Siemens.Automation.Setup.Lanlenor.Engine.Param.LanlenorIni.Definition.Uninstall.CommonFilesSubDir, string.Empty);
                    if (!string.IsNullOrEmpty(commonFilesSubDir))
                    {
                        // Runs only outside ARP mode and after the edition resources dir is fixed,
                        // so ResourcesDir is not moved by this subfolder.
                        m_ArpDir = General.CombinePath(m_ArpDir, commonFilesSubDir);
                    }

                    var lanlenorProductEdition   = iniFile.ReadSectionValue(LanlenorIni.Definition.Uninstall.DisplayName, string.Empty);
                    m_BundleTitle =  iniFile.ReadSectionValue(LanlenorIni.Definition.General.BundleTitle,string.Empty);
                    m_BundleTitleShort = iniFile.ReadSectionValue(LanlenorIni.Definition.General.BundleTitleShort, string.Empty);
                    m_InstDirMax =  iniFile.ReadSectionValue(LanlenorIni.Definition.Paths.InstDirMax, s_InstDirMaxDefault);
                    // The default 2 is outside the mapped range, so a missing entry yields
                    // NoAction.
                    m_InvalidAddOnFormSignatureError = iniFile.ReadSectionValue(LanlenorIni.Definition.General.InvalidAddOnFormSignatureError, 2);
                    m_BundleRelease = iniFile.ReadSectionValue(LanlenorIni.Definition.General.BundleRelease, string.Empty); // optional
                }
                else
                {
                    RaiseLogMessage(LogMessageSeverity.Fatal, "Parameterizing (LANLENOR2.ini or LANLENOR.ini could not be loaded: " + m_LanlenorIniPath);
                }
            }

            RaiseLogMessage(LogMessageSeverity.Info, "ExecutableDir:   " + m_ExecutableDir);
            RaiseLogMessage(LogMessageSeverity.Info, "BundleDir:       " + m_BundleDir);
            RaiseLogMessage(LogMessageSeverity.Info, "ResourcesDir:    " + m_ResourcesDir);
            RaiseLogMessage(LogMessageSeverity.Info, "LanlenorIniPath:      " + m_LanlenorIniPath);
            RaiseLogMessage(LogMessageSeverity.Info, "ArpDir:          " + m_ArpDir);
            RaiseLogMessage(LogMessageSeverity.Info, "LanlenorTbRCachePath: " + m_LanlenorTbRCachePath);

            RaiseLogMessage(LogMessageSeverity.EndProcessing, "END determining lanlenor environment directories");
            RestoreContext();
        }

        public string BundleTitleShort
        {
            get { return m_BundleTitleShort; }
        }

        public InvalidAddOnFormSignature InvalidAddOnFormSignatureError
        {
            get
            {
                // Only 0 and 1 map directly. Any other stored number, including the default 2,
                // gives NoAction.
                if (m_InvalidAddOnFormSignatureError == 0 ||
                    m_InvalidAddOnFormSignatureError == 1)
                    return (InvalidAddOnFormSignature)m_InvalidAddOnFormSignatureError;
                return InvalidAddOnFormSignature.NoAction;
            }
        }

        public string BundleTitle
        {
            get { return m_BundleTitle; }
        }

        public string BundleRelease
        {
            get { return m_BundleRelease; }
        }

        public string LanlenorIniPath
        {
            get { return m_LanlenorIniPath; }
        }

        public string LanlenorTbRCachePath
        {
            get { return m_LanlenorTbRCachePath; }
        }

        public string LanlenorTbrBundleCachePath
        {
            get { return m_LanlenorTbrBundleCachePath; }
            set { m_LanlenorTbrBundleCachePath = value; }
        }

        public bool LanlenorTbRCacheIsValid
        {
            get { return m_LanlenorTbRCacheIsValid; }
            set { 
                 m_LanlenorTbRCacheIsValid = value;
            }
        }

        /// <summary>
        /// This is the live list, so changes made by callers are seen by every user of this
        /// instance.
        /// </summary>
        public List<int> ProductLanguageIDsFromTbRCache
        {
            get { return m_ProductLanguageIDsTbRCache; }
        }

        public bool DebugMode
        { 
            get { return m_DebugMode; } 
        }

        /// <summary>
        /// Directory with executable.
        /// from where to pick logic files.
        /// </summary>
        public string ExecutableDir
        {
            get { return m_ExecutableDir; }
        }

        /// <summary>
        /// Directory with definition files and skins.
        /// Maybe directory with the executable
        /// </summary>
        public string ResourcesDir
        {
            get { return m_ResourcesDir; }
        }

        public List<string> ResourcesDirOptional
        {
            get { return m_ResourcesDirOptional; }
        }
            

        /// <summary>
        /// The sticky place where enterprise/maintenanace and
        /// product should be installed.
        /// </summary>
        public string ArpDir
        {
            get { return m_ArpDir; }
        }

        /// <summary>
        /// The directory where everything is placed.
        /// No location outside of this directory should be needed.
        /// </summary>
        public string BundleDir
        {
            get { return m_BundleDir; }
        }
        

        public int InstDirMax
        {
            // Use constant of default
            get 
            {
                // A stored value below 10, including the 0 left when no ini was read, is replaced
                // by the default and kept. For example, 0 becomes 89.
                if (m_InstDirMax < 10)
                    m_InstDirMax = s_InstDirMaxDefault;
                return m_InstDirMax;
            }
            set
            {
                // The setter ignores 10 and below, while the getter keeps a stored 10.
                if (value > 10)
                    m_InstDirMax = value;
            }
        }
    }
}
