/*
 * Loads an installer package for this setup engine and exposes its custom tables, properties and
 * per-language data. CustomInitialize runs the base initialization, opens the package with its UI
 * suppressed, runs the custom ADS_LANLENOR_Sequence and reads the selected tables into m_DataSet.
 * It then builds the feature, condition, product, start-application and resource lists, and merges
 * the package properties with values stored in the registry. It also derives the setup type and
 * install directory, and loads localized feature and condition lists from numeric .mst transforms
 * next to the local package. SetLanguage and the properties here depend on that state, so
 * CustomInitialize has to succeed before they are used.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Siemens.Automation.Setup.Core;
using Siemens.Automation.Setup.Core.Msi;
using Siemens.Automation.Setup.Core.Msi.Interop;
using Siemens.Automation.Setup.Core.Msi.Schema;
using Siemens.Automation.Setup.Core.Tools;
using Siemens.Automation.Setup.Lanlenor.Engine.Environ.AdsLanlenorItems;
using AdsLanlenorItems = Siemens.Automation.Setup.Lanlenor.Engine.Environ.AdsLanlenorItems;

namespace Siemens.Automation.Setup.Lanlenor.Engine.Prod
{
    public class MsiSetupPlus : MsiSetup
    {
        #region Members

        /// <summary>
        /// Holds the tables read by CustomInitialize; the feature, condition, product and resource
        /// lists are built from its tables.
        /// </summary>
        private MsiDS m_DataSet;
        /// <summary>
        /// LCIDs of the transforms that loaded successfully; master language 0 is never added, so
        /// it only holds real transform languages.
        /// </summary>
        private List<int> m_TransformsList;
        
        private FeatureList m_Features;
        private StartApplicationList m_StartApplAfter;
        private StartApplicationList m_StartApplBefore;
        private ConditionList m_Conditions;
        private ProductForbiddenList m_ProductsForbidden;
        private ProductRequiredList m_ProductsRequired;
        private FileProcessInUseList m_FilesProcessesInUse;
        private ResourceList m_Resources;
        
        private string m_EditionKey;
        private string m_RegKeyInstalledSoftware;
        private string m_PathAnchor;
        private string m_InstallDir;
        private string m_AdsSetupType;
        private string m_DefaultDestination;
        private string m_SetupTypeLangPack;
        
        /// <summary>
        /// Keyed by LCID, with key 0 holding the master-language lists; SetLanguage picks the
        /// active m_Features and m_Conditions from these two dictionaries.
        /// </summary>
        private Dictionary<int,FeatureList> m_LocalizedFeatures;
        private Dictionary<int, ConditionList> m_LocalizedConditions;

        private const string s_EditionKeyProperty = "EditionKey";
        private const string s_PathAnchorProperty = "PATHANCHOR";
        private const string s_RegKeyInstalledSWProperty = "RK_InstallSW";
        private const string s_RegKeyShortNameProperty = "RK_ShortName";
        private const string s_DefaultDestinationProperty = "DefaultDestination";
        private const string s_AdsSetupTypeProperty = "ADS_SETUPTYPE";

        /// <summary>
        /// Values of the ADS_SETUPTYPE property that CustomInitialize and IsLanguagePack compare
        /// against.
        /// </summary>
        private const string s_SetupTypeEdition = "EDITION_MAIN";
        private const string s_SetupTypeClient = "EDITION_CLIENT";
        private const string s_SetupTypeGlobal = "GLOBAL";
        private const string s_SetupTypeLangPack = "LANGPACK";
        #endregion // Members
        #region Properties

        public string AdsSetupType
        {
            get
            {
                return ReadProperty(ref m_AdsSetupType, s_AdsSetupTypeProperty);
            }
        }

        public string InstallDir
        {
            get
            {
                return m_InstallDir;
            }
        }

        public string DefaultDestination
        {
            get
            {
                return ReadProperty(ref m_DefaultDestination,s_DefaultDestinationProperty);
            }
        }

        public string PathAnchor
        {
            get
            {
                return ReadProperty(ref m_PathAnchor,s_PathAnchorProperty);
            }
        }

        public string RegKeyInstalledSoftware
        {
            get
            {
                return ReadProperty(ref m_RegKeyInstalledSoftware, s_RegKeyInstalledSWProperty);
            }
        }

        public string EditionKey
        {
            get
            {
                return ReadProperty(ref m_EditionKey,s_EditionKeyProperty);
            }
        }

        public string SetupTypeLanguagePack
        {
            get { return ReadProperty(ref m_SetupTypeLangPack, s_SetupTypeLangPack); }
        }

        public ProductRequiredList ProductsRequired
        {
            get
            {
                return m_ProductsRequired;
            }
        }

        public FileProcessInUseList FilesProcessesInUse
        {
            get
            {
                return m_FilesProcessesInUse;
            }
        }

        public ProductForbiddenList ProductsForbidden
        {
            get
            {
                return m_ProductsForbidden;
            }
        }

        public ConditionList Conditions
        {
            get
            {
                return m_Conditions;
            }
        }

        public StartApplicationList StartApplBefore
        {
            get
            {
                return m_StartApplBefore;
            }
        }

        public StartApplicationList StartApplAfter
        {
            get
            {
                return m_StartApplAfter;
            }
        }

        public FeatureList Features
        {
            get
            {
                return m_Features;
            }
        }

        /// <summary>
        /// Returns a copy, so callers that change the returned list leave m_TransformsList and
        /// SetLanguage unaffected.
        /// </summary>
        public List<int> TransformsList
        {
            get
            {
                return new List<int>(m_TransformsList);
            }
        }

        public MsiDS DataSet
        {
            get { return m_DataSet; }
        }

        #endregion // Properties

        #region Public

        public ResourceList Resources
        {
            get { return m_Resources; }
            protected set { m_Resources = value; }
        }

        #endregion
        #region Functions

        /// <summary>
        /// Normalizes the path to exactly one trailing backslash, e.g. "D:\App\\" becomes "D:\App\"
        /// and "C:" becomes "C:\". A null or empty argument is ignored and the previous value is
        /// kept.
        /// </summary>
        public void SetInstallDir(string installDir)
        {
            if (!string.IsNullOrEmpty(installDir))
            {
                m_InstallDir = installDir.TrimEnd('\\');
                m_InstallDir += "\\";
            }
        }

        /// <summary>
        /// Turns RegKeyInstalledSoftware into a full registry path under the HKLM root name:
        /// leading and trailing backslashes are stripped first, so "\Software\X\" becomes root +
        /// "\Software\X". A null or empty property is returned unchanged.
        /// </summary>
        public string GetEditionKey()
        {
            string editionKey = RegKeyInstalledSoftware;
            if (!string.IsNullOrEmpty(editionKey))
            {
                editionKey = editionKey.TrimEnd('\\');
                editionKey = editionKey.TrimStart('\\');
                editionKey = RegistryEx.GetRootKeyName(RegistryEx.MsiRootKey.HKLM) + "\\" + editionKey;
            }

            return editionKey;
        }

        /// <summary>
        /// Reads the value names under &lt;edition key&gt;\&lt;RegKeyShortName&gt;\Clients into
        /// m_lstClients. It returns true only when that key exists; in every other case the list
        /// stays empty.
        /// </summary>
        protected override bool InitializeClientsList()
        {
            SetContext("GetClientsList()");
            bool clientsListExists = false;
            string sRegKey = string.Empty;
            
            // Reset before any lookup, so a missing key, a missing edition key or a security error
            // leaves callers with an empty list rather than a stale one.
            m_lstClients = new List<string>();

            string editionKey = GetEditionKey();

            if (!string.IsNullOrEmpty(editionKey))
            {
                editionKey = editionKey + "\\" + RegKeyShortName + "\\Clients";

                try
                {
                    RaiseLogMessage(LogMessageSeverity.Debug, "Reading clients list from registry: " + editionKey);
                    // On a 64-bit setup the registry helper is switched to 64-bit mode for the
                    // lookup, and the previous mode is put back afterwards.
                    bool was64Mode = RegistryEx.Is64Mode;
                    if (Is64Bit && !RegistryEx.Is64Mode)
                    {
                        RegistryEx.Is64Mode = true;
                    }

                    if (RegistryEx.KeyExists(editionKey))
                    {
                        m_lstClients = RegistryEx.GetValueNames(editionKey);
                        clientsListExists = true;
                    }
                    else
                    {
                        RaiseLogMessage(LogMessageSeverity.Debug, "Registry key couldn't be initialized. Assuming empty clients list.");
                    }

                    if (was64Mode != RegistryEx.Is64Mode)
                    {
                        RegistryEx.Is64Mode = was64Mode;
                    }
                }
                catch (System.Security.SecurityException ex)
                {
                    RaiseLogMessage(LogMessageSeverity.Debug, "Registry key couldn't be initialized. Security Exception: " + ex.ToString());
                }
            }

            RestoreContext();
            return clientsListExists;
        }
        #endregion // Functions
        #region Overriden Members

        /// <summary>
        /// Reads ADS_SETUPTYPE into a local on every call instead of the cached field, and compares
        /// it case-insensitively with "LANGPACK".
        /// </summary>
        public override bool IsLanguagePack
        {
            get
            {
                bool isLangPack = false;
                string prop = null;
                ReadProperty(ref prop, s_AdsSetupTypeProperty);

                if (string.Compare(prop, s_SetupTypeLangPack, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    isLangPack = true;
                }
                return isLangPack;
            }
        }  

        /// <summary>
        /// Adds one line to the base output, e.g. "Features: F1(state,Displ:True);
        /// F2(state,Displ:False); ".
        /// </summary>
        public override List<string> PrintOutInfo()
        {
            List<string> components = base.PrintOutInfo();

            StringBuilder strb = new StringBuilder("Features: ");
            foreach (AdsLanlenorItems.FeatureItem f in m_Features)
            {
                strb.AppendFormat("{0}({1},Displ:{2}); ", f.Feature, f.FeatureState, f.IsDisplayed());
            }

            components.Add(strb.ToString());

            return components;
        }

        /// <summary>
        /// Switches the active features and conditions to a loaded transform language. With
        /// transforms {1031}, SetLanguage(1031) selects key 1031 and returns true; SetLanguage(0)
        /// selects the master lists and returns true; SetLanguage(1036) also falls back to the
        /// master lists but returns false.
        /// </summary>
        public bool SetLanguage(int lcid)
        {
            //0 = masterlanguage
            bool languageFound = lcid == 0;
            int key = 0;
            if (m_TransformsList.Contains(lcid))
            {
                key = lcid;
                languageFound = true;
            }

            // Both dictionaries are filled by CustomInitialize, so this lookup needs a successful
            // initialization first.
            m_Features = m_LocalizedFeatures[key];
            m_Conditions = m_LocalizedConditions[key];

            return languageFound;
        }

        /// <summary>
        /// Works only when the base initialization succeeds; any other result from the base is
        /// returned unchanged, and the work below is skipped.
        /// </summary>
        protected override MSIERROR  CustomInitialize(Database msiDb, MsiFileInfo fi)
        {
            this.SetContext("CustomInitialize()");
            MSIERROR error = base.CustomInitialize(msiDb, fi);

            if (error == MSIERROR.SUCCESS)
            {
                m_DataSet = new MsiDS();

                // Everything derived from a previously loaded package is cleared first, so a
                // failure below cannot leave lists from another package in place.
                m_TransformsList = new List<int>();
                m_Features = null; //try always to load them from sequence trigger
                m_StartApplAfter = null;
                m_StartApplBefore = null;
                m_Conditions = null;
                m_ProductsForbidden = null;
                m_ProductsRequired = null;
                m_FilesProcessesInUse = null;
                m_LocalizedConditions = null;
                m_LocalizedFeatures = null;
                Properties = null;
                Resources = null;
                
                IntPtr hInstall = IntPtr.Zero;
                string logFName = LogFile.GetInstance().FullPath;

                try
                {

                    string msiName = Path.GetFileName(msiDb.FilePath);
                    // The sequence log goes into the same directory as the main log file, named
                    // after the package, e.g. ADS_LANLENOR_Sequence_setup.msi.log.
                    logFName = Path.Combine(Path.GetDirectoryName(logFName), "ADS_LANLENOR_Sequence_" + msiName + ".log");
                    INSTALLOGMODE mode = (INSTALLOGMODE.FATALEXIT  	
                                          | INSTALLOGMODE.ERROR  	
                                          | INSTALLOGMODE.WARNING  
                                          | INSTALLOGMODE.USER  	
                                          | INSTALLOGMODE.INFO  	
                                          | INSTALLOGMODE.OUTOFDISKSPACE  	
                                          | INSTALLOGMODE.ACTIONDATA  
                                          | INSTALLOGMODE.PROGRESS  	
                                          | INSTALLOGMODE.FILEFLUSH);
                    MsiH.MsiEnableLog(mode, logFName, INSTALLLOGATTRIBUTES.NONE);

                    IntPtr ptr = IntPtr.Zero;

                    // Installer UI is turned off while the sequence runs, and the previous UI
                    // level is restored once the sequence has finished or the open has failed.
                    INSTALLUILEVEL oldUILevel = MsiH.MsiSetInternalUI(INSTALLUILEVEL.NONE, ref ptr);
                    // The "#" prefix followed by a handle tells Windows Installer to open the
                    // package from the database handle that is already open, rather than from a
                    // file path.
                    error = MsiH.MsiOpenPackageEx("#" + ((MsiHandle)msiDb).InternalHandle.ToString(), (uint)0, out hInstall);

                    if (error == MSIERROR.SUCCESS) 
                    {
                        RaiseLogMessage(LogMessageSeverity.Info, "Starting ADS_LANLENOR_Sequence...");
                        error = MsiH.MsiSequence(hInstall, "ADS_LANLENOR_Sequence", 0);
                        RaiseLogMessage(LogMessageSeverity.Info, "ADS_LANLENOR_Sequence has returned: " + error.ToString());
                        if (error != MSIERROR.SUCCESS)
                        {
                            RaiseLogMessage(LogMessageSeverity.Error, 
                                string.Format("Error executing LANLENOR Sequence. {0}; Details: {1}; Path: {2}", error, MsiH.GetExtendedErrorInfo(), msiDb.FilePath));
                        }
                    } 
                    else 
                    {
                        RaiseLogMessage(LogMessageSeverity.Error,
                            string.Format("Error Opening MSI Package. {0}; Details: {1}; Path: {2}", error, MsiH.GetExtendedErrorInfo(), msiDb.FilePath));
                    }
                    MsiH.MsiSetInternalUI(oldUILevel, ref ptr);

                    // The tables are read only after a successful sequence. The lists below are
                    // still created when it failed, in which case they wrap dataset tables that
                    // were never read.
                    if (error == MSIERROR.SUCCESS)
                    {
                        m_DataSet.ReadFromDatabase(msiDb, false, this, hInstall, new List<string>(new string[]{
                            m_DataSet.Property.TableName,
                            m_DataSet._SummaryInformation.TableName,
                            m_DataSet.ADS_LANLENOR_Billboard.TableName,
                            m_DataSet.ADS_LANLENOR_Conditions.TableName,
                            m_DataSet.ADS_LANLENOR_FileProcessInUse.TableName,
                            m_DataSet.ADS_LANLENOR_Language.TableName,
                            m_DataSet.ADS_LANLENOR_ProductsForbidden.TableName,
                            m_DataSet.ADS_LANLENOR_ProductsRequired.TableName,
                            m_DataSet.ADS_LANLENOR_Properties.TableName,
                            m_DataSet.ADS_LANLENOR_Resources.TableName,
                            m_DataSet.ADS_LANLENOR_StartApplAfter.TableName,
                            m_DataSet.ADS_LANLENOR_StartApplBefor.TableName,
                            m_DataSet.Feature.TableName}));
                    }


                    m_Features = new FeatureList(m_DataSet.Feature, hInstall);
                    m_Conditions = new ConditionList(m_DataSet.ADS_LANLENOR_Conditions, hInstall);
                    m_ProductsForbidden = new ProductForbiddenList(m_DataSet.ADS_LANLENOR_ProductsForbidden);
                    m_ProductsRequired = new ProductRequiredList(m_DataSet.ADS_LANLENOR_ProductsRequired);
                    m_FilesProcessesInUse = new FileProcessInUseList(m_DataSet.ADS_LANLENOR_FileProcessInUse);

                    // Order matters: the Property table is read first, then
                    // ADS_LANLENOR_Properties. ReadPermanentProperties then replaces any property
                    // of the same name with its registry value.
                    Properties = new PropertyList();
                    Properties.ReadTable(m_DataSet.Property);
                    Properties.ReadTable(m_DataSet.ADS_LANLENOR_Properties);

                    ReadPermanentProperties();

                    Resources = new ResourceList(m_DataSet.ADS_LANLENOR_Resources);
                    // An empty edition key is passed to the start-application lists when the
                    // package defines none.
                    string editionKeyTemp = "";
                    if (Properties.Contains(s_EditionKeyProperty))
                    {
                        editionKeyTemp = Properties[s_EditionKeyProperty].Value;
                    }
                    m_StartApplAfter = new StartApplicationList(m_DataSet.ADS_LANLENOR_StartApplAfter, editionKeyTemp,hInstall);
                    m_StartApplBefore = new StartApplicationList(m_DataSet.ADS_LANLENOR_StartApplBefor, editionKeyTemp,hInstall);

                    // The master-language lists are stored under key 0, which SetLanguage falls
                    // back to.
                    m_LocalizedFeatures = new Dictionary<int, FeatureList>();
                    m_LocalizedFeatures.Add(0, m_Features);

                    m_LocalizedConditions = new Dictionary<int, ConditionList>();
                    m_LocalizedConditions.Add(0, m_Conditions);





                    // Only EDITION_MAIN and GLOBAL change SetupType; EDITION_CLIENT, LANGPACK and
                    // any other value leave the current SetupType as it is.
                    switch (AdsSetupType)
                    {
                        case s_SetupTypeEdition:
                            SetupType = UnitType.Application;
                            break;
                        case s_SetupTypeGlobal:
                            SetupType = UnitType.Product;
                            break;
                    }

                    //ADS5 EditionKey - Set to Non Existing on Server-Side for global Components
                    if (SetupType == UnitType.Product &&
                        Properties.Contains(s_EditionKeyProperty))
                    {
                        string editionKey = Properties[s_EditionKeyProperty].Value;
                        
                        // The match is case-insensitive, and only the literal "[EDITION_KEY]" is
                        // removed; any real key value is kept.
                        if(string.Compare(editionKey, "[EDITION_KEY]",StringComparison.OrdinalIgnoreCase)== 0)
                        {
                            Properties.Remove(s_EditionKeyProperty);
                        }
                    }

                    // For client setups the install directory stays "C:\". Otherwise
                    // DefaultDestination overrides it, and a <edition key>\Global\Path registry
                    // value, when present, overrides both.
                    string installDirTemp = "C:\\";
                    if (AdsSetupType != s_SetupTypeClient)
                    {
                        if (Properties.Contains(s_DefaultDestinationProperty))
                        {
                            installDirTemp = Properties[s_DefaultDestinationProperty].Value;
                        }

                        //ADS7 read install dir fromregistry 
                        string key = GetEditionKey();
                        if (!string.IsNullOrEmpty(key))
                        {
                            key = key.TrimEnd('\\');
                            key += "\\Global\\Path";
                            if (RegistryEx.ValueExists(key))
                            {
                                installDirTemp = RegistryEx.GetValue<string>(key, string.Empty);
                            }
                        }
                    }
                    SetInstallDir(installDirTemp);

                    // A short name given directly as a property takes precedence; only Product and
                    // Application setups without it fall back to InitializePropertiesIni.
                    if (Properties.Contains("ADS_SHORTNAME_VERSINI"))
                    {
                        AdsShortName = Properties["ADS_SHORTNAME_VERSINI"].Value;
                    }
                    else if( SetupType == UnitType.Product
                        || SetupType == UnitType.Application)
                    {
                        InitializePropertiesIni(msiDb, fi);
                    }
                    
                    if (!IsFromMsiCache)
                    {
                        // Only transforms whose file name parses as an integer are used, e.g.
                        // "1031.mst" gives LCID 1031 while "de.mst" is skipped. Names that parse
                        // to an LCID already loaded, such as "01031.mst" after "1031.mst", are
                        // skipped too.
                        string[] files = Directory.GetFiles(Path.GetDirectoryName(LocalPackage),"*.mst");

                        foreach (string fileName in files)
                        {
                            string fName = Path.GetFileNameWithoutExtension(fileName);
                            int lcid = 0;

                            //Ignore lcid 0 .mst
                            if (int.TryParse(fName, out lcid) && !m_TransformsList.Contains(lcid))
                            {
                                try
                                {
                                    // Applied with the VIEWTRANSFORM flag; when this fails the
                                    // file is skipped silently.
                                    if (MsiH.MsiDatabaseApplyTransform(((Siemens.Automation.Setup.Core.Msi.MsiHandle)msiDb).InternalHandle, fileName,
                                        MSITRANSFORMERRORCONDITIONS.VIEWTRANSFORM) == MSIERROR.SUCCESS)
                                    {
                                        try
                                        {
                                            MsiDS transform_tempDs = new MsiDS();
                                            // Only the two localized tables are read from the
                                            // transformed database, each into its own fresh
                                            // dataset per language.
                                            transform_tempDs.ReadFromDatabase(msiDb, false, this, new List<string>(new string[] { 
                                                m_DataSet.ADS_LANLENOR_Conditions.TableName,
                                                m_DataSet.Feature.TableName}));

                                            FeatureList temp = new FeatureList(transform_tempDs.Feature, hInstall);
                                            ConditionList tempCondition = new ConditionList(transform_tempDs.ADS_LANLENOR_Conditions, hInstall);
                                            m_LocalizedConditions.Add(lcid, tempCondition);
                                            m_LocalizedFeatures.Add(lcid, temp);
                                            m_TransformsList.Add(lcid);

                                            // Frees the temporary _TransformView table created by
                                            // the VIEWTRANSFORM flag before the next transform
                                            // file is processed.
                                            View resetView = msiDb.OpenExecuteView("ALTER TABLE _TransformView FREE");
                                            resetView.Close();
                                            resetView = null;
                                        }
                                        catch (Exception ex)
                                        {
                                            RaiseLogMessage(LogMessageSeverity.Warn, ex);
                                            //Can be discarded, no mandatory
                                        }

                                    }
                                }
                                catch (OutOfMemoryException ex)
                                {
                                    RaiseLogMessage(LogMessageSeverity.Debug, ex.ToString() + "; Transform file: " + fileName);
                                    throw;
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    RaiseLogMessage(LogMessageSeverity.Warn, ex);
                    error = MSIERROR.INSTALL_FAILURE;
                }
                finally
                {
                    // The install handle is closed whether or not the sequence or the table reads
                    // succeeded.
                    if (hInstall != IntPtr.Zero)
                    {
                        MsiH.MsiCloseHandle(hInstall);
                    }

                    //stop writing to the log file
                    MsiH.MsiEnableLog(INSTALLOGMODE.FILEFLUSH, null, INSTALLLOGATTRIBUTES.NONE);

                    //delete the file if the installation was successful.
                    try 
                    {
                        // The sequence log is kept only when initialization failed, and its path
                        // is logged so it can be inspected.
                        if (File.Exists(logFName))
                        {
                            if (error == MSIERROR.SUCCESS)
                            {
                                File.Delete(logFName);
                            }
                            else
                            {
                                RaiseLogMessage(LogMessageSeverity.Warn, "Initialization of msi failed. See log file: " + logFName);
                            }
                        }
                    }
                    catch (Exception)
                    {
                        RaiseLogMessage(LogMessageSeverity.Verbose,string.Format("Could not delete temp file {0}", logFName));
                    }
                }
            }

            RestoreContext();
            return error;
        }

        /// <summary>
        /// Loads the values under
        /// HKLM\&lt;RegKeyInstalledSoftware&gt;\&lt;RegKeyShortName&gt;\PrivateProperties into
        /// Properties, replacing package properties of the same name. A "_internal" suffix is
        /// stripped case-insensitively, so "Foo_internal" sets "Foo". When both "Foo" and
        /// "Foo_internal" exist, whichever is enumerated last wins.
        /// </summary>
        private void  ReadPermanentProperties()
        {
            if(Is64Bit)
            {
                RegistryEx.Is64Mode = true;
            }
            
            string regKey = RegistryEx.GetRootKeyName(RegistryEx.MsiRootKey.HKLM);
            regKey = General.CombinePath(regKey,RegKeyInstalledSoftware);
            regKey = General.CombinePath(regKey,RegKeyShortName);
            regKey = General.CombinePath(regKey,"PrivateProperties");
            
            if(RegistryEx.KeyExists(regKey))
            {
                List<string> ls = RegistryEx.GetValueNames(regKey);
                foreach (string s in ls)
                {

                    string value = RegistryEx.GetValue<string>(General.CombinePath(regKey,s),string.Empty);
                    
                    string name = s;
                    if (s.EndsWith("_internal",StringComparison.OrdinalIgnoreCase))
                    {
                        name = s.Substring(0, s.Length - "_internal".Length);
                    }

                    // Remove before Add, so the registry value replaces the package value instead
                    // of duplicating the name.
                    if(Properties.Contains(name))
                    {
                        Properties.Remove(name);
                    }

                    Properties.Add(new AdsLanlenorItems.Property(name,value));
                }


            }
            // Always leaves the registry helper in 32-bit mode, whatever the mode was before the
            // call.
            RegistryEx.Is64Mode = false;
        }

        #endregion // Overriden Members
    }
}
