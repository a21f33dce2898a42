/*
 * Decides whether the running Windows version may run the bundle, using the key/value pairs of an
 * [OS] section, and also supplies language IDs and user names. The constructor reads three
 * language IDs from kernel32. Initialize must run before Version, ShowError and ShowWarning mean
 * anything, because m_Version stays null until then. Initialize first collects every OSAllowed
 * entry that matches the current OS. It then gathers the "<entry>Exclude" and "<entry>Warning"
 * lists for those matches and tests each condition with EvaluateCondition against OsVersion
 * properties. The user-name helpers each stand alone, asking WindowsIdentity, WMI or the terminal
 * services session API.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Management;
using System.Runtime.InteropServices;
using System.Security.Principal;
using Siemens.Automation.Setup.Core;
using Siemens.Automation.Setup.Core.Param;
using Siemens.Automation.Setup.Core.Tools;
using Siemens.Automation.Setup.Lanlenor.Engine.Param;
using Environment = System.Environment;

namespace Siemens.Automation.Setup.Lanlenor.Engine.Environ
{
    /// <summary>
    /// This class provides general Bundle infos: Language settings, OS version and SP
    /// </summary>
    public class OS : MessageSender
    {
        /// <summary>
        /// Set only by Initialize or the ShowWarning setter; Initialize leaves it true only when no
        /// exclusion fired and either OSWarningAll or a warning condition holds.
        /// </summary>
        private bool m_ShowWarning = false;
        /// <summary>
        /// False until Initialize runs; Initialize then starts it at true and clears it only when
        /// an allowed entry matches and no exclusion condition holds.
        /// </summary>
        private bool m_ShowError = false;
        /// <summary>
        /// Null until Initialize creates it; DisplayName checks for this, Version does not.
        /// </summary>
        private OsVersion m_Version;
        private int m_LcidUserLocale;
        private int m_LcidUserUi;
        private int m_LcidSystemDefault;


        /// <summary>
        /// On success ppBuffer points to memory owned by the native side, so each successful call
        /// here is paired with WTSFreeMemory once the string has been copied.
        /// </summary>
        [DllImport("Wtsapi32.dll", ExactSpelling = false, SetLastError = false)]
        private static extern bool WTSQuerySessionInformation(
            IntPtr hServer, int sessionId, WtsInfoClass wtsInfoClass, out IntPtr ppBuffer, out int pBytesReturned);

        [DllImport("Wtsapi32.dll", ExactSpelling = false, SetLastError = false)]
        private static extern void WTSFreeMemory(IntPtr pointer);

        /// <summary>
        /// Member order gives the integer values passed to WTSQuerySessionInformation, so
        /// reordering or inserting members changes which session information is requested.
        /// </summary>
        public enum WtsInfoClass
        {
            WTSInitialProgram,
            WTSApplicationName,
            WTSWorkingDirectory,
            WTSOEMId,
            WTSSessionId,
            WTSUserName,
            WTSWinStationName,
            WTSDomainName,
            WTSConnectState,
            WTSClientBuildNumber,
            WTSClientName,
            WTSClientDirectory,
            WTSClientProductId,
            WTSClientHardwareId,
            WTSClientAddress,
            WTSClientDisplay,
            WTSClientProtocolType,
            WTSIdleTime,
            WTSLogonTime,
            WTSIncomingBytes,
            WTSOutgoingBytes,
            WTSIncomingFrames,
            WTSOutgoingFrames,
            WTSClientInfo,
            WTSSessionInfo
        }

        /// <summary>
        /// The kernel32 functions return language IDs, which are stored here and exposed as Lcid
        /// values.
        /// </summary>
        [DllImport("kernel32", SetLastError = true, ExactSpelling = true, CharSet = CharSet.Ansi)]
        public static extern int GetUserDefaultLangID();

        [DllImport("kernel32", SetLastError = true, ExactSpelling = true, CharSet = CharSet.Ansi)]
        public static extern int GetUserDefaultUILanguage();

        [DllImport("kernel32", SetLastError = true, ExactSpelling = true, CharSet = CharSet.Ansi)]
        public static extern int GetSystemDefaultUILanguage();

        /// <summary>
        /// CTOR
        /// </summary>
        public OS()
        {
            // The three language IDs are read once, at construction; later changes to user or
            // system settings are not picked up.
            m_LcidSystemDefault = GetSystemDefaultUILanguage();
            m_LcidUserLocale = GetUserDefaultLangID();
            m_LcidUserUi = GetUserDefaultUILanguage();
        }

        /// <summary>
        /// Initialize
        /// </summary>
        /// <param name="osSection"></param>
        /// <returns></returns>
        public void Initialize(Dictionary<string, string> osSection)
        {
            SetContext("Initialize()");
            RaiseLogMessage(LogMessageSeverity.StartProcessing, "START OS analyse");

            // Determine information
            m_Version = new OsVersion();

            // Write information to log
            var lines = m_Version.GetStringRepresentation();
            foreach (var line in lines)
            {
                RaiseLogMessage(line);
            }
            RaiseLogMessage(" ");



            // Error starts on; only a matching OSAllowed entry can clear it, so a missing or empty
            // OSAllowed value leaves the OS rejected.
            m_ShowError   = true;
            m_ShowWarning = false;

            var info = "Operating system is not in the list of allowed operating systems.";
            string osAllowed = null;

            if (osSection.ContainsKey("OSAllowed"))
            {
                osAllowed = osSection["OSAllowed"];
                RaiseLogMessage(LogMessageSeverity.Verbose, string.Format("List of allowed OSes: {0}", osAllowed));
            }
            else
            {
                // osAllowed stays null here, so the whole check below is skipped and ShowError
                // stays true.
                info = "LANLENOR.ini file doesnt contain 'OSAllowed' value ind the [OS] section. Validation of the operating system will fail.";
            }

            if(!string.IsNullOrEmpty(osAllowed))
            {
                // Check if OS is allowed
                var osAllowedList = new List<string>();
                // Entries are lowercased and split on ',' or ';' without trimming, so spaces next
                // to a separator stay part of the entry and then neither the plain-name comparison
                // nor the trailing-digit parsing matches.
                osAllowed = osAllowed.ToLowerInvariant();
                var osList = new List<string>(osAllowed.Split(new[] { ',', ';' }));
                foreach (var os in osList)
                {
                    // An entry longer than three characters ending in '+' or '-' is a version
                    // limit, for example "windows61+"; shorter ones or those without the suffix
                    // are compared as plain names below.
                    if (os.Length > 3 && (os.EndsWith("+", StringComparison.OrdinalIgnoreCase) || os.EndsWith("-", StringComparison.OrdinalIgnoreCase)))
                    {
                        // Check if version meets minumum or is lower then.
                        bool greaterThen = os.EndsWith("+", StringComparison.OrdinalIgnoreCase);
                        var platform     = OsPlatform.Windows32;
                        var osLimit       = os.Substring(0, os.Length - 1);
                        // For "windows64+" the stripping below is skipped, so the platform stays
                        // Windows32 and the digits "64" are read as version 6.4.
                        if (string.Compare(osLimit, "Windows64", StringComparison.OrdinalIgnoreCase) != 0) // Windows64 does not have an install flavour
                        {
                            // A trailing "64" after other text marks the 64-bit platform:
                            // "windows6164+" becomes platform Windows64 with osLimit "windows61".
                            if (osLimit.Length > 4 &&
                                osLimit.EndsWith("64", StringComparison.OrdinalIgnoreCase))
                            {
                                platform    = OsPlatform.Windows64;
                                osLimit = osLimit.Substring(0, osLimit.Length - 2);
                            }
                        }

                        // Limits written for the other platform are ignored without affecting the
                        // result.
                        if (platform != m_Version.Platform)
                        {
                            continue; // Skip comparison
                        }

                        var versionString = string.Empty;
                        int index;

                        // Collects the trailing digits from right to left; "windows61" gives "61"
                        // and "windows100" gives "100".
                        for (index = osLimit.Length - 1;
                             index >= 0 && char.IsDigit(osLimit[index]);
                             index--)
                        {
                            versionString = osLimit[index] + versionString;
                        }

                        string version = null;

                        // A dot is placed before the last digit: "61" becomes "6.1", "100" becomes
                        // "10.0". A single digit yields no version string.
                        if (versionString.Length > 1) // XP needs to be 51
                        {
                            // Insert a . at one position before the last char
                            version = versionString.Insert(versionString.Length - 1, ".");
                        }


                        if (!CVersion.IsValidVersionString(version))
                        {
                            continue;
                        }

                        // The running OS is compared by major.minor only, taken from
                        // Environment.OSVersion rather than from m_Version.
                        var versionCurrent = string.Format("{0}.{1}",
                                                           Environment.OSVersion.Version.Major, Environment.OSVersion.Version.Minor);
                        if (greaterThen)
                        {
                            var cVersionOs = new CVersion(version);
                            var cVersionCurrentOs = new CVersion(versionCurrent);
                            
                            // '+' is inclusive: "windows61+" accepts 6.1 and 6.2. The entry, the
                            // alias and the name are all added so Exclude and Warning keys written
                            // under any of the three are found.
                            if (cVersionCurrentOs >= cVersionOs)
                            {
                                osAllowedList.Add(os);
                                osAllowedList.Add(m_Version.Alias);
                                osAllowedList.Add(m_Version.Name);
                            }
                        }
                        else
                        {
                            var cVersionOs = new CVersion(version);
                            var cVersionCurrentOs = new CVersion(versionCurrent);
                            // '-' is strict: "windows62-" accepts 6.1 but not 6.2.
                            if (cVersionCurrentOs < cVersionOs)
                            {
                                osAllowedList.Add(os);
                                osAllowedList.Add(m_Version.Alias);
                                osAllowedList.Add(m_Version.Name);
                            } 
                        }
                    }
                    else
                    {
                        // Check for plain name or alias
                        if (string.Compare(os, m_Version.Alias, StringComparison.OrdinalIgnoreCase) == 0 || string.Compare(os, m_Version.Name, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            // A plain entry matches the OS alias or name ignoring case; only the
                            // entry itself is added, so only "<entry>Exclude" and "<entry>Warning"
                            // are looked up for it.
                            osAllowedList.Add(os);
                        }
                    }
                }

                // Any single match is enough to allow the OS and clear the default message.
                if(osAllowedList.Count > 0)
                {
                    // [OS] section exists and current os is in allowed list.
                    m_ShowError = false;
                    RaiseLogMessage("OS recognized and allowed: " + string.Join(";", osAllowedList.ToArray()));
                    info        = null;

                    // Check exclusions
                    var osExcludes = new List<string>();
                    var osWarnings = new List<string>();
                    // Keys are formed from the lowercased entry, so finding a key such as
                    // "XpExclude" depends on the comparer of osSection. Alias and name can be
                    // added more than once, which only repeats their lookups.
                    foreach (var osAllowedStr in osAllowedList)
                    {
                        var exclude = osAllowedStr + "Exclude";
                        var warning = osAllowedStr + "Warning";
                        RaiseLogMessage(LogMessageSeverity.Verbose, "Check for exclusions for name: " + exclude);
                        osExcludes.AddRange(GetKeyValues(osSection, exclude));
                        RaiseLogMessage(LogMessageSeverity.Verbose, "Check for warnings for name: " + warning);
                        osWarnings.AddRange(GetKeyValues(osSection, warning));
                    }
                    // Check at end if no error occured. Get condition and validate agains current os properties
                    foreach (var osExclude in osExcludes)
                    {
                        // The first exclusion that evaluates true sets the error and stops; if all
                        // are false the error stays cleared.
                        m_ShowError = EvaluateCondition(osExclude);
                        if(m_ShowError)
                        {
                            info = "Check exclusion of OS. Condition is true: " + osExclude;
                            break;
                        }
                    }
                    // Check warning only if no error exists
                    if(!m_ShowError)
                    {
                        // OSWarningAll forces the warning regardless of conditions; an unparsable
                        // value converts to false.
                        if (osSection.ContainsKey("OSWarningAll"))
                        {
                            var strOsWarningAll = osSection["OSWarningAll"];
                            m_ShowWarning       = General.ConvertString<bool>(strOsWarningAll, false);
                            if (m_ShowWarning)
                            {
                                info = "OSWarningAll flag is enabled. Warning will be shown";
                            }
                        }
                        if(!m_ShowWarning)
                        {
                            // The first warning condition that holds turns the warning on;
                            // warnings are never evaluated when an exclusion fired.
                            foreach (var osWarning in osWarnings)
                            {
                                m_ShowWarning = EvaluateCondition(osWarning);
                                if (m_ShowWarning)
                                {
                                    info = "Check warning for OS. Condition is true: " + osWarning;
                                    break;
                                }
                            }
                        }
                    }                    
                }
            }

            // info is null only when the OS was allowed and neither an exclusion nor a warning
            // fired.
            if(!string.IsNullOrEmpty(info))
            {
                RaiseLogMessage(info);
            }

            RaiseLogMessage(" ");
            RaiseLogMessage("Show Error: "   + m_ShowError.ToString().ToUpperInvariant());
            RaiseLogMessage("Show Warning: " + m_ShowWarning.ToString().ToUpperInvariant());

            RaiseLogMessage(LogMessageSeverity.EndProcessing, "END OS analyse");
            RestoreContext();
        }

        /// <summary>
        /// Evaluate conditions:
        /// sp = service pack level
        /// sku = SKU type
        /// suite = Suite type
        /// prod = Product type
        /// info = Product Info e.g. constant, ...
        /// 32 = default add platform support
        /// 64 = default add platform support
        /// 32+ = os version and greater
        /// 64+ = os version and greater
        /// 32- = os version and lower
        /// 64- = os version and lower
        /// configured in LANLENOR.ini [OS] section:
        /// OSAllowed=... comma separated
        /// XpExclude=... see above.
        /// WindowsAExclude=... see above. Windows Advanced, Windows Enterprise
        /// OSWarning=... see above
        /// OsWarningAll=true or false (default) 
        /// show warning if error is not shown.
        /// </summary>
        /// <param name="condition"></param>
        /// <returns></returns>
        private bool EvaluateCondition(string condition)
        {
            // A null or empty condition counts as true.
            var val = true;
            if(!string.IsNullOrEmpty(condition))
            {
                condition = condition.Trim().ToLowerInvariant();
                // Operators are split in a fixed order at their first occurrence: "&&!" first,
                // then "&&", then "||". Thus "sp1&&!sp2&&sku4" means sp1 and not (sp2 and sku4),
                // and "a||b&&c" means (a or b) and c.
                var osConditions = condition.Split(new[] { "&&!" }, 2, StringSplitOptions.None);
                if (osConditions.Length > 1)
                {
                    return !EvaluateCondition(osConditions[1]) && EvaluateCondition(osConditions[0]);
                }
                
                osConditions = condition.Split(new [] {"&&"}, 2, StringSplitOptions.None);
                if (osConditions.Length > 1)
                {
                    return EvaluateCondition(osConditions[0]) && EvaluateCondition(osConditions[1]);
                }
                
                osConditions = condition.Split(new[] {"||"}, 2, StringSplitOptions.None);
                if (osConditions.Length > 1)
                {
                    return EvaluateCondition(osConditions[0]) || EvaluateCondition(osConditions[1]);
                }

                // A bare number is a service pack level, so "2" and "sp2" both test ServicePack ==
                // 2.
                if (System.Text.RegularExpressions.Regex.IsMatch(condition, "^\\d+$") ||
                    System.Text.RegularExpressions.Regex.IsMatch(condition, "^sp\\d+$"))
                {
                    // Service levels (sp) are numerics
                    condition = condition.TrimStart(new[] { 's', 'p' });
                    int sp;
                    // A number too large for int fails to parse and leaves sp at 0.
                    int.TryParse(condition, out sp);
                    val = (sp == m_Version.ServicePack);
                } else if (System.Text.RegularExpressions.Regex.IsMatch(condition, "^sku\\d+$"))
                {
                    // SKU levels (sku) are numerics
                    condition = condition.TrimStart(new[] { 's', 'k', 'u' });
                    int sku;
                    int.TryParse(condition, out sku);
                    val = (sku == (int)m_Version.SKU);
                }
                else if (System.Text.RegularExpressions.Regex.IsMatch(condition, "^suite\\d+$"))
                {
                    // Suite levels (suite) are numerics as bitmasks
                    condition = condition.TrimStart(new[] { 's', 'u', 'i', 't','e' });
                    int mask;
                    int.TryParse(condition, out mask);
                    // True when every bit of the mask is set in the OS suite mask: "suite3" needs
                    // bits 1 and 2; "suite0" is always true.
                    val = (((int)m_Version.Mask & mask) == mask);
                }
                else if (System.Text.RegularExpressions.Regex.IsMatch(condition, "^prod\\d+$"))
                {
                    // Product levels (prod) are numerics
                    condition = condition.TrimStart(new[] { 'p', 'r', 'o', 'd'});
                    int prod;
                    int.TryParse(condition, out prod);
                    val = (prod == (int)m_Version.Product);
                }
                else if (System.Text.RegularExpressions.Regex.IsMatch(condition, "^info\\d+$"))
                {
                    // Info levels (info) are numerics.  Used to distinguish edition.
                    condition = condition.TrimStart(new[] { 'i', 'n', 'f', 'o'});
                    int pinfo;
                    int.TryParse(condition, out pinfo);
                    val = (pinfo == (int)m_Version.ProductInfo);
                }
                else
                {
                    // Check for description
                    var description = m_Version.Description.ToLowerInvariant();
                    // Any other text is a case-insensitive substring test on the OS description,
                    // e.g. "server" matches any description containing "server".
                    val = description.Contains(condition);
                }
            }

            return val;
        }

        /// <summary>
        /// Returns an empty array when the key is missing or its value is empty; otherwise the
        /// value is split on ';' only, without trimming.
        /// </summary>
        private string[] GetKeyValues(Dictionary<string, string> osSection, string key)
        {
            var result = new string[0];
            if(osSection.ContainsKey(key))
            {
                var value = osSection[key];
                RaiseLogMessage(LogMessageSeverity.Verbose, string.Format("{0}={1}",key, value));
                if(!string.IsNullOrEmpty(value))
                {
                    return value.Split(new[] { ';' });
                }
            }
            else
            {
                RaiseLogMessage(LogMessageSeverity.Verbose, string.Format("{0} not found", key));
            }
            return result;
        }

        /// <summary>
        /// Returns the account the process runs under, which can differ from the interactive user.
        /// </summary>
        public string GetUserNameRunningContext()
        {
            return WindowsIdentity.GetCurrent().Name;
        }

        /// <summary>
        /// Asks WMI for the console user of Win32_ComputerSystem and returns the first non-empty
        /// UserName, or an empty string when none is reported.
        /// </summary>
        public static string GetUserNameCurrentLoggedIn()
        {
            var result = string.Empty;
            var query  = @"SELECT UserName FROM Win32_ComputerSystem";
            var searcher = new ManagementObjectSearcher(query);
            var results = searcher.Get();
            foreach (var mo in searcher.Get())
            {
                var userNameValue = mo["UserName"];
                if(userNameValue != null)
                {
                    var userName = userNameValue.ToString();
                    if(!string.IsNullOrEmpty(userName))
                    {
                        result = userName;
                        break;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Looks up the user of the session this process runs in; "SYSTEM" is returned when the
        /// query fails or yields no name.
        /// </summary>
        public static string GetUsernameByCurrentSessionId(bool prependDomain)
        {
            const string bundleDefaultUserName = "SYSTEM";
            var pBuffer = IntPtr.Zero;
            var bytesReturned = 0;
            System.Diagnostics.Process process = System.Diagnostics.Process.GetCurrentProcess();
            var sessionId = process.SessionId;
            var result = bundleDefaultUserName;

            // bytesReturned > 1 means more than the terminating zero came back, i.e. a non-empty
            // ANSI name.
            if (WTSQuerySessionInformation(IntPtr.Zero,
                sessionId,
                WtsInfoClass.WTSUserName,
                out pBuffer,
                out bytesReturned) && bytesReturned > 1)
            {
                result = Marshal.PtrToStringAnsi(pBuffer);
                // The buffer is freed only after PtrToStringAnsi has copied it into a managed
                // string.
                WTSFreeMemory(pBuffer);

                // If the domain query fails or is empty, the bare user name is returned without a
                // domain part.
                if (prependDomain && WTSQuerySessionInformation(IntPtr.Zero,
                    sessionId,
                    WtsInfoClass.WTSDomainName,
                    out pBuffer,
                    out bytesReturned) && bytesReturned > 1)
                {
                    result = Marshal.PtrToStringAnsi(pBuffer) + @"\" + result;
                    WTSFreeMemory(pBuffer);
                }
            }

             return result;
        }


        public int LcidSystemDefault
        {
            get { return m_LcidSystemDefault; }
        }

        public int LcidUserUi
        {
            get { return m_LcidUserUi; }
        }

        public int LcidUserLocale
        {
            get { return m_LcidUserLocale; }
        }

        public OsVersion Version
        {
            get { return m_Version; }
        }

        public bool ShowError
        {
            get { return m_ShowError; }
        }

        public string DisplayName
        {
            // Empty before Initialize, afterwards the OS description used by EvaluateCondition.
            get { return m_Version != null ? m_Version.Description : string.Empty; }
        }

        public bool ShowWarning
        {
            get
            {
                return m_ShowWarning;
            }
            // Lets callers override the warning decision made by Initialize.
            set
            {
                m_ShowWarning = value;
            }
        }
    }
}
