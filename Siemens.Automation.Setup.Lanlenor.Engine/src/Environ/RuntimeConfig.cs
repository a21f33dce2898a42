using System;
using System.IO;
using System.Collections.Generic;
using System.Text;

using Siemens.Automation.Setup.Core;
using Siemens.Automation.Setup.Core.Param;
using Siemens.Automation.Setup.Lanlenor.Engine.Param;
using Siemens.Automation.Setup.Lanlenor.Engine.Param.Translation;

namespace Siemens.Automation.Setup.Lanlenor.Engine.Environ
{
    /// <summary>
    /// Stores and collects all configuration properties
    /// </summary>
    public class RuntimeConfig : MessageSender
    {
        /// <summary>
        /// Holds content of LANLENOR.ini file 
        /// (without language dependent strings from lanlenor.ini and lanlenor2.ini files)
        /// </summary>
        private LanlenorIni m_LanlenorIni = null;

        /// <summary>
        /// The running context: paths etc.
        /// </summary>
        private LanlenorEnvironment m_LanlenorEnvironment = null;

        /// <summary>
        /// Information about supported languages of the bundle
        /// </summary>
        private MediaContentDs m_MediaContent = null;

        /// <summary>
        /// A unique key for the bundle.
        /// </summary>
        private string m_BundleKey = null;


        /// <summary>
        /// The family of the bundle, e.g. "Automation License Manager".
        /// This is always available and does not depend on a lanlenor.ini file.
        /// </summary>
        private string m_BundleFamily;

        /// <summary>
        /// The release of the bundle. 
        /// This is always available and does not depend on a lanlenor.ini file.
        /// </summary>
        private CVersion m_BundleRelease;
 
        /// <summary>
        /// Ordered setup language abreviations
        /// </summary>
        private string m_SetupLanguageOrder;

        /// <summary>
        /// Returns language information structure
        /// </summary>
        public MediaContentDs MediaContent
        {
            get { return m_MediaContent; }
        }

        /// <summary>
        /// Returns LanlenorEnvironment
        /// </summary>
        public LanlenorEnvironment LanlenorEnvironment
        {
            get { return m_LanlenorEnvironment; }
        }


        /// <summary>
        /// Returns the (only one) instance of the LANLENOR.ini file
        /// </summary>
        public LanlenorIni LanlenorIniInstance
        {
            get { return m_LanlenorIni; }
        }

