/*
 * Builds an inventory of installed setup units, products, edition mains, bundles and language
 * packs, and exports it as an InventoryDS dataset or as an XML file. The data comes from Windows
 * Installer packages and patches, registry uninstall entries, program folders on disk and the
 * product registry. Initialize fills the shared protected collections, GetInventoryDS turns them
 * into rows, and WriteXML serializes that dataset, so Initialize must run first or the dataset
 * stays empty. ReadProductsFromRegistry and its two helpers supply the product codes whose cached
 * packages Initialize opens. GetInventoryDS also writes back into the shared state: it renames
 * colliding setup units and appends to the product language list.
 */
namespace Siemens.Automation.Setup.Lanlenor.Engine.Inventory
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Management;
    using System.Text;
    using System.Xml;

    using Microsoft.Win32;

    using Siemens.Automation.Setup.Core;
    using Siemens.Automation.Setup.Core.Msi;
    using Siemens.Automation.Setup.Core.Msi.Interop;
    using Siemens.Automation.Setup.Core.Msi.Schema;
    using Siemens.Automation.Setup.Core.Tools;
    using Siemens.Automation.Setup.Lanlenor.Engine.Environ;
    using Siemens.Automation.Setup.Lanlenor.Engine.Param;
    using Siemens.Automation.Setup.Lanlenor.Engine.Prod;
    using Siemens.Automation.Setup.Lanlenor.Engine.Prop;

    using UnitType = Siemens.Automation.Setup.Core.UnitType;
    using ProductInfo = Siemens.Automation.Setup.Lanlenor.Engine.Prod.ProductInfo;
    using SetupUnit = Siemens.Automation.Setup.Lanlenor.Engine.Inventory.InventorySetupUnit;
    using ProductLanguage = Siemens.Automation.Setup.Lanlenor.Engine.Inventory.InventoryProductLanguage;

    #endregion Using Directives

    /// <summary>
    /// Errors in WriteXML, Initialize and CheckForLanlenor are passed to RaiseLogMessage rather
    /// than thrown, so callers see false or missing entries; GetInventoryDS catches nothing itself.
    /// Each of these methods brackets its work with SetContext and RestoreContext.
    /// </summary>
    public class InventoryBase : MessageSender
    {
        #region SetupUnits, Products, EditionMains and Bundles

        /// <summary>
        /// Keyed without regard to case: by client entry for package and patch units, by uninstall
        /// key name for pseudo-products and by folder name for units found on disk. Null until
        /// Initialize runs.
        /// </summary>
        protected Dictionary<string, SetupUnit> SetupUnits { get; private set; }
        /// <summary>
        /// Keyed by the SEPRO unique id built from edition main and product code, so one product
        /// code can appear once per edition.
        /// </summary>
        protected Dictionary<string, ProdInvInfo> Products { get; private set; }
        /// <summary>
        /// Maps an edition main key to its display name, which is the registry product name cut at
        /// the first " - ".
        /// </summary>
        protected Dictionary<string, string> EditionMains { get; private set; }
        protected List<BundleInfo> Bundles { get; private set; }
        /// <summary>
        /// Replaced as a whole in Initialize by the result of LanguagePackInfo.GetLanguagePackInfo.
        /// </summary>
        protected Dictionary<string, LanguagePackInfo> InstalledLanguagesDict { get; private set; }
        /// <summary>
        /// Created at construction and recreated by Initialize. GetInventoryDS appends to it, so
        /// repeated calls reuse earlier entries, and only the existence check there keeps them
        /// unique.
        /// </summary>
        protected List<ProductLanguage> ProductLanguageList = new List<ProductLanguage>();
        /// <summary>
        /// Set only when at least one language pack is found and never reset by Initialize, so it
        /// can be null or keep an earlier value; GetInventoryDS checks it for null before matching
        /// bundle products.
        /// </summary>
        protected List<EditionMainLpMapping> EditionMainLanguageMappings { get; private set; }

        #endregion SetupUnits, Products, EditionMains and Bundles

        #region GetInventory()

        /// <summary>
        /// Returns true only when a new file was written. If the file exists and overwrite is
        /// false, an error is logged and false is returned. Any exception from deleting the file,
        /// building the dataset or writing it is logged and also yields false.
        /// </summary>
        public bool WriteXML(string xmlPath, bool overwrite)
        {
            this.SetContext("WriteInventoryXml()");

            bool written = false;

            // An empty or null path writes nothing and logs the error further down.
            if (!string.IsNullOrEmpty((xmlPath)))
            {
                try
                {
                    // Deleting first lets the single existence check below decide both cases,
                    // because the file is gone only when overwrite allowed it.
                    if (File.Exists(xmlPath))
                    {
                        if (overwrite)
                        {
                            File.Delete(xmlPath);
                        }
                    }

                    if (!File.Exists(xmlPath))
                    {
                        // Built only after the target is known to be free, so a refused overwrite
                        // costs no dataset work.
                        InventoryDS invDs = this.GetInventoryDS();
                        // UTF-8 with indentation. XmlWriter.Create throws if the directory is
                        // missing, and the catch below turns that into a logged error.
                        XmlWriterSettings xmlWS = new XmlWriterSettings { Encoding = Encoding.UTF8, Indent = true };
                        using (XmlWriter writer = XmlWriter.Create(xmlPath, xmlWS))
                        {
                            invDs.WriteXml(writer);
                            writer.Close();
                        }

                        written = true;
                    }
                    else
                    {
                        this.RaiseLogMessage(LogMessageSeverity.Error, "File exists: " + xmlPath);
                    }
                }
                catch (Exception exc)
                {
                    this.RaiseLogMessage(exc);
                }
            }
            else
            {
                this.RaiseLogMessage(LogMessageSeverity.Error, "Path not defined");
            }

            // Reached on every path because exceptions are caught above, so the context pushed at
            // entry is always popped.
            this.RestoreContext();

            return written;
        }

        /// <summary>
        /// Builds a new dataset on each call from the state filled by Initialize. Tables are filled
        /// in this order: setup units (duplicates renamed in place), unit clients, edition mains,
        /// products with their unit and parent links, bundles, language packs, and finally product
        /// languages collected while processing bundles. If SetupUnits is null nothing is added and
        /// an empty dataset is returned.
        /// </summary>
        public InventoryDS GetInventoryDS()
        {
            InventoryDS invDs = new InventoryDS();

            if (this.SetupUnits != null)
            {
                // Holds the SEPA unique ids (edition key plus name) already emitted, compared
                // without regard to case, so units with the same name in the same edition still
                // get distinct rows.
                var usedNames = new Dictionary<string, SetupUnit>(StringComparer.OrdinalIgnoreCase);
                foreach (SetupUnit su in this.SetupUnits.Values)
                {
                    string name = su.Name;
                    var fullName = SoftPart.GetUniqueId(SoftPartType.SEPA, su.EditionKey, name);
                    // Example: three units named Tool in edition E become Tool, Tool_dup and
                    // Tool_dup_dup. The new name is written back to su.Name, so the client and
                    // product loops below, and later calls, see it.
                    while (usedNames.ContainsKey(fullName))
                    {
                        name += "_dup";
                        su.Name = name;
                        fullName = SoftPart.GetUniqueId(SoftPartType.SEPA, su.EditionKey, name);
                    }

                    usedNames.Add(fullName, su);

                    // Empty strings fill columns that are not known yet. ProductCode, UpgradeCode
                    // and the version columns are set on the row below, before it is accepted.
                    InventoryDS.SetupUnitRow sur = invDs.SetupUnit.AddSetupUnitRow(name, string.Format("{0}", su.EditionKey), su.SetupType.ToString(), su.RegKey, string.Empty, string.Empty, su.ClientEntry, su.DisplayName, su.Is64Bit.ToString(), su.InstallLocation, string.Empty, string.Empty, string.Empty, su.LocalPackage);
                        
                    if (su.ProductCode != null)
                    {
                        sur.ProductCode = su.ProductCode.Standard;
                    }

                    // Version sources in priority order: Release, then TechnVersion (or
                    // Techn_Version), then ProductVersion. Example: no Release, no TechnVersion
                    // and a ProductVersion of 2.1.0 give a Release of 2.1.0, and TechnVersion and
                    // DisplayVersion are then derived from that parsed version.
                    Siemens.Automation.Setup.Core.CVersion vers = null;
                    string strVersion = string.Empty;
                    string strTechnVersion = string.Empty;
                    string strVersionString = string.Empty;
                    string strProductVersion = string.Empty;

                    if (su.Properties.ContainsKey("ProductVersion"))
                    {
                        strProductVersion = su.Properties["ProductVersion"];
                    }

                    if (su.Properties.ContainsKey("UpgradeCode"))
                    {
                        sur.UpgradeCode = su.Properties["UpgradeCode"];
                    }

                    if (su.Properties.ContainsKey("Release"))
                    {
                        strVersion = su.Properties["Release"];
                    }

                    if (su.Properties.ContainsKey("TechnVersion"))
                    {
                        strTechnVersion = su.Properties["TechnVersion"];
                    }

                    // if TechnVersion is absent, look if Techn_Version is present
                    if (string.IsNullOrEmpty(strTechnVersion) && su.Properties.ContainsKey("Techn_Version"))
                    {
                        strTechnVersion = su.Properties["Techn_Version"];
                    }

                    if (su.Properties.ContainsKey("VersionString"))
                    {
                        strVersionString = su.Properties["VersionString"];
                    }

                    // if Release is absent, use TechnVersion
                    if (string.IsNullOrEmpty(strVersion))
                    {
                        strVersion = strTechnVersion;
                    }

                    // just in case: if not yet set, use ProductVersion
                    if (string.IsNullOrEmpty(strVersion))
                    {
                        strVersion = strProductVersion;
                    }                    

                    // Only a string CVersion accepts is parsed. Otherwise vers stays null, and
                    // TechnVersion and DisplayVersion keep whatever was read, possibly empty.
                    if (Siemens.Automation.Setup.Core.CVersion.IsValidVersionString(strVersion))
                    {
                        vers = new Siemens.Automation.Setup.Core.CVersion(strVersion);
                    }

                    // calculate TechnVersion
                    if (vers != null && string.IsNullOrEmpty(strTechnVersion))
                    {
                        // Derived values fill a field only when the unit's own property was empty,
                        // so explicit properties always win.
                        strTechnVersion = vers.TechnVersion;
                    }

                    // calculate strVersionString
                    if (vers != null && string.IsNullOrEmpty(strVersionString))
                    {
                        strVersionString = vers.VersionString;
                    }

                    sur.Release = strVersion;
                    sur.TechnVersion = strTechnVersion;
                    sur.DisplayVersion = strVersionString;

                    // Marks the row unchanged so the dataset carries no pending-change state when
                    // it is written.
                    sur.AcceptChanges();

                    // Query-type units get a pseudo-product that carries the unit's name under the
                    // empty edition main. That edition main is displayed as Global and is added
                    // only once.
                    if (su.SetupType == UnitType.UnitTypeSetupQuery)
                    {
                        if (invDs.EditionMain.FindByEditionMain(string.Empty) == null)
                        {
                            invDs.EditionMain.AddEditionMainRow(string.Empty, "Global");
                        }

                        InventoryDS.ProductRow pr = invDs.Product.NewProductRow();
                        pr.Name = name;
                        pr.EditionMain = string.Empty;
                        pr.Release = sur.Release;
                        pr.TechnVersion = sur.TechnVersion;
                        pr.DisplayName = sur.DisplayName;
                        pr.DisplayVersion = sur.DisplayVersion;

                        invDs.Product.AddProductRow(pr);
                        pr.AcceptChanges();

                        // Links the pseudo-product to its unit, with both under the empty edition
                        // main.
                        invDs.ProductUnit.AddProductUnitRow(name, string.Empty, sur.Name, string.Empty);

                        // The third value is the product name, which equals the unit name here, so
                        // the unit is listed as its own client entry.
                        invDs.UnitClient.AddUnitClientRow(sur.Name, sur.EditionMain, pr.Name);
                    }
                }

                // Second pass, run after all renames, so that client rows refer to the final unit
                // names. Client lists were filled in Initialize for patches and for query units
                // joined to a pseudo-product.
                foreach (SetupUnit su in this.SetupUnits.Values)
                {
                    if (su.Clients != null)
                    {
                        foreach (string clientEntry in su.Clients)
                        {
                            InventoryDS.UnitClientRow ucRow = invDs.UnitClient.NewUnitClientRow();
                            ucRow.SetupUnit = su.Name;
                            ucRow.SetupUnitEditionMain = string.Format("{0}", su.EditionKey);
                            ucRow.ClientEntry = clientEntry;

                            invDs.UnitClient.AddUnitClientRow(ucRow);
                            ucRow.AcceptChanges();
                        }
                    }
                }

                if (this.EditionMains != null)
                {
                    foreach (string keyEMain in this.EditionMains.Keys)
                    {
                        InventoryDS.EditionMainRow emr = invDs.EditionMain.NewEditionMainRow();
                        emr.EditionMain = keyEMain;
                        emr.DisplayName = this.EditionMains[keyEMain];

                        invDs.EditionMain.AddEditionMainRow(emr);
                        emr.AcceptChanges();
                    }
                }

                // Product rows need SetupUnits too, because each feature component's unit is
                // looked up there by name.
                if (this.Products != null)
                {
                    // One product row per inventoried product, named by its product code. Each
                    // setup unit referenced by its feature components is then linked at most once.
                    foreach (ProdInvInfo keyProdInfo in this.Products.Values)
                    {
                        InventoryDS.ProductRow pr = invDs.Product.NewProductRow();
                        pr.Name = keyProdInfo.Info.ProductCode;
                        pr.EditionMain = keyProdInfo.EditionMain;
                        pr.Release = keyProdInfo.Release;
                        pr.TechnVersion = keyProdInfo.TechnVersion;
                        pr.DisplayName = keyProdInfo.DisplayName;
                        pr.DisplayVersion = keyProdInfo.DisplayVersion;
                        pr.ProductVersion = keyProdInfo.ProductVersion;

                        invDs.Product.AddProductRow(pr);
                        pr.AcceptChanges();

                        // Keeps one ProductUnit row per unit name within this product, even when
                        // many features use components from the same unit.
                        Dictionary<string, string> usNames = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                        foreach (ProductDs.FeatureComponentRow fcr in keyProdInfo.Info.ProductDataSet.FeatureComponent)
                        {
                            string unitName = fcr.ComponentRow.SetupUnit_;

                            SetupUnit su = null;
                            // Linear search by unit name, ignoring case. A unit in the product's
                            // own edition wins at once; otherwise the last unit seen with no
                            // edition key is kept as a fallback. With neither, the component is
                            // not linked.
                            foreach (var setupUnit in this.SetupUnits.Values)
                            {
                                if (string.Compare(setupUnit.Name, unitName, StringComparison.OrdinalIgnoreCase) == 0) 
                                {
                                    if (string.Compare(setupUnit.EditionKey, pr.EditionMain, StringComparison.OrdinalIgnoreCase) == 0) 
                                    {
                                        su = setupUnit;
                                        break;
                                    }

                                    // If there is no edition main we save a reference as fallback
                                    if (string.IsNullOrEmpty(setupUnit.EditionKey))
                                    {
                                        su = setupUnit;
                                    }
                                }
                            }

                            if (!usNames.ContainsKey(unitName) && su != null)
                            {
                                InventoryDS.ProductUnitRow pur = invDs.ProductUnit.NewProductUnitRow();
                                pur.Product = pr.Name;
                                pur.EditionMain = pr.EditionMain;
                                pur.SetupUnit = unitName;
                                pur.SetupUnitEditionMain = su.EditionKey ?? string.Empty;

                                invDs.ProductUnit.AddProductUnitRow(pur);
                                usNames.Add(unitName, unitName);

                                pur.AcceptChanges();
                            }
                        }
                    }

                    // Second pass so that all product rows exist before parent links are written.
                    // A child names its main product through the ProductMain property, and the
                    // link is written only when that main product is inventoried in the same
                    // edition main.
                    foreach (ProdInvInfo keyPInfo in this.Products.Values)
                    {
                        string pcMain = keyPInfo.Info.GetPropertyValue(WellKnownProductProperty.ProductMain, null);

                        if (!string.IsNullOrEmpty(pcMain))
                        {
                            string uid = SoftPart.GetUniqueId(SoftPartType.SEPRO, keyPInfo.EditionMain, pcMain);

                            if (this.Products.ContainsKey(uid))
                            {
                                InventoryDS.ProductProductRow ppr = invDs.ProductProduct.NewProductProductRow();
                                ppr.EditionName = keyPInfo.EditionMain;
                                ppr.ChildProduct = keyPInfo.Info.ProductCode;
                                ppr.MainProduct = pcMain;

                                invDs.ProductProduct.AddProductProductRow(ppr);
                                ppr.AcceptChanges();
                            }
                        }
                    }
                }

                // Bundle product keys are matched against the Products keys, and keys not found
                // there are skipped. Note that Products is read here without the null check used
                // above.
                if (this.Bundles != null)
                {
                    foreach (BundleInfo keyBundle in this.Bundles)
                    {
                        InventoryDS.BundleRow br = invDs.Bundle.NewBundleRow();
                        br.BundleTitle = keyBundle.Title;
                        br.Name = keyBundle.Name;
                        br.Release = keyBundle.Release.Complete;
                        invDs.Bundle.AddBundleRow(br);
                        br.AcceptChanges();

                        if (keyBundle.Products != null)
                        {
                            foreach (string keyProduct in keyBundle.Products)
                            {
                                if (this.Products.ContainsKey(keyProduct))
                                {
                                    ProductInfo pInfo = this.Products[keyProduct].Info;
                                    InventoryDS.BundleProductRow bpRow = invDs.BundleProduct.NewBundleProductRow();
                                    bpRow.Bundle = keyBundle.Name;
                                    // The edition main of a bundle product is the last segment of
                                    // the product's edition registry key, and the same value is
                                    // used to find its language mapping.
                                    bpRow.EditionMain = InventoryHelper.GetLastPartOfPath(pInfo.EditionRegKey);                        
                                    bpRow.Product = pInfo.ProductCode;
                               
                                    invDs.BundleProduct.AddBundleProductRow(bpRow);                      
                                    bpRow.AcceptChanges();

                                    // If the same version of a BundleProduct is written in PartnerProduct Node, add it also to ProductLanguages
                                    // Only Languages of PPs installed in the same version will be added because the languages belongs to this version

                                    // Check if Bundle contains a LP with Editionmain
                                    if (EditionMainLanguageMappings != null && EditionMainLanguageMappings.Exists(x => x.EditionMain == bpRow.EditionMain))
                                    {
                                        EditionMainLpMapping editionMainLpMapping = EditionMainLanguageMappings.Find(x => x.EditionMain == bpRow.EditionMain);
                                        
                                        foreach (KeyValuePair<string, string> lpInfo in editionMainLpMapping.LanguageInfo)
                                        {
                                            ProductLanguage pL = new ProductLanguage();
                                            pL.ProductName = bpRow.Product;
                                            pL.EditionMain = editionMainLpMapping.EditionMain;
                                            pL.LanguageId = lpInfo.Key;
                                            pL.LanguageTechnVersion = lpInfo.Value;
                     
                                            // A duplicate is judged by product, language id and
                                            // language version, not by edition main, so a product
                                            // listed in two bundles adds each language once.
                                            if (!ProductLanguageList.Exists(x => x.ProductName.Equals(pL.ProductName) && x.LanguageId.Equals(pL.LanguageId) && x.LanguageTechnVersion.Equals(pL.LanguageTechnVersion)))
                                            {                                         
                                                // Add ProductLanguage to List
                                                ProductLanguageList.Add(pL);
                                            }                                   
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // Add installed language packs
                if (this.InstalledLanguagesDict != null)
                {
                    // Add language packs
                    foreach (LanguagePackInfo entry in this.InstalledLanguagesDict.Values)
                    {
                        // One row per installed language pack, copied field by field from
                        // LanguagePackInfo.
                        InventoryDS.LanguagePackRow lpRow = invDs.LanguagePack.NewLanguagePackRow();               
                        lpRow.LanguageID = entry.LanguageId;
                        lpRow.LanguageName = entry.LanguageName;
                        lpRow.LanguageLCID = entry.LanguageLcidString;
                        lpRow.Version = entry.Version;
                        invDs.LanguagePack.AddLanguagePackRow(lpRow);
                        lpRow.AcceptChanges();
                    }
                }

                // Add installed products for languages
                if (this.ProductLanguageList != null)
                {
                    // Add products for languages
                    foreach (ProductLanguage entry in this.ProductLanguageList)
                    {
                        // These entries come only from the bundle pass above and from earlier
                        // calls, since the list is not cleared here.
                        InventoryDS.ProductLanguageRow plRow = invDs.ProductLanguage.NewProductLanguageRow();

                        plRow.LanguageId = entry.LanguageId;
                        plRow.EditionMain = entry.EditionMain;
                        plRow.Product = entry.ProductName;
                        plRow.Version = entry.LanguageTechnVersion;
                        invDs.ProductLanguage.AddProductLanguageRow(plRow);
                        plRow.AcceptChanges();
                    }
                }
            }

            return invDs;
        }

        #endregion GetInventory()

        #region Functional static sections

        /// <summary>
        /// Collects distinct product codes from three registry areas. The installed-setups area and
        /// the installed-software area are read by a named product-code value under each subkey,
        /// and the Windows uninstall tree is scanned recursively for GUID-named values. Each area
        /// is read in the current view and again with Is64Mode set. Codes are compared
        /// case-sensitively, and only the codes are returned.
        /// </summary>
        public static List<string> ReadProductsFromRegistry()
        {
            string key = null;
            Dictionary<string, string> regByProdCodes = new Dictionary<string, string>();

            // HKEY_LOCAL_MACHINE\SOFTWARE(\Wow6432Node)\Siemens\AS Product Configuration\Global\InstalledSetups
            // Product Kits
            key = General.CombinePath(RegistryEx.GetRootKeyName(RegistryEx.MsiRootKey.HkeyLocalMachine), RegistryEx.GetKnownSiemensKey(RegistryEx.KnownSiemensKeys.AsProductConfigurationGlobalInstalledSetups));

            // We are always using 64-bit-registry if a product is 64-bit so we have to check always 32-bit and 64-bit 
            FindProductCodes(key, "Win_ProductCode", regByProdCodes);
            // Is64Mode is a static switch in RegistryEx that affects every registry read, so it is
            // set for the second read only and is set to false afterwards, whatever it was before.
            RegistryEx.Is64Mode = true;
            if (RegistryEx.Is64Mode)
            {
                FindProductCodes(key, "Win_ProductCode", regByProdCodes);
                RegistryEx.Is64Mode = false;
            }

            // InstalledSW
            // HKEY_LOCAL_MACHINE\SOFTWARE(\Wow6432Node)\Siemens\Automation\_InstalledSW
            key = General.CombinePath(RegistryEx.GetRootKeyName(RegistryEx.MsiRootKey.HkeyLocalMachine), RegistryEx.GetKnownSiemensKey(RegistryEx.KnownSiemensKeys.AsInstalledSw));
            FindProductCodes(key, "ProductCode", regByProdCodes);
            RegistryEx.Is64Mode = true;
            if (RegistryEx.Is64Mode)
            {
                FindProductCodes(key, "ProductCode", regByProdCodes);
                RegistryEx.Is64Mode = false;
            }

            // HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall
            key = General.CombinePath(RegistryEx.GetRootKeyName(RegistryEx.MsiRootKey.HkeyLocalMachine), RegistryEx.GetKnownSiemensKey(RegistryEx.KnownSiemensKeys.Uninstall));

            FindProductCodes(key, null, regByProdCodes);
            RegistryEx.Is64Mode = true;
            if (RegistryEx.Is64Mode)
            {
                FindProductCodes(key, null, regByProdCodes);
                RegistryEx.Is64Mode = false;
            }

            // Order follows the dictionary's key order and is not sorted.
            return new List<string>(regByProdCodes.Keys);
        }

        /// <summary>
        /// Reads valueName under each direct subkey of regPath as a product code; with no valueName
        /// it hands the subkey to the recursive GUID scan. Empty values and codes already present
        /// are ignored, so the first path found for a code is kept.
        /// </summary>
        private static void FindProductCodes(string regPath, string valueName, Dictionary<string, string> addToDic)
        {
            var vendors = RegistryEx.GetSubKeyNames(regPath);
            foreach (string vendor in vendors)
            {
                string vendorPath = General.CombinePath(regPath, vendor);
                if (!string.IsNullOrEmpty(valueName))
                {
                    string productCode = RegistryEx.GetValue(General.CombinePath(vendorPath, valueName), (string)null);

                    if (!string.IsNullOrEmpty(productCode) && !addToDic.ContainsKey(productCode))
                    {
                        addToDic.Add(productCode, vendorPath);
                    }
                }
                else
                {
                    FindPlusProductCodes(vendorPath, null, addToDic);
                }
            }
        }

        /// <summary>
        /// Depth-first walk over every subkey below regPath. A value counts only when its name
        /// starts with '{', parses as an MsiGuid with no error message, and holds a valid CVersion
        /// string. The value name, not its data, becomes the dictionary key.
        /// </summary>
        private static void FindPlusProductCodes(string regPath, string valueName, Dictionary<string, string> addToDic)
        {
            var vendors = RegistryEx.GetSubKeyNames(regPath);
            foreach (string vendor in vendors)
            {
                string vendorPath = General.CombinePath(regPath, vendor);

                var valueNames = RegistryEx.GetValueNames(vendorPath);
                foreach (string v  in valueNames)
                {
                    if (!string.IsNullOrEmpty(v) && v.StartsWith("{"))
                    {
                        MsiGuid productCode = null;
                        string errMsg = MsiGuid.TryToInitialize(v, out productCode);

                        // Accept only GUIDs
                        if (string.IsNullOrEmpty(errMsg))
                        {
                            // check if value content is a valid version. There are goofy uninstall keys 
                            var versionStr = RegistryEx.GetValue(General.CombinePath(vendorPath, v), string.Empty);

                            // the precondition for a Siemens product is that the version string is not empty
                            // furthermore the version string shoud be an Inclrease version (3 or 4 numercal segments)
                            // it is somewhat risky that we filter by version but no version can mean also no content and then maybe no Siemens product
                            if (Siemens.Automation.Setup.Core.CVersion.IsValidVersionString(versionStr))
                            {
                                // The first path found for a code is kept; later finds of the same
                                // code are dropped.
                                if (!addToDic.ContainsKey(v))
                                {
                                    addToDic.Add(v, vendorPath);
                                }
                            }
                        }
                    }
                }

                // Recurses after this key's values are scanned, so nested keys at any depth are
                // covered.
                FindPlusProductCodes(vendorPath, null, addToDic);
            }
        }

        #endregion Functional static sections

        /// <summary>
        /// Rebuilds all inventory state in this order: Windows Installer products with their
        /// patches, pseudo-products from uninstall entries, stand-alone folders on disk, client
        /// registry links, registry products, bundles and language packs. Registry access is forced
        /// read-only meanwhile and the previous setting is restored afterwards. Any exception stops
        /// the remaining steps, is logged at debug level and leaves what was filled so far.
        /// </summary>
        public void Initialize()
        {
            this.SetContext("Initialize()");

            // Installer is initialized once with the configurator switch, and later calls reuse
            // it.
            if (!Installer.IsInitialized)
            {
                Installer.InitInstaller(new[] { "/configurator" });
            }

            MSIERROR res;

            // Restored after the catch, so a failure cannot leave registry access read-only.
            var readOnlyAccess = RegistryEx.ReadOnlyAccess;
            RegistryEx.ReadOnlyAccess = true;
            try
            {
                var products = ReadProductsFromRegistry();

                // Created after the product code scan, so an exception in that scan leaves the
                // previous collections in place.
                this.SetupUnits = new Dictionary<string, SetupUnit>(StringComparer.OrdinalIgnoreCase);
                this.Products = new Dictionary<string, ProdInvInfo>(StringComparer.OrdinalIgnoreCase);
                this.EditionMains = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                this.Bundles = new List<BundleInfo>();
                this.InstalledLanguagesDict = new Dictionary<string, LanguagePackInfo>();
                this.ProductLanguageList = new List<ProductLanguage>();

                const string defRegsInstSw = @"HKEY_LOCAL_MACHINE\SOFTWARE\Siemens\Automation\_InstalledSW";
                const string localPackagesRegKey = @"HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall";

                // Highest priority: ProductKit
                foreach (var productCode in products)
                {
                    string localPackage;
                    // Only products whose cached installer package exists on disk are inventoried;
                    // other codes are skipped silently.
                    res = MsiH.GetProductInfo(productCode, INSTALLPROPERTY.INSTALLPROPERTY_LOCALPACKAGE, out localPackage);

                    if (res == MSIERROR.ERROR_SUCCESS && File.Exists(localPackage))
                    {
                        Database database = null;
                        MsiDS setupUnitProperties = new MsiDS();
                        SetupUnit su = null;

                        try
                        {
                            database = new Database(localPackage, OpenDatabase.ReadOnly);

                            // Only these two tables are loaded from the package into the property
                            // set the unit is built from.
                            var tablesToRead = new List<string>(new[] { "Property", "ADS_LANLENOR_Properties" });

                            setupUnitProperties.ReadFromDatabase(database, false, this, tablesToRead);
                            
                            su = new SetupUnit(setupUnitProperties);
                            // Bitness comes from the package itself, not from the registry view in
                            // which the code was found.
                            su.Is64Bit = SetupUnit.IsPackage64Bit(database);
                        }
                        catch (Exception exc)
                        {
                            // A package that cannot be opened or read is logged at debug level
                            // only.
                            this.RaiseLogMessage(LogMessageSeverity.Debug, exc);
                            continue; // Try to read next patch information
                        }

                        if (su != null)
                        {
                            su.LocalPackage = localPackage;

                            // localPackage is reused as the output variable here; the package path
                            // was already stored on the unit.
                            res = MsiH.GetProductInfo(productCode, INSTALLPROPERTY.INSTALLPROPERTY_INSTALLLOCATION, out localPackage);
                            if (res == MSIERROR.ERROR_SUCCESS)
                            {
                                su.InstallLocation = localPackage;
                            }

                            // Ini and unknown types are left out. Add throws on a client entry
                            // that is already present, and the outer catch then ends the whole
                            // scan.
                            if (su.SetupType != UnitType.UnitTypeIni && su.SetupType != UnitType.UnitTypeUnknown)
                            {
                                this.SetupUnits.Add(su.ClientEntry, su);

                                if (su.ProductCode != null)
                                {
                                    // Test for ProductPatches:
                                    // Create Patches SetupUnits and append to Clients of real SetupUnit
                                    // Also should be fault-tolerrant in case of non-existing NAME property
                                    var patches = MsiH.GetInstalledPatches(su.ProductCode.Standard);
                                    foreach (var patch in patches)
                                    {
                                        SetupUnit patchSu = null;
                                        string patchName;

                                        // In Windows Installer a patch state of 1 means applied.
                                        // Any other state, or a failed query, skips the patch, so
                                        // it gets no unit.
                                        res = MsiH.GetPatchInfo(patch, productCode, INSTALLPROPERTY.INSTALLPROPERTY_PATCHSTATE, out patchName);
                                        if (res == MSIERROR.ERROR_SUCCESS)
                                        {
                                            if (patchName == "1") 
                                            {
                                                // handle patch
                                            }
                                            else
                                            {
                                                // ignore patch
                                                this.RaiseLogMessage(LogMessageSeverity.Debug, string.Format("Ignoring patch as superseded: {0}; SetupUnit: {1}", patch, su));
                                                continue;
                                            }
                                        }
                                        else
                                        {
                                            // ignore patch
                                            this.RaiseLogMessage(LogMessageSeverity.Debug, string.Format("Patch state for PatchGuid cannot be read: {0}; SetupUnit: {1}", patch, su));
                                            continue;
                                        }

                                        res = MsiH.GetPatchInfo(patch, productCode, INSTALLPROPERTY.INSTALLPROPERTY_DISPLAYNAME, out patchName);

                                        // Without a display name, the patch GUID string becomes
                                        // the unit name. Otherwise underscores are appended until
                                        // the name is unused among current keys, for example Fix
                                        // becomes Fix_ when Fix is taken.
                                        if (res != MSIERROR.ERROR_SUCCESS || string.IsNullOrEmpty(patchName))
                                        {
                                            patchSu = new SetupUnit(patch, UnitType.UnitTypePatch, new MsiGuid(patch));
                                        }
                                        else
                                        {
                                            // If NAME property exists in mspdb, iterate
                                            // through client entries; modify client entries
                                            // while they are duplicated
                                            while (this.SetupUnits.ContainsKey(patchName))
                                            {
                                                patchName += "_";
                                            }

                                            patchSu = new SetupUnit(patchName, UnitType.UnitTypePatch, new MsiGuid(patch));
                                        }

                                        if (patchSu != null)
                                        {

                                            // Each value is stored under the enum member's name.
                                            // The result code is not checked, so the stored value
                                            // is whatever the call left in patchName.
                                            INSTALLPROPERTY[] properties = new INSTALLPROPERTY[]
                                                                                {
                                                                                    INSTALLPROPERTY.INSTALLPROPERTY_PATCHSTATE,
                                                                                    INSTALLPROPERTY.INSTALLPROPERTY_INSTALLDATE,
                                                                                    INSTALLPROPERTY.INSTALLPROPERTY_TRANSFORMS
                                                                                };

                                            foreach (INSTALLPROPERTY property in properties)
                                            {
                                                res = MsiH.GetPatchInfo(patch, productCode, property, out patchName);
                                                patchSu.Properties.Add(property.ToString(), patchName);
                                            }

                                            // A patch takes the edition of the product it patches.
                                            patchSu.EditionKey = su.EditionKey;

                                            // Only the first unit stored for a client entry is
                                            // kept, but each patched product still records the
                                            // entry in its Clients list.
                                            if (!this.SetupUnits.ContainsKey(patchSu.ClientEntry))
                                            {
                                                this.SetupUnits.Add(patchSu.ClientEntry, patchSu);
                                            }

                                            patchSu.ClientOf.Add(su);
                                            su.Clients.Add(patchSu.ClientEntry);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // Second source: uninstall entries whose key name contains the vendor name become
                // Ini-type pseudo-product units keyed by that key name.
                var unistallKeys = RegistryEx.GetSubKeyNames(localPackagesRegKey);

                // Maps the install folders of these entries so that the folder scan below does not
                // report them again.
                Dictionary<string, SetupUnit> installUnits = new Dictionary<string, SetupUnit>(StringComparer.OrdinalIgnoreCase);
                foreach (var key in unistallKeys)
                {
                    if (key.IndexOf("Siemens", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        string subKey = localPackagesRegKey + '\\' + key;
                        // Entries with no UninstallString are skipped entirely.
                        string localPackage = RegistryEx.GetValue(subKey + @"\UninstallString", string.Empty);

                        string editionKey = null;
                        bool direct = false;
                        
                        // Handle LANLENOR properties for pseudo-products, not for patches
                        if (!string.IsNullOrEmpty(localPackage))
                        {
                            // get the LanleNor GUI installation dir from UninstallString of siagui standalone installation
                            // e.g. from the line:
                            //      "C:\Program Files\Siemens\lanlenor\siagui\lanlenor 9.1 SP2\s7eweeqb.exe" -u siagui 9.1.200.0 
                            // get the "C:\Program Files\Siemens\lanlenor\siagui\lanlenor 9.1 SP2" part
                            if (localPackage.IndexOf(@"\sia", StringComparison.OrdinalIgnoreCase) > 0)
                            {
                                // Example: an UninstallString of "D:\App\siagui\gui.exe" -u keeps
                                // "D:\App with its leading quote, which is trimmed further down to
                                // D:\App.
                                localPackage = localPackage.Substring(0, localPackage.IndexOf(@"\sia", StringComparison.OrdinalIgnoreCase));
                                
                                // additional find the edition key from the reg key value
                                // get "TIAP 11 " from "Siemens_Automation_SiemensEngineeringSetupAssistant-TIAP 11 _9.1.200.0", if present
                                // set this "TIAP 11 " from the reg string to the edition key, but if present only
                                if (key.IndexOf("Assistant", StringComparison.OrdinalIgnoreCase) > 0)
                                {
                                    // Takes everything after Assistant and strips leading spaces
                                    // and dashes, so a key VendorAssistant - ED 2_1.0 gives ED
                                    // 2_1.0. IndexOf > 0 means a match at position 0 does not
                                    // count.
                                    editionKey = key.Substring(key.IndexOf("Assistant", StringComparison.OrdinalIgnoreCase) + "Assistant".Length);
                                    editionKey = editionKey.TrimStart(new char[] { ' ', '-' });
                                }
                                // backward compat for pre-V12 LanleNor 9.1.200.1 [HF1], where the LanleNor GUI is removed and waited for start.exe to 
                                // get the edition key in a hard-coded way 
                                else if (localPackage.IndexOf("Portal V10", StringComparison.OrdinalIgnoreCase) > 0)
                                {
                                    editionKey = "TIAP10";
                                }
                                else 
                                {
                                    // A GUI entry with neither an edition in its key name nor the
                                    // legacy folder marker is not inventoried.
                                    continue;
                                }
                            }
                            // LanleNor CLI can be installed without the GUI, in this case there is no siagui directory 
                            // and start.exe is expected
                            // get e.g. from the line:
                            //      "C:\Program Files\Siemens\lanlenor\lanlenor 9.1 SP3\start.exe" -uninstall
                            // the "C:\Program Files\Siemens\lanlenor\lanlenor 9.1 SP3" part
                            else if (localPackage.IndexOf(@"\start", StringComparison.OrdinalIgnoreCase) > 0)
                            {
                                // Marks a CLI-only install. Its folder is still recorded in
                                // installUnits, but it is not set as InstallLocation.
                                direct = true;
                                
                                localPackage = localPackage.Substring(0, localPackage.IndexOf(@"\start", StringComparison.OrdinalIgnoreCase));
                                
                                // get "TIAP 11 " from "Siemens_Automation_SiemensEngineeringSetupAssistant-TIAP 11 _9.1.200.0", if present
                                // set this "TIAP 11 " from the reg string to the edition key, but if present only
                                if (key.IndexOf("Assistant", StringComparison.OrdinalIgnoreCase) > 0)
                                {
                                    editionKey = key.Substring(key.IndexOf("Assistant", StringComparison.OrdinalIgnoreCase) + "Assistant".Length);
                                    editionKey = editionKey.TrimStart(new char[] { ' ', '-' });
                                }
                                else
                                {
                                    // CLI entries whose key has no edition part are skipped.
                                    continue;
                                }
                            }
                            else
                            {
                                continue;
                            }

                            // Removes the opening quote so the folder can match the plain paths
                            // returned by the directory scan.
                            localPackage = localPackage.TrimStart(new char[] { '"' });
                            SetupUnit su = new SetupUnit(key, UnitType.UnitTypeIni, null, subKey);

                            if (!string.IsNullOrEmpty(editionKey))
                            {
                                su.EditionKey = editionKey;
                                foreach (var setupUnit in this.SetupUnits.Values)
                                {
                                    // Join LANLENOR GUI Plugin pseudo-products
                                    if (((int)setupUnit.SetupType & (int)UnitType.UnitTypeQuery) == (int)UnitType.UnitTypeQuery)
                                    {
                                        if (string.Compare(editionKey, setupUnit.EditionKey, StringComparison.OrdinalIgnoreCase) == 0)
                                        {
                                            setupUnit.ClientOf.Add(su);
                                            su.Clients.Add(setupUnit.ClientEntry);
                                        }
                                    }
                                }
                            }

                            // Add LANLENOR GUI installations by install location to exclude them from 
                            // finding CLI-only installation via checking folder names
                            if (!installUnits.ContainsKey(localPackage))
                            {
                                // The first uninstall entry for a folder claims it, and later
                                // entries for the same folder are not recorded again.
                                installUnits.Add(localPackage, su);
                            }

                            if (!direct)
                            {
                                su.InstallLocation = localPackage;
                            }

                            // Add throws on a key already present, and the outer catch then ends
                            // the scan.
                            this.SetupUnits.Add(key, su);
                        }
                    }
                }

                // CLIs - Remove duplicates by install locations
                string commonFiles = Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles);
                commonFiles = Path.Combine(commonFiles, @"Siemens\Automation");

                // Third source: each folder and first-level subfolder under the common program
                // files vendor directory that no uninstall entry has claimed is checked for a
                // stand-alone executable. Subfolders are looked at only when their parent folder
                // is not claimed.
                if (Directory.Exists(commonFiles))
                {
                    foreach (var folder in Directory.GetDirectories(commonFiles))
                    {
                        // Process only CLI folders (standalone LanleNor CLI)
                        if (!installUnits.ContainsKey(folder))
                        {
                            this.CheckForLanlenor(folder);
                            var subDirs = Directory.GetDirectories(folder);

                            // CLIs (embedded LanleNor CLI) and subfolders
                            foreach (var folder2 in subDirs)
                            {
                                // Process only CLI subfolders (LanleNor CLI embedded in other products)
                                if (!installUnits.ContainsKey(folder2))
                                {
                                    this.CheckForLanlenor(folder2);
                                }
                            }
                        }
                    }
                }

                // Set linked entries in form of regkeys (client entries are also regkeys)
                foreach (var su in this.SetupUnits.Keys)
                {
                    // For each unit, every unit that lists it as a client contributes a registry
                    // path of the form parent RegKey\Clients\name, together with the parent's
                    // bitness. The cost grows with the square of the unit count.
                    foreach (var keySetupUnit in this.SetupUnits.Values)
                    {
                        if (keySetupUnit.Clients.Contains(su))
                        {
                            var clientEntryKey = keySetupUnit.RegKey + "\\Clients\\" + su;

                            // Maintain integrity if we accidentally have duplicates
                            while (this.SetupUnits[su].ClientEntryRegKeys.ContainsKey(clientEntryKey))
                            {
                                // Example: if path P is taken, P_lp is tried, then P_lp_lp.
                                clientEntryKey += "_lp";
                            }

                            this.SetupUnits[su].ClientEntryRegKeys.Add(clientEntryKey, keySetupUnit.Is64Bit);
                        }
                    }
                }

                // Fourth source: each subkey of the installed software key is an edition path
                // passed to ProductEnvironment. Without any subkey, only the Global path is used.
                var productPathes = RegistryEx.GetSubKeyNames(defRegsInstSw);

                List<string> defPaths = new List<string>();

                foreach (string s in productPathes)
                {
                    defPaths.Add(General.CombinePath(defRegsInstSw, s));
                }

                // If no edition key is present, use Global
                if (defPaths.Count == 0)
                {
                    defPaths.Add(General.CombinePath(defRegsInstSw, "Global"));
                }

                var pdts = Siemens.Automation.Setup.Lanlenor.Engine.Environ.ProductEnvironment.GetProductInformationFromRegistry(defPaths);

                foreach (ProductDs pd in pdts)
                {
                    Siemens.Automation.Setup.Lanlenor.Engine.Prod.ProductInfo productInfo = new Siemens.Automation.Setup.Lanlenor.Engine.Prod.ProductInfo();
                    productInfo.Initialize(pd, false);
                    ProdInvInfo productInvInfo = new ProdInvInfo(productInfo);

                    string uid = SoftPart.GetUniqueId(SoftPartType.SEPRO, productInvInfo.EditionMain, productInfo.ProductCode);

                    if (this.Products.ContainsKey(uid))
                    {
                        ProductInfo tmp = this.Products[uid].Info;
                        CVersion versionNew = new CVersion(productInfo.Release.OnlyFourParts);
                        CVersion versionOld = new CVersion(tmp.Release.OnlyFourParts);

                        // check if product patch (update for a product) exists and go the final state (after patching)
                        if (productInfo.ProductVersion > tmp.ProductVersion || versionNew > versionOld)
                        {
                            this.Products.Remove(uid);
                            this.Products.Add(uid, productInvInfo);
                        }
                    }
                    else
                    {
                        this.Products.Add(uid, productInvInfo);
                    }

                    if (!this.EditionMains.ContainsKey(productInvInfo.EditionMain))
                    {
                        // EditionMain: "AS Product Configuration\\Global\\InstalledSetups\\{7EBC4C53-7933-4341-8FC2-D776060F1006}"
                        string editionMain = RegistryEx.GetValue<string>(General.CombinePath(productInfo.EditionRegKey, @"EditionMain\ProductName"), productInfo.EditionRegKey);

                        if (!string.IsNullOrEmpty(editionMain))
                        {
                            // Keeps the text before the first " - ", so Name - Extra gives Name;
                            // text without the separator is kept whole.
                            string[] tmp = editionMain.Split(new[] { " - " }, StringSplitOptions.None);
                            editionMain = tmp[0];
                        }

                        this.EditionMains.Add(productInvInfo.EditionMain, editionMain);
                    }
                }

                // Bundles Enumerations
                List<string> bundlesInRegistry = RegistryEx.GetSubKeyNames(General.CombinePath(defRegsInstSw, "Global\\Bundles"));
                foreach (string bundleInRegistry in bundlesInRegistry)
                {
                    BundleInfo bundle = new BundleInfo();
                    // Each subkey under Global\Bundles is loaded into its own BundleInfo, in the
                    // order the subkeys are returned.
                    bundle.Initialize(General.CombinePath(defRegsInstSw, "Global\\Bundles\\" + bundleInRegistry));
                    this.Bundles.Add(bundle);
                }

                // Look up all language packs
                var languagePackInfo = new LanguagePackInfo();
                // Replaces the dictionary created above. Mappings are taken only when it is not
                // empty; otherwise EditionMainLanguageMappings keeps its previous value.
                this.InstalledLanguagesDict = languagePackInfo.GetLanguagePackInfo();
                if (this.InstalledLanguagesDict.Count != 0)
                {
                    // Use mapping table for inserting Product<->ProductLanguage relations in inventory
                    this.EditionMainLanguageMappings = languagePackInfo.EditionMainLpMapping;
                }
            }
            catch (Exception exc)
            {
                // Logged at debug severity only, so callers see no error apart from missing
                // entries.
                this.RaiseLogMessage(LogMessageSeverity.Debug, exc);
            }

            RegistryEx.ReadOnlyAccess = readOnlyAccess;

            this.RestoreContext();
        }

        /// <summary>
        /// Adds a folder as an Ini-type unit named after the folder when it has no start.exe but
        /// has at least one file matching lanlenor*.exe. Folders that contain start.exe are left
        /// out. The first unit with a given name wins, so the same folder name found in two places
        /// yields one entry.
        /// </summary>
        private void CheckForLanlenor(string lanlenorSubDir)
        {
            this.SetContext("CheckForLanlenor()");

            string startCmd = "start.exe";
            if (Directory.GetFiles(lanlenorSubDir, startCmd).Length == 0)
            {
                if (Directory.GetFiles(lanlenorSubDir, "lanlenor*.exe").Length != 0)
                {
                    SetupUnit su = new SetupUnit(Path.GetFileName(lanlenorSubDir), UnitType.UnitTypeIni) { InstallLocation = lanlenorSubDir };

                    if (!this.SetupUnits.ContainsKey(su.Name))
                    {
                        this.RaiseLogMessage("LANLENOR found. Adding " + su.Name);
                        this.SetupUnits.Add(su.Name, su);
                    }
                }
            }

            this.RestoreContext();
        }
    }
}
