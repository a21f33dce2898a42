/*
 * Builds a setup unit from a parameter file (.spf) and an optional version.ini in its media
 * directory, and reports which MSI package, class, name, codes, release, install state, installed
 * version and install directory belong to it. Initialize takes or loads the SpfFile, resolves the
 * MSI path and fills name, class, codes and release through InitializeProperties. InitializeMsi
 * then binds the unit to an IMsiSetup taken from an MsiEnvironment, which GetInstallState and
 * RefreshInstallState use when present. RefreshInstallState reads versions either from that MSI or
 * from registry values and files named in the spf versions section, and then updates InstallDir
 * per unit class. Registry reads here switch the shared RegistryEx flags ReadOnlyAccess and
 * Is64Mode; ReadOnlyAccess is put back to its earlier value and Is64Mode is reset to false
 * afterwards, and value-existence checks are kept in a per-instance cache.
 */
namespace Siemens.Automation.Setup.Lanlenor.Engine.Prod
{
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System;

    using Siemens.Automation.Setup.Core;
    using Siemens.Automation.Setup.Core.Msi.Interop;
    using static Siemens.Automation.Setup.Core.Msi.Schema.MsiDS;
    using Siemens.Automation.Setup.Core.Param;
    using Siemens.Automation.Setup.Core.Tools;
    using Siemens.Automation.Setup.Lanlenor.Engine.Environ;
    using Siemens.Automation.Setup.Lanlenor.Engine.Param;
    using Siemens.Automation.Setup.Lanlenor.Engine.Prop;

    /// <summary>
    /// The debugger shows ToString, which reads "Not initialized" until Initialize has succeeded.
    /// </summary>
    [DebuggerDisplay("{ToString()}")]
    public class SetupUnitFromBundle : SetupUnit
    {
        /// <summary>
        /// Maps a full registry value path to whether that value existed when it was first checked;
        /// only RegistryValueExistsCached reads or fills it, and negative results are cached as
        /// well as positive ones.
        /// </summary>
        private Dictionary<string, bool> m_CacheExistingKeys = new Dictionary<string, bool>();

        /// <summary>
        /// Set by Initialize before anything else; InitializeProperties, MakeNameCorrections,
        /// RefreshInstallState and RefreshInstallDir read it, and MakeNameCorrections and the
        /// release conversion use it directly, so they expect Initialize to have run first.
        /// </summary>
        private SpfFile m_SpfFile = null;
        /// <summary>
        /// Kept only when version.ini exists directly in the media directory, loads and passes the
        /// frame check; otherwise null, and then name and class come from the spf file while the
        /// product and upgrade codes are not read at all.
        /// </summary>
        private VersionIni m_VersionIni = null;

        /// <summary>
        /// Assigned only by InitializeMsi once the environment has registered the package; returned
        /// by the GetMsiSetup override, so it is null until that call succeeds.
        /// </summary>
        private IMsiSetup m_MsiSetup = null;

        /// <summary>
        /// Reset to Unknown at the start of InitializeProperties and then set from the version.ini
        /// SetupClass or the spf SetupType; RefreshInstallDir branches on the unit class.
        /// </summary>
        private UnitType m_SetupClass = UnitType.Unknown;

        /// <summary>
        /// Written only at the end of Initialize(SpfFile), with the result of InitializeProperties.
        /// </summary>
        private bool m_IsInitialized = false;

        /// <summary>
        /// Filled in InitializeProperties from the version.ini Release entry or the spf Build
        /// entry; stays unset if neither gives a usable version.
        /// </summary>
        private CVersion m_Release = null;
        /// <summary>
        /// The product and upgrade codes come only from version.ini, so units described solely by
        /// an spf file leave them null.
        /// </summary>
        private MsiGuid m_ProductCode = null;
        private MsiGuid m_UpgradeCode = null;

        /// <summary>
        /// Holds a path only if that file existed during Initialize; while it is empty
        /// InitializeMsi logs and returns false.
        /// </summary>
        private string m_MsiFilePath = null;
        /// <summary>
        /// Only meaningful for units without an MSI: RefreshInstallState clears it and sets it when
        /// the spf versions section has at least one registry, folder-registry or file key.
        /// </summary>
        private bool m_IsVersionInformationAvailable = false;

        /// <summary>
        /// Returns a fresh empty SeconProduct when no spf file is loaded; otherwise takes the spf
        /// one and fills its gaps from this unit before returning it.
        /// </summary>
        public SeconProduct SeconProduct
        {
            get
            {
                SeconProduct sp = new SeconProduct();
                if (null != this.SpfFileInstance)
                {
                    sp = this.SpfFileInstance.SeconProduct;
                    // A missing upgrade code is taken from the unit's own UpgradeCode, in its
                    // Standard form, when the unit has one.
                    if (sp.UpgradeCode == null && this.UpgradeCode != null)
                    {
                        sp.UpgradeCode = this.UpgradeCode.Standard;
                    }
                    if ((null == sp.InstallDir) && !String.IsNullOrEmpty(this.InstallDir))
                    {
                        // We will override the value from spf file if SetupUnit has a (different) custom value.
                        sp.InstallDir = new ComputedProperty(SpfFile.Definition.SeCon.InstallDir.FriendlyName,
                            GetInstallDir,
                            sp.PropMgr);
                    }
                }
                return sp;
            }
        }
        /// <summary>
        /// Passed as a delegate to the ComputedProperty built in SeconProduct, so the property is
        /// tied to this unit's InstallDir instead of a copied string.
        /// </summary>
        private string GetInstallDir()
        {
            return this.InstallDir;
        }