        /// <summary>
        /// Initialize RuntimeConfig
        /// - load lanlenor.ini, lanlenor2.ini and mediacontent.xml files from LOCAL directory
        /// </summary>
        /// <returns>True, if initialization succeeded - lanlenor.ini file was loaded</returns>
        public bool Initialize(LanlenorEnvironment env)
        {
            // Every SetContext is paired with the RestoreContext at the end. Any early return
            // added here must restore the context too.
            SetContext("Initialize()");

            // This starts as true, so without a LANLENOR.ini path the method reports success, and
            // the cache and media content are still processed.
            bool loaded = true;
            m_LanlenorEnvironment = env;

            if (!string.IsNullOrEmpty(env.LanlenorIniPath))
            {
                //Load the LanlenorIni
                m_LanlenorIni = new LanlenorIni();
                RaiseLogMessage(LogMessageSeverity.Info, "Trying to load LANLENOR.ini file from: " + env.LanlenorIniPath);
                loaded = m_LanlenorIni.LoadFile(env.LanlenorIniPath);
                RaiseLogMessage(LogMessageSeverity.Info, "Loading of LANLENOR.ini " + (loaded ? "succeed" : "failed"));
            }

            //after lanlenor.ini read, read lanlenor language depending files
            if (loaded)
            {
                #region read language depending code

                RaiseLogMessage(LogMessageSeverity.Info, "Trying to load LANLENOR2INI_<LanguageID>.ulf files from: " + env.LanlenorTbRCachePath);

                //Assume inconsistency
                env.LanlenorTbRCacheIsValid = false;

                //read available languages - load for them lanlenor2.ini files
                string LanlenorIniPathWithLanguage = env.LanlenorTbRCachePath;

                // The cache flag has just been reset to false. Only a successful merge in
                // AddLPToLANLENORFromTbRSetupCache sets it back to true. Any exception is logged
                // and skips the rest of the cache, but initialization continues.
                try
                {
                    //Read bundle release
                    string localBundleRelease = m_LanlenorIni.ReadSectionValue(LanlenorIni.Definition.General.BundleRelease, String.Empty);
                    CVersion versionOfLocalBundle = CVersion.Zero;
                    versionOfLocalBundle = new CVersion(localBundleRelease);
                    // The result is matched against cache folder names on four dot-separated
                    // numeric fields (see MatchMajorVersion).
                    localBundleRelease = versionOfLocalBundle.OnlyFourParts.Substring(1);
                    //Parse directory structure
                    if ((!String.IsNullOrEmpty(LanlenorIniPathWithLanguage)) && (Directory.Exists(LanlenorIniPathWithLanguage)))
                    {
                        string[] dirList = Directory.GetDirectories(LanlenorIniPathWithLanguage);
                        foreach (string language in dirList)
                        {
                            // Language folders are named by a numeric language id, for example
                            // "1033". Any other folder name is logged as an error and skipped.
                            int lid = -1;
                            string strLid = Path.GetFileName(language);
                            if (!int.TryParse(strLid, out lid))
                            {
                                RaiseLogMessage(LogMessageSeverity.Error, String.Format("The found folder \"{0}\" does not describe a language in \"{1}\" ", strLid, language));
                            }
                            else
                            {
                                AddLPToLANLENORFromTbRSetupCache(localBundleRelease, language, lid, m_LanlenorEnvironment);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    RaiseLogMessage(LogMessageSeverity.Error, "Exception catched while initializing TbR-Cache, it will not be initialized: " + ex.Message);
                }
                RaiseLogMessage(LogMessageSeverity.Info, "End to load LANLENOR_<LanguageID>.ini files from: " + env.LanlenorTbRCachePath);
                #endregion
            }

            #region reading mediacontent

            // A new MediaContentDs is always assigned, so MediaContent is never null after
            // Initialize. A missing or unreadable file does not fail initialization.
            m_MediaContent = new MediaContentDs();
            if (!string.IsNullOrEmpty(env.BundleDir))
            {
                string mcPath = Path.Combine(env.BundleDir, "Resources");
                mcPath = Path.Combine(mcPath, "MediaContent.xml");

                RaiseLogMessage("Trying to find MediaContent.xml file: " + mcPath);

                if (File.Exists(mcPath))
                {
                    RaiseLogMessage("MediaContent.xml file found. Trying to load it...");
                    try
                    {
                        m_MediaContent.ReadXml(mcPath);
                    }
                    catch (Exception ex)
                    {
                        RaiseLogMessage(LogMessageSeverity.Warning, "Error loading MediaContent.xml: " + ex.Message);
                    }
                }
                else
                {
                    RaiseLogMessage(LogMessageSeverity.Info, "MediaContent.xml not found");
                }
            }
            #endregion



            RestoreContext();
            // Only the result of loading LANLENOR.ini is returned. Cache and media content
            // problems do not affect it.
            return loaded;
        }


        /// <summary>
        /// Reads the specified language dependent lanlenor_x.ini and merges it into our LanlenorIni
        /// </summary>
        /// <param name="localBundleRelease">The release of the local bundle</param>
        /// <param name="LangDir">specifies the language directory of the cache</param>
        /// <param name="iLangID">The language id</param>
        /// <param name="lanlenorEnvironment">Container for variables</param>
        private void AddLPToLANLENORFromTbRSetupCache(string localBundleRelease, string LangDir, int iLangID, LanlenorEnvironment lanlenorEnvironment)
        {
            //first combine a common path stub and check whether it exists
            //e.g. "sebu_cache\<brickinternalname>\<brickversion>
            string commonPathStub = Path.Combine(LangDir, "SEBU");

            // BundleTitleShort is read from the LANLENOR.ini already loaded, so that file must be
            // loaded before this runs.
            string bundlePathStub = Path.Combine(commonPathStub, BundleTitleShort);

            if (Directory.Exists(bundlePathStub))
            {
                int partsToMatch = 4;
                string[] productMajorVersions = Directory.GetDirectories(bundlePathStub);
                //for matching major versions, build full bundle app
                foreach (string majorProductVersion in productMajorVersions)
                {
                    string prodMajVer = Path.GetFileName(majorProductVersion);

                    if (MatchMajorVersion(prodMajVer, localBundleRelease, partsToMatch))
                    {
                        //add now the language dependancy
                        bundlePathStub = Path.Combine(bundlePathStub, prodMajVer);

                        // The file name is built from the language folder's name; for example,
                        // folder "1033" gives "LANLENOR2INI_1033.ulf".
                        string fileToMerge = string.Format("LANLENOR2INI_{0}{1}", Path.GetFileNameWithoutExtension(LangDir), ".ulf");
                        string langDependLanlenorIni =  Path.Combine(bundlePathStub, fileToMerge);

                        if (File.Exists(langDependLanlenorIni))
                        {
                            // A failed import ends the search for this language. The environment
                            // is not updated and the cache flag stays unchanged.
                            if (!DeltaLanlenorIni.Import(langDependLanlenorIni, m_LanlenorIni))
                            {
                                break;
                            }

                            // At most one version folder is merged per language, because the
                            // method returns after the first successful import.
                            lanlenorEnvironment.ProductLanguageIDsFromTbRCache.Add(iLangID);
                            lanlenorEnvironment.ResourcesDirOptional.Add(bundlePathStub);
                            lanlenorEnvironment.LanlenorTbRCacheIsValid = true;
                            // When several languages are merged, the path from the last merged
                            // language is the one that remains.
                            lanlenorEnvironment.LanlenorTbrBundleCachePath = bundlePathStub;

                            RaiseLogMessage(LogMessageSeverity.Info, String.Format("Additional \"lanlenor2_{0}.ini\" file merged: \"{1}\" ", iLangID, bundlePathStub));
                            return;
                        }
                        else
                        {
                            RaiseLogMessage(LogMessageSeverity.Info, String.Format("File \"lanlenor2_{0}.ini\" not found in \"{1}\". Probably bundle version or lcid does not match in path.", iLangID, langDependLanlenorIni));
                        }
                    }
                }
            }
            return;
        }


        /// <summary>
        /// Shortcut to read LANLENOR.ini property
        /// </summary>
        private T ReadLanlenorIniProperty<T>(SectionValueDefinition sectionValue, T defaultValue)
        {
            // Without a loaded LANLENOR.ini the default value is returned, so these properties can
            // be read before Initialize.
            T value = defaultValue;
            if (LanlenorIniInstance != null)
            {
                value = LanlenorIniInstance.ReadSectionValue<T>(sectionValue, defaultValue);
            }
            return value;
        }

        private List<string> ReadLanlenorIniSection(SectionValueDefinition section)
        {
            // Callers always get a list. It is empty when no ini is loaded or the section is
            // missing.
            List<string> result = new List<string>();
            if (LanlenorIniInstance != null)
            {
                if (LanlenorIniInstance.ContainsSection(section.SectionName))
                {
                    result = LanlenorIniInstance[section.SectionName].Lines;
                }
                else
                {
                    RaiseLogMessage(LogMessageSeverity.Info, "Section " + section.SectionName + " was not found in Lanlenor.ini");
                }
            }

            return result;
        }

        // values from [General]

        #region Properties [General]

        /// <summary>
        /// Gets a value indicating whether [setup admin right check].
        /// </summary>
        /// <value><c>true</c> if [setup admin right check]; otherwise, <c>false</c>.</value>
        public bool General_CheckAdmin
        {
            get
            {
                return ReadLanlenorIniProperty<bool>(LanlenorIni.Definition.General.CheckAdmin, false);
            }
        }

        #endregion

        // values from [IE]

        #region Properties [IE]

        /// <summary>
        /// Gets a value indicating whether [IE].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [IE]; otherwise, <c>false</c>.
        /// </value>
        public bool IE_Check
        {
            get
            {
                return ReadLanlenorIniProperty<bool>(LanlenorIni.Definition.Ie.Check, false);

            }
        }

        /// <summary>
        /// Minimal required IE version
        /// </summary>
        public CVersion IE_MinVersion
        {
            get
            {
                SetContext("IeMinVersion()");
                CVersion v = null;
                // This returns null when the entry is missing or is not a valid version. Only the
                // invalid case is logged.
                string s = ReadLanlenorIniProperty<string>(LanlenorIni.Definition.Ie.MinVersion, null);
                if (!String.IsNullOrEmpty(s))
                {
                    if (CVersion.IsValidVersionString(s))
                    {
                        v = new CVersion(s);
                    }
                    else
                    {
                        RaiseLogMessage(LogMessageSeverity.Warning, "Minimal required IE version in the LANLENOR.ini: Unexpected format: " + s + "; IE version won't be checked!");
                    }
                }
                RestoreContext();
                return v;
            }
        }

        #endregion

        // values from [Terms]

        #region Properties [Terms]

        /// <summary>
        /// List containing names of empty proeprties - terms of use (=do not show these property pages)
        /// </summary>
        public List<String> TermsList
        {
            get
            {
                return ReadLanlenorIniSection(LanlenorIni.Definition.Terms.Empty);
            }
        }

        #endregion

        // values from [Logfile]

        #region [Logfile]

        /// <summary>
        /// The level of Logfile defined in lanlenor.ini
        /// </summary>
        public int Logfile_Level
        {
            get
            {
                // The default is the numeric value of LogMessageSeverity.Error.
                return ReadLanlenorIniProperty<int>(LanlenorIni.Definition.Logfile.Level, (int)LogMessageSeverity.Error);
            }
        }

        /// <summary>
        /// How many the Logfiles shall be stored.
        /// </summary>
        public int Logfile_FileCount
        {
            get
            {
                return ReadLanlenorIniProperty<int>(LanlenorIni.Definition.Logfile.FileCount, 50);
            }
        }

        /// <summary>
        /// The name of the main logfile
        /// </summary>
        public string Logfile_Name
        {
            get
            {
                return ReadLanlenorIniProperty<string>(LanlenorIni.Definition.Logfile.Name, "LANLENOR");
            }
        }

        public string Logfile_Path
        {
            get
            {
                // A rooted path in the ini replaces the common application data folder, because
                // Path.Combine returns the second path when it is rooted. A relative path is
                // placed under that folder.
                string path = ReadLanlenorIniProperty<String>(LanlenorIni.Definition.Logfile.OEMLogPath, @"Siemens\Automation\Logfiles\Setup");
                path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), path);
                return Path.GetFullPath(path);
            }
        }

        #endregion

        // values from [Os]

        #region [Os]


        /// <summary>
        /// Returns all key value pairs from the [OS] section
        /// </summary>
        /// <returns>Key/value pairs from the [OS] section</returns>
        public Dictionary<string, string> GetOsSection()
        {
            // Keys are compared ignoring case.
            Dictionary<string, string> result = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            string section = LanlenorIni.Definition.Os.Empty.SectionName;
            if ((LanlenorIniInstance != null) && (LanlenorIniInstance.ContainsSection(section)))
            {
                IIniSection s = LanlenorIniInstance[section];
                foreach (string key in s.Keys)
                {
                    result.Add(key, s.GetValue(key, string.Empty));
                }
            }
            return result;
        }

        #endregion


        // values from [...]
        #region Various

        public string BundleTitle
        {
            get
            {
                return ReadLanlenorIniProperty<string>(LanlenorIni.Definition.General.BundleTitle, string.Empty);
            }
        }

        public string BundleTitleShort
        {
            get
            {
                return ReadLanlenorIniProperty<string>(LanlenorIni.Definition.General.BundleTitleShort, string.Empty);
            }
        }

        /// <summary>
        /// The proposed KM setup version number, will be "" if no KM setup was used for the current bundle.
        /// </summary>
        public string General_KMVersion
        {
            get
            {
                return ReadLanlenorIniProperty<string>(LanlenorIni.Definition.General.KMVersion, string.Empty);
            }
        }

        public CVersion BundleRelease
        {
            get
            {
                // This is computed once. An empty or invalid release is cached as CVersion.Zero,
                // so later changes to the ini are not seen.
                if (m_BundleRelease == null)
                {
                    string bundleReleaseString = this.ReadLanlenorIniProperty<string>(LanlenorIni.Definition.General.BundleRelease, string.Empty);
                    if (CVersion.IsValidVersionString(bundleReleaseString))
                    {
                        m_BundleRelease = new CVersion(bundleReleaseString);
                    }
                    else
                    {
                        m_BundleRelease = CVersion.Zero;
                    }
                }
                return m_BundleRelease;
            }
        }

        public string BundleFamily
        {
            get
            {
                // The value is cached only when non-empty and falls back to BundleTitleShort. If
                // both are empty, the ini is read again on every call.
                if (String.IsNullOrEmpty(m_BundleFamily))
                {
                    m_BundleFamily = ReadLanlenorIniProperty<string>(LanlenorIni.Definition.General.BundleFamily, string.Empty);
                    if (String.IsNullOrEmpty(m_BundleFamily))
                    {
                        m_BundleFamily = BundleTitleShort;
                    }
                }
                return m_BundleFamily;
            }
        }

        public string SetupLanguageOrder
        {
            get
            {
                // A value set through the setter overrides the ini. Setting null or empty goes
                // back to the ini value.
                if (string.IsNullOrEmpty(m_SetupLanguageOrder))
                {
                    return ReadLanlenorIniProperty<string>(LanlenorIni.Definition.DialogSetupLanguage.OrderSetupLanguage, string.Empty);
                }
                else
                {
                    return m_SetupLanguageOrder;
                }
            }
            set
            {
                m_SetupLanguageOrder = value;
            }
        }

        /// <summary>
        /// An exactly defined setup bundle - not to compare with another version! 
        /// Based on the bundle family and the release number (e.g. "PRODUCT_FAMILY_5.5.0").
        /// BundleFamily and BundleRelease are separated by an underscore, the release parts by dots.
        /// Characters that are not letters, digits or a dot are replaced by an underscore.
        /// </summary>
        public string BundleKey
        {
            get
            {
                // The key is cached on first use, so later changes to BundleFamily or
                // BundleRelease are not reflected.
                if (String.IsNullOrEmpty(m_BundleKey))
                {
                    string rawStr = string.Format("{0}_{1}.{2}.{3}", BundleFamily, BundleRelease[VersionPart.Major], BundleRelease[VersionPart.Minor], BundleRelease[VersionPart.Build]);
                    StringBuilder sb = new StringBuilder();
                    for (int i = 0; i < rawStr.Length; i++)
                    {
                        char c = rawStr[i];
                        if (Char.IsLetterOrDigit(c) || (c == '.') || (c == '_'))
                        {
                            sb.Append(c);
                        }
                        else
                        {
                            sb.Append('_');
                        }
                    }
                    m_BundleKey = sb.ToString();
                }
                return m_BundleKey;
            }
        }

        /// <summary>
        /// Decides whether license transfer enabled or not.
        /// </summary>
        /// <returns>license transfer enabled or not</returns>
        public bool LiceseTransferEnabled()
        {
            bool enabled = true;

            // This reads the ini held by Installer.Parameterization, not this instance's
            // m_LanlenorIni. Transfer stays enabled unless [SkipDialog] has a line
            // "LicenseTransfer" in any letter case.
            if (Installer.Parameterization != null && Installer.Parameterization.LanlenorIniInstance != null)
            {
                LanlenorIni lanlenor = Installer.Parameterization.LanlenorIniInstance;
                List<string> entries = lanlenor.ReadSection(LanlenorIni.Definition.SkipDialog.Empty.SectionName);

                foreach (string entry in entries)
                {
                    if (String.Compare(entry, "LicenseTransfer", StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        enabled = false;
                        break;
                    }
                }
            }
            return enabled;
        }

        /// <summary>
        /// If both client and server are at version xx.yy.zz(.uuu) the first 4 bits are xx.yy.zz.uuu
        /// If we want to upgrade with a maintenance version, the first 3 bits should match
        /// If we want to upgrade with a version at least 1 major/minor version higher, the first 2 bits should match
        /// </summary>
        /// <param name="serverVersion">The server's version</param>
        /// <param name="clientVersion">The client's bundle version</param>
        /// <param name="fieldsLenthToCompare">The number of fields to compare,should be a int between 2 and 4</param>
        /// <returns>whether the first "fieldsLenthToCompare" fields are matching</returns>
        public bool MatchMajorVersion(string serverVersion, string clientVersion, int fieldsLenthToCompare) 
        {
             if (string.IsNullOrEmpty(serverVersion) || string.IsNullOrEmpty(clientVersion))
                return false;

            string[] serverv=serverVersion.Split('.');
            string[] clientv=clientVersion.Split('.');

            if(fieldsLenthToCompare>clientv.Length||fieldsLenthToCompare>serverv.Length)
                return false;

            for(int i=0;i<fieldsLenthToCompare;i++)
            {
                // Fields are compared as integers, so "05" equals "5".
                int sv=0, cv=0;
                bool result1=int.TryParse(serverv[i],out sv);
                bool result2=int.TryParse(clientv[i],out cv);
                if(!result1||!result2||sv!= cv)
                    return false;
            }
            RaiseLogMessage(LogMessageSeverity.Info, "The corresponding bits in server and client version are matching");
            
            return true;
        }

        #endregion
    }
}
