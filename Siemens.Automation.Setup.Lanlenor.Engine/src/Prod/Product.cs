/*
 * Models one installable product built from a product data set. Initialize builds the features,
 * feature relations, localized conditions, languages, client list and install level, and it must
 * run first because most other members read the fields it fills. RefreshInstallState reads the
 * product's registry key and refreshes every feature. It then decides whether the product counts
 * as installed and turns command-line selection properties into feature requests. After
 * installation, UpdateProductRegistration and UpdateHotfixRegistration write product, feature,
 * client, bundle and update entries below the edition registry key, and take in newer release data
 * found under the product's Updates subkey. RemoveProductRegistration deletes the client, bundle
 * and product entries again.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Diagnostics;
using Microsoft.Win32;
using Siemens.Automation.Setup.Core;
using Siemens.Automation.Setup.Core.Msi;
using Siemens.Automation.Setup.Core.Msi.Interop;
using Siemens.Automation.Setup.Core.Tools;
using Siemens.Automation.Setup.Core.Param;
using Siemens.Automation.Setup.Lanlenor.Engine.Environ;
using Siemens.Automation.Setup.Lanlenor.Engine.Param;
using Siemens.Automation.Setup.Lanlenor.Engine.Prop;
using Siemens.Automation.Setup.Lanlenor.Engine.Prop.Condition;

namespace Siemens.Automation.Setup.Lanlenor.Engine.Prod
{
    /// <summary>
    /// Define properties of an Product
    /// </summary>
    [DebuggerDisplay("{ToString()}")]
    public class Product : InstallableItem
    {
        #region Constants
        /// <summary>
        /// Prefix of the registry value that holds the product data set as compressed XML.
        /// UpdateProductRegistration appends the product version without dots or underscores, so
        /// version 1.2.3 gives "DigitalCertificate_123". Update subkeys use the prefix with its
        /// trailing underscore trimmed, i.e. "DigitalCertificate", and CheckForUpdates reads it
        /// back under that name.
        /// </summary>
        public const string ProductConfigurationRegPrefix = "DigitalCertificate_";
        #endregion // Constants

        #region Private Fields
        /// <summary>
        /// Stays null until Initialize runs; every member that loops over Features needs Initialize
        /// to have been called first.
        /// </summary>
        private NamedElements<ProductFeature> m_Features;
        /// <summary>
        /// Initialize replaces this with only those languages from the ProductLanguages property
        /// that the running system recognizes. Its instances are shared with
        /// Installer.ProductLanguages rather than owned by this product.
        /// </summary>
        private NamedElements<ProductLanguage> m_ProductLanguages = new NamedElements<ProductLanguage>();

        /// <summary>
        /// Rebuilt from the data set's LocalizedCondition table by both Initialize and
        /// InitializeProperties. Initialize may append one generated condition when registered
        /// clients are found.
        /// </summary>
        private NamedElements<LocalizedCondition> m_LocalizedConditions = new Core.NamedElements<LocalizedCondition>();

        private InstallableItemList m_Files = new InstallableItemList();
        /// <summary>
        /// RefreshInstallState casts every entry to ProductComponent to refresh its request, and
        /// AnalyzeProductUpdateTable looks entries up by component name to read their Action.
        /// </summary>
        private InstallableItemList m_Components = new InstallableItemList();

        /// <summary>
        /// Source data set of this product. Initialize may add a generated LocalizedCondition row
        /// to it, and UpdateProductRegistration stores its XML compressed in the registry.
        /// </summary>
        private Siemens.Automation.Setup.Lanlenor.Engine.Param.ProductDs m_Ds;
        /// <summary>
        /// Lazily parsed from the ProductVersion property by the ProductVersion getter. It stays
        /// null while the property is missing or not a valid version string, so the parse is
        /// retried on each access.
        /// </summary>
        private CVersion m_ProductVersion;
        /// <summary>
        /// Lazily parsed from the Release property by the Release getter, under the same rule as
        /// the product version cache above.
        /// </summary>
        private CVersion m_Release;
        private ProductProperties m_Properties;
        /// <summary>
        /// Set by RefreshInstallState from IsProductInstalled(true). While it is false,
        /// GetInstallState reports Absent regardless of what the base class computes.
        /// </summary>
        private bool m_AtLeastOneFeatureIsInstalled;
        /// <summary>
        /// The whole setup unit list handed to Initialize; SetupUnitsThisProduct narrows it to the
        /// units named in this product's SetupUnit table.
        /// </summary>
        private InstallableItemList m_SetupUnits;
        /// <summary>
        /// Value of the EditionMain property. It is compared case-insensitively with
        /// MsiSetupPlus.EditionKey to pick the product's own plus packages.
        /// </summary>
        private string m_EditionMain;
        /// <summary>
        /// EditionRegKey property, always prefixed with the HKLM root name by Initialize. Product,
        /// client and bundle keys are all built below it.
        /// </summary>
        private string m_EditionMainRegKey;
        /// <summary>
        /// Set by Initialize from the product property or the command line, and 1 when neither
        /// parses as an integer. GetFeaturesToAdd compares feature levels against it.
        /// </summary>
        private int m_InstallLevel;
        private ProductEnvironment m_ProdEnv;
        /// <summary>
        /// Null until Initialize passes its earlier checks; afterwards it holds the display names
        /// of the clients still registered under ProductRegKey\Clients.
        /// </summary>
        private List<string> m_ClientsList = null;

        // Additional, external accessible attributes.
        private MsiSetupPlus m_EditionMainPackage;
        /// <summary>
        /// Copied from the matched EditionMain package's DefaultDestination; InstallDir falls back
        /// to it when the registry gives no path.
        /// </summary>
        private String m_DefaultInstallDir;
        #endregion // Private Fields

        #region Public Properties

        public string EditionMain
        {
            get
            {
                return m_EditionMain;
            }
        }

        public List<string> ClientsList
        {
            get
            {
                return m_ClientsList;
            }
        }

        public ProductEnvironment ProdEnv
        {
            get
            {
                return m_ProdEnv;
            }
        }

        public MsiSetupPlus EditionMainPackage
        {
            get
            {
                return m_EditionMainPackage;
            }
        }

        public bool Is64Bit
        {
            get
            {
                // Returns false whenever Initialize matched no EditionMain package, without
                // looking at any other setup unit.
                return EditionMainPackage != null && EditionMainPackage.Is64Bit;
            }
        }

        public bool IsUpdateProduct
        {
            get
            {
                // True only when the data set holds at least one ProductUpdate row; those rows are
                // what AnalyzeProductUpdateTable processes.
                return m_Ds != null && m_Ds.ProductUpdate != null && m_Ds.ProductUpdate.Rows.Count > 0;
            }
        }

        public String DefaultInstallDir
        {
            get
            {
                return m_DefaultInstallDir;
            }
        }

        /// <summary>
        /// Windows Permissions are differently, based on the fact, if the path
        /// points to a root directory or not. On root directory, the product
        /// creators don't need to create an own directory for the own sub
        /// directories. To handle both scenarios, we need to find out, if the
        /// path points to a root directory.
        /// </summary>
        /// <param name="directoryPath"></param>
        /// <returns>true, if directoryPath is a root directory, for example
        /// "C:", "D:" or "E:"</returns>
        public bool IsRootDirectory(String directoryPath)
        {
            // DirectoryInfo.Parent is null only for a volume root. For example, "D:\" yields true,
            // while "D:\Tools\" yields false because its parent is "D:\".
            bool bRet = false;

            // Hint path is an directory in form:
            // "C:\Temp"
            DirectoryInfo dir = new DirectoryInfo(directoryPath);

            // if this is a root directory, Parent will be "null"
            if (dir.Parent == null)
            {
                bRet = true;
            }

            return bRet;
        }

        public string InstallDir
        {
            get
            {
                // Reads {EditionKeyRegKey}\Global\Path and strips a trailing PathAnchor. Example:
                // with path "D:\Tools\Anchor\" and anchor "Anchor", the trimmed path
                // "D:\Tools\Anchor" ends with the anchor. Removing it leaves "D:\Tools\", which is
                // not a root, so the separator is cut too and the result is "D:\Tools". With
                // "D:\Anchor" the remainder "D:\" is a root and is kept as is.
                string dir = string.Empty;

                // In record mode the registry is skipped entirely, so the getter returns
                // DefaultInstallDir.
                if (!Installer.CommandLine.RecordMode)
                {
                    String regKey = EditionKeyRegKey + @"\Global\Path"; 
                    dir = RegistryEx.GetValue<String>(regKey, string.Empty);
                    
                    if (!string.IsNullOrEmpty(dir))
                    {
                        // Sometimes the path in Siemens.Global.Path contains an own directory in order
                        // to prevent the overwriting of files, that belongs to other products.
                        // In case of Automation Tool Chain, Siemens\Automation must be removed to get the
                        // product root path.

                        regKey = EditionKeyRegKey + @"\Global\PathAnchor";
                        // The anchor is read from a sibling value of Path under the same Global
                        // key; when it is empty, the path is returned only with its trailing
                        // backslashes removed.
                        String anchor = RegistryEx.GetValue<String>(regKey, string.Empty);

                        // Remove last backslash, if exsits
                        dir = dir.TrimEnd(new char[] { '\\' });

                        // The match ignores case, and it compares only the end of the string, not
                        // whole path segments.
                        if (!string.IsNullOrEmpty(anchor) && dir.EndsWith(anchor, StringComparison.OrdinalIgnoreCase))
                        {
                            // if dir ends with anchor, just cut off - but only, if it's not a root dir
                            // See method IsRootDirectory() for more.
                            String dirWithOutAnchor = dir.Substring(0, dir.Length - anchor.Length);
                            
                            // Cut off backslash too, if this is no root directory
                            dir = IsRootDirectory(dirWithOutAnchor) ?
                                dir.Substring(0, dir.Length - anchor.Length) :
                                dir.Substring(0, dir.Length - anchor.Length - 1);
                        }
                    }
                }

                // An empty registry result, or record mode, falls back to DefaultInstallDir, which
                // is null until Initialize matches an EditionMain package.
                if (string.IsNullOrEmpty(dir))
                    dir = DefaultInstallDir;

                return dir;
            }
        }


        public NamedElements<ProductLanguage> ProductLanguages
        {
            get
            {
                return m_ProductLanguages;
            }
        }

        public NamedElements<LocalizedCondition> LocalizedConditions
        {
            get
            {
                return m_LocalizedConditions;
            }
        }

        public string EditionKeyRegKey
        {
            get
            {
                return m_EditionMainRegKey;
            }
        }

        /// <summary>
        /// Example: with EditionKeyRegKey "&lt;root&gt;\Software\X" and ProductCode "P1", this
        /// gives the key "&lt;root&gt;\Software\X\Products\P1". Feature, client and update entries
        /// hang below it.
        /// </summary>
        public string ProductRegKey
        {
            get
            {
                return General.CombinePath(EditionKeyRegKey, @"Products\" + ProductCode);
            }
        }

        public int InstallLevel
        {
            get
            {
                return m_InstallLevel;
            }
            set
            {
                // The change is logged under its own context, which RestoreContext ends again; the
                // value itself is stored without any range check.
                SetContext("InstallLevel->set()");

                RaiseLogMessage("Setting InstallLevel property to " + value.ToString());

                m_InstallLevel = value;

                RestoreContext();
            }
        }

        public Siemens.Automation.Setup.Lanlenor.Engine.Param.ProductDs ProductDataSet
        {
            get
            {
                return m_Ds;
            }
        }

        /// <summary>
        /// This property is not used until now.
        /// Currently we have no component definition inside Product entry.
        /// Own components inside SEPRO might be interesting in the future.
        /// </summary>
        public InstallableItemList Components
        {
            get
            {
                return m_Components;
            }
            set
            {
                m_Components = value;
            }
        }

        /// <summary>
        /// This property is not used until now.
        /// Currently we have no component definition inside Product entry.
        /// Own components might be interesting in the future and files
        /// can be assigned to components.
        /// </summary>
        public InstallableItemList Files
        {
            get
            {
                return m_Files;
            }
        }

        public InstallableItemList SetupUnits
        {
            get
            {
                return m_SetupUnits;
            }
        }

        /// <summary>
        /// This Property returns a filtered list of all setup units
        /// inside the "SetupUnit" sheet of the SD-File, that correspond
        /// the current product entry.
        /// In bundles with multiple setup units for different 
        /// hardware architectures (but only one SetupUnit SpecificCode)
        /// this results in multiple setup units, that are related to
        /// the product.
        /// Like: 
        /// SepInstaller_UAC  -->  SIMATICAIX64XM012  -->  SIMATICAIX64XM012_1
        ///                                           -->  SIMATICAIX64XM012_2
        /// 
        /// </summary>
        public InstallableItemList SetupUnitsThisProduct
        {
            get
            {
                InstallableItemList setupUnitsThisProduct = new InstallableItemList();
                // Each SetupUnit row's SpfCode is looked up in the full list. An item found
                // through several rows is added only once, and codes with no matching unit are
                // skipped.
                if (m_Ds != null && m_Ds.SetupUnit != null)
                {
                    foreach (Siemens.Automation.Setup.Lanlenor.Engine.Param.ProductDs.SetupUnitRow row in m_Ds.SetupUnit.Rows)
                    {
                        InstallableItem theItem = this.SetupUnits.Get(row.SpfCode);
                        if (theItem != null && !setupUnitsThisProduct.Contains(theItem))
                            setupUnitsThisProduct.Add(theItem);
                    }
                }
                return setupUnitsThisProduct;
            }
        }

        public ProductProperties Properties
        {
            get
            {
                return m_Properties;
            }
        }

        public string ProductName
        {
            get
            {
                return this.GetPropertyValue(WellKnownProductProperty.ProductName, string.Empty);
            }
        }

        public string ProductCode
        {
            get
            {
                return this.GetPropertyValue(WellKnownProductProperty.ProductCode, string.Empty);
            }
        }

        public CVersion Release
        {
            get
            {
                // The parsed value is cached only when the property is a valid version string;
                // otherwise null is returned and parsing is tried again on the next access.
                if (m_Release == null)
                {
                    string releaseStr = this.GetPropertyValue(WellKnownProductProperty.Release, string.Empty);
                    if (!string.IsNullOrEmpty(releaseStr) && CVersion.IsValidVersionString(releaseStr))
                        m_Release = new CVersion(releaseStr);
                }

                return m_Release;
            }
        }

        public CVersion ProductVersion
        {
            get
            {
                // Cached the same way as Release; callers such as UpdateProductRegistration and
                // ToString call methods on the result and so expect a valid ProductVersion
                // property.
                if (m_ProductVersion == null)
                {
                    string productVersionStr = this.GetPropertyValue(WellKnownProductProperty.ProductVersion, string.Empty);
                    if (!string.IsNullOrEmpty(productVersionStr) && CVersion.IsValidVersionString(productVersionStr))
                        m_ProductVersion = new CVersion(productVersionStr);
                }
                return m_ProductVersion;
            }
        }
        #endregion // Public Properties

        #region Public Methods

        #region Internal methods
        /// <summary>
        /// Initialize this instance.
        /// </summary>
        /// <param name="prodDs">The product data set.</param>
        /// <returns>Operation result</returns>
        internal InstallerResult Initialize(Siemens.Automation.Setup.Lanlenor.Engine.Param.ProductDs prodDs, InstallableItemList setupUnits, ProductEnvironment env)
        {
            // Failures are collected as child results of this result. Each later block runs only
            // while result.Failed is still false, so the first failing stage stops all the stages
            // after it.
            InstallerResult result = new InstallerResult(InstallerAction.ProductInit, InstallerError.Success);

            SetContext("Initialize()");

            RaiseLogMessage(Siemens.Automation.Setup.Core.LogMessageSeverity.Information_HighPriority, "START initializing product");

            // Initialize features from feature data set.
            m_Features = new NamedElements<ProductFeature>();

            //Initilize Product Dataset to Product Inistance.
            m_Ds = prodDs;
            //Initialize Product Own Properties
            m_Properties = new ProductProperties(this);
            // Both references are stored before the null check, so with a null data set or setup
            // list the method returns success but leaves no features, no EditionMain key and no
            // install level.
            m_SetupUnits = setupUnits;
            m_ProdEnv = env;
            
            if (prodDs != null && setupUnits != null)
            {
                m_LocalizedConditions = new NamedElements<LocalizedCondition>();
                // LocalizedCondition objects are created before the features, presumably because
                // feature initialization below receives this product and may read its conditions.
                foreach (Siemens.Automation.Setup.Lanlenor.Engine.Param.ProductDs.LocalizedConditionRow localizedConditionRow in prodDs.LocalizedCondition)
                {
                    LocalizedCondition lc = new LocalizedCondition(localizedConditionRow, this);
                    m_LocalizedConditions.Add(lc);
                }

                // Every feature row yields a new ProductFeature; feature.Initialize returns an
                // empty string on success and an error text otherwise.
                foreach (Siemens.Automation.Setup.Lanlenor.Engine.Param.ProductDs.FeatureRow featureRow in prodDs.Feature)
                {
                    ProductFeature feature = new ProductFeature();
                    string strResult = feature.Initialize(featureRow, this);

                    if (!string.IsNullOrEmpty(strResult))
                    {
                        // A failed feature counts as critical only when Attributes is present and
                        // its lowest bit is clear. A null Attributes value or a set lowest bit
                        // makes the failure merely logged. In both cases the feature is left out
                        // of the product.
                        if (!featureRow.IsAttributesNull() && (featureRow.Attributes & 1) == 0)
                        {
                            result.ChildResults.Add(new InstallerResult(InstallerAction.ProductInit, InstallerError.ProductInitFailed, strResult));
                            RaiseLogMessage(Core.LogMessageSeverity.FatalError, string.Format("CRITICAL feature={0} could not be initialized: {1}", feature.Name, strResult));
                        }
                        else
                        {
                            RaiseLogMessage("NOT CRITICAL feature: " + strResult);
                        }
                    }

                    if (string.IsNullOrEmpty(strResult))
                    {
                        // Add new initialized feature-instance to the product.
                        m_Features.Add(feature);
                        // The product is linked both ways: it becomes a container of the feature,
                        // and the feature becomes one of the product's parts, each only if not
                        // already present.
                        if (!feature.Containers.Contains(this.Name))
                            feature.Containers.Add(this);

                        if (!this.Parts.Contains(feature.Name))
                        {
                            // The relation carries the raw Attributes cell of the row and this
                            // product's properties, so it can later evaluate conditions against
                            // them.
                            this.Parts.Add(new InstallableItemRelation(feature, string.Empty, featureRow["Attributes"], this.Properties));
                        }

                        // Register event handler for tracking install state changes of the feature-instance.
                        feature.SelectionStateChanged += new EventHandler<SelectionStateChangedEventArgs>(this.OnSelectionStateChanged);
                    }
                }

                if (!result.Failed)
                {
                    // Generated prerequisite relations are built first, and the data set's own
                    // FeatureRelation rows are merged into that table, so both sets are processed
                    // by the loop below.
                    ProductDs.FeatureRelationDataTable specificFeatureRelations = InitializeSpecificFeatureRelations();
                    specificFeatureRelations.Merge(prodDs.FeatureRelation);

                    // Process FeatureRelation-table. Setup relations between features of the product.
                    foreach (Siemens.Automation.Setup.Lanlenor.Engine.Param.ProductDs.FeatureRelationRow featureRelationRow in specificFeatureRelations)
                    {
                        ProductFeature srcFeature = null;
                        ProductFeature dstFeature = null;

                        // Relations that name an unknown source or target feature are skipped with
                        // a warning instead of failing initialization.
                        if (this.Features.Contains(featureRelationRow.SrcFeature_))
                        {
                            srcFeature = this.Features[featureRelationRow.SrcFeature_];
                        }
                        else
                        {
                            RaiseLogMessage(Core.LogMessageSeverity.Warning, string.Format("FeatureRelation will be ignored because the source feature is not found. {0};{1};{2}", featureRelationRow.SrcFeature_, featureRelationRow.Relation, featureRelationRow.DstFeature_));
                            continue;
                        }

                        if (this.Features.Contains(featureRelationRow.DstFeature_))
                        {
                            dstFeature = this.Features[featureRelationRow.DstFeature_];
                        }
                        else
                        {
                            RaiseLogMessage(Core.LogMessageSeverity.Warning, string.Format("FeatureRelation will be ignored because the target feature is not found. {0};{1};{2}", featureRelationRow.SrcFeature_, featureRelationRow.Relation, featureRelationRow.DstFeature_));
                            continue;
                        }

                        int attr = 0;
                        if (!featureRelationRow.IsAttributesNull())
                            attr = featureRelationRow.Attributes;
                        
                        string condition = string.Empty;
                        if (!featureRelationRow.IsConditionNull())
                            condition = featureRelationRow.Condition;

                        // Toggles relations join both features into one toggle group, and Sync
                        // relations are created only if their condition holds now. Every other
                        // relation type becomes a ProductFeatureRelation registered on both the
                        // source and the target feature.
                        FeatureRelationType featureRelation = ProductFeatureRelation.ParseRelationString(featureRelationRow.Relation);
                        if (featureRelation == FeatureRelationType.Toggles)
                        {
                            srcFeature.AddToToggleGroup(dstFeature);
                            List<string> toggleGroup = new List<string>() { srcFeature.Name };
                            foreach (ProductFeature toggleFeature in srcFeature.RelationToggle)
                            {
                                toggleGroup.Add(toggleFeature.Name);
                            }
                            RaiseLogMessage("New toggle group: " + string.Join(", ", toggleGroup.ToArray()));
                        }
                        else if (featureRelation == FeatureRelationType.Sync)
                        {
                            // The Sync condition is evaluated once, during initialization, against
                            // the product properties; later property changes do not add or remove
                            // the sync link.
                            if (EvaluateCondition(condition))
                            {
                                srcFeature.AddTySyncGroup(dstFeature, attr);
                                RaiseLogMessage("Feature SYNC created: " + srcFeature.Name + " <-> " + dstFeature.Name);
                            }
                            else
                            {
                                RaiseLogMessage("SYNC relation will be ignored due to not satisfied condition: " + srcFeature.Name + " <-> " + dstFeature.Name + " (" + condition + ")");
                            }
                        }
                        else
                        {
                            ProductFeatureRelation relation = new ProductFeatureRelation(srcFeature, featureRelationRow.Relation, dstFeature, condition, attr);
                            RaiseLogMessage("Feature relation created: " + relation.ToString());
                            srcFeature.RelationSource.Add(relation);
                            dstFeature.RelationTarget.Add(relation);
                        }

                    }

                    // Check for mandatory product properties
                    Array values = EnumClass.GetValues(typeof(WellKnownProductProperty));
                    // Every non-optional well-known property must exist in the product properties.
                    // Each missing one adds its own failed child result, so several can be
                    // reported in one pass.
                    foreach (object value in values)
                    {
                        WellKnownProductProperty wkpp = value as WellKnownProductProperty;
                        if (wkpp == null)
                            continue;

                        if (!wkpp.IsOptional && !this.Properties.Contains(wkpp.FriendlyName))
                        {
                            InstallerResult subResult = new InstallerResult(InstallerAction.ProductInit, InstallerError.ProductInitFailed, "Product: " + Name + "; Mandatory product property is not defined: " + wkpp.FriendlyName);
                            result.ChildResults.Add(subResult);
                            RaiseLogMessage(LogMessageSeverity.Error, subResult.ErrorMessage);
                        }

                    }
                }

                // query and store essential product properties
                m_EditionMain = this.Properties[WellKnownProductProperty.EditionMain.FriendlyName].Value;

                // Walks the setup units until it finds the first MSI setup of type EditionMain or
                // EditionMainOnlyFramework whose EditionKey equals EditionMain, ignoring case.
                // Units from a bundle and units from the MSI cache are both examined.
                if (!result.Failed)
                {
                    // search for EditionMain Setup
                    foreach (InstallableItem item in setupUnits)
                    {
                        MsiSetupPlus theMsiSetup = null;

                        SetupUnitFromBundle theBundleSetup = item as SetupUnitFromBundle;
                        if (theBundleSetup != null)
                            theMsiSetup = theBundleSetup.MsiSetup as MsiSetupPlus;

                        if (theMsiSetup == null)
                        {
                            SetupUnitFromMsiCache theMsiCacheSetup = item as SetupUnitFromMsiCache;
                            if (theMsiCacheSetup != null)
                                theMsiSetup = theMsiCacheSetup.MsiSetup as MsiSetupPlus;
                        }

                        if (theMsiSetup != null && (theMsiSetup.SetupType == UnitType.EditionMainOnlyFramework || theMsiSetup.SetupType == UnitType.EditionMain))
                            if (String.Compare(theMsiSetup.EditionKey, m_EditionMain, StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                m_EditionMainPackage = theMsiSetup;
                                m_DefaultInstallDir = m_EditionMainPackage.DefaultDestination;
                                break;
                            }
                    }

                    // Query the EditionMain-RegKey defined as product property.
                    // Check also, if the RegKey contains a Registry-root like
                    // "HKLM"or "HKEY_LOCAL_MACHINE". If root is missing, it will
                    // be added.
                    m_EditionMainRegKey = this.Properties[WellKnownProductProperty.EditionRegKey.FriendlyName].Value;
                    // A key such as "Software\X" becomes "<HKLM root name>\Software\X"; a key that
                    // already starts with the root name, ignoring case, is kept unchanged.
                    string hklm = RegistryEx.GetRootKeyName(RegistryEx.MsiRootKey.HKLM);
                    if (!m_EditionMainRegKey.StartsWith(hklm, StringComparison.OrdinalIgnoreCase))
                    {
                        m_EditionMainRegKey = hklm + @"\" + m_EditionMainRegKey;
                    }

                    RaiseLogMessage(LogMessageSeverity.Information, "Product's EditionMain-RegKey is: " + m_EditionMainRegKey);

                    // In configurator mode these EditionMain checks are skipped, so the product
                    // never fails here with ProductInitOptionalWithoutMain.
                    if (!Installer.CommandLine.ConfiguratorMode) // in ConfiguratorMode we always want to have missingProductMain reset !
                    {
                        // SEPRO is installable without EditionMain but only if this "orphan SEPRO" is 
                        // compatible with the locally installed version of EditionMain.
                        // Such Product must have the ProductMain property defined
                        bool editionMainPresent = false;
                        // In ARP mode the existence of the key alone counts as EditionMain being
                        // present. Otherwise the key must also hold a non-empty EditionMain\Path
                        // value.
                        if (RegistryEx.KeyExists(m_EditionMainRegKey))
                        {
                            if (Installer.CommandLine.ARPMode)
                            {
                                editionMainPresent = true;
                            }
                            else
                            {
                                string editionMainPath = RegistryEx.GetValue<string>(m_EditionMainRegKey + @"\EditionMain\Path", string.Empty);
                                RaiseLogMessage(LogMessageSeverity.Information, "Product's EditionMain-Path is: " + editionMainPath);
                                if (!string.IsNullOrEmpty(editionMainPath))
                                {
                                    editionMainPresent = true;
                                }
                                else
                                {
                                    RaiseLogMessage(LogMessageSeverity.Information, "Product's EditionMain-RegKey is present but EditionMain-Path is missing: assume this is a legacy/fake EditionMain-Key");
                                }
                            }
                        }

                        if (editionMainPresent)
                        {
                            RaiseLogMessage(LogMessageSeverity.Information, "EditionMain-RegKey IS present in the registry");

                            // With EditionMain present, a product that names a ProductMain
                            // additionally needs the key
                            // <EditionMainRegKey>\Products\<ProductMain>; without that key,
                            // initialization fails.
                            if (this.Properties.Contains(WellKnownProductProperty.ProductMain.FriendlyName))
                            {
                                string productMain = this.Properties[WellKnownProductProperty.ProductMain.FriendlyName].Value;
                                RaiseLogMessage(LogMessageSeverity.Information, "This SEPRO requires another Product as ProductMain: " + productMain);

                                string regKey = m_EditionMainRegKey + @"\Products\" + productMain;
                                if (RegistryEx.KeyExists(regKey))
                                {
                                    RaiseLogMessage(LogMessageSeverity.Information, "ProductMain-RegKey IS present in the registry: " + regKey);
                                }
                                else
                                {
                                    result.SetInstallerResult(InstallerError.ProductInitOptionalWithoutMain, "Product: " + Name + "; This product cannot be installed, because this is OPTIONAL PRODUCT without appropriate ProductMain present on the system.");
                                    RaiseLogMessage(LogMessageSeverity.Error, result.ErrorMessage);
                                }
                            }
                        }
                        else
                        {
                            RaiseLogMessage(LogMessageSeverity.Information, "EditionMain-RegKey IS NOT present in the registry");

                            // Either EditionMain or ProductMain MUST be present. If none is available the SEPRO cannot be installed
                            if (m_EditionMainPackage == null)
                            {
                                result.SetInstallerResult(InstallerError.ProductInitOptionalWithoutMain, "Product: " + Name + "; This product cannot be installed, because this is OPTIONAL PRODUCT without appropriate EditionMain present on the system.");
                                RaiseLogMessage(LogMessageSeverity.Error, result.ErrorMessage);
                            }
                        }
                    }

                    // Initialize product's own language collection.
                    // Only languages, that are recognized by the running system, are added.
                    List<int> locales = new List<int>();
                    // Collects the LCIDs of the installed specific cultures; a product language
                    // outside this set is rejected with an error log but does not fail
                    // initialization.
                    foreach (CultureInfo info in CultureInfo.GetCultures(CultureTypes.InstalledWin32Cultures | CultureTypes.SpecificCultures))
                        locales.Add(info.LCID);
                    // This LCID is added unconditionally, so it is accepted even when the system
                    // does not report it among its cultures.
                    locales.Add(1034); // Woraround to add this, because not all systems
                    // contains this as installed language.

                    string languagesString = this.GetPropertyValue(WellKnownProductProperty.ProductLanguages, string.Empty);
                    m_ProductLanguages = new NamedElements<ProductLanguage>();

                    // Language ids may be separated by semicolons or commas; invalid entries are
                    // logged and skipped.
                    string[] langs = languagesString.Split(new char[] { ';', ',' });
                    foreach (string s in langs)
                    {
                        if (ProductLanguage.IsValidLanguageId(s))
                        {
                            ProductLanguage nl = new ProductLanguage(s);

                            // The language is only added if the LCID of the language will be recognized
                            // by the running system.
                            if (!locales.Contains(nl.Id))
                            {
                                RaiseLogMessage(LogMessageSeverity.Error, "ProductLanguage " + s + " will be ignored, because this language is not supported by current instance of operating system");
                            }
                            else
                            {
                                // Check if the detected language is available in the Installables collection. If yes, 
                                // replace this instance with the previously created instance.
                                if (Installer.ProductLanguages.Contains(nl.Id.ToString()))
                                {
                                    // An already known language instance is reused, so all
                                    // products share one ProductLanguage object per LCID and each
                                    // product is added to its Containers list once.
                                    nl = Installer.ProductLanguages[nl.Id.ToString()];
                                }
                                else
                                {
                                    Installer.ProductLanguages.Add(nl);
                                }

                                m_ProductLanguages.Add(nl);
                                if (!nl.Containers.Contains(this))
                                    nl.Containers.Add(this);

                                RaiseLogMessage("ProductLanguage added: " + nl.ToString());
                            }
                        }
                        else
                        {
                            RaiseLogMessage(LogMessageSeverity.Error, "Product's ProductLanguages property contains an invalid LCID: " + s);
                        }
                    }
                }

                if (!result.Failed)
                {
                    // Check for clients installed and 
                    // Create condition, that denies uninstall of sub-products with plus packages (SEPROs), if clients are not registered
                    m_ClientsList = new List<string>();
                    // The value names under ProductRegKey\Clients are read as product codes of
                    // client products. Each code's DisplayName is looked up under the edition's
                    // Products key, and clients without a display name are ignored.
                    RaiseLogMessage("Check for the presence of client entries...");
                    List<string> valueNames = RegistryEx.GetValueNames(ProductRegKey + "\\Clients");
                    if (valueNames != null && valueNames.Count > 0)
                    {
                        RaiseLogMessage(LogMessageSeverity.Error, "Clients found: " + string.Join(", ", valueNames.ToArray()));
                        foreach (string clientMetaProductCode in valueNames)
                        {
                            // query all clients, which are registered to this product
                            string clientRegKey = General.CombinePath(EditionKeyRegKey, @"Products\" + clientMetaProductCode + @"\DisplayName");
                            string clientName = RegistryEx.GetValue<string>(clientRegKey, null);

                            RaiseLogMessage(string.Format("Registry value from path '{0}' returned '{1}'", clientRegKey, clientName));
                            if (string.IsNullOrEmpty(clientName))
                            {
                                RaiseLogMessage(LogMessageSeverity.Error, "Client seem to be no more present, despite the presense of the client entry. Client will be ignored");
                            }
                            else
                            {
                                m_ClientsList.Add(clientName);
                            }
                        }
                    }
                    else
                    {
                        RaiseLogMessage("No client entries found");
                    }
                    // When clients remain and the run is not in ARP mode, a LocalizedCondition row
                    // named ProductHaveNoClientsAutoCondition is added to the data set. It uses
                    // the fixed expression 1=2, and its message lists the client names, one per
                    // line.
                    if (m_ClientsList.Count > 0 && !Installer.CommandLine.ARPMode)
                    {
                        // LocalizedCondition for deny uninstall of sub-products
                        ProductDs.LocalizedConditionRow lcRow = m_Ds.LocalizedCondition.NewLocalizedConditionRow();
                        lcRow.Condition = "ProductHaveNoClientsAutoCondition";
                        lcRow.ConditionValue = "1=2";
                        lcRow.Message = string.Join(Environment.NewLine, m_ClientsList.ToArray());
                        m_Ds.LocalizedCondition.AddLocalizedConditionRow(lcRow);
                        LocalizedCondition lc = new LocalizedCondition(lcRow, this);
                        m_LocalizedConditions.Add(lc);
                        // Only features whose parts include plus packages get the generated
                        // condition as an uninstall condition.
                        foreach (ProductFeature f in Features)
                        {
                            // condition has affect only to top-level products like SEPRO
                            if (f.ContainsPlusParts())
                                f.UnistallConditions.Add(lcRow.Condition);
                        }
                    }
                }

                if (!result.Failed)
                {
                    // Check for INSTALLLEVEL property's existence.
                    string installLevelStr = GetPropertyValue(WellKnownProductProperty.InstallLevel, string.Empty);
                    RaiseLogMessage(Core.LogMessageSeverity.Information_OptionalInformation, "Getting INSTALLEVEL from product configuration: " + installLevelStr);
                    // A command-line INSTALLLEVEL overrides the product property, even when the
                    // command-line value is empty.
                    if (Installer.CommandLine.Properties.ContainsKey(WellKnownProductProperty.InstallLevel.FriendlyName))
                    {
                        installLevelStr = Installer.CommandLine.Properties[WellKnownProductProperty.InstallLevel.FriendlyName];
                        RaiseLogMessage(Core.LogMessageSeverity.Information_OptionalInformation, "Commandline contains INSTALLLEVEL property: " + installLevelStr);
                    }

                    if (!string.IsNullOrEmpty(installLevelStr))
                    {
                        // Keywords are upper-cased and then replaced textually. For example,
                        // "typical" becomes "TYPICAL", which becomes "200" and parses to 200,
                        // while "complete" parses to 10000.
                        installLevelStr = installLevelStr.ToUpperInvariant();
                        installLevelStr = installLevelStr.Replace("MINIMAL", "100");
                        installLevelStr = installLevelStr.Replace("TYPICAL", "200");
                        installLevelStr = installLevelStr.Replace("COMPLETE", "10000");
                    }

                    // Anything that still is not an integer, including an empty value, results in
                    // install level 1.
                    if (!int.TryParse(installLevelStr, out m_InstallLevel))
                    {
                        RaiseLogMessage(LogMessageSeverity.Information, "INSTALLLEVEL property isn't set or cannot be recognized as valid integer value: " + installLevelStr + ". INSTALLLEVEL will be set to default value.");
                        m_InstallLevel = 1;
                    }

                    RaiseLogMessage("Setting INSTALLLEVEL property to the value: " + m_InstallLevel.ToString());
                }
            }
            

            RaiseLogMessage(Core.LogMessageSeverity.Information_HighPriority, "END initializing product: " + this.Name);

            RestoreContext();

            return result;
        }

        internal ProductDs.FeatureRelationDataTable InitializeSpecificFeatureRelations()
        {
            // Every feature flagged attrPrerequisite is made required by every visible,
            // non-folder, non-prerequisite feature. Example: prerequisite P with user features A
            // and B yields the rows "A Requires P" and "B Requires P"; with no prerequisites or no
            // user features, the table stays empty.
            ProductDs.FeatureRelationDataTable ret = new ProductDs.FeatureRelationDataTable();

            List<ProductFeature> prerequisiteFeatures = new List<ProductFeature>();
            List<ProductFeature> featuresForUserChoice = new List<ProductFeature>();

            // Construct collection with all prerequisite features
            // and collection with all features, that are expected to be selectable by the user.
            foreach (ProductFeature f in this.Features)
            {
                // Prerequisite detection runs before the user-choice test in the same iteration,
                // so a prerequisite feature is never also listed as user-selectable.
                if ((f.Attributes & ProductFeature.FeatureAttribute.attrPrerequisite) == ProductFeature.FeatureAttribute.attrPrerequisite && !prerequisiteFeatures.Contains(f))
                {
                    prerequisiteFeatures.Add(f);
                }

                if (f.IsVisible && !f.IsFolderFeature && !prerequisiteFeatures.Contains(f) && !featuresForUserChoice.Contains(f))
                {
                    featuresForUserChoice.Add(f);
                }
            }

            

            // Fabricate requirements, that state, that each prerequisite feature depends from every user-selectable feature.
            foreach (ProductFeature prerequisiteFeature in prerequisiteFeatures)
            {
                foreach (ProductFeature featureForUserChoice in featuresForUserChoice)
                {
                    ProductDs.FeatureRelationRow newRow = ret.NewFeatureRelationRow();
                    newRow.SrcFeature_ = featureForUserChoice.Name;
                    newRow.Relation = FeatureRelationType.Requires.ToString();
                    newRow.DstFeature_ = prerequisiteFeature.Name;
                    newRow.Condition = string.Empty;
                    newRow.Attributes = 0;
                    RaiseLogMessage(string.Format("Feature relation generated for creating: {0} {1} {2}", newRow.SrcFeature_, newRow.Relation, newRow.DstFeature_));
                    ret.Rows.Add(newRow);
                }
            }

            return ret;
        }

        /// <summary>
        /// Initialization routine, that creates the object instances related to this Product type.
        /// </summary>
        /// <param name="prodDs">The related data set instance</param>
        /// <returns>Indicates success.</returns>
        internal bool InitializeProperties(Siemens.Automation.Setup.Lanlenor.Engine.Param.ProductDs prodDs)
        {
            // A lighter setup than Initialize. It stores the data set, creates the properties and
            // rebuilds the localized conditions, but builds no features or languages. prodDs must
            // not be null, since its LocalizedCondition table is read directly.
            bool result = true;

            //Initilize Product Dataset to Product Inistance.
            m_Ds = prodDs;

            //Initialize Product Own Properties
            m_Properties = new ProductProperties(this);

            {
                m_LocalizedConditions = new Core.NamedElements<LocalizedCondition>();
                foreach (Siemens.Automation.Setup.Lanlenor.Engine.Param.ProductDs.LocalizedConditionRow localizedConditionRow in prodDs.LocalizedCondition)
                {
                    LocalizedCondition lc = new LocalizedCondition(localizedConditionRow, this);
                    m_LocalizedConditions.Add(lc);
                }
            }
            return result;
        }
        #endregion // Internal methods

        private IEnumerable<ReasonDetails> RecalculateFeatureState()
        {
            // Turns ADDLOCAL, REMOVE and REINSTALL command-line properties into feature requests.
            // When none is given, it decides between adding features by install level and only
            // updating feature relations. The collected ReasonDetails explain refused state
            // changes; RefreshInstallState inspects them.
            List<ReasonDetails> result = new List<ReasonDetails>();

            SetContext("RecalculateFeatureState()");

            List<string> unprocessedFeatures = new List<string>();
            string addLocal = GetCommandLineProperty(WellKnownProductProperty.AddLocal, string.Empty);
            string remove = GetCommandLineProperty(WellKnownProductProperty.Remove, string.Empty);
            string reinstall = GetCommandLineProperty(WellKnownProductProperty.Reinstall, string.Empty);

            if (string.IsNullOrEmpty(addLocal) && string.IsNullOrEmpty(remove) && string.IsNullOrEmpty(reinstall))
            {
                // Features are added by install level when install levels are active and either
                // the product key is missing from the registry or the run is in record mode.
                if (((this.ProdEnv.IsInstallLevelActive && !RegistryEx.KeyExists(this.ProductRegKey)) || 
                    (this.ProdEnv.IsInstallLevelActive && Installer.CommandLine.RecordMode)))
                {
                    result.AddRange(ProductFeature.SetMassRequest(SelectionAction.AddLocal, GetFeaturesToAdd()));
                }
                else if (Installer.CommandLine.UnattendedMode && InstallState.NotPresent == base.GetInstallState())
                {
                    result.AddRange(ProductFeature.SetMassRequest(SelectionAction.AddLocal, GetFeaturesToAdd()));
                }
                else
                {
                    // Without any selection, existing requests are kept and only the feature
                    // relations are re-evaluated.
                    ProductFeature.UpdateFeatureRelations(this, null);
                }
            }
            else
            {
                // Names are matched ignoring case. REMOVE is applied first, then REINSTALL, then
                // ADDLOCAL, so a feature named in several lists ends up with the last one; for
                // example, a feature in both REMOVE and ADDLOCAL is added.
                Dictionary<String, SelectionAction> specifiedFeatures = new Dictionary<string, SelectionAction>(StringComparer.OrdinalIgnoreCase);
                ApplyFeatureStateProperty(specifiedFeatures, remove, SelectionAction.Remove);
                ApplyFeatureStateProperty(specifiedFeatures, reinstall, SelectionAction.Reinstall);
                ApplyFeatureStateProperty(specifiedFeatures, addLocal, SelectionAction.AddLocal);

                List<ProductFeature> addLocalList = new List<ProductFeature>();
                List<ProductFeature> reinstallList = new List<ProductFeature>();
                List<ProductFeature> removeList = new List<ProductFeature>();

                foreach (ProductFeature f in this.Features)
                {
                    SelectionAction action = SelectionAction.Null;
                    // Features named explicitly are removed from the dictionary as they are
                    // matched, so whatever remains afterwards names unknown features; an explicit
                    // name takes priority over ALL.
                    if (specifiedFeatures.ContainsKey(f.Name))
                    {
                        unprocessedFeatures.Add(f.Name);
                        action = specifiedFeatures[f.Name];
                        specifiedFeatures.Remove(f.Name);
                    }
                    else if (specifiedFeatures.ContainsKey("ALL"))
                    {
                        SelectionAction globalAction = specifiedFeatures["ALL"];
                        // ALL applies to every feature, except that ALL with Reinstall touches
                        // only features that have an installed version or are TbR features
                        // registered or beyond.
                        if (globalAction != SelectionAction.Reinstall ||
                            (globalAction == SelectionAction.Reinstall && f.VersionInstalled != null) ||
                            (globalAction == SelectionAction.Reinstall && f.IsTbRFeature && f.InstallState >= InstallState.Registered))
                        {
                            unprocessedFeatures.Add(f.Name);
                            action = globalAction;
                        }
                    }

                    switch (action)
                    {
                        case SelectionAction.AddLocal:
                            addLocalList.Add(f);
                            break;
                        case SelectionAction.Reinstall:
                            reinstallList.Add(f);
                            break;
                        case SelectionAction.Remove:
                            removeList.Add(f);
                            break;
                        default:
                            break;
                    }
                }

                // Requests are issued as whole groups in a fixed order: removals, then reinstalls,
                // then additions.
                if (removeList.Count > 0)
                {
                    result.AddRange(ProductFeature.SetMassRequest(SelectionAction.Remove, removeList));
                }

                if (reinstallList.Count > 0)
                {
                    result.AddRange(ProductFeature.SetMassRequest(SelectionAction.Reinstall, reinstallList));
                }

                if (addLocalList.Count > 0)
                {
                    result.AddRange(ProductFeature.SetMassRequest(SelectionAction.AddLocal, addLocalList));
                }

                // ALL is dropped before the leftover report, so only unmatched feature names are
                // logged.
                if (specifiedFeatures.ContainsKey("ALL"))
                {
                    specifiedFeatures.Remove("ALL");
                }

                foreach (string s in specifiedFeatures.Keys)
                {
                    RaiseLogMessage(Core.LogMessageSeverity.Information, "Commandline contains reference to the feature not present in this product: " + s);
                }
            }

            // Applies only when the product's state lies strictly between Absent and Source, i.e.
            // when some part of the product is already installed.
            if ((this.InstallState > InstallState.Absent) && (this.InstallState < InstallState.Source))
            {
                RaiseLogMessage(Core.LogMessageSeverity.Information_OptionalInformation, string.Format("Product '{0}' is already installed. Trying to find not complete features...", this.Name));

                foreach (ProductFeature f in this.Features)
                {
                    if (f.IsFolderFeature)
                        continue;

                    // A feature not named on the command line, with an installed version no newer
                    // than the available one, below Registered and without a request, is queued
                    // for AddLocal to complete it.
                    if (!unprocessedFeatures.Contains(f.Name) && (f.VersionInstalled != null) && (f.VersionInstalled <= f.VersionAvailable) && !(f.InstallState >= InstallState.Registered) && (f.Request == SelectionAction.Null))
                    {
                        f.SetRequest(SelectionAction.AddLocal);
                        RaiseLogMessage(Core.LogMessageSeverity.Error, string.Format("Feature '{0}' was chosen for install but is not complete (version is smaller or not all parts are installed). Trying to reinstall this feature", f.Name));
                    }
                }
            }

            RestoreContext();

            return result;
        }

        private List<ProductFeature> GetFeaturesToAdd()
        {
            // Folder features are never returned. Absent features are returned only if the install
            // level allows them, while Optional and NotPresent features are always returned.
            List<ProductFeature> list = new List<ProductFeature>();
            foreach (ProductFeature feature in this.Features)
            {
                if (!feature.IsFolderFeature)
                {
                    if (feature.InstallState == InstallState.Absent)
                    {
                        if (this.InstallLevelAllowsAddLocalRecursive(feature, this.m_InstallLevel))
                            list.Add(feature);
                        continue;
                    }
                    else if (feature.InstallState == InstallState.Optional)
                    {
                        list.Add(feature);
                        continue;
                    }
                    else if (feature.InstallState == InstallState.NotPresent)
                    {
                        list.Add(feature);
                        continue;
                    }
                }
            }
            return list;
        }

        private void ApplyFeatureStateProperty(Dictionary<string, SelectionAction> propertiesList, string propertyString, SelectionAction actionOfThePropertyString)
        {
            SetContext("ApplyFeatureStateProperty()");

            if (!String.IsNullOrEmpty(propertyString))
            {
                // Entries are used exactly as split at commas, without trimming; a repeated name
                // overwrites its earlier action.
                String[] splittedPropertyString = propertyString.Split(new char[] { ',' });
                foreach (String s in splittedPropertyString)
                {
                    if (propertiesList.ContainsKey(s))
                    {
                        propertiesList[s] = actionOfThePropertyString;
                    }
                    else
                    {
                        propertiesList.Add(s, actionOfThePropertyString);
                    }
                }
            }

            RestoreContext();
        }

        private bool InstallLevelAllowsAddLocalRecursive(ProductFeature f, int installLevel)
        {
            // A feature passes when its Level is at most the install level and its parent is
            // missing, not Absent, or itself passes. Example: at install level 200, a feature of
            // level 150 under an Absent parent of level 300 fails because the parent's level
            // exceeds 200.
            return f.Level <= installLevel && (f.ParentFeature == null || (f.ParentFeature.InstallState != InstallState.Absent || InstallLevelAllowsAddLocalRecursive(f.ParentFeature, installLevel)));
        }

        public NamedElements<ProductFeature> Features
        {
            get
            {
                return m_Features;
            }
        }

        /// <summary>
        /// Queries and refreshes the current installation state of the Feature
        /// in the running system.
        /// </summary>
        public override void RefreshInstallState()
        {
            // The steps must run in this order. Versions are read first, then features are
            // refreshed, then m_AtLeastOneFeatureIsInstalled is set, because GetInstallState and
            // RecalculateFeatureState depend on it. Finally component requests are refreshed from
            // the new feature requests.
            SetContext("RefreshInstallState()");

            RaiseLogMessage(LogMessageSeverity.Information_HighPriority, "START refreshing install state of the Product: " + this.ProductName);
            this.VersionAvailable = this.ProductVersion;
            this.VersionInstalled = null;

            CVersion releaseNow = this.Release;

            CVersion releaseInstalled = null;

            // Do product registration check only if not in RECORD Mode
            if (!Installer.CommandLine.RecordMode)
            {
                // The installed version and release come from the ProductVersion and Release
                // values under ProductRegKey; invalid strings leave them null.
                if (RegistryEx.KeyExists(ProductRegKey))
                {
                    RaiseLogMessage("Product registration found: " + ProductRegKey);

                    string verStr = RegistryEx.GetValue<string>(General.CombinePath(ProductRegKey, WellKnownProductProperty.ProductVersion.FriendlyName), null);

                    if (CVersion.IsValidVersionString(verStr))
                    {
                        this.VersionInstalled = new CVersion(verStr);
                        RaiseLogMessage("Installed version: " + VersionInstalled.ToString());
                    }
                    else
                        RaiseLogMessage("Installed version could not be recognized: " + verStr);

                    verStr = RegistryEx.GetValue<string>(General.CombinePath(ProductRegKey, WellKnownProductProperty.Release.FriendlyName), null);
                    if (CVersion.IsValidVersionString(verStr))
                    {
                        releaseInstalled = new CVersion(verStr);
                        RaiseLogMessage("Release: " + Release.ToString());
                    }
                    else
                        RaiseLogMessage("Release string could not be recognized: " + verStr );
                }
                else
                {
                    RaiseLogMessage("Product registration not found.");
                }
            }
            else
            {
                RaiseLogMessage("Product registration check skipped due RECORD mode");
            }

            // When the product versions are equal but the releases differ, both version properties
            // are switched to the release values, so a release-only change appears as a version
            // difference.
            if (this.VersionAvailable == this.VersionInstalled && releaseInstalled != releaseNow )
            {
                this.VersionAvailable = releaseNow; // release and release differs->use this for reinstall
                this.VersionInstalled = releaseInstalled;
            }


            // Refresh the features.
            if (this.Features != null)
            {
                // All features are refreshed before any of them is logged or inspected, so later
                // checks see consistent states.
                foreach (ProductFeature f in this.Features)
                {
                    f.RefreshInstallState();
                }

                foreach (ProductFeature f in this.Features)
                {
                    if (f.IsVisible)
                    {
                        if (f.InstallState >= InstallState.Registered)
                        {
                            RaiseLogMessage("Feature is visible, installed and feature's condition is satisfied: " + f.Name);
                        }
                        else
                        {
                            RaiseLogMessage("Feature is not installed: " + f.Name);
                        }
                    }
                    else
                    {
                        RaiseLogMessage("Feature is invisible: " + f.Name);
                    }
                }
            }

            // Uses registered feature versions rather than requests, so this reflects what is on
            // the system before any new selection.
            m_AtLeastOneFeatureIsInstalled = IsProductInstalled(true);
            RaiseLogMessage("Install state of the product: " + this.InstallState.ToString());
            RaiseLogMessage(Core.LogMessageSeverity.Information_HighPriority, "END refreshing install state of the Product: " + this.ProductName);

            bool recalcAgain = false;
            // A refused change with reason StateCondition means feature states depend on component
            // states; one more recalculation and component refresh then run, and their reasons are
            // not inspected again.
            IEnumerable<ReasonDetails> recalcResult = RecalculateFeatureState();
            foreach (ReasonDetails reasonDetail in recalcResult)
            {
                if (reasonDetail.Reason == StateChangeForbiddenReason.StateCondition)
                {
                    RaiseLogMessage(LogMessageSeverity.Error, "Detected feature state dependency. Feature state depends of component state. Second recalculation attemt will be made");
                    recalcAgain = true;
                }
            }

            // update all component's MsiRequestState
            foreach (ProductComponent pc in Components)
            {
                // Each component derives its MSI request state from the feature requests just set.
                pc.RefreshRequest();
            }

            // if at least one feature reported a state change because of a StateCondition, all features should be refreshed. Because of changed
            // InstallStates, this should be done at least once more 
            if (recalcAgain)
            {
                RaiseLogMessage(LogMessageSeverity.Error, "Recalculate Feature states because of StateCondition.");
                RecalculateFeatureState();

                // update all component's MsiRequestState
                foreach (ProductComponent pc in Components)
                {
                    pc.RefreshRequest();
                }
            }
            RestoreContext();
        }

        protected override InstallState GetInstallState()
        {
            // set the InstallState of the product only if a features are installed. Else the product must be in absent state in all cases.
            if (this.m_AtLeastOneFeatureIsInstalled)
            {
                // Only reached when a visible, non-optional, registered feature has an installed
                // plus package; otherwise the product is always Absent.
                InstallState result = base.GetInstallState();
                // A Source state whose installed and available MSI versions match is reported as
                // Registered instead.
                if (result == InstallState.Source && VersionInstalled.MSIVersion == VersionAvailable.MSIVersion)
                {
                    result = InstallState.Registered;
                }
                
                return result;
            }
            else
            {
                return InstallState.Absent;
            }
        }

        public bool EvaluateCondition(string condition)
        {
            // Placeholders that are missing from this product and contain __FA_ or __FS_, ignoring
            // case, are looked up in the other products of the environment. For the first product
            // that has one, a StateProperty is created with this product's property collection.
            // The object is not kept here, so any effect comes from its constructor. The condition
            // is then evaluated against this product's properties.
            List<string> alienPropertyNames = new List<string>();
            List<string> knownProperties = Property.FindPlaceholders(condition);

            foreach (string s in knownProperties)
            {
                if (!this.Properties.Contains(s))
                {
                    if ((s.ToUpperInvariant().Contains("__FA_") || s.ToUpperInvariant().Contains("__FS_")))
                    {
                        alienPropertyNames.Add(s);
                    }
                }
            }

            // Try to parse of Cross-Product-FeatureInstallState properties and fabricate them on the same way like bundle properties.
            foreach (String prop in alienPropertyNames)
            {
                foreach (Product prod in m_ProdEnv.Products)
                {
                    if (prod.Properties.Contains(prop))
                    {
                        new StateProperty(prop, prod, this.Properties);
                        break;
                    }
                }

            }

            return ConditionEvaluator.Evaluate(condition, this.Properties);
        }

        /// <summary>
        /// Checks, if at least one visible, non-optional feature of the product
        /// contains a plus package of the own EditionMain, that is installed on the system.
        /// </summary>
        /// <param name="checkRegistration">True to consider only registered features,
        /// false to consider the features intended to be installed.</param>
        /// <returns>True, if the product is at least partly installed.</returns>
        public bool IsProductInstalled( bool checkRegistration)
        {
            bool result = false;
            SetContext("IsProductInstalled()");

            RaiseLogMessage(LogMessageSeverity.Information_HighPriority, "START product check: " +  this.Name);

            foreach (ProductFeature f in Features)
            {
                // Ignore invisible features
                if (f.IsVisible == false)
                {
                    RaiseLogMessage(Core.LogMessageSeverity.Information_OptionalInformation, "Feature's state will be ignored because feature is not visible: " + f.Name);
                    continue;
                }

                // Ignore optional features
                AttributesManager<InstallableItemAttribute> featureAttr = new AttributesManager<InstallableItemAttribute>(f.Attributes);
                if (featureAttr.IsSet(InstallableItemAttribute.Optional))
                {
                    RaiseLogMessage(Core.LogMessageSeverity.Information_OptionalInformation, "Feature's state will be ignored because feature is optional: " + f.Name);
                    continue;
                }
                // Ignore features that was selected for removal
                if (f.Action == SelectionAction.Remove)
                {
                    RaiseLogMessage(Core.LogMessageSeverity.Information_OptionalInformation, "Feature's state will be ignored because feature was selected for uninstallation: " + f.Name);
                    continue;
                }

                // With checkRegistration a feature counts only if its version can be read from the
                // registry; without it, only features that ActionLogic says are meant to be
                // installed count.
                if (checkRegistration == true)
                {
                    CVersion featureVersion = f.ReadVersionFromRegistry();
                    if (featureVersion == null)
                    {
                        RaiseLogMessage(Core.LogMessageSeverity.Information_OptionalInformation, "Feature's state will be ignored because feature is not registered: " + f.Name);
                        continue;
                    }
                }
                else
                {
                    if (!ActionLogic.IntendsToBeInstalled(f))
                    {
                        RaiseLogMessage(Core.LogMessageSeverity.Information_OptionalInformation, "Feature's state will be ignored because feature was not selected for installation: " + f.Name);
                        continue;
                    }
                }

                foreach (InstallableItemRelation part in f.Parts)
                {
                    // Each part is followed two levels down to its first part to reach the setup
                    // unit; only bundle units of plus class with this product's EditionMain key
                    // are tested.
                    SetupUnitFromBundle bundleUnit = part.Item.FirstPart.FirstPart as SetupUnitFromBundle;
                    if (bundleUnit != null && (bundleUnit.SetupClass & SetupClass.Plus) == SetupClass.Plus)
                    {
                        MsiSetupPlus msiPlus = bundleUnit.MsiSetup as MsiSetupPlus;
                        if (msiPlus != null && String.Compare(msiPlus.EditionKey, m_EditionMain, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            MsiGuid upgradeCode = bundleUnit.MsiSetup.UpgradeCode;
                            // The plus package counts as installed when the MSI reports any
                            // product related to its upgrade code.
                            List<string> relatedProducts = MsiH.GetRelatedProducts(upgradeCode.Standard);
                            if (relatedProducts != null && relatedProducts.Count > 0)
                            {
                                RaiseLogMessage(string.Format("Plus part found: {0}; UpgradeCode: {1}; RelatedProducts: {2}", bundleUnit.Name, upgradeCode, string.Join(",", relatedProducts.ToArray())));
                                result = true;
                                break;
                            }
                            RaiseLogMessage(string.Format("Plus part found: {0}; UpgradeCode: {1}; NOT INSTALLED!", bundleUnit.Name, upgradeCode));
                        }
                    }
                }

                // The first feature with an installed plus package ends the scan, so the result is
                // true as soon as one such feature exists.
                if (true == result)
                {
                    RaiseLogMessage(LogMessageSeverity.Information, "Visible, registered feature, containing plus packages is at least partly installed: " + f.Name);
                    break;
                }

                RaiseLogMessage(Core.LogMessageSeverity.Information_OptionalInformation, "Visible, registered feature, either doesn't contain plus packages or none of them is currently installed: " + f.Name);
            }

            RaiseLogMessage(Core.LogMessageSeverity.Information_HighPriority, "END product check: " + this.Name + "IsProductInstalled: " + result.ToString());

            RestoreContext();

            return result;
        }
        
        public void RemoveProductRegistration()
        {
            // Removes the client value from ProductMain, the client values under each plus
            // package's edition key, then the bundle entries and finally the product key. Errors
            // are caught only in the ProductMain step.
            SetContext("RemoveProductRegistration()");
            // Delete client entry if available or in cross-registration case
            // Remove client entry in ProductMain and in all EditionMains from which the plus parts have been installed
            if (this.Properties.Contains(WellKnownProductProperty.ProductMain.FriendlyName))
            {
                string productMain = this.Properties[WellKnownProductProperty.ProductMain.FriendlyName].Value;
                String cClientsKey = EditionKeyRegKey + @"\Products\" + productMain + @"\Clients";
                try
                {
                    // After the value is removed, an empty Clients key is deleted as well; any
                    // failure here is logged and the remaining cleanup continues.
                    RegistryEx.GetKey(cClientsKey).DeleteValue(this.ProductCode);
                    RaiseLogMessage(LogMessageSeverity.Error, "Client entry deleted: " + cClientsKey + @"\" + ProductCode);
                    List<string> cli = RegistryEx.GetValueNames(cClientsKey);
                    if (cli == null || cli.Count == 0)
                    {
                        RegistryEx.DeleteKey(cClientsKey);
                        RaiseLogMessage(Core.LogMessageSeverity.Error, "Client KEY deleted because it is now empty: " + cClientsKey);
                    }
                }
                catch (Exception e)
                {
                    RaiseLogMessage(Core.LogMessageSeverity.Error, "Could not delete client value from ProductMain " + cClientsKey + "; Details: " + e.Message);
                }
            }

            // Check all SetupUnits, that are related to the product, if they are contained by EditionMains and plus packages. Delete Cross-Clients if necessary.
            foreach (SetupUnit item in this.SetupUnits)
            {
                // Every setup unit in the full SetupUnits list is checked, not only this
                // product's, and each plus package's Clients key loses this product's value.
                if ((item != null) && (item.MsiSetup != null))
                {
                    MsiSetupPlus msiPlus = item.MsiSetup as MsiSetupPlus;
                    if (msiPlus != null)
                    {
                        string clientsKey = General.CombinePath(msiPlus.GetEditionKey(), msiPlus.RegKeyShortName + @"\Clients");
                        if (RegistryEx.ValueExists(clientsKey + "\\" + ProductCode))
                        {
                            RegistryEx.DeleteValue(clientsKey + "\\" + ProductCode);
                        }
                        // The Clients key is deleted only when the package reports no clients
                        // left.
                        string clientsList = msiPlus.GetClientsListString();
                        if (String.IsNullOrEmpty(clientsList))
                            // in case of no default or other client blocks, delete client keys from ProductMain and all depending EditionMains (if needed)
                            if (RegistryEx.KeyExists(clientsKey))
                            {
                                RegistryEx.DeleteKey(clientsKey);
                            }
                    }
                }
            }

            //
            // find ProductBundle entries, that refer to own ProductCode
            // SD:          {HKLM}\[Registry_Root]\[EditionRegKey1]\[EditionRegKey2]\Global\Bundles
            // 
            // --> Find all Bundle keys in Siemens.Automation.Installer.Global\Installed_Products\
            // -->  Look for Products folder in the bundle
            // --> It the own ProductCode equals the Product SubKey, check if EditionMain is the same, else this could be a cross-sub-registration
            // --> If the EditionMains equals, delete the Product subfolder
            // --> If only on Product folder is in the Produts folder, we must delete the Product subfolder and also the ProductBundle Folder itself

            RaiseLogMessage(Core.LogMessageSeverity.Information_HighPriority, "START cleaning up product related bundle entries");
            // Each bundle key below BundlesRegKey is scanned for a Products\<ProductCode> subkey.
            string bundlesParentKey = BundlesRegKey;

            RaiseLogMessage(LogMessageSeverity.Information_OptionalInformation, "Looking for product related bundles in registry: " + bundlesParentKey);
            if (RegistryEx.KeyExists(bundlesParentKey))
            {
                List<string> bundles = RegistryEx.GetSubKeyNames(bundlesParentKey);
                foreach (string bundle in bundles)
                {
                    string regKey = General.CombinePath(bundlesParentKey, bundle);
                    string productsRegKey = General.CombinePath(regKey, "Products");
                    RaiseLogMessage(LogMessageSeverity.Information_OptionalInformation, "Checking bundle: " + productsRegKey);
                    List<string> productsNames = RegistryEx.GetSubKeyNames(productsRegKey);
                    // Key names are compared ignoring case, so a lower-case key still matches the
                    // product code.
                    if (productsNames.Exists(p => string.Equals(p, ProductCode, StringComparison.OrdinalIgnoreCase))) // Mono keeps registry key names in lower case
                    {
                        productsRegKey = General.CombinePath(productsRegKey, this.ProductCode);
                        string editionMain = RegistryEx.GetValue<string>(General.CombinePath(productsRegKey, "EditionMain"), null);
                        // Only an entry whose stored EditionMain equals this product's, ignoring
                        // case, is deleted; entries of another EditionMain are left in place.
                        if (String.Compare(editionMain, this.EditionMain, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            RaiseLogMessage(LogMessageSeverity.Information_OptionalInformation, "Product entry found and will be deleted: " + this.ProductCode + " - " + editionMain);

                            // Found a product related bundle, which was installed with this same ProductCode, but related to the same EditionMain.

                            RegistryEx.DeleteKey(productsRegKey);
                            RaiseLogMessage(LogMessageSeverity.Information_OptionalInformation, "Done.");
                            // The count comes from the list read before the deletion, so a count
                            // of 1 means this product was the bundle's only entry, and the whole
                            // bundle key is then removed.
                            if (productsNames.Count == 1)
                            {
                                RaiseLogMessage(LogMessageSeverity.Information_OptionalInformation, "It was the last product entry for the bundle. Bundle entry will be deleted too: " + regKey);
                                RegistryEx.DeleteKey(regKey);
                                RaiseLogMessage(LogMessageSeverity.Information_OptionalInformation, "Done.");
                            }
                        }
                        else
                        {
                            RaiseLogMessage(LogMessageSeverity.Information_OptionalInformation, "Same named product entry found but is from the other EditionMain: " + this.ProductCode + " - " + editionMain);
                        }
                    }
                }
            }
            else
            {
                RaiseLogMessage(LogMessageSeverity.Information_OptionalInformation, "No bundle entries found.");
            }

            RaiseLogMessage(Core.LogMessageSeverity.Information_HighPriority, "END cleaning up product related bundle entries");

            // Delete product key
            RaiseLogMessage(Core.LogMessageSeverity.Error, "Removing product registration for product: " + this.Name);
            // The second argument is passed as true, unlike the other DeleteKey calls in this
            // file.
            RegistryEx.DeleteKey(ProductRegKey, true);

            RestoreContext();
        }

        public string BundlesRegKey
        {
            get
            {
                // Moves one level up from the edition key. Example: "<root>\Software\A\B\" is
                // trimmed to "<root>\Software\A\B", cut to "<root>\Software\A" and becomes
                // "<root>\Software\A\Global\Bundles".
                string result = EditionKeyRegKey;
                result = result.TrimEnd('\\');
                result = Path.GetDirectoryName(result);
                result += @"\Global\Bundles";
                return result;
            }
        }

        private static void WriteRegValue(string regKey, bool bModeX64, string valueName, string value)
        {

            // Switches the shared RegistryEx.Is64Mode to the requested view for one write and
            // restores the previous mode afterwards.
            bool bSaveModeX64 = RegistryEx.Is64Mode;
            if (RegistryEx.Is64Mode != bModeX64)
                RegistryEx.Is64Mode = bModeX64;

            string arch = (RegistryEx.Is64Mode ? "x64" : "x86");

            MessageSender.RaiseLogMessage("Product", LogMessageSeverity.Information_OptionalInformation, valueName + "=" + value, "Value written (" + arch + ")", "WriteRegValue()");
            RegistryEx.WriteValue(regKey, valueName, value);

            if (bSaveModeX64 != RegistryEx.Is64Mode)
                RegistryEx.Is64Mode = bSaveModeX64;
        }

        private static void WriteRegValue(string regKey, string valueName, string value)
        {
            // Writes in whatever registry view RegistryEx.Is64Mode currently selects; callers set
            // the mode beforehand.
            string arch = (RegistryEx.Is64Mode ? "x64" : "x86");

            MessageSender.RaiseLogMessage("Product", LogMessageSeverity.Information_OptionalInformation, valueName + "=" + value, "Value written (" + arch + ")", "WriteRegValue()");
            RegistryEx.WriteValue(regKey, valueName, value);
        }

        private static bool AnalyzeProductUpdateSubKey(string productRegKey, string productUpdateSubKey)
        {
            bool bRet = false;

            // Copies Release, DisplayName, DisplayVersion and TechnVersion from an update subkey
            // into the product key when the update's release is not older. It returns true when it
            // writes.
            MessageSender ms = new MessageSender("Product");
            ms.SetContext("AnalyzeProductUpdateSubKey()");
            if (RegistryEx.KeyExists(productUpdateSubKey))
            {
                ms.RaiseLogMessage("Product update key exists. Checking Versions...");
                string existingRelease = RegistryEx.GetValue<string>(General.CombinePath(productRegKey, "Release"), null);
                // Missing or invalid release strings count as CVersion.Zero, so an update with an
                // unreadable release is applied only if the existing release is unreadable too.
                CVersion existingReleaseVersion = CVersion.Zero;
                CVersion updateReleaseVersion = CVersion.Zero;
                if (CVersion.IsValidVersionString(existingRelease))
                {
                    existingReleaseVersion = new CVersion(existingRelease);
                }
                ms.RaiseLogMessage(string.Format("Existing release: {0} ({1})", existingReleaseVersion.Complete, existingRelease));
                string updatedRelease = RegistryEx.GetValue<string>(General.CombinePath(productUpdateSubKey, "Release"), null);
                if (CVersion.IsValidVersionString(updatedRelease))
                {
                    updateReleaseVersion = new CVersion(updatedRelease);
                }
                ms.RaiseLogMessage(string.Format("Updated release: {0} ({1})", updateReleaseVersion.Complete, updatedRelease));
                // Equal releases also apply; for example, existing 2.0 and update 2.0 rewrite the
                // display values.
                if (updateReleaseVersion >= existingReleaseVersion)
                {
                    ms.RaiseLogMessage("Updated release is bigger or equal than existing. Updating information...");
                    // Obtain values from ProductUpdate regkey and update own product key
                    WriteRegValue(productRegKey, "Release", updatedRelease);

                    updatedRelease = RegistryEx.GetValue<string>(General.CombinePath(productUpdateSubKey, "DisplayName"), null);
                    WriteRegValue(productRegKey, "DisplayName", updatedRelease);

                    updatedRelease = RegistryEx.GetValue<string>(General.CombinePath(productUpdateSubKey, "DisplayVersion"), null);
                    WriteRegValue(productRegKey, "DisplayVersion", updatedRelease);

                    updatedRelease = RegistryEx.GetValue<string>(General.CombinePath(productUpdateSubKey, "TechnVersion"), null);
                    WriteRegValue(productRegKey, "TechnVersion", updatedRelease);

                    bRet = true;
                }
                else
                {
                    ms.RaiseLogMessage("Updated release is smaller than existing one. Product information won't be updated.");
                }
            }
            ms.RestoreContext();
            return bRet;
        }

        private static bool AnalyzeProductUpdateTable(string editionKeyRegKey, Siemens.Automation.Setup.Lanlenor.Engine.Param.ProductDs prodDs, Product prod)
        {
            // For each ProductUpdate row whose condition holds, updates the registry entry of the
            // product that the row's ProductCode names. When prod is given, it also requires every
            // applicable update component to be added or reinstalled, and it writes an
            // Updates\<ProductUpdateKey> record. It returns true if any product key was rewritten.
            bool bRet = false;

            MessageSender ms = new MessageSender("Product");
            ms.SetContext("AnalyzeProductUpdateTable()");

            if (prodDs != null && prodDs.ProductUpdate != null && prodDs.ProductUpdate.Rows.Count > 0)
            {
                // Conditions and placeholders are resolved against a ProductInfo built from the
                // data set, not against a running product's properties.
                ProductInfo productProperties = new ProductInfo();
                productProperties.Initialize(prodDs, prod != null);

                foreach (ProductDs.ProductUpdateRow row in prodDs.ProductUpdate)
                {
                    ms.RaiseLogMessage("Analyzing Update: " + row.ProductUpdateKey);

                    // Check condition
                    if (!String.IsNullOrEmpty(row.Condition) && !ConditionEvaluator.Evaluate(row.Condition, productProperties.Properties))
                    {
                        ms.RaiseLogMessage(LogMessageSeverity.Error, "ProductUpdate's condition is not fulfilled - ProductUpdate will be ignored: " + row.Condition);
                        continue;
                    }

                    ms.RaiseLogMessage("Condition is fulfilled: " + row.Condition);

                    // If we call this method from inside the running product, we must check the component install state
                    if (prod != null)
                    {
                        ms.RaiseLogMessage("Check, if all components of this ProductUpdate have been updated");
                        // Check if all components are updated
                        ProductDs.ProductUpdateComponentRow[] rows = row.GetProductUpdateComponentRows();
                        int countComponents = 0;
                        int countComponentsUpdated = 0;

                        if (rows != null && rows.Length > 0)
                        {
                            // Check for updated components
                            foreach (Siemens.Automation.Setup.Lanlenor.Engine.Param.ProductDs.ProductUpdateComponentRow updateComponentRow in rows)
                            {
                                // Components with an empty or satisfied condition are counted. A
                                // component counts as updated only if the product has it and its
                                // Action is AddLocal or Reinstall.
                                if (String.IsNullOrEmpty(updateComponentRow.Condition) || ConditionEvaluator.Evaluate(updateComponentRow.Condition, productProperties.Properties))
                                {
                                    string componentIdentifier = updateComponentRow.Component_;
                                    ms.RaiseLogMessage("Component is related to Update: " + componentIdentifier);

                                    countComponents++;
                                    if (prod.Components.Contains(updateComponentRow.Component_))
                                    {
                                        if (prod.Components[updateComponentRow.Component_].Action == SelectionAction.AddLocal || prod.Components[updateComponentRow.Component_].Action == SelectionAction.Reinstall)
                                        {
                                            countComponentsUpdated++;
                                            ms.RaiseLogMessage("Component has been updated");
                                            continue;
                                        }
                                    }

                                    ms.RaiseLogMessage("Component has NOT been updated");
                                }
                                else
                                {
                                    ms.RaiseLogMessage("ProductUpdateComponent will be ignored due to condition:");
                                }
                            }
                        }

                        // Example: three applicable components of which two are updated give 3 >
                        // 2, so the row is skipped; zero applicable components also skip the row.
                        if (countComponents == 0)
                        {
                            ms.RaiseLogMessage(LogMessageSeverity.Error, "There are no components assigned to the update. Update won't be applied");
                            continue;
                        }

                        if (countComponents > countComponentsUpdated)
                        {
                            ms.RaiseLogMessage(LogMessageSeverity.Error, "Not all related compontents of this update has been actually updated.");
                            continue;
                        }
                        else
                        {
                            ms.RaiseLogMessage(LogMessageSeverity.Error, "All related components have been updated. Update can be applied.");
                        }
                    }

                    // Analyze updates
                    ms.RaiseLogMessage("Analyzing ProductCode: " + row.ProductCode);
                    // The target may be a different product than prod, addressed by the row's
                    // ProductCode under the same edition key; a missing key means that product is
                    // treated as not installed.
                    string regPath = General.CombinePath(editionKeyRegKey, @"Products\" + row.ProductCode);
                    ms.RaiseLogMessage("Registry path of the foreign product: " + regPath);
                    if (RegistryEx.KeyExists(regPath))
                    {
                        ms.RaiseLogMessage("Product exists. Checking Versions...");
                        string existingRelease = RegistryEx.GetValue<string>(General.CombinePath(regPath, "Release"), null);
                        CVersion existingReleaseVersion = CVersion.Zero;
                        CVersion updateReleaseVersion = CVersion.Zero;
                        if (CVersion.IsValidVersionString(existingRelease))
                        {
                            existingReleaseVersion = new CVersion(existingRelease);
                        }
                        ms.RaiseLogMessage(string.Format("Existing release: {0} ({1})", existingReleaseVersion.Complete, existingRelease));
                        string updatedRelease = productProperties.Properties.ResolvePlaceholders(row.NewRelease);
                        if (CVersion.IsValidVersionString(updatedRelease))
                        {
                            updateReleaseVersion = new CVersion(updatedRelease);
                        }
                        ms.RaiseLogMessage(string.Format("Updated release: {0} ({1})", updateReleaseVersion.Complete, updatedRelease));
                        // The new release must be at least the installed release before the
                        // product's display values are overwritten.
                        if (updateReleaseVersion >= existingReleaseVersion)
                        {
                            ms.RaiseLogMessage("Updated release is bigger or equal than existing. Updating information...");
                            // Obtain values from ProductUpdate regkey and update own product key
                            updatedRelease = productProperties.Properties.ResolvePlaceholders(row.NewRelease);
                            WriteRegValue(regPath, "Release", updatedRelease);

                            updatedRelease = productProperties.Properties.ResolvePlaceholders(row.NewDisplayName);
                            WriteRegValue(regPath, "DisplayName", updatedRelease);

                            updatedRelease = productProperties.Properties.ResolvePlaceholders(row.NewDisplayVersion);
                            WriteRegValue(regPath, "DisplayVersion", updatedRelease);

                            updatedRelease = productProperties.Properties.ResolvePlaceholders(row.NewTechnVersion);
                            WriteRegValue(regPath, "TechnVersion", updatedRelease);

                            bRet = true;
                        }
                        else
                        {
                            ms.RaiseLogMessage("Updated release is smaller than existing one. Product information won't be updated. Only the update registration will be created");
                        }

                        // The update record is written whether or not the release was newer, but
                        // only from a running product. CheckForUpdates calls this with prod null,
                        // so no records are created then.
                        if (prod != null)
                        {
                            regPath = General.CombinePath(regPath, "Updates");
                            regPath = General.CombinePath(regPath, row.ProductUpdateKey);
                            ms.RaiseLogMessage("Creating update registration under: " + regPath);

                            updatedRelease = productProperties.Properties.ResolvePlaceholders(row.NewRelease);
                            WriteRegValue(regPath, "Release", updatedRelease);

                            updatedRelease = productProperties.Properties.ResolvePlaceholders(row.NewDisplayName);
                            WriteRegValue(regPath, "DisplayName", updatedRelease);

                            updatedRelease = productProperties.Properties.ResolvePlaceholders(row.NewDisplayVersion);
                            WriteRegValue(regPath, "DisplayVersion", updatedRelease);

                            updatedRelease = productProperties.Properties.ResolvePlaceholders(row.NewTechnVersion);
                            WriteRegValue(regPath, "TechnVersion", updatedRelease);

                            // The full data set is stored in the update record under the prefix
                            // without its underscore, which is where CheckForUpdates later looks
                            // for it.
                            byte[] compData = prodDs.GetXml().CompressData();
                            RegistryEx.WriteValue(regPath, ProductConfigurationRegPrefix.TrimEnd('_'), compData);
                        }

                    }
                    else
                    {
                        ms.RaiseLogMessage("Product's reg key doesn't exists. Assuming not installed product");
                    }
                }
            }
            else
            {
                ms.RaiseLogMessage("There are no entries in the ProductUpdate Table");
            }
            ms.RestoreContext();
            return bRet;
        }

        public void UpdateHotfixRegistration()
        {
            SetContext("UpdateHotfixRegistration()");

            RaiseLogMessage(Core.LogMessageSeverity.Information_HighPriority, "START to create ProductUpdate entries");
            // The result is not used; this only writes registry entries for the product's own
            // ProductUpdate rows.
            AnalyzeProductUpdateTable(this.EditionKeyRegKey, this.ProductDataSet, this);
            RaiseLogMessage(Core.LogMessageSeverity.Information_HighPriority, "END creating ProductUpdate entries");

            RestoreContext();
        }
        
        public void UpdateProductRegistration(bool mode64)
        {
            // Writes the product key's values, then feature entries, ProductMain and plus-package
            // client entries, and the bundle entry. CheckForUpdates runs before the display values
            // are written and may replace them with newer update data.
            SetContext("UpdateProductRegistration()");

            RaiseLogMessage(Core.LogMessageSeverity.Information_HighPriority, "START Updating product registration: " + this.Name);

            string regKey = this.ProductRegKey;
             
            RaiseLogMessage(Core.LogMessageSeverity.Information_OptionalInformation, "Product's RegKey: " + regKey);

            WriteRegValue(regKey, "Company", this.GetPropertyValue(WellKnownProductProperty.Company, string.Empty));

            // The creation timestamp is written as local time in day.month.year
            // hours:minutes:seconds format.
            WriteRegValue(regKey, "CreationDate", DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss"));

            string prodName = this.GetPropertyValue(WellKnownProductProperty.ProductName, string.Empty);
            string displayVersion = this.GetPropertyValue(WellKnownProductProperty.DisplayVersion, string.Empty);
            string technVersion = this.GetPropertyValue(WellKnownProductProperty.TechnVersion, string.Empty);
            string releaseStr = this.GetPropertyValue(WellKnownProductProperty.Release, string.Empty);

            // When an installed update was applied from the Updates subkey, the product's own
            // DisplayName, DisplayVersion, TechnVersion and Release are not written over it.
            if (!CheckForUpdates(regKey, ref releaseStr, ref technVersion, ref prodName, ref displayVersion))
            {
                WriteRegValue(regKey, "DisplayName", prodName);
                WriteRegValue(regKey, "DisplayVersion", displayVersion);
                WriteRegValue(regKey, "TechnVersion", technVersion);
                WriteRegValue(regKey, "Release", releaseStr);
            }

            WriteRegValue(regKey, "ProductVersion", this.ProductVersion.ToString());

            WriteRegValue(regKey, "ProductGroup", this.GetPropertyValue(WellKnownProductProperty.ProductGroup, string.Empty));

            WriteRegValue(regKey, "Path", this.InstallDir);

            // Store product's source DS instance compessed to the registry.
            byte[] compData = ProductDataSet.GetXml().CompressData();
            // Example: ProductVersion "1.2.3" is stored under the value name
            // "DigitalCertificate_123".
            RegistryEx.WriteValue(regKey, ProductConfigurationRegPrefix + ProductVersion.ToString().Replace(".", string.Empty).Replace("_", string.Empty), compData);

            // Feature entries are rewritten after the product key exists, since
            // UpdateFeaturesRegistration does nothing without it.
            this.UpdateFeaturesRegistration(mode64);

            if (this.Properties.Contains(WellKnownProductProperty.ProductMain.FriendlyName))
            {
                // Registers this product as a client of its ProductMain with an empty value named
                // by ProductCode; RemoveProductRegistration deletes the same value.
                string productMain = this.Properties[WellKnownProductProperty.ProductMain.FriendlyName].Value;
                String cClientsKey = EditionKeyRegKey + @"\Products\" + productMain + @"\Clients";
                WriteRegValue(cClientsKey, ProductCode, string.Empty);
            }

            // Adding client entries in ProductMain and all EditionMains from which the plus parts have been installed
            foreach (ProductFeature f in Features)
            {
                // For features meant to be installed, three levels of parts are walked down to
                // setup units; each plus package with this EditionMain gets a client entry.
                if (ActionLogic.IntendsToBeInstalled(f))
                {
                    foreach (InstallableItemRelation sepPart in f.Parts)
                    {
                        foreach (InstallableItemRelation bundlePart in sepPart.Item.Parts)
                        {
                            foreach (InstallableItemRelation su in bundlePart.Item.Parts)
                            {
                                SetupUnit su2 = su.Item as SetupUnit;
                                if ((su2 != null) && (su2.MsiSetup != null))
                                {
                                    MsiSetupPlus msiPlus = su2.MsiSetup as MsiSetupPlus;
                                    if (msiPlus != null && String.Compare(msiPlus.EditionKey, EditionMain, StringComparison.OrdinalIgnoreCase) == 0)
                                    {
                                        string clientsKey = General.CombinePath(msiPlus.GetEditionKey(), msiPlus.RegKeyShortName + "\\Clients");
                                        // An existing client value is left untouched; a new one is
                                        // written in the view given by mode64.
                                        if (!RegistryEx.ValueExists(clientsKey + "\\" + ProductCode))
                                        {
                                            // The shared registry mode is switched to mode64 and
                                            // not switched back, so the writes after this loop
                                            // also use that view.
                                            if (RegistryEx.Is64Mode != mode64)
                                                RegistryEx.Is64Mode = mode64;

                                            string arch = (RegistryEx.Is64Mode ? "x64" : "x86");

                                            MessageSender.RaiseLogMessage("Product", LogMessageSeverity.Information_OptionalInformation, clientsKey + "\\" + ProductCode, "Client entry written " + arch, "UpdateProductRegistration()");
                                            RegistryEx.WriteValue(clientsKey + "\\" + ProductCode, string.Empty);
                                        }

                                        if (RegistryEx.Is64Mode != mode64)
                                            RegistryEx.Is64Mode = mode64;
                                    }

                                }
                            }
                        }
                    }
                }

                if (RegistryEx.Is64Mode != mode64)
                    RegistryEx.Is64Mode = mode64;
            }

            // Create product related bundle entry
            Siemens.Automation.Setup.Lanlenor.Engine.Environ.RuntimeConfig parameterization = Installer.Parameterization;
            // The bundle entry below BundlesRegKey is keyed by the short bundle title, and this
            // product is listed under its Products subkey.
            string prodBundleRegKey = General.CombinePath(BundlesRegKey, parameterization.BundleTitleShort);
            RaiseLogMessage(LogMessageSeverity.Information_OptionalInformation, "Creating product related bundle entry: " + prodBundleRegKey);
            WriteRegValue(prodBundleRegKey, "Title", parameterization.BundleTitle);
            WriteRegValue(prodBundleRegKey, "Release", parameterization.BundleRelease.Complete);
            WriteRegValue(prodBundleRegKey, "LastInstallPath", parameterization.LanlenorEnvironment.BundleDir);
            WriteRegValue(prodBundleRegKey, "SetupLanguages", parameterization.LanlenorIniInstance.ReadSectionValue<string>(LanlenorIni.Definition.DialogSetupLanguage.OrderSetupLanguage, string.Empty));

            prodBundleRegKey = General.CombinePath(prodBundleRegKey, @"Products");
            prodBundleRegKey = General.CombinePath(prodBundleRegKey, this.ProductCode);

            WriteRegValue(prodBundleRegKey, "EditionMain", EditionMain);
            WriteRegValue(prodBundleRegKey, "Version", ProductVersion.Complete);
            WriteRegValue(prodBundleRegKey, "Release", Release.Complete);
            WriteRegValue(prodBundleRegKey, "Name", ProductName);

            // Records which bundle installed the product last, matching the key just written.
            WriteRegValue(regKey, "LastInstallBundle", parameterization.BundleTitleShort);

            RaiseLogMessage(Core.LogMessageSeverity.Information_HighPriority, "END Updating product registration: " + this.Name);

            RestoreContext();
        }

        private bool CheckForUpdates(string regProductKey, ref string releaseStr, ref string technVersion, ref string displayName, ref string displayVersion)
        {
            // Finds the subkey under Updates with the highest valid release not below the current
            // one. Its stored data set is applied if its Release matches; otherwise the subkey's
            // own values are copied. Only releaseStr is read from the ref parameters. It returns
            // true when product values were written.
            bool bRet = false;
            SetContext("CheckForUpdates()");

            RaiseLogMessage(Core.LogMessageSeverity.Information_HighPriority, "START of CheckForUpdates analysis");

            string productUpdateKeyRegKey = General.CombinePath(regProductKey, "Updates");
            if (RegistryEx.KeyExists(productUpdateKeyRegKey))
            {
                RaiseLogMessage("Updates key exists: " + productUpdateKeyRegKey);
                CVersion productReleaseCurrent = CVersion.Zero;
                CVersion productReleaseMax = CVersion.Zero;
                string latestUpdatedReleaseSubKey = null;

                RaiseLogMessage("Current release: " + releaseStr);
                if (CVersion.IsValidVersionString(releaseStr))
                {
                    productReleaseCurrent = new CVersion(releaseStr);
                }

                // Find the update subkey with the most current release version
                List<string> updateSubKeyNames = RegistryEx.GetSubKeyNames(productUpdateKeyRegKey);
                foreach (string updateSubKey in updateSubKeyNames)
                {
                    RaiseLogMessage("Analyzing key: " + updateSubKey);
                    string localedUpdateRegKey = General.CombinePath(productUpdateKeyRegKey, updateSubKey);
                    localedUpdateRegKey = General.CombinePath(localedUpdateRegKey, "Release");
                    
                    string productReleaseCurrentStr = RegistryEx.GetValue<string>(localedUpdateRegKey, string.Empty);
                    RaiseLogMessage("UpdateReleaseString: " + productReleaseCurrentStr);

                    if (CVersion.IsValidVersionString(productReleaseCurrentStr))
                    {
                        CVersion subKeyFoundRelease = new CVersion(productReleaseCurrentStr);

                        // Example: current release 1.0 and subkeys with 1.1 and 1.3 select 1.3;
                        // with a current release of 2.0 neither qualifies and nothing is applied.
                        if (subKeyFoundRelease >= productReleaseCurrent && subKeyFoundRelease >= productReleaseMax)
                        {
                            productReleaseMax = subKeyFoundRelease;
                            latestUpdatedReleaseSubKey = General.CombinePath(productUpdateKeyRegKey, updateSubKey);
                            RaiseLogMessage("ProductUpdate will be analyzed: " + latestUpdatedReleaseSubKey);
                        }
                        else
                            RaiseLogMessage("Ignoring product update because it seem to be not the newest update");
                    }
                    else
                    {
                        RaiseLogMessage("Release string was not recognized as valid version string");
                    }
                }

                // latestUpdatedReleaseSubKey stays null unless some subkey qualified, so this also
                // blocks the case of no valid subkeys.
                if (productReleaseMax >= productReleaseCurrent && !string.IsNullOrEmpty(latestUpdatedReleaseSubKey))
                {
                    RaiseLogMessage("Applying most current update: " + latestUpdatedReleaseSubKey);
                    // Check if the stored product configuration is current, if not, fall back to the update subkey
                    Siemens.Automation.Setup.Lanlenor.Engine.Param.ProductDs prodDsFromCert = null;
                    string digitalCertificate = latestUpdatedReleaseSubKey + @"\" + ProductConfigurationRegPrefix.TrimEnd('_');

                    try
                    {
                        if (RegistryEx.ValueExists(digitalCertificate))
                        {
                            RaiseLogMessage("Reading Product.xml...");
                            byte[] productXmlBytes = RegistryEx.GetValue<byte[]>(digitalCertificate, null);
                            if (productXmlBytes != null)
                            {
                                // The compressed bytes are decompressed to XML and loaded into a
                                // new data set; any exception discards it and falls back to the
                                // subkey values.
                                string productXmlString = productXmlBytes.DecompressData<string>();
                                prodDsFromCert = new ProductDs();
                                using (StringReader sr = new StringReader(productXmlString)) { prodDsFromCert.ReadXml(sr, XmlReadMode.Auto); }
                            }
                        }
                        else
                        {
                            RaiseLogMessage(Core.LogMessageSeverity.Error, "Product.xml data not found");
                        }
                    }
                    catch (Exception ex)
                    {
                        prodDsFromCert = null;
                        RaiseLogMessage(Core.LogMessageSeverity.Error, ex);
                    }

                    if (prodDsFromCert != null)
                    {
                        // Check if product data set reflect the same release version as the latest
                        string release;
                        // The stored data set is trusted only if its Release property equals the
                        // selected maximum; otherwise its DisplayName and DisplayVersion are
                        // logged and it is dropped.
                        Siemens.Automation.Setup.Lanlenor.Engine.Param.ProductDs.PropertyRow[] releaseProductProps = (Siemens.Automation.Setup.Lanlenor.Engine.Param.ProductDs.PropertyRow[])prodDsFromCert.Property.Select("Property='Release'");
                        if (releaseProductProps.Length > 0)
                        {
                            release = releaseProductProps[0].Value;
                            CVersion prodDsRelease = new CVersion(release);
                            if (prodDsRelease != productReleaseMax)
                            {
                                RaiseLogMessage(Core.LogMessageSeverity.Error, "Product.xml seems to be outdated and will be ignored (maybe not updated through MSP installation)");
                                RaiseLogMessage(Core.LogMessageSeverity.Error, "Product.xml Release=" + release + " does not match UpdateReleaseString=" + productReleaseMax);
                                releaseProductProps = (Siemens.Automation.Setup.Lanlenor.Engine.Param.ProductDs.PropertyRow[])prodDsFromCert.Property.Select("Property='DisplayName'");
                                if (releaseProductProps.Length > 0)
                                {
                                    RaiseLogMessage(Core.LogMessageSeverity.Error, "Product.xml DisplayName=" + releaseProductProps[0].Value);
                                }
                                releaseProductProps = (Siemens.Automation.Setup.Lanlenor.Engine.Param.ProductDs.PropertyRow[])prodDsFromCert.Property.Select("Property='DisplayVersion'");
                                if (releaseProductProps.Length > 0)
                                {
                                    RaiseLogMessage(Core.LogMessageSeverity.Error, "Product.xml DisplayVersion=" + releaseProductProps[0].Value);
                                }
                                prodDsFromCert = null;
                            }
                        }
                    }

                    // A data set that passed the check is applied with prod null, so no component
                    // checks and no update records happen on this path.
                    if (prodDsFromCert != null)
                    {
                        // Apply the latest update	
                        bRet = Product.AnalyzeProductUpdateTable(this.EditionKeyRegKey, prodDsFromCert, null);
                    }
                    else
                    {
                        // Apply the latest update	
                        bRet = Product.AnalyzeProductUpdateSubKey(regProductKey, latestUpdatedReleaseSubKey);
                    }
                }
            }
            else
            {
                RaiseLogMessage("Updates key doesn't exist. Probably no updates are installed: " + productUpdateKeyRegKey);
            }

            RaiseLogMessage(Core.LogMessageSeverity.Information_HighPriority, "END of CheckForUpdates analysis");

            return bRet;
        }


        public void UpdateFeaturesRegistration(bool mode64)
        {
            // The Features key is deleted and rewritten with one value per feature meant to be
            // installed, named by the feature and holding its available release.
            if (RegistryEx.KeyExists(ProductRegKey))
            {
                string featuresKey = General.CombinePath(ProductRegKey, @"Features");
                RegistryEx.DeleteKey(featuresKey);

                foreach (ProductFeature f in Features)
                {
                    if (ActionLogic.IntendsToBeInstalled(f))
                    {
                        if (RegistryEx.Is64Mode != mode64)
                            RegistryEx.Is64Mode = mode64;

                        WriteRegValue(featuresKey, f.Name, f.VersionAvailable.Release);
                    }
                }
            }
        }

        public override List<string> GetStringRepresentation()
        {
            // The product line comes first, then each feature's lines indented by one tab, and
            // finally an empty line.
            List<string> result = new List<string>();
            result.Add(this.ToString());

            if (Features != null && Features.Count > 0)
            {
                result.Add("Features:");
                foreach (ProductFeature feature in this.Features)
                {
                    foreach (string featureStr in feature.GetStringRepresentation())
                    {
                        result.Add("\t" + featureStr);
                    }
                }
            }
            else
            {
                result.Add("No features present.");
            }

            result.Add(string.Empty);
            return result;
        }


        public string GetCommandLineProperty(WellKnownProperty productProperty, string defaultValue)
        {
            // The property's FriendlyName is the command-line key; a key with an empty value still
            // replaces the default.
            string result = defaultValue;
            if (Installer.CommandLine.Properties.ContainsKey(productProperty.FriendlyName))
            {
                result = Installer.CommandLine.Properties[productProperty.FriendlyName];
            }

            return result;
        }
        #endregion // Public Methods

        #region Private and Protected Methods

        public Property GetProperty(WellKnownProperty productProperty)
        {
            // Returns null both before the properties exist and when the property is not defined.
            string key = productProperty.FriendlyName;
            if (m_Properties != null && m_Properties.Contains(key))
                return m_Properties[key];
            else
                return null;
        }

        public string GetPropertyValue(WellKnownProperty productProperty, string defaultValue)
        {
            // A defined property returns its value even if that value is empty; the default is
            // used only when the property is absent.
            string res = defaultValue;
            Property prop = GetProperty(productProperty);
            if (prop != null)
                res = prop.Value;
            return res;
        }

        #endregion // Private and Protected Methods

        #region Object Overrides
        public override String ToString()
        {
            // Version and release may be null and are then formatted as empty text; the installed
            // version is appended only when known.
            string result = string.Format(@"{0}. Version: {1}; Release: {2}", this.ProductCode, this.ProductVersion, this.Release);
            if (VersionInstalled != null)
            {
                result = result + " Installed version: " + VersionInstalled.ToString();
            }
            return result;
        }

        protected override string GetName()
        {
            // The item name is the ProductName property, or empty while that property is missing.
            return ProductName;
        }
        #endregion // Object Overrides
    }
}
