using System;
using System.Collections.Generic;
using Siemens.Automation.Setup.Core;
using Siemens.Automation.Setup.Core.Msi.Interop;


namespace Siemens.Automation.Setup.Lanlenor.Engine
{
    /// <summary>
    /// Represents the commandline and provides methods to parse/read the commandline.
    /// </summary>
    public class Commandline : Core.MessageSender
    {
        #region private members
        /// <summary>
        /// Raw arguments gathered over all ParseCommandLineArgs calls; null until the first call
        /// with non-null args.
        /// </summary>
        private string[] m_Args;
        public const string M_CARPMODE = "/arpmode";
        private const string M_CBASICUI = "/qb";
        private const string M_CSILENT = "/qn";
        // This mode is required for dongle tool which was launched after STARTER. 
        // In this context silent mode means no output and no user interaction.
        // STARTER 5.3 SP3 is launching this tool with this switch, so we need to support this!
        private const string M_CSILENT2 = "/silent";
        /// <summary>
        /// Options ending in '=' take their value right after the sign, with no space between.
        /// </summary>
        private const string M_CBUNDLEPATH = "/bundlepath=";
        private const string M_CLOGLEVEL = "/loglevel=";
        private const string M_CLOGFILE = "/logfile=";
        private const string M_CNOOSCHECK = "/nooscheck";
        private const string M_CRECORD = "/record";
        private const string M_CPLAY = "/play=";
        private const string M_CNORESTRICTIONS = "/norestrictions";
        private const string M_CNOTERMSCHECK = "/notermscheck";
        private const string M_CNOLOCKCHECK = "/nolockcheck";
        private const string M_CUNATTENDED = "/unattended";
        /// <summary>used to control setup in interactive mode</summary>
        private const string M_CSTARTERMODE = "/starter";
        private const string M_CNOREPORT = "/noreport";
        public const string M_CCONFIGURATOR = "/configurator";
        private const string M_CSETUPLANG = "/lcid=";
        public const string M_CAFTERREBOOT = "/afterreboot";
        public const string M_CDESTINATIONPATH = "/destination=";
        public const string M_CDELETEONFINISH = "/deleteonfinish=";

        public const string M_CPARAMVALUE_AUTO = "Auto";
        public const string M_CPARAMVALUE_USER = "User";
        public const string M_CPARAMVALUE_SUPPRESS = "Suppress";

        private bool m_ARPMode = false;
        private string m_BundlePath;
        /// <summary>
        /// -1 means no /loglevel= was given.
        /// </summary>
        private int m_Loglevel = -1;
        private string m_LogFile = null;
        private bool m_NoOSCheck = false;
        private bool m_RecordMode = false;
        private string m_PlayModeFile = null;
        private string m_SiWaCleanUpFile = null;
        private bool m_UnattendedMode = false;
        private bool m_StarterMode = false;
        private bool m_AfterReboot = false;
        private bool m_NoTermsCheck = false;
        private bool m_NoLockCheck = false;
        private bool m_ConfiguratorMode = false;
        private bool m_NoReport = false;
        private INSTALLUILEVEL m_UiLevel = INSTALLUILEVEL.INSTALLUILEVEL_FULL;
        /// <summary>
        /// 0 means no /lcid= was given.
        /// </summary>
        private int m_SetupLanguage = 0;
        private string m_DestinationPath;
        /// <summary>
        /// Names compare case-insensitively, so "EditionKey=" and "editionkey=" set the same
        /// property.
        /// </summary>
        private Dictionary<string, string> m_Properties = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// dictionary to store the String represenation of the commandline
        /// </summary>
        private Dictionary<string, string> m_StringRepresentation = new Dictionary<string, string>();
        #endregion //private members