        public bool IsVersionInformationAvailable
        {
            get { return this.m_IsVersionInformationAvailable; }
        }
        public string MsiFilePath
        {
            get { return this.m_MsiFilePath; }
        }
        public MsiGuid UpgradeCode
        {
            get { return this.m_UpgradeCode; }
        }
        public MsiGuid ProductCode
        {
            get { return this.m_ProductCode; }
        }
        public CVersion Release
        {
            get { return this.m_Release; }
        }
        public bool IsInitialized
        {
            get { return this.m_IsInitialized; }
        }
        public VersionIni VersionIniInstance
        {
            get { return this.m_VersionIni; }
        }
        public SpfFile SpfFileInstance
        {
            get { return this.m_SpfFile; }
        }

        protected override IMsiSetup GetMsiSetup()
        {
            return this.m_MsiSetup;
        }

        /// <summary>
        /// When version.ini is loaded its Setup64 entry replaces the base result entirely; a
        /// version.ini without that entry yields false even if the base would report 64-bit.
        /// </summary>
        protected override bool GetIs64Bit()
        {
            bool ret = base.GetIs64Bit();
            if (null != this.VersionIniInstance)
            {
                ret = this.VersionIniInstance.ReadSectionValue<bool>(VersionIni.Definition.Identification.Setup64, false);
            }
            return ret;
        }

        protected override UnitType GetSetupClass()
        {
            return this.m_SetupClass;
        }

        /// <summary>
        /// Produces e.g. "Name;Product;Release: &lt;available&gt;; Installed: &lt;installed&gt;;
        /// InstallState: &lt;state&gt;" from the current values.
        /// </summary>
        public override string ToString()
        {
            String ret = "Not initialized";
            if (this.m_IsInitialized)
            {
                ret = String.Format("{0};{1};Release: {2}; Installed: {3}; InstallState: {4}",
                    this.GetName(), this.m_SetupClass, this.VersionAvailable, this.VersionInstalled, this.InstallState);
            }
            return ret;
        }

        /// <summary>
        /// Fills the unit from an already loaded SpfFile: finds the MSI package, sets name, class,
        /// codes and release, and logs any security control entries; the return value also becomes
        /// IsInitialized.
        /// </summary>
        public virtual bool Initialize(SpfFile spfFile)
        {
            this.SetContext("Initialize_FromObject()");

            // A null object or one without a path is rejected before any field changes, so the
            // unit keeps its previous state.
            if ((null == spfFile) || string.IsNullOrEmpty(spfFile.Path))
            {
                this.RaiseLogMessage(LogMessageSeverity.Error, "Attempt to initialize setup unit from not initialized SpfFile object");
                this.RestoreContext();
                return false;
            }

            // No error codes from functions, because they are not necessary.
            // If a function fails, then we have the pro-1 values
            bool ret = true; // --- SUCCESS ---

            this.m_SpfFile = spfFile;

            // The MSI path is resolved in this order: the version.ini MsiFile entry relative to
            // the media directory, then Setup.msi there, then any .msi file there, and only if all
            // of that gives null, the spf MsiFile entry relative to the spf directory.
            string msiPath = null;
            {
                string versionIniPath = this.m_SpfFile.GetMediaDirectory();
                if (string.IsNullOrEmpty(versionIniPath) == false)
                {
                    versionIniPath = Path.Combine(versionIniPath, "version.ini");
                    if (File.Exists(versionIniPath) == true)
                    {
                        this.m_VersionIni = new VersionIni();
                        // A version.ini that fails to load or fails the frame check is dropped,
                        // leaving msiPath null so the spf entry is used instead.
                        if (!this.m_VersionIni.LoadFile(versionIniPath))
                        {
                            this.m_VersionIni = null;
                        }
                        else if (!this.m_VersionIni.IsSiemensVersionIni())
                        {
                            this.RaiseLogMessage(LogMessageSeverity.Warning, "Media directory contains some version.ini file, which seems to be non-frame version.ini: " + this.m_VersionIni.Path);
                            this.m_VersionIni = null;
                        }
                        else
                        {
                            // There is version.ini present and that belongs to frame
                            msiPath = this.m_VersionIni.ReadSectionValue<string>(VersionIni.Definition.Identification.MsiFile, null);
                            if (!string.IsNullOrEmpty(msiPath))
                            {
                                // Leading backslashes are trimmed so the entry is joined as a
                                // relative path: media directory "D:\Media" and entry
                                // "\Disk1\app.msi" give "D:\Media\Disk1\app.msi".
                                msiPath = msiPath.TrimStart(new char[] { '\\' });
                                msiPath = this.m_SpfFile.GetMediaDirectory() + @"\" + msiPath;
                            }
                            else
                            {
                                // Historical stuff, if version.ini exists and contains no MsiFile entry
                                // assume that Setup.msi within the MediaDirectory is the one.
                                msiPath = this.m_SpfFile.GetMediaDirectory() + @"\Setup.msi";
                                if (!System.IO.File.Exists(msiPath))
                                {
                                    // Assume that we have the version.ini, its directory does contain files
                                    // (otherwise it wouldn't have been discovered) so we can search for
                                    // any msi file.
                                    string[] msifiles = System.IO.Directory.GetFiles(this.m_SpfFile.GetMediaDirectory(), "*.msi");
                                    if ((null != msifiles) && (msifiles.Length > 0))
                                    {
                                        msiPath = msifiles[0];
                                    }
                                    else
                                    {
                                        msiPath = null;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // The spf entry is read only when msiPath is still null; a version.ini MsiFile entry
            // naming a file that does not exist keeps msiPath non-null, so the spf entry is
            // skipped and MsiFilePath stays unset.
            if (msiPath == null)
            {
                msiPath = this.m_SpfFile.ReadSectionValue<string>(Param.SpfFile.Definition.Msi.MsiFile, null);
                if (!string.IsNullOrEmpty(msiPath))
                {
                    msiPath = msiPath.TrimStart(new char[] { '\\' });
                    msiPath = this.m_SpfFile.GetSpfDirectory() + @"\" + msiPath;
                }
            }
            // if both fails, then msiPath == null...
            // if media path is given, then msiPath define should be ignored.
            // msiPath is public file member, so we assign the last value.
            if (!string.IsNullOrEmpty(msiPath) && System.IO.File.Exists(msiPath))
            {
                // Only an existing file is stored; when none is found the field keeps whatever it
                // held before.
                this.m_MsiFilePath = msiPath;
            }

            // Finnaly
            if (ret)
            {
                // ret is still true at this point, so the result of Initialize is the result of
                // InitializeProperties.
                ret = this.InitializeProperties();
            }

            // Each access to SeconProduct rebuilds it from the spf file; this block only logs the
            // security XML of every entry and changes no state.
            if (this.SeconProduct != null
                && this.SeconProduct.NeedsSeconActivity)
            {
                this.RaiseLogMessage(LogMessageSeverity.Header, "Setup Unit needs Security Control activities:");
                foreach (SeconEntry se in this.SeconProduct.SeconEntries)
                {
                    this.RaiseLogMessage(LogMessageSeverity.Verbose2, "Security XML: " + se.SecurityXml);
                }
                this.RaiseLogMessage(LogMessageSeverity.Success, "END of necessary Security Control activities");
            }

            this.m_IsInitialized = ret;
            this.RestoreContext();
            return ret;
        }

        /// <summary>
        /// Loads the spf file from disk and delegates to Initialize(SpfFile); if loading fails it
        /// returns false and leaves the unit untouched.
        /// </summary>
        public virtual bool Initialize(string spfFilePath)
        {
            bool ret = false;

            this.SetContext("Initialize_FromPath()");

            Param.SpfFile spf = new SpfFile();
            if (spf.LoadFile(spfFilePath))
            {
                ret = this.Initialize(spf);
            }
            this.RestoreContext();
            return ret;
        }

        /// <summary>
        /// Performs name (and maybe property) corrections for the setup unit based
        /// on other configuration (like installer startup parameters)
        /// </summary>
        public void MakeNameCorrections()
        {
            // Names are changed only in configurator mode; otherwise the call does nothing.
            if (Installer.CommandLine.ConfiguratorMode)
            {
                if (this.Is64Bit)
                {
                    // Appends "64" unless the name already ends with it in any case, so repeated
                    // calls do not stack suffixes: "ABC" becomes "ABC64", "abc64" stays; a null
                    // name becomes "64".
                    if (String.IsNullOrEmpty(this.Name) || !this.Name.EndsWith("64", StringComparison.OrdinalIgnoreCase))
                    {
                        this.SetName(this.Name + "64");
                    }
                }
                else
                {
                    // For a 32-bit unit, the spf Condition is evaluated against a fixed property
                    // list (OS_PLATFORM "x64", OS_VERSION_STRING "6.0"); if it holds on such a
                    // system the name gets "WOW" appended, again only once. An empty condition
                    // leaves the name alone.
                    string Condition = this.m_SpfFile.ReadSectionValue<string>(SpfFile.Definition.General.Condition, String.Empty);
                    if (!String.IsNullOrEmpty(Condition))
                    {
                        PropertyList properties = new PropertyList();
                        new Property("OS_PLATFORM", "x64", properties);
                        new Property("OS_VERSION_STRING", "6.0", properties);
                        if (Prop.Condition.ConditionEvaluator.Evaluate(Condition, properties))
                        {
                            if (String.IsNullOrEmpty(this.Name) || !this.Name.EndsWith("WOW", StringComparison.OrdinalIgnoreCase))
                            {
                                this.SetName(this.Name + "WOW");
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Registers the unit's MSI file with the environment and keeps the resulting IMsiSetup;
        /// returns false when the environment is not ready, the file is missing or GetByPath yields
        /// null.
        /// </summary>
        public virtual bool InitializeMsi(MsiEnvironment msiEnviron)
        {
            bool ret = false;

            this.SetContext("InitializeMsi()");

            if (null != msiEnviron && msiEnviron.IsInitialized)
            {
                if (!string.IsNullOrEmpty(MsiFilePath)
                    && System.IO.File.Exists(MsiFilePath))
                {
                    // A non-success result from AddProduct is thrown as SetupMsiException carrying
                    // the MSI error code instead of being returned as false.
                    MSIERROR result = msiEnviron.AddProduct(MsiFilePath);

                    if (result == MSIERROR.ERROR_SUCCESS)
                    {
                        IMsiSetup msiSetup = msiEnviron.GetByPath(MsiFilePath);
                        if (null != msiSetup)
                        {
                            this.m_MsiSetup = msiSetup;
                            ret = true;
                        }
                    }
                    else
                    {
                        throw new SetupMsiException(result, "MSI File initialization failed: " + result);
                    }
                }
                else
                {
                    this.RaiseLogMessage(LogMessageSeverity.VeryVerbose, String.Format("Path to MSI file is not defined or not present: '{0}'", this.MsiFilePath));
                }
            }
            else
            {
                this.RaiseLogMessage(LogMessageSeverity.VeryVerbose, "MSI-Environment is not initialized");
            }

            this.RestoreContext();
            return ret;
        }

        /// <summary>
        /// Sets name and class from version.ini if loaded, otherwise from the spf file, then the
        /// product code, upgrade code and release; returns false for an unknown class, a missing
        /// source or codes that fail to parse.
        /// </summary>
        private bool InitializeProperties()
        {
            bool ret = true; // SUCCESS

            this.SetContext("InitializeProperties()");

            this.m_SetupClass = UnitType.Unknown;

            // get information from .ini file
            if (null != this.m_VersionIni)
            {
                // The name comes from the version.ini RegKey first; the patch cases below only
                // replace it when it is empty.
                SetName(this.m_VersionIni.RegKey);
                switch (this.m_VersionIni.SetupClass.ToUpperInvariant())
                {
                    case "PRODUCT":
                        this.m_SetupClass = UnitType.Product; break;
                    case "COMPONENT":
                        this.m_SetupClass = UnitType.Component; break;
                    case "EDITION_CLIENT":
                        this.m_SetupClass = UnitType.PlatformSetup; break;
                    case "EDITION_MAIN":
                        this.m_SetupClass = UnitType.BaseSetup; break;
                    case "GLOBAL":
                        this.m_SetupClass = UnitType.BetaOrGlobal; break;
                    case "LANGPACK":
                        this.m_SetupClass = UnitType.PlatformSetup; break;
                    case "PATCH_HOTFIX":
                    case "PATCH_SERVICEPACK":
                        // For patches with no RegKey name, the spf SpfCode is used, or the
                        // version.ini NameDispl when no spf file is set.
                        if (String.IsNullOrEmpty(this.Name))
                        {
                            if (null != this.m_SpfFile)
                            {
                                this.SetName(this.m_SpfFile.ReadSectionValue<string>(Param.SpfFile.Definition.General.SpfCode, null));
                            }
                            else
                            {
                                this.SetName(this.m_VersionIni.NameDispl);
                            }
                        }
                        this.m_SetupClass = UnitType.Patch; break;
                    // An unrecognised class returns false, leaves the class Unknown and skips
                    // reading codes and release.
                    default:
                        ret = false;                    // FAILURE
                        break;
                }
            }
            // get information from .spf file
            else if (null != this.m_SpfFile)
            {
                SetName(this.m_SpfFile.ReadSectionValue<string>(Param.SpfFile.Definition.General.SpfCode, null));
                // A missing SetupType reads as an empty string and lands in the default branch, so
                // the unit fails to initialize.
                switch (this.m_SpfFile.ReadSectionValue<string>(Param.SpfFile.Definition.General.SetupType, String.Empty).ToUpperInvariant())
                {
                    case "PRODUCTPLUSGLOBAL":
                        this.m_SetupClass = UnitType.BetaOrGlobal; break;
                    case "PLATFORMPLUS":
                        this.m_SetupClass = UnitType.BaseSetup; break;
                    case "PRODUCTPLUS":
                        this.m_SetupClass = UnitType.PlatformSetup; break;
                    case "COMPONENTPLUS":
                        this.m_SetupClass = UnitType.PlatformSetup; break;  // Take the same class, the above one - edition - language pack.
                    case "COMPONENTCLASSIC":
                        this.m_SetupClass = UnitType.Component; break;
                    case "PRODUCTCLASSIC":
                        this.m_SetupClass = UnitType.Product; break;
                    case "PRODUCTFOREIGN":
                        this.m_SetupClass = UnitType.Foreign; break;
                    case "PATCH":
                        this.m_SetupClass = UnitType.Patch; break;
                    default:
                        ret = false;                    // FAILURE
                        break;
                }
            }
            else
            {
                ret = false;                    // FAILURE
            }

            // Determine and assign a few used constants:
            if (ret) // Only if previous operations succeed
            {
                String productCode = null;
                String upgradeCode = null;
                String release = null;

                if (null != this.m_VersionIni)
                {
                    // Missing entries default to the text of Guid.Empty and still go through
                    // TryToInitialize; without version.ini both stay null and the code fields keep
                    // their current values.
                    productCode = this.m_VersionIni.ReadSectionValue<string>(VersionIni.Definition.Identification.ProductCode, Guid.Empty.ToString());
                    upgradeCode = this.m_VersionIni.ReadSectionValue<string>(VersionIni.Definition.Identification.UpgradeCode, Guid.Empty.ToString());
                    release = this.m_VersionIni.ReadSectionValue<string>(VersionIni.Definition.Identification.Release, null);
                }
                // TryToInitialize returns a non-empty text when the value cannot be parsed; that
                // is treated as failure, although the other steps still run.
                if (!String.IsNullOrEmpty(productCode) && !String.IsNullOrEmpty(MsiGuid.TryToInitialize(productCode, out this.m_ProductCode)))
                {
                    ret = false;                    // FAILURE
                }
                if (!String.IsNullOrEmpty(upgradeCode) && !String.IsNullOrEmpty(MsiGuid.TryToInitialize(upgradeCode, out this.m_UpgradeCode)))
                {
                    ret = false;                    // FAILURE
                }
                // The release falls back to the spf Build entry only when version.ini gave none.
                if (null == release && null != this.m_SpfFile)
                {
                    release = this.m_SpfFile.ReadSectionValue<string>(Param.SpfFile.Definition.Versions.Build, null);
                }
                if (!String.IsNullOrEmpty(release) && CVersion.IsValidVersionString(release))
                {
                    this.m_Release = new CVersion(release);
                }
                // A release that is not a valid version string is read as a packed number by
                // ConvertToVersion, but only if RegValueType names REG_DWORD or REG_QWORD;
                // otherwise the release stays unset.
                if (!String.IsNullOrEmpty(release) && null == this.m_Release)
                {
                    string regValueType = this.m_SpfFile.ReadSectionValue<string>(Param.SpfFile.Definition.Versions.RegValueType, null);
                    if (!string.IsNullOrEmpty(regValueType))
                    {
                        try
                        {
                            // Enum.Parse ignores case here; an unknown type name throws, which is
                            // logged as a warning and does not change the return value.
                            Param.SpfFile.Definition.Versions.eRegValueType rvt = (Param.SpfFile.Definition.Versions.eRegValueType)Enum.Parse(typeof(Param.SpfFile.Definition.Versions.eRegValueType), regValueType, true);
                            if ((rvt == Param.SpfFile.Definition.Versions.eRegValueType.REG_DWORD) ||
                                (rvt == Param.SpfFile.Definition.Versions.eRegValueType.REG_QWORD))
                            {
                                this.m_Release = ConvertToVersion(release);
                            }
                        }
                        catch (Exception e)
                        {
                            this.RaiseLogMessage(LogMessageSeverity.Warning, String.Format("Conversion to CVersion has failed (please check the value: {0}) : {1}", release, e.Message));
                        }
                    }
                }
            }

            this.RestoreContext();
            return ret;
        }

        /// <summary>
        /// Takes the base install state and, for an installed MsiSetupPlus package, downgrades it
        /// to NotComplete when the registered languages of the product do not match the wanted
        /// product languages.
        /// </summary>
        protected override InstallState GetInstallState()
        {
            SetContext("GetInstallState()");
            // All checking without updating the cache...
            bool roa = RegistryEx.ReadOnlyAccess;
            RegistryEx.ReadOnlyAccess = true;

            InstallState ret = base.GetInstallState();
            // Additional step if product is installed but additional product
            // languages might be necessary

            List<ProductLanguage> languageSubset = new List<ProductLanguage>();
            // A language pack checks only its own language; any other unit checks every product
            // language whose id is not in ProductLanguageIDsFromTbRCache.
            SetupUnitLanguagePack setupUnitLanguagePack = this as SetupUnitLanguagePack;
            if (setupUnitLanguagePack != null)
            {
                // Only that specified language should be tested against installed ones...
                languageSubset.Clear();
                languageSubset.Add(Installer.ProductLanguages.Get(setupUnitLanguagePack.LanguageIDString));
            }
            else
            {
                // All languages that has no T card on the system but are necessary (based on other languages)
                foreach (ProductLanguage pl in Installer.ProductLanguages)
                {
                    if (!Installer.LanlenorEnvironment.ProductLanguageIDsFromTbRCache.Contains(pl.Id))
                    {
                        languageSubset.Add(pl);
                    }
                }
            }

            // Only MsiSetupPlus packages reported as Installed by the base get the language check;
            // every other case returns the base state unchanged.
            MsiSetupPlus mplus = this.MsiSetup as MsiSetupPlus;
            if (mplus != null)
            {
                if (ret == InstallState.Installed)
                {
                    // Either check all or only the specified (based on SetupUnitLanguagePack)
                    // for installed registry values...
                    List<int> installedMsiLanguageIDs = new List<int>();
                    // The language ids the MSI supports come from its ADS_LANLENOR_Language table;
                    // languages outside that list are skipped below.
                    if (mplus.DataSet != null && mplus.DataSet.ADS_LANLENOR_Language != null)
                    {
                        // All language IDs, that MSI file supports
                        foreach (ADS_LANLENOR_LanguageRow row in mplus.DataSet.ADS_LANLENOR_Language)
                        {
                            installedMsiLanguageIDs.Add(row.LanguageCode);
                        }
                    }

                    foreach (ProductLanguage pl in languageSubset)
                    {
                        if (installedMsiLanguageIDs.Contains(pl.Id))
                        {
                            // Make equivalent of: mplus.GetEditionKey() + @"\" + mplus.RegKeyShortName + @"\InstalledLanguages\Lang_" + pl.Id
                            String regkey = General.CombinePath(mplus.GetEditionKey(), mplus.RegKeyShortName);
                            // The value checked is <edition
                            // key>\<RegKeyShortName>\InstalledLanguages\Lang_<id>, e.g.
                            // "...\Lang_1031" for language id 1031.
                            regkey = General.CombinePath(regkey, @"InstalledLanguages\Lang_" + pl.Id);
                            // A wanted language without that value, or an unwanted one with it,
                            // gives NotComplete and ends the loop: with 1031 wanted and present
                            // the loop continues, and 1033 unwanted but present yields
                            // NotComplete.
                            if (pl.IntendsToBeInstalled())
                            {
                                if (this.RegistryValueExistsCached(regkey))
                                {
                                    continue;
                                }
                                // There is no registry value for this supported product language (of the setup-unit)
                                ret = InstallState.NotComplete;
                                break;
                            }
                            else if (this.RegistryValueExistsCached(regkey))
                            {
                                // Doesn't belong to product languages, but is installed - changed product languages.
                                ret = InstallState.NotComplete;
                                break;
                            }
                        }
                    }
                }
            }

            RegistryEx.ReadOnlyAccess = roa;
            RestoreContext();
            return ret;
        }

        /// <summary>
        /// Recomputes VersionAvailable, VersionInstalled and InstallDir, reading versions from the
        /// MSI when bound and otherwise from the spf versions section; in record mode only the
        /// defaults are set.
        /// </summary>
        public override void RefreshInstallState()
        {
            SetContext("RefreshInstallState()");
            // All checking without updating the cache...
            bool roa = RegistryEx.ReadOnlyAccess;
            RegistryEx.ReadOnlyAccess = true;

            // Defaults before detection: the available version is the release from Initialize and
            // the installed version is unknown.
            VersionAvailable = this.Release;
            VersionInstalled = null;
            m_IsVersionInformationAvailable = false;

            // In RECORD mode it has no sense to update the installation states.
            if (Installer.CommandLine.RecordMode == false)
            {
                // With an MSI package, both versions come from it and the spf registry and file
                // keys are not consulted.
                if (this.MsiSetup != null)
                {
                    RaiseLogMessage(LogMessageSeverity.VeryVerbose, "Reading versions based on MSI information...");
                    VersionInstalled = this.MsiSetup.InstalledRelease;
                    VersionAvailable = this.MsiSetup.Release;


                    // The two install states are compared only to log that the language check in
                    // GetInstallState downgraded the state; nothing is stored here.
                    if (InstallState.Installed == base.GetInstallState() && this.GetInstallState() == InstallState.NotComplete)
                    {
                        RaiseLogMessage(LogMessageSeverity.VeryVerbose, this.Name + ": Overriding InstallState of the setup unit from Installed to NotComplete due to changed product language");
                    }
                }
                else
                {
                    RaiseLogMessage(LogMessageSeverity.VeryVerbose, "Non-MSI based setup unit. Reading versions from parameterization...");
                    // The three sorted sets collect spf entries by name prefix; within each set
                    // entries are tried in sorted key order and the first one that yields a
                    // version wins.
                    SortedDictionary<string, string> RegKeySet = new SortedDictionary<string, string>();
                    SortedDictionary<string, string> FileFolderKeySet = new SortedDictionary<string, string>();
                    SortedDictionary<string, string> FileKeySet = new SortedDictionary<string, string>();
                    SpfFile.Definition.Versions.eRegValueType regValueType = SpfFile.Definition.Versions.eRegValueType.REG_SZ;
                    // These sets will contain potential registry values and files, that might contain version information.
                    // We should use only 1. Because this is the internal convention of frame.
                    if (null != this.SpfFileInstance
                        && this.SpfFileInstance.ContainsSection(SpfFile.Definition.SectionVersions.FriendlyName))
                    {
                        IIniSection versionsec = this.SpfFileInstance[SpfFile.Definition.SectionVersions.FriendlyName];
                        foreach (string key in versionsec.Keys)
                        {
                            // An entry whose name starts with more than one of the three prefixes
                            // is added to each matching set.
                            if (key.StartsWith(SpfFile.Definition.Versions.RegKey.FriendlyName, StringComparison.OrdinalIgnoreCase))
                            {
                                RegKeySet.Add(key, versionsec.GetValue<string>(key, String.Empty));
                            }
                            if (key.StartsWith(SpfFile.Definition.Versions.FileFolderRegKey.FriendlyName, StringComparison.OrdinalIgnoreCase))
                            {
                                FileFolderKeySet.Add(key, versionsec.GetValue<string>(key, String.Empty));
                            }
                            if (key.StartsWith(SpfFile.Definition.Versions.FileKey.FriendlyName, StringComparison.OrdinalIgnoreCase))
                            {
                                FileKeySet.Add(key, versionsec.GetValue<string>(key, String.Empty));
                            }
                        }
                        // The value type defaults to REG_SZ when the entry is missing or cannot be
                        // parsed, so registry strings are then only accepted as version strings.
                        string regValueTypeValue = this.m_SpfFile.ReadSectionValue<string>(SpfFile.Definition.Versions.RegValueType, null);
                        if (!string.IsNullOrEmpty(regValueTypeValue))
                        {
                            try
                            {
                                regValueType = (SpfFile.Definition.Versions.eRegValueType)Enum.Parse(typeof(SpfFile.Definition.Versions.eRegValueType), regValueTypeValue, true);
                            }
                            catch (Exception e)
                            {
                                RaiseLogMessage(LogMessageSeverity.Warning, String.Format("Conversion to CVersion has failed (please check the value: {0}) : {1}", regValueTypeValue, e.Message));
                            }
                        }
                    }

                    m_IsVersionInformationAvailable = (RegKeySet.Count > 0 || FileFolderKeySet.Count > 0 || FileKeySet.Count > 0);
                    if (m_IsVersionInformationAvailable)
                    {
                        foreach (string value in RegKeySet.Values)
                        {
                            // Placeholders are resolved first; a trailing ";x64" selects the
                            // 64-bit registry view and is stripped, e.g. "HKLM\...\Version;x64"
                            // reads "HKLM\...\Version" in 64-bit mode.
                            string value2 = Installer.BundleProperties.ResolvePlaceholders(value);
                            // Check if the form of value is [the-key]\[the value];x64
                            if (value2.EndsWith(";x64", StringComparison.OrdinalIgnoreCase))
                            {
                                RegistryEx.Is64Mode = true;
                                value2 = value2.Substring(0, value2.Length - ";x64".Length);
                            }
                            string valueFromRegistry = RegistryEx.GetValue<string>(value2, String.Empty);
                            // The 64-bit mode is reset after every single read so later reads use
                            // the default view.
                            RegistryEx.Is64Mode = false;
                            if (!String.IsNullOrEmpty(valueFromRegistry))
                            {
                                RaiseLogMessage(LogMessageSeverity.VeryVerbose, "Version string read from registry: " + value + ". Version string: " + valueFromRegistry);
                                // A readable value is accepted as a version string, else as a
                                // packed number when the type is REG_DWORD or REG_QWORD; otherwise
                                // it is logged and the next entry is tried.
                                if (CVersion.IsValidVersionString(valueFromRegistry))
                                {
                                    VersionInstalled = new CVersion(valueFromRegistry);
                                    break;
                                }
                                else if ((regValueType == SpfFile.Definition.Versions.eRegValueType.REG_DWORD) ||
                                    (regValueType == SpfFile.Definition.Versions.eRegValueType.REG_QWORD))
                                {
                                    VersionInstalled = ConvertToVersion(valueFromRegistry);
                                    break;
                                }
                                else
                                {
                                    RaiseLogMessage(LogMessageSeverity.Warning, "Unexpected format of the version string read from registry: " + value + ". Version string: " + valueFromRegistry);
                                }
                            }
                            else
                            {
                                RaiseLogMessage(LogMessageSeverity.VeryVerbose, "Registry value couldn't be read: " + value);
                            }
                        }
                        if (this.VersionInstalled == null)
                        {
                            foreach (string value in FileFolderKeySet.Values)
                            {
                                string value2 = Installer.BundleProperties.ResolvePlaceholders(value);
                                // The expected form is "<registry value path>;<relative file>":
                                // the registry value gives a folder, the file below it is checked,
                                // and its file version parts form the version, e.g. 2.1.0.7.
                                string[] parts = value2.Split(';');
                                if (parts.Length == 2)
                                {
                                    string folder = RegistryEx.GetValue<string>(parts[0], String.Empty);
                                    if (!String.IsNullOrEmpty(folder))
                                    {
                                        folder = Path.Combine(folder, parts[1]);
                                        if (File.Exists(folder))
                                        {
                                            FileVersionInfo fileversioninfo = FileVersionInfo.GetVersionInfo(folder);
                                            this.VersionInstalled = new CVersion(String.Format("{0}.{1}.{2}.{3}", fileversioninfo.FileMajorPart, fileversioninfo.FileMinorPart, fileversioninfo.FileBuildPart, fileversioninfo.FilePrivatePart));
                                            break;
                                        }
                                        else
                                        {
                                            RaiseLogMessage(LogMessageSeverity.Info, "FileFolderRegKey: File doesn't exist: " + folder);
                                        }
                                    }
                                    else
                                    {
                                        RaiseLogMessage(LogMessageSeverity.Info, "FileFolderRegKey: Registry key not found or doesn't contain any value: " + parts[0]);
                                    }
                                }
                                else
                                {
                                    RaiseLogMessage(LogMessageSeverity.Error, "Unexpected format of the FileFolderRegKey (two semicolon separated parts expected): " + value2);
                                }
                            }
                        }
                        // Plain file paths are the last source and are tried only if the registry
                        // and folder keys gave no version.
                        if (this.VersionInstalled == null)
                        {
                            foreach (string value in FileKeySet.Values)
                            {
                                string value2 = Installer.BundleProperties.ResolvePlaceholders(value);
                                if (File.Exists(value2))
                                {
                                    FileVersionInfo fileversioninfo = FileVersionInfo.GetVersionInfo(value2);
                                    this.VersionInstalled = new CVersion(String.Format("{0}.{1}.{2}.{3}", fileversioninfo.FileMajorPart, fileversioninfo.FileMinorPart, fileversioninfo.FileBuildPart, fileversioninfo.FilePrivatePart));
                                    break;
                                }
                                else
                                {
                                    RaiseLogMessage(LogMessageSeverity.Info, "FilegKey: File doesn't exist: " + value2);
                                }
                            }
                        }
                    }
                    else
                    {
                        RaiseLogMessage(LogMessageSeverity.VeryVerbose, "Parameterization doesn't contain information for version detecting");
                    }
                }

                // Some version related stuff...
                if (this.m_SpfFile != null && m_SpfFile.ContainsSection(SpfFile.Definition.Versions.Empty.SectionName))
                {
                    // CompareAllBuildNumbers defaults to true; when false, both versions are
                    // rebuilt from their OnlyFourParts text, for MSI and non-MSI units alike.
                    bool compareAllNumbers = m_SpfFile.ReadSectionValue<bool>(SpfFile.Definition.Versions.CompareAllBuildNumbers, true);
                    if (!compareAllNumbers)
                    {
                        // Some hotfixes only provide (by convention) A.B.C build identification.
                        // No matter what kind of comparison is implemented in other places, we reduce
                        if (VersionAvailable != null)
                        {
                            VersionAvailable = new CVersion(VersionAvailable.OnlyFourParts);
                        }
                        if (VersionInstalled != null)
                        {
                            VersionInstalled = new CVersion(VersionInstalled.OnlyFourParts);
                        }
                    }
                }

                // Refresh install directory
                this.RefreshInstallDir();

                RaiseLogMessage(LogMessageSeverity.VeryVerbose, "Install state of the setup unit refreshed: " + this.ToString());
            }
            else
            {
                // In record mode the versions keep their defaults and InstallDir is not refreshed.
                RaiseLogMessage(LogMessageSeverity.VeryVerbose, "Install state of the setup unit skipped due RECORD mode: " + this.ToString());
            }
            RegistryEx.ReadOnlyAccess = roa;
            RestoreContext();
        }

        private void RefreshInstallDir()
        {
            // Classes listed with return keep InstallDir untouched; only Product, BaseSetup and
            // BetaOrGlobal can change it, and a class not listed falls through with no change.
            switch (this.SetupClass)
            {
                // General rule: the first one (highest priority) is the one you should search for InstallDir
                // (provided that it supports it)

                case UnitType.Unknown:
                case UnitType.Foreign:  // During APO recovery this occurs, but doesn't harm at all. Return here...
                case UnitType.SecurityControl:
                case UnitType.AdvancedImport:
                case UnitType.FwUpgrade:
                case UnitType.Patch:
                case UnitType.Component:
                    return; // Leave this functions and keep the old value (if any)

                case UnitType.Product:
                    // Product units read the Path value under the setup key named after the unit,
                    // in the 64-bit view for 64-bit units.
                    String RegKey = RegistryEx.GetRootKeyName(RegistryEx.MsiRootKey.HKLM)
                        + "\\" + RegistryEx.GetKnownSiemensKey(RegistryEx.KnownSiemensKeys.SoftwareSiemensSetup)
                        + "\\" + this.Name
                        + "\\Path";
                    if (this.Is64Bit)
                    {
                        RegistryEx.Is64Mode = true;
                    }
                    RegKey = RegistryEx.GetValue<string>(RegKey, String.Empty);
                    RegistryEx.Is64Mode = false;
                    // Without a registry value the spf DefaultPath entry is used; InstallDir is
                    // assigned even when both are empty, which clears an earlier value.
                    if (String.IsNullOrEmpty(RegKey)
                        && null != this.SpfFileInstance
                        && this.SpfFileInstance.ContainsSection(SpfFile.Definition.DefaultPath.Empty.SectionName))
                    {
                        RegKey = this.SpfFileInstance.ReadSectionValue<string>(SpfFile.Definition.DefaultPath.DefaultPathValue, String.Empty);
                    }
                    this.InstallDir = RegKey;
                    return;

                case UnitType.BaseSetup:
                case UnitType.BetaOrGlobal:
                    // BaseSetup and BetaOrGlobal units are only looked at when their install state
                    // is neither NotInstalled nor Unknown, and only if bound to an MsiSetupPlus.
                    if (this.InstallState != InstallState.NotInstalled
                        && this.InstallState != InstallState.Unknown)
                    {
                        string newpath = String.Empty;
                        MsiSetupPlus mplus = this.MsiSetup as MsiSetupPlus;
                        if (null != mplus)
                        {
                            newpath = mplus.InstallDir;
                            if (!String.IsNullOrEmpty(newpath))
                            {
                                string anchor = mplus.PathAnchor;
                                // Trailing backslashes are removed and a trailing anchor folder is
                                // cut off with its separator: "C:\Suite\Portal\" with anchor
                                // "Portal" becomes "C:\Suite".
                                newpath = newpath.TrimEnd('\\');
                                if (!String.IsNullOrEmpty(anchor) && newpath.EndsWith(anchor, StringComparison.OrdinalIgnoreCase))
                                {
                                    newpath = newpath.Substring(0, newpath.Length - anchor.Length - 1);
                                }
                            }
                            else
                            {
                                // There is strange behavior by MSI with "PIPATH64" if the MSI can't be executed anyhow
                                // (like OS-version not supported). In this case the InstallDir value is empty
                                // and we retrieve the value MANUALY:
                                String regpath = RegistryEx.GetRootKeyName(RegistryEx.MsiRootKey.HKLM);
                                // Registry fallback under the AppAccess key and the edition key,
                                // reading Global\Path and Global\PathAnchor and trimming them the
                                // same way as the MSI value.
                                regpath = General.CombinePath(regpath, RegistryEx.GetKnownSiemensKey(RegistryEx.KnownSiemensKeys.AppAccess));
                                regpath = General.CombinePath(regpath, mplus.EditionKey);
                                if (this.Is64Bit)
                                {
                                    RegistryEx.Is64Mode = true;
                                }
                                newpath = RegistryEx.GetValue<string>(regpath + @"\Global\Path", String.Empty);
                                if (!String.IsNullOrEmpty(newpath))
                                {
                                    string pathanchor = RegistryEx.GetValue<string>(regpath + @"\Global\PathAnchor", String.Empty);
                                    newpath = newpath.TrimEnd('\\');
                                    if (!String.IsNullOrEmpty(pathanchor) && newpath.EndsWith(pathanchor, StringComparison.OrdinalIgnoreCase))
                                    {
                                        newpath = newpath.Substring(0, newpath.Length - pathanchor.Length - 1);
                                    }
                                }
                                RegistryEx.Is64Mode = false;
                            }
                            // Only a non-empty result replaces InstallDir, so an earlier value
                            // survives a failed lookup.
                            if (!String.IsNullOrEmpty(newpath))
                            {
                                this.InstallDir = newpath;
                            }
                        }
                    }
                    return;
                case UnitType.PlatformSetup:
                    // Do not update product level (this is role of platform-plus)
                    return;
                case UnitType.LanguagePack:
                    // Locale is role of the platform-plus setup units
                    return;
            }
        }


        /// <summary>
        /// Reports whether a registry value exists, answering from m_CacheExistingKeys when
        /// possible and querying RegistryEx otherwise.
        /// </summary>
        private bool RegistryValueExistsCached(String registryPath)
        {
            bool ret = false;
            // Try to compromise the speed with aviability of information.
            // In most cases NO INSTALLATION and REMOVAL OF SETUP UNITS occurs.
            // By these installations the dictionary below will be cleared,
            // because of possibility of change in the system.
            // NOTE the cache in m_CacheExistingKeys..._could_ become wrong
            // if the product is installed or uninstalled, but we never refresh the dictionary  below,
            // because SetupEngine certainly WILL NOT install and remove any product, because of timeconsumation.

            if (Installer.SystemHasBeenChanged)
            {
                // HINT: if registry clearing feature is implemented in SetupCore.RegistryEx
                // This cache can stay completely valid. Only _potential_ change of the value of the key
                // is sometimes possible and not that important.
                if (m_CacheExistingKeys.ContainsKey(registryPath))
                {
                    // Refresh the state...
                    m_CacheExistingKeys.Remove(registryPath);
                }
            }

            // While Installer.SystemHasBeenChanged is set, the entry was removed above, so every
            // call re-queries the registry and re-caches the answer.
            if (m_CacheExistingKeys.ContainsKey(registryPath))
            {
                ret = m_CacheExistingKeys[registryPath];
            }
            else
            {
                // Adjust the 64-bit mode if needed...
                if (this.Is64Bit && !RegistryEx.Is64Mode)
                {
                    RegistryEx.Is64Mode = true;
                }
                ret = RegistryEx.ValueExists(registryPath);
                if (RegistryEx.Is64Mode)
                {
                    // Restore to the (default) state 32-bit
                    RegistryEx.Is64Mode = false;
                }
                // Add cannot collide here because the key was just found absent.
                m_CacheExistingKeys.Add(registryPath, ret);
            }

            return ret;
        }

        /// <summary>
        /// This is a conversion from verybignumber to the Version format x.x.x.x
        /// </summary>
        private CVersion ConvertToVersion(String verybignumber)
        {
            CVersion ret = null;
            try
            {
                UInt64 upperpart = 0;
                // Text that is not an unsigned decimal number, negative or too large for UInt64,
                // fails TryParse, is logged as a warning and yields null.
                if (UInt64.TryParse(verybignumber, out upperpart))
                {
                    UInt16 lasttwo = (UInt16)(upperpart & 0xffff);
                    UInt16 secondtwo = (UInt16)((upperpart & 0xffff0000) >> 16);
                    UInt16 firsttwo = (UInt16)((upperpart & 0xffff00000000) >> 32);
                    UInt16 reservedOrSomething = (UInt16)((upperpart & 0xffff000000000000) >> 48);

                    ret = new CVersion(String.Format("{3}.{2}.{1}.{0}", lasttwo, secondtwo, firsttwo, reservedOrSomething));
                }
                else
                {
                    this.RaiseLogMessage(LogMessageSeverity.Warning, String.Format("Conversion to CVersion has failed (please check the value: {0})", verybignumber));
                }
            }
            catch (Exception e)
            {
                this.RaiseLogMessage(LogMessageSeverity.Warning, String.Format("Conversion to CVersion has failed (please check the value: {0}) : {1}", verybignumber, e.Message));
            }
            return ret;
        }
    }
}