        /// <summary>
        /// Returns the String representation of the given commandline
        /// </summary>
        /// <returns></returns>
        public List<string> GetStringRepresentation()
        {
            // Options without a value are listed by label only.
            List<string> CmdLineDetails = new List<string>();
            foreach (string key in m_StringRepresentation.Keys)
            {
                if (!string.IsNullOrEmpty(m_StringRepresentation[key]))
                {
                    CmdLineDetails.Add(string.Format("{0} : {1}", key, m_StringRepresentation[key]));
                }
                else
                {
                    CmdLineDetails.Add(string.Format("{0}", key));
                }
            }
            return CmdLineDetails;
        }

        #region constructor
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="args">the content of the commanline as string-array</param>
        public Commandline(string[] args)
        {
            // With null args m_Args stays null: ToString returns null and ToArray an empty array.
            if (args != null)
            {
                ParseCommandLineArgs(args);
            }
        }
        #endregion

        #region object override
        public override string ToString()
        {
            if (m_Args != null)
            {
                return string.Join(" ", m_Args);
            }
            return null;
        }
        #endregion
        #region helper methods
        /// <summary>
        /// Returns the installer commandline as a string-array
        /// <p>If no arguments were given, an empty array is returned.</p>
        /// </summary>
        /// <returns>the content of the installer commandline as array</returns>
        public string[] ToArray()
        {
            // The empty array is kept in m_Args, so a later ParseCommandLineArgs merges into it
            // instead of taking the first-call path.
            if (m_Args == null)
                m_Args = new string[] { };
            return m_Args;
        }
        #endregion
        #region public property accessor
        public string LogFile
        {
            get { return m_LogFile; }
        }
        public bool NoLockCheck
        {
            get { return m_NoLockCheck; }
        }
        public bool NoTermsCheck
        {
            get { return m_NoTermsCheck; }
        }
        public bool StarterMode
        {
            get { return m_StarterMode; }
        }
        public bool AfterReboot
        {
            get { return m_AfterReboot; }
        }
        public bool NoReport
        {
            get { return m_NoReport; }
        }
        /// <summary>
        /// Indicates if ARP mode was specified or not
        /// </summary>
        public bool ARPMode
        {
            get { return m_ARPMode; }
        }
        /// <summary>
        /// The installer looks for all parameters within the sub directory pointed by this parameter.
        /// </summary>
        public string BundleDir
        {
            get { return m_BundlePath; }
        }
        /// <summary>
        /// Gets a value that represents the loglevel of the log file that should be written.
        /// </summary>
        public int LogLevel
        {
            get { return m_Loglevel; }
        }
        /// <summary>
        /// Indicates wether the installer should skip the check for the supported operating system.
        /// </summary>
        public bool NoOSCheck
        {
            get { return m_NoOSCheck; }
        }
        /// <summary>
        /// Indicates whether the installer should be started in an interactive mode in which
        /// the user can specify parameter in dialos. These parameter will be saved as a LANLENOR forth the user to process again.
        /// </summary>
        public bool ConfiguratorMode
        {
            get { return m_ConfiguratorMode; }
        }
        /// <summary>
        /// Indicates whether the tool process should be started in record mode
        /// </summary>
        public bool RecordMode
        {
            get { return m_RecordMode; }
        }
        /// <summary>
        /// Indicates whether the tool process should be started/played with pre-configured user set parameters
        /// </summary>
        public bool PlayMode
        {
            // Play mode follows from a non-empty /play= value; there is no separate flag.
            get { return !string.IsNullOrEmpty(m_PlayModeFile); }
        }
        /// <summary>
        /// Gets the lanlenor file used in play mode; MUST be a full qualified name
        /// </summary>
        public string PlayModeFile
        {
            get { return m_PlayModeFile; }
        }
        /// <summary>
        /// Indicates whether the tool process should clean up SiWa related files 
        /// </summary>
        public string SiWaCleanUpFile
        {
            get { return m_SiWaCleanUpFile; }
        }
        /// <summary>
        /// Indicates whether the tool process should be started in AutoMode or not. 
        /// </summary>
        public bool UnattendedMode
        {
            get { return m_UnattendedMode; }
        }
        /// <summary>
        /// Indicates the Language id for setup GUI
        /// </summary>
        public int SetupLanguage
        {
            get { return m_SetupLanguage; }
        }
        /// <summary>
        /// Gets the destination path passed from the command line
        /// </summary>
        public string DestinationPath
        {
            get { return m_DestinationPath; }
        }
        /// <summary>
        /// Retrieve dynamic properties that were passed from the command line
        /// </summary>
        public Dictionary<string, string> Properties
        {
            get { return m_Properties; }
        }

        #endregion public property accessor

        #region public methods
        /// <summary>
        /// Parses the commandline for commands
        /// </summary>
        /// <param name="args">The arguments.</param>
        public virtual void ParseCommandLineArgs(string[] args)
        {
            // Errors are only logged, for example a non-numeric /loglevel= value. Options before
            // the failing argument keep their values, and the arguments after it are not read.
            SetContext("ParseCommandLineArgs()");
            try
            {

                //Store the arguments, or update them
                if (m_Args == null)
                {
                    // On the first call, args is stored as given.
                    m_Args = args;
                }
                else
                {
                    // On later calls each new argument replaces the first stored one that contains
                    // its name part, the text before '=', and is then appended. Example:
                    // "/loglevel=3" stored and "/loglevel=5" passed leaves only "/loglevel=5".
                    List<string> newArgs = new List<string>();
                    newArgs.AddRange(m_Args);

                    //Remove duplicate commandlines
                    foreach (string arg in args)
                    {
                        string check = arg;
                        // index > 0, so an argument that starts with '=' is compared whole.
                        int index = arg.IndexOf("=");
                        if (index > 0)
                        {
                            check = arg.Substring(0, index);
                        }

                        foreach (string eArg in newArgs)
                        {
                            if (eArg.Contains(check))
                            {
                                // Removing inside foreach works only because break leaves the loop
                                // right away.
                                newArgs.Remove(eArg);
                                break;
                            }
                        }
                        newArgs.Add(arg);
                    }
                    m_Args = newArgs.ToArray();
                }

                // Only the new args are interpreted; flags set by earlier calls stay set.
                foreach (string arg in args)
                {
                    // Option names are matched on a lower-cased copy, so their case does not
                    // matter, while values are cut from the original argument and keep their case.
                    // Matching is by prefix, so text after a flag name still sets the flag; only
                    // /qb, /qn and /silent need an exact match.
                    string argLower = arg.ToLowerInvariant();
                    // look for the loglevel
                    if (argLower.StartsWith(M_CLOGLEVEL, StringComparison.Ordinal))
                    {
                        // remove the commandline-option
                        m_Loglevel = Convert.ToInt32(arg.Remove(0, M_CLOGLEVEL.Length));

                        m_StringRepresentation.Remove("LogLevel");
                        m_StringRepresentation.Add("LogLevel", m_Loglevel.ToString());
                    }
                    // look for the setup language 
                    else if (argLower.StartsWith(M_CSETUPLANG, StringComparison.Ordinal))
                    {
                        //get setup language. convert decimal lcid to int
                        m_SetupLanguage = Convert.ToInt32(arg.Remove(0, M_CSETUPLANG.Length));

                        m_StringRepresentation.Remove("SetupLanguage (GUI-LCID)");
                        m_StringRepresentation.Add("SetupLanguage (GUI-LCID)", m_SetupLanguage.ToString());
                    }
                    else if (argLower.StartsWith(M_CBUNDLEPATH, StringComparison.Ordinal))
                    {
                        // remove the commandline-option
                        m_BundlePath = arg.Remove(0, M_CBUNDLEPATH.Length);
                        m_StringRepresentation.Remove("BundlePath");
                        m_StringRepresentation.Add("BundlePath", m_BundlePath);

                    }
                    else if (argLower.StartsWith(M_CLOGFILE, StringComparison.Ordinal))
                    {
                        // remove the commandline-option
                        m_LogFile = arg.Remove(0, M_CLOGFILE.Length);
                        m_StringRepresentation.Remove("LogFile");
                        m_StringRepresentation.Add("LogFile", m_LogFile);
                    }
                    else if (argLower.StartsWith(M_CNOOSCHECK, StringComparison.Ordinal))
                    {
                        // Do not check for the Operating System
                        m_NoOSCheck = true;
                        m_StringRepresentation.Remove("No OS Check");
                        m_StringRepresentation.Add("No OS Check", string.Empty);
                    }
                    else if (argLower.StartsWith(M_CRECORD, StringComparison.Ordinal))
                    {
                        // Record Mode on
                        m_RecordMode = true;
                        //Forcing Configurator Mode ON
                        m_ConfiguratorMode = true;
                        // /record also turns on configurator mode.
                        m_StringRepresentation.Remove("Record Mode");
                        m_StringRepresentation.Add("Record Mode", string.Empty);
                    }
                    else if (argLower.StartsWith(M_CPLAY, StringComparison.Ordinal))
                    {
                        // Play Mode on
                        m_PlayModeFile = arg.Remove(0, M_CPLAY.Length);
                        m_StringRepresentation.Remove("PlayModeFile");
                        m_StringRepresentation.Add("PlayModeFile", m_PlayModeFile);
                    }
                    else if (argLower.StartsWith(M_CUNATTENDED, StringComparison.Ordinal))
                    {
                        // Unattended Mode on
                        m_UnattendedMode = true;
                        m_StringRepresentation.Remove("Unattended Mode");
                        m_StringRepresentation.Add("Unattended Mode", string.Empty);
                    }
                    else if (argLower.StartsWith(M_CARPMODE, StringComparison.Ordinal))
                    {
                        // ARP Mode on
                        m_ARPMode = true;
                        m_StringRepresentation.Remove("ARP Mode");
                        m_StringRepresentation.Add("ARP Mode", string.Empty);
                    }
                    else if (argLower.StartsWith(M_CSTARTERMODE, StringComparison.Ordinal))
                    {
                        // starter Mode on
                        m_StarterMode = true;
                        m_StringRepresentation.Remove("STARTER Mode");
                        m_StringRepresentation.Add("STARTER Mode", string.Empty);
                    }
                    else if (argLower.StartsWith(M_CAFTERREBOOT, StringComparison.Ordinal))
                    {
                        // Aftereboot Mode on
                        m_AfterReboot = true;
                        m_StringRepresentation.Remove("AFTERREBOOT Mode");
                        m_StringRepresentation.Add("AFTERREBOOT Mode", string.Empty);
                    }
                    else if (argLower.StartsWith(M_CDELETEONFINISH, StringComparison.OrdinalIgnoreCase)
                        && (argLower.Length > (M_CDELETEONFINISH.Length + 1))) //default value "X" or nothing
                    {
                        // delete siwa cleanup files
                        m_SiWaCleanUpFile = arg.Remove(0, M_CDELETEONFINISH.Length);
                        // Reached only when the value after /deleteonfinish= has at least two
                        // characters. An empty or one-character value such as "X" matches no
                        // branch and is ignored.
                        m_StringRepresentation.Remove("SiWaCleanUpFile");
                        m_StringRepresentation.Add("SiWaCleanUpFile", m_SiWaCleanUpFile);
                    }
                    else if (argLower.StartsWith(M_CCONFIGURATOR, StringComparison.Ordinal))
                    {
                        // configurator Mode on
                        m_ConfiguratorMode = true;
                        m_StringRepresentation.Remove("CONFIGURATOR Mode");
                        m_StringRepresentation.Add("CONFIGURATOR Mode", string.Empty);
                    }
                    else if (argLower.StartsWith(M_CNOTERMSCHECK, StringComparison.Ordinal))
                    {
                        // Do not check the terms
                        m_NoTermsCheck = true;
                        m_StringRepresentation.Remove("No Terms Check");
                        m_StringRepresentation.Add("No Terms Check", string.Empty);
                    }
                    else if (argLower.StartsWith(M_CNOLOCKCHECK, StringComparison.Ordinal))
                    {
                        // Do not check for locks
                        m_NoLockCheck = true;
                        m_StringRepresentation.Remove("No Lock Check");
                        m_StringRepresentation.Add("No Lock Check", string.Empty);
                    }
                    else if (argLower.StartsWith(M_CNOREPORT, StringComparison.Ordinal))
                    {
                        // No Report
                        m_NoReport = true;
                        m_StringRepresentation.Remove("No Report creation");
                        m_StringRepresentation.Add("No Report creation", string.Empty);
                    }
                    else if (argLower.StartsWith(M_CNORESTRICTIONS, StringComparison.Ordinal))
                    {
                        // Do not check Terms, OS and locks
                        m_NoTermsCheck = true;
                        // /norestrictions sets the same three flags as /nooscheck, /notermscheck
                        // and /nolockcheck together.
                        m_NoOSCheck = true;
                        m_NoLockCheck = true;
                        m_StringRepresentation.Remove("No Restrictions");
                        m_StringRepresentation.Add("No Restrictions", string.Empty);
                    }
                    else if (string.Compare(argLower, M_CBASICUI, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        // /qb also sets unattended mode.
                        m_UiLevel = INSTALLUILEVEL.INSTALLUILEVEL_BASIC;
                        //remember to start the dongle utility in unattended mode !
                        m_UnattendedMode = true;
                        m_StringRepresentation.Remove("Basic UI");
                        m_StringRepresentation.Add("Basic UI", string.Empty);
                    }
                    else if ((string.Compare(argLower, M_CSILENT, StringComparison.OrdinalIgnoreCase) == 0) ||
                             (string.Compare(argLower, M_CSILENT2, StringComparison.OrdinalIgnoreCase) == 0))
                    {
                        // /qn and /silent both mean no UI and also set unattended mode.
                        m_UiLevel = INSTALLUILEVEL.INSTALLUILEVEL_NONE;
                        //remember to start the dongle utility in unattended mode !
                        m_UnattendedMode = true;
                        m_StringRepresentation.Remove("Silent Mode");
                        m_StringRepresentation.Add("Silent Mode", string.Empty);
                    }
                    else if (argLower.StartsWith(M_CDESTINATIONPATH, StringComparison.Ordinal))
                    {
                        m_DestinationPath = arg.Remove(0, M_CDESTINATIONPATH.Length);
                        m_StringRepresentation.Remove("DestinationPath");
                        m_StringRepresentation.Add("DestinationPath", m_DestinationPath);
                    }
                    //
                    // we ignore all unknown options
                    //
                    else if (!argLower.StartsWith("/", StringComparison.OrdinalIgnoreCase) && argLower.Contains("="))
                    {
                        //
                        // handling the direct propertywise asignment  
                        //
                        // the property value can contain spaces is enclosed by double quotes
                        //
                        string[] pair = arg.Split(new char[] { '=' }, 2);
                        // Arguments that do not start with '/' and contain '=' become properties.
                        // They split at the first '=' only, so "A=b=c" gives name "A" and value
                        // "b=c". Unknown '/' options are ignored.
                        if (!m_Properties.ContainsKey(pair[0]))
                        {
                            m_Properties.Add(pair[0], pair[1]);
                            // Only the first definition goes into the string representation; a
                            // later duplicate changes m_Properties but not this entry.
                            m_StringRepresentation.Add(string.Format("Property: {0}", pair[0]), pair[1]);
                        }
                        else
                        {
                            RaiseLogMessage(LogMessageSeverity.Warning, string.Format(
                                "Property-like argument '{0}' is already defined in the command line. " +
                                "Second definition of the property will override first definition with value='{1}'."
                                , pair[0], pair[1]));
                            // The last definition wins.
                            m_Properties.Remove(pair[0]);
                            m_Properties.Add(pair[0], pair[1]);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                RaiseLogMessage(e);
            }
            RestoreContext();
        }

        /// <summary>
        /// Returns the level for installer UI
        /// </summary>
        /// <returns></returns>
        public INSTALLUILEVEL UiLevel
        {
            get { return m_UiLevel; }
        }
        #endregion
    }
}
