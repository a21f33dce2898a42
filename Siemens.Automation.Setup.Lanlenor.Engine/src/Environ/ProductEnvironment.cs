/*
 * Builds the installer's view of which products to install and how. Initialize reads product
 * datasets from the bundle and from compressed registry values, and keeps the best version for
 * each product code. It then creates Product objects for the requested entries, flags mandatory
 * products, sets language requests and the install mode, and computes an uninstall order from the
 * machine inventory and an install order from a dependency graph. GetChangedUnits and the
 * disk-cost methods later read these orders, the inventory key maps and graph, and the product
 * list to decide which setup units change and what that costs in bytes. Feature request changes go
 * through SetRequest or ToggleRequest, which check locks, apply the request and roll results up
 * the feature tree. Initialize has to run first, because almost every instance member reads the
 * lists it fills.
 */
namespace Siemens.Automation.Setup.Lanlenor.Engine.Environ
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Data;
    using System.IO;
    using System.Xml;

    using Siemens.Automation.Setup.Core;
    using Siemens.Automation.Setup.Core.Param;
    using Siemens.Automation.Setup.Core.Tools;
    using Siemens.Automation.Setup.Lanlenor.Engine.AddOn;
    using Siemens.Automation.Setup.Lanlenor.Engine.Inventory;
    using Siemens.Automation.Setup.Lanlenor.Engine.Param;
    using Siemens.Automation.Setup.Lanlenor.Engine.Prod;
    using Siemens.Automation.Setup.Lanlenor.Engine.Prop;

    /// <summary>
    /// This class contains all relevant information about the image that has to be installed.
    /// Includes functionality to identify the state of the environment and to determine the
    /// necessary operations for installation.
    /// </summary>
    public class ProductEnvironment : MessageSender
    {
        /// <summary>
        /// Holds the setup-unit list passed to Initialize. In ARP mode Initialize also appends
        /// placeholder units to this same list, and GetChangedUnits looks units up in it by name.
        /// </summary>
        private InstallableItemList m_SetupUnits;

        /// <summary>
        /// Holds only the products whose Product.Initialize succeeded. FindFeatures, the ordering
        /// methods and the costing methods all work from this list.
        /// </summary>
        private List<Product> m_Products;
        /// <summary>
        /// Holds every ProductInfo read during Initialize, in reading order: bundle entries first,
        /// then registry entries. Entries that failed or were superseded by a newer version are
        /// included.
        /// </summary>
        private List<ProductInfo> m_ProductInfos;

        /// <summary>
        /// Holds the inventory that InitializeUninstallOrder initialized; it stays null until that
        /// method has run.
        /// </summary>
        private InventoryBase m_MachineInventory;

        /// <summary>
        /// Holds setup-unit names in dependency order. InitializeInstallOrderGraph replaces it only
        /// when sorting succeeds, and Initialize empties it in ARP mode.
        /// </summary>
        private List<string> m_InstallOrder = new List<string>();
        /// <summary>
        /// Holds setup-unit names in the inventory's global uninstall order, restricted to units
        /// that exist in the setup-unit list.
        /// </summary>
        private List<string> m_UninstallOrder = new List<string>();

        /// <summary>
        /// Maps each setup unit to its inventory unique id. A unit whose id was already taken by an
        /// earlier unit is left out of this map and of the reverse map.
        /// </summary>
        private Dictionary<SetupUnit, string> m_InventoryUnitToKey;
        /// <summary>
        /// Reverse of m_InventoryUnitToKey. Keys compare case-insensitively, so ids that differ
        /// only in letter case resolve to the same unit.
        /// </summary>
        private Dictionary<string, SetupUnit> m_InventoryKeyToUnit;
        /// <summary>
        /// Parts graph keyed by unique id. RemoveUninstallableUnits and GetChangedUnits read each
        /// part's ParentParts from it to find the clients that still use a unit.
        /// </summary>
        private Dictionary<string, SoftPart> m_InventoryGraph;

        /// <summary>
        /// Collects add-on names whose Visibility is "Always" from every bundle dataset. Duplicates
        /// across datasets are kept, and the public property hands out a copy.
        /// </summary>
        private readonly List<string> m_AddonAlwaysVisibilityList = new List<string>();
        /// <summary>
        /// Maps a feature name to the add-ons related to it whose visibility is OnSelection, or
        /// which have no AddOn row at all. Lists grow across all bundle datasets read by
        /// Initialize.
        /// </summary>
        private Dictionary<string, List<string>> m_FeatureAddonRelation = new Dictionary<string, List<string>>();


        /// <summary>
        /// Always tag
        /// </summary>
        private const string m_Always = "Always";

        /// <summary>
        /// OnSelection tag
        /// </summary>
        private const string m_Onselection = "OnSelection";

        /// <summary>
        /// Detect ProductVersionIdentifier
        /// </summary>
        private const string configuratorVersion = "configuratorversion";

        /// <summary>
        /// Read from the dataset property named configuratorversion. Each bundle dataset that has
        /// the property overwrites it, and a value that does not parse resets it to 0, because
        /// double.TryParse writes 0 on failure.
        /// </summary>
        private double m_ProductVersionNumber;

        /// <summary>
        /// Auto-property with no initializer, so it is null until a caller assigns a list.
        /// </summary>
        public List<string> AddonSkipList
        {
            get; set;
        }

        /// <summary>
        /// Initialize only sets Install, Modify or Upgrade; Undef stays until the first initialized
        /// product is seen. GetChangedUnits gives Repair extra handling.
        /// </summary>
        public enum InstallMode
        {
            Undef = 0,
            Install = 1,
            Repair = 2,
            Modify = 3,
            Upgrade = 4,
            Remove = 5
        }

        /// <summary>
        /// Recomputed on every successful Initialize. It becomes true when a mandatory product is
        /// already present on the machine.
        /// </summary>
        private bool m_IsMaintenanceMode = false;
        /// <summary>
        /// Becomes true when a mandatory product is installed in a lower version than the one
        /// available. It stays true even if a later product moves InstallationMode back to Modify.
        /// </summary>
        private bool m_IsUpgradeMode = false;

        private InstallMode m_InstallMode = InstallMode.Undef;

        /// <summary>
        /// Returns current InstallMode.
        /// Setting the new value will update "InstallMode" property in GlobalProperties (used for Logging)
        /// </summary>
        public InstallMode InstallationMode
        {
            set
            {
                // The field is assigned before the property is built, so the logged value is the
                // new mode's name, for example "Upgrade".
                m_InstallMode = value;
                new Property(WellKnownProperty.InstallMode, InstallationMode.ToString(), Installer.GlobalProperties);
            }
            get { return m_InstallMode; }
        }

        /// <summary>
        /// Flag to set the installation mode to upgrade, because the major version numbers are different
        /// </summary>
        public bool IsUpgradeMode
        {
            // Read by GetChangedUnits to decide whether to remove language-pack clients of units
            // that are being reinstalled.
            get { return m_IsUpgradeMode; }
        }

        public bool IsMaintenanceMode
        {
            get
            {
                return m_IsMaintenanceMode;
            }
        }

        /// <summary>
        /// Returns the live dictionary, so changes made by callers affect this environment.
        /// </summary>
        public Dictionary<string, List<string>> FeatureAddonRelation
        {
            get { return m_FeatureAddonRelation; }
        }

        public double ProductVersionNumber
        {
            get { return m_ProductVersionNumber; }
        }

        /// <summary>
        /// AdOns marked with "Always" in addon-Tag of Sesetup.xml
        /// </summary>
        public List<string> AddonAlwaysVisibilityList
        {
            // Returns a copy on each call; adding to the returned list does not change the
            // internal list.
            get { return new List<string>(m_AddonAlwaysVisibilityList); }
        }

        /// <summary>
        /// AdOns marked with "OnSelection" in addon-Tag of Sesetup.xml
        /// </summary>
        public List<string> AddonVisibilityList
        {
            get;
            set;

        } = new List<string>();

        /// <summary>
        /// Contains user selection lock settings based on install level settings
        /// Property not Workbench Umbrella ready
        /// Workbench Umbrella needs check for nested product installation
        /// </summary>
        private bool m_IsInstallLevelActive = true;


        /// <summary>
        /// Initialize sets this to false for an interrupted installation or when a mandatory
        /// product is installed in the same version as the one available. Otherwise it is true
        /// after Initialize.
        /// </summary>
        public bool IsInstallLevelActive
        {
            set { m_IsInstallLevelActive = value; }
            get { return m_IsInstallLevelActive; }
        }

        /// <summary>
        /// Splits each product's features by Level. With installLevel 100, features at levels 1 and
        /// 100 are requested AddLocal and one at level 101 is requested Remove. Both mass requests
        /// are issued in that order, and then the product's state is refreshed. When there are no
        /// products, nothing happens.
        /// </summary>
        public void ApplyInstallLevel(int installLevel)
        {
            if (Products != null && Products.Count > 0)
            {
                foreach (var product in Products)
                {
                    List<ProductFeature> featuresToInstall = new List<ProductFeature>();
                    List<ProductFeature> featuresToRemove = new List<ProductFeature>();

                    foreach (var feature in product.Features)
                    {
                        if (feature.Level > installLevel)
                        {
                            featuresToRemove.Add(feature);
                        }
                        else
                        {
                            featuresToInstall.Add(feature);
                        }
                    }
                    // The level is stored on the product before the mass requests are issued.
                    product.InstallLevel = installLevel;
                    ProductFeature.SetMassRequest(SelectionAction.Remove, featuresToRemove);
                    ProductFeature.SetMassRequest(SelectionAction.AddLocal, featuresToInstall);
                    product.RefreshInstallState();
                }
            }
        }

        /// <summary>
        /// Wraps the current list rather than copying it. A list assigned later to m_InstallOrder
        /// is not seen through a wrapper obtained earlier.
        /// </summary>
        public ReadOnlyCollection<string> InstallOrder
        {
            get { return new ReadOnlyCollection<string>(m_InstallOrder); }
        }

        /// <summary>
        /// Wraps the current uninstall list; InitializeUninstallOrder assigns a new list, so older
        /// wrappers keep showing the previous one.
        /// </summary>
        public ReadOnlyCollection<string> UninstallOrder
        {
            get { return new ReadOnlyCollection<string>(m_UninstallOrder); }
        }

        public InventoryBase MachineInventory
        {
            get { return m_MachineInventory; }
        }

        /// <summary>
        /// Throws if called before Initialize, because ReadOnlyCollection rejects a null list.
        /// </summary>
        public ReadOnlyCollection<ProductInfo> ProductInfos
        {
            get { return new ReadOnlyCollection<ProductInfo>(m_ProductInfos); }
        }

        /// <summary>
        /// Throws if called before Initialize, because m_Products is null until then.
        /// </summary>
        public ReadOnlyCollection<Product> Products
        {
            get { return new ReadOnlyCollection<Product>(m_Products); }
        }

        /// <summary>
        /// Filters on InitResult.IsInfo, not on Failed. It returns the entries Initialize skips as
        /// having an unfulfilled condition.
        /// </summary>
        public List<ProductInfo> ProductsInfosInitFailed
        {
            get
            {
                List<ProductInfo> result = new List<ProductInfo>();
                foreach (var productInfo in this.ProductInfos)
                {
                    if (productInfo.InitResult.IsInfo)
                    {
                        result.Add(productInfo);
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Reads the installed inventory and builds the key maps between setup units and inventory
        /// ids. It then translates the inventory's uninstall order into unit names. For example,
        /// inventory order K3, K1, K9 with K1 mapped to A, K3 mapped to B and K9 unknown gives B
        /// then A.
        /// </summary>
        private InstallerResult InitializeUninstallOrder(InstallableItemList setupUnits)
        {
            SetContext("InitializeInstallOrderGraph()");
            InstallerResult result = new InstallerResult(InstallerAction.EnvironmentAnalyze, InstallerError.Success);

            RaiseLogMessage(LogMessageSeverity.Header, "START creating UNINSTALLORDER");

            RaiseLogMessage("Reading installed software products. Initializing inventory...");

            InventoryBase inventory = new InventoryBase();

            LogFile log = LogFile.GetInstance();
            int currentLogLevel = log.LogLevel;

            // Logging is set to level 0 while the inventory reads the machine, then restored to
            // the saved level.
            log.LogLevel = 0;
            inventory.Initialize();
            log.LogLevel = currentLogLevel;

            RaiseLogMessage("Inventory initialized.");

            m_InventoryKeyToUnit = new Dictionary<string, SetupUnit>(StringComparer.OrdinalIgnoreCase);
            m_InventoryUnitToKey = new Dictionary<SetupUnit, string>();

            foreach (SetupUnit unit in setupUnits)
            {
                string name = unit.Name;
                string editionKey = null;

                #region Check, whether SetupClass is MsiSetupPlus

                // Only MsiSetupPlus units outside the Tools class contribute an edition key. For
                // DataSet units the edition key also replaces the name used in the id.
                MsiSetupPlus plus = unit.MsiSetup as MsiSetupPlus;
                if (plus != null && unit.SetupClass != UnitType.Tools)
                {
                    editionKey = plus.EditionKey;
                    if (plus.SetupType == UnitType.DataSet)
                    {
                        name = editionKey;
                    }
                }

                #endregion

                #region  Determine, whether key exists already

                // The id combines the SEPA part type, the edition key (null for other units) and
                // the name. Two units producing the same id map to the first one.
                string key = SoftPart.GetUniqueId(SoftPartType.SEPA, editionKey, name);

                if (!m_InventoryKeyToUnit.ContainsKey(key))
                {
                    m_InventoryKeyToUnit.Add(key, unit);
                    m_InventoryUnitToKey.Add(unit, key);
                }

                #endregion
            }


            RaiseLogMessage("Getting global uninstall order");

            InventoryDS inventoryDs = inventory.GetInventoryDS();
            // The inventory dataset yields its own global order of part keys. This method only
            // filters that order and never re-sorts it.
            List<string> uninstallOrderKeyList =
                InventoryHelper.GetUninstallOrder(inventoryDs);

            //Handle unsorted matches:
            List<string> sortedList = new List<string>();
            // Keys without a matching setup unit are dropped. The list stores unit.Name even for
            // DataSet units whose key was built from the edition key.
            foreach (string key in uninstallOrderKeyList)
            {
                if (m_InventoryKeyToUnit.ContainsKey(key))
                {
                    sortedList.Add(m_InventoryKeyToUnit[key].Name);
                }
            }

            string summaryString = "Setup units sorted for uninstall: " +
                String.Join("->", sortedList.ToArray());

            RaiseLogMessage(summaryString);

            // Order, inventory and graph are published together at the end, so all three come from
            // the same inventory read.
            m_UninstallOrder = sortedList;
            m_MachineInventory = inventory;

            // Built from the same dataset as the order. Each part's ParentParts is later used to
            // see who still depends on a unit.
            m_InventoryGraph = InventoryHelper.CreatePartsGraph(inventoryDs);

            RaiseLogMessage(LogMessageSeverity.Footer, "END creating UNINSTALLORDER");

            RestoreContext();
            return result;
        }

        /// <summary>
        /// Loads every product's setup-unit dataset into one SortGraph and checks it for cycles. If
        /// a cycle exists, its node ids are logged joined by "-&gt;", the result is set to
        /// FunctionFailed and m_InstallOrder keeps its previous content. Otherwise the sorted node
        /// ids become the install order.
        /// </summary>
        private InstallerResult InitializeInstallOrderGraph(InstallableItemList setupUnits)
        {
            SetContext("InitializeInstallOrderGraph()");
            InstallerResult result = new InstallerResult(InstallerAction.EnvironmentAnalyze, InstallerError.Success);

            RaiseLogMessage(LogMessageSeverity.Header, "START creating INSTALLORDER");
            RaiseLogMessage("Loading setup units from the product dataset into the graph...");

            SortGraph<SetupUnit> graph = new SortGraph<SetupUnit>();
            List<string> installOrderlist = new List<string>();
            string element;

            #region Set up units from cache

            List<string> lstCacheUnitID = null;
            // The list of cache-unit names is only built in ARP mode. Initialize calls this method
            // only outside ARP mode, so on that path null is passed to AddProdutDataSet.
            if (Installer.CommandLine.ARPMode)
            {
                lstCacheUnitID = new List<string>();

                #region Get all Cache Setup Unit's name

                foreach (SetupUnit currentUnit in setupUnits)
                {
                    if (currentUnit is SetupUnitFromMsiCache)
                    {
                        // Names are stored upper-cased with the invariant culture.
                        lstCacheUnitID.Add(currentUnit.Name.ToUpperInvariant());
                    }
                }

                #endregion
            }

            #endregion

            foreach (Product product in Products)
            {
                graph.AddProdutDataSet(product.ProductDataSet, lstCacheUnitID);
            }

            RaiseLogMessage("Analyzing presense of cycles...");
            SortGraph<SetupUnit> cycle =
                graph.GetCycles();

            // GetCycles returns a graph of the nodes that form cycles; any node in it means the
            // units cannot be ordered.
            if (cycle == null || cycle.NodeCount > 0) //Cycle detected
            {
                foreach (SortNode<SetupUnit> node in cycle.NodeCollection)
                {
                    installOrderlist.Add(node.ID);
                }
                element = "Cycle detected: " +
                    String.Join("->", installOrderlist.ToArray());
                RaiseLogMessage(LogMessageSeverity.Error, element);
                result.SetInstallerResult(InstallerError.FunctionFailed, element);
            }
            else //No cycle detected
            {

                // The variable is reused to hold the sorted graph; its NodeCollection order is the
                // install order.
                cycle = graph.Sort();

                foreach (SortNode<SetupUnit> node in cycle.NodeCollection)
                {
                    installOrderlist.Add(node.ID);
                }

                element = "Setup units sorted: " +
                    String.Join("->", installOrderlist.ToArray());
                RaiseLogMessage(element);

                // Assigned only on the success branch, so a cycle never leaves a partial order
                // behind.
                m_InstallOrder = installOrderlist;
            }

            RaiseLogMessage(LogMessageSeverity.Footer, "END creating INSTALLORDER");

            RestoreContext();
            return result;
        }

        /// <summary>
        /// Computes an install order from a table with one row per setup unit and one int column
        /// per product holding Index*100. Each product in turn becomes the sort column, and every
        /// other product's column is filled or checked so it stays ascending in that order. A
        /// contradiction between two products fails the result and leaves m_InstallOrder empty.
        /// </summary>
        private InstallerResult InitializeInstallOrderTable()
        {
            SetContext("InitializeInstallOrder()");
            m_InstallOrder = new List<string>();
            InstallerResult result = new InstallerResult(InstallerAction.EnvironmentAnalyze, InstallerError.Success);

            DataTable resultTable = new DataTable("SetupUnits");
            resultTable.Columns.Add("SetupUnit", typeof(string));

            List<string> SEPROList = new List<string>();

            foreach (Product product in this.Products)
            {
                // One column per product name; a unit missing from a product keeps DBNull in that
                // column.
                resultTable.Columns.Add(product.Name, typeof(int));
                SEPROList.Add(product.Name);
            }

            foreach (SetupUnit currentUnit in this.SetupUnits)
            {
                DataRow currentRow = resultTable.NewRow();
                currentRow["SetupUnit"] = currentUnit.Name;

                foreach (Product product in this.Products)
                {
                    ProductDs.SetupUnitRow setupUnitRow =
                        product.ProductDataSet.SetupUnit.FindBySpfCode(currentUnit.Name);
                    if (setupUnitRow != null)
                    {
                        // Multiplying the index by 100 leaves room below each defined position for
                        // the gap numbers filled in later. Index 2 becomes 200.
                        currentRow[product.Name] = setupUnitRow.Index * 100;
                    }
                }

                resultTable.Rows.Add(currentRow);
            }

            //Ignoring those rows who doesn't have the same value as the first SEPRO.
            // sorting the first SEPRO and check if it is possible to sort the other SEPROS in the same order => if not =>
            resultTable.AcceptChanges();

            PrintOutSortedTable(resultTable, "Initial table");

            DataView resultView = resultTable.DefaultView;
            // The base value shrinks for each later product. With 2 products and 3 rows, the first
            // pass starts other columns at 2*(3+10)=26 and the second pass at 1*13=13.
            int productValue = SEPROList.Count + 1;
            foreach (String currentProductName in SEPROList)
            {
                productValue--;
                Dictionary<string, int> currentOrderedDict = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
                string currentProdSetupUnit = "NONE";
                foreach (string product in SEPROList)
                {
                    // Each column gets its own running counter, which is either incremented for
                    // gaps or raised to a defined value.
                    currentOrderedDict.Add(product, productValue * (resultView.Count + 10));
                }

                // Only columns other than the sort column are written in this loop, so the sorted
                // order being iterated does not shift.
                resultView.Sort = currentProductName;
                foreach (DataRowView item in resultView)
                {
                    string setupUnitName = (string)item["SetupUnit"];
                    // Rows the current product does not define are skipped in this pass and only
                    // get numbers when another product's pass reaches them.
                    if (item[currentProductName] != DBNull.Value)
                    {
                        foreach (DataColumn column in resultTable.Columns)
                        {
                            if (column.ColumnName != "SetupUnit" && column.ColumnName != currentProductName)
                            {
                                if (item[column.ColumnName] == DBNull.Value)
                                {
                                    // Gaps get the next counter value. Starting from 26, two
                                    // undefined rows get 27 and 28.
                                    item[column.ColumnName] = ++currentOrderedDict[column.ColumnName];
                                }
                                else
                                {
                                    int otherSEPRODefinition = (int)item[column.ColumnName];
                                    // A defined position lower than the running counter means this
                                    // product orders two units the other way round. For example,
                                    // 100 is seen after the counter already reached 200.
                                    if (otherSEPRODefinition < currentOrderedDict[column.ColumnName])
                                    {
                                        //Table not sorted, please change the parameterisation of the product
                                        string message = String.Format("Inconsistent order definition for the SetupUnits: '{0}' and '{1}' in the SEPRO definitions of '{2}' and '{3}'",
                                            currentProdSetupUnit, setupUnitName, currentProductName, column.ColumnName);
                                        RaiseLogMessage(LogMessageSeverity.Error, message);
                                        result.SetInstallerResult(InstallerError.FunctionFailed, message);
                                        RestoreContext();
                                        return result;
                                    }
                                    // The counter jumps to the defined value, so later gaps are
                                    // numbered just above it, for example 201.
                                    currentOrderedDict[column.ColumnName] = otherSEPRODefinition;
                                }
                            }
                        }
                        currentProdSetupUnit = setupUnitName;
                    }
                }
                PrintOutSortedTable(resultTable, "Next Product");
            }
            resultTable.AcceptChanges();
            // Sorts by all product columns in product order, so the first product's column is the
            // primary key and later columns only break ties.
            resultView.Sort = String.Join(",", SEPROList.ToArray());

            PrintOutSortedTable(resultTable, "Result");


            foreach (DataRowView rowView in resultView)
            {
                m_InstallOrder.Add((string)rowView["SetupUnit"]);
            }
            RestoreContext();
            return result;
        }

        private void PrintOutSortedTable(DataTable tab, string context)
        {
            int counter = 50;
            foreach (DataColumn column in tab.Columns)
            {
            }
            foreach (DataRowView row in tab.DefaultView)
            {
                foreach (object value in row.Row.ItemArray)
                {
                    string valueString = String.Format("{0}", value);
                }
            }
        }

        /// <summary>
        /// Exposes the list given to Initialize, including any placeholder units added in ARP mode.
        /// </summary>
        public InstallableItemList SetupUnits
        {
            get { return m_SetupUnits; }
        }


        /// <summary>
        /// Collects product datasets stored as compressed XML in registry values whose names start
        /// with DigitalCertificate_. For each distinct key, every subkey of its Products key is
        /// enumerated. Keys that repeat with different letter case are read once.
        /// </summary>
        public static List<ProductDs> GetProductInformationFromRegistry(List<String> registryKeys)
        {
            MessageSender sender = new MessageSender("ProductEnvironment");

            sender.SetContext("GetProductInformationFromRegistry()");

            List<ProductDs> foundConfigurations = new List<ProductDs>();

            // With no keys given, the EditionRegKey command-line property is used. If that is
            // absent too, the result is an empty list.
            if (registryKeys == null || registryKeys.Count == 0)
            {
                registryKeys = new List<string>();
                if (Installer.CommandLine.Properties.ContainsKey(WellKnownProductProperty.EditionRegKey.FriendlyName))
                {
                    registryKeys.Add(Installer.CommandLine.Properties[WellKnownProductProperty.EditionRegKey.FriendlyName]);
                }
            }
            List<string> listAlreadyUsedKeys = new List<string>();

            foreach (String regKeyLocation in registryKeys)
            {
                //First check, whether registry key is already used
                if (!listAlreadyUsedKeys.Contains(regKeyLocation.ToUpperInvariant()))
                {
                    listAlreadyUsedKeys.Add(regKeyLocation.ToUpperInvariant());
                    // Leading backslashes are stripped and the local-machine root name is prefixed
                    // when missing. For example "\\A\\B" becomes the root name followed by
                    // "\\A\\B\\Products".
                    string regKeyPath = regKeyLocation.TrimStart(new char[] { '\\' });
                    string hklm = RegistryEx.GetRootKeyName(RegistryEx.MsiRootKey.LocalMachine);
                    if (!regKeyPath.StartsWith(hklm, StringComparison.OrdinalIgnoreCase))
                        regKeyPath = hklm + "\\" + regKeyPath;

                    // Any path already ending in "Products", in any letter case, is left
                    // unchanged.
                    if (!regKeyPath.EndsWith("Products", StringComparison.OrdinalIgnoreCase))
                        regKeyPath += @"\Products";

                    // 1. Open the key defined in the function's first parameter. (e.g.: {901C5AF1-6AD6-4717-A5A2-017501358CE2}\\Products)
                    foreach (string currentSubKeyName in RegistryEx.GetSubKeyNames(regKeyPath))
                    {
                        string productKeyPath = regKeyPath + "\\" + currentSubKeyName;
                        foreach (String currentValueName in RegistryEx.GetValueNames(productKeyPath))
                        {
                            // 2. Enumerate all values of the current sub key.
                            if (currentValueName.StartsWith("DigitalCertificate_", StringComparison.Ordinal))
                            {
                                string digCertLocation = productKeyPath + "\\" + currentValueName;
                                // Values that read as null are skipped; the value itself holds the
                                // compressed product dataset.
                                byte[] configData = RegistryEx.GetValue<byte[]>(digCertLocation, null);
                                if (configData != null)
                                {
                                    // 3. Decompress the value.
                                    string decompressedData = CompDataSerializer.DecompressData<string>(configData);

                                    // 4. The decompressed data will be transfered to an Xml document.
                                    ProductDs rowData = new ProductDs();
                                    using (StringReader stRead = new StringReader(decompressedData))
                                    {
                                        // XmlReadMode.Auto lets the dataset take schema
                                        // information from the XML when it is present. Each value
                                        // becomes its own ProductDs.
                                        rowData.ReadXml(stRead, XmlReadMode.Auto);
                                        foundConfigurations.Add(rowData);
                                    }
                                }
                            }
                        }

                    }
                }
            }

            // Restores the context on the local sender, since this static method has no instance
            // of its own.
            sender.RestoreContext();
            return foundConfigurations;
        }

        /// <summary>
        /// Generates all relevant objects : InstallableItems:SetupUnits, InstallableItems:Features.
        /// </summary>
        /// <returns></returns>
        public InstallerResult Initialize(List<ProductDs> xmlFiles, InstallableItemList setupUnits)
        {
            // setupUnits is not checked here. It is stored, passed to products and, in ARP mode,
            // appended to.
            if (xmlFiles == null)
                throw new ArgumentNullException("xmlFiles");

            InstallerResult result = new InstallerResult(InstallerAction.EnvironmentAnalyze, InstallerError.Success);


            SetContext("Initialize()");

            m_SetupUnits = setupUnits;

            // Both lists are recreated, so a second Initialize call discards products from the
            // first one. m_FeatureAddonRelation and m_AddonAlwaysVisibilityList are not cleared
            // and keep growing.
            m_Products = new List<Product>();
            m_ProductInfos = new List<ProductInfo>();
            // readyToUseProductsAll keeps the best info per product code from the bundle and the
            // registry. Codes compare case-insensitively.
            Dictionary<string, ProductInfo> readyToUseProductsAll =
                new Dictionary<string, ProductInfo>(StringComparer.OrdinalIgnoreCase);

            // readyToUseProductsNew holds the candidates this session was asked to install: bundle
            // entries and, in ARP mode, registry entries. Only these can become Products.
            Dictionary<string, ProductInfo> readyToUseProductsNew =
                new Dictionary<string, ProductInfo>(StringComparer.OrdinalIgnoreCase);

            LogMessageSeverity severity = LogMessageSeverity.Header;
            string messageBefore = "START analyzing product configurations from bundle: ";
            int itemsCount = xmlFiles.Count;
            RaiseLogMessage(severity, messageBefore + itemsCount.ToString() + " items");
            foreach (ProductDs xmlFile in xmlFiles)
            {
                ProductInfo currentProductInfo = new ProductInfo();
                // The second argument is true here and false for registry datasets further down.
                InstallerResult currentResult = currentProductInfo.Initialize(xmlFile, true);
                if (!currentResult.Failed)
                {
                    RaiseLogMessage("Initialized: " + currentProductInfo.ToString());
                    if (!readyToUseProductsAll.ContainsKey(currentProductInfo.ProductCode))
                    {
                        readyToUseProductsAll.Add(currentProductInfo.ProductCode, currentProductInfo);
                        readyToUseProductsNew.Add(currentProductInfo.ProductCode, currentProductInfo);
                    }
                    else
                    {
                        ProductInfo previousPi = readyToUseProductsAll[currentProductInfo.ProductCode];
                        CVersion cur4DigitVersion = new CVersion(currentProductInfo.Release.OnlyFourParts);
                        CVersion prev4DigitVersion = new CVersion(previousPi.Release.OnlyFourParts);
                        if ((currentProductInfo.ProductVersion > previousPi.ProductVersion) ||
                            ((currentProductInfo.ProductVersion == previousPi.ProductVersion) && (cur4DigitVersion > prev4DigitVersion)))
                        {
                            readyToUseProductsAll[currentProductInfo.ProductCode] = currentProductInfo;
                            readyToUseProductsNew[currentProductInfo.ProductCode] = currentProductInfo;
                        }
                    }
                }
                else
                {
                    RaiseLogMessage(LogMessageSeverity.Important, "Error initializing product configuration: " + currentResult.ErrorMessage);
                }

                // Checked independently of Failed, so an info-level result is both logged as a
                // warning and carried as a child result.
                if (currentResult.IsInfo)
                {
                    RaiseLogMessage(LogMessageSeverity.Important, "Warning info initializing product configuration: " + currentResult.ErrorMessage);

                    result.ChildResults.Add(currentResult);
                }


                #region  Get Product configurator info

                foreach (ProductDs.PropertyRow productInfo in xmlFile.Property)
                {
                    if (productInfo.Property.ToLower() == configuratorVersion)
                    {
                        // The last bundle dataset with this property sets the value.
                        double.TryParse(productInfo.Value, out m_ProductVersionNumber);
                    }
                }

                #endregion

                #region  Checking installation level of selected addon

                //Organize Dictionary Feature : List<int> addonLevels
                foreach (var featureAddonRelation in xmlFile.AddOnFeatureRelation)
                {
                    //Check selected addon is due install or not => If due install :  visibility = "OnSelection"
                    ProductDs.AddOnRow[] currentAddOnRows = xmlFile.AddOn.Select(xmlFile.AddOn.AddOnColumn.ColumnName + "='" + featureAddonRelation.AddOn_ + "'") as ProductDs.AddOnRow[];
                    // An add-on is related to a feature when it has no AddOn row or its visibility
                    // equals OnSelection, ignoring case.
                    if (currentAddOnRows.Length == 0 || String.Equals(currentAddOnRows[0].Visibility, m_Onselection, StringComparison.OrdinalIgnoreCase))
                    {
                        List<string> addonList;
                        if (!m_FeatureAddonRelation.TryGetValue(featureAddonRelation.Feature_, out addonList))
                        {
                            addonList = new List<string>();
                            m_FeatureAddonRelation.Add(featureAddonRelation.Feature_, addonList);

                        }
                        addonList.Add(featureAddonRelation.AddOn_);
                    }
                }
                foreach (var addon in xmlFile.AddOn)
                {
                    var currentAddOnRows = addon as ProductDs.AddOnRow;

                    // Visibility is compared ignoring case, so "always" also counts.
                    if (String.Equals(currentAddOnRows.Visibility, m_Always, StringComparison.OrdinalIgnoreCase))
                    {
                        m_AddonAlwaysVisibilityList.Add(currentAddOnRows.AddOn);
                    }
                }

                #endregion

                // Every info is kept, including those that failed to initialize, so ProductInfos
                // and the mandatory check can report them.
                m_ProductInfos.Add(currentProductInfo);
            }
            RaiseLogMessage(LogMessageSeverity.Footer, "END analyzing product configurations from bundle");

            #region analyzing product configurations found in the registry

            // In ARP mode only the EditionKey global property is read. Otherwise the registry
            // location of every ready bundle product is used, and repeats are filtered by
            // GetProductInformationFromRegistry.
            List<String> ProductCodes = new List<string>();

            if (Installer.CommandLine.ARPMode)
            {
                ProductCodes.Add(Installer.GlobalProperties["EditionKey"].Value);
            }
            else
            {
                foreach (ProductInfo pi in readyToUseProductsAll.Values)
                {
                    ProductCodes.Add(pi.EditionRegKey);
                }
            }

            List<ProductDs> registryProductInfos = new List<ProductDs>();

            // Registry data is skipped in configurator mode unless ARP mode is also set.
            if (Installer.CommandLine.ARPMode || !Installer.CommandLine.ConfiguratorMode)
            {
                registryProductInfos = GetProductInformationFromRegistry(ProductCodes);
            }

            severity = LogMessageSeverity.Header;
            messageBefore = "START analyzing product configurations found in registry: ";
            itemsCount = registryProductInfos.Count;
            RaiseLogMessage(severity, messageBefore + itemsCount.ToString() + " items");

            foreach (ProductDs productDs in registryProductInfos)
            {
                ProductInfo productInfo;
                InstallerResult initResult;
                if (Installer.CommandLine.ARPMode)
                {
                    #region Initialize SEPROInfo with Data from MSIMedia for ARP Display

                    // Each setup unit named in the registry dataset but missing from the list gets
                    // a placeholder unit with version 1 installed and available, so products built
                    // from this dataset can find it.
                    foreach (ProductDs.SetupUnitRow SetupUnitRow in productDs.SetupUnit)
                    {
                        if (!setupUnits.Contains(SetupUnitRow.SpfCode))
                        {
                            SetupUnit arpSetupUnit = new SetupUnit(SetupUnitRow.SpfCode, new CVersion("1"), new CVersion("1"));

                            setupUnits.Add(arpSetupUnit);

                        }
                    }

                    productInfo = new ProductInfo();

                    // This first initialization only provides the product code and registry keys
                    // for rebuilding the dataset. Its result is ignored and the info is created
                    // again below.
                    productInfo.Initialize(productDs, false);

                    RaiseLogMessage(LogMessageSeverity.Header, "START initializing SEPRO for ARP: " + productInfo.ProductCode);

                    // Each value name under the product's Clients key is treated as a product code
                    // under the same Products key, whose DisplayName is read next.
                    string RegKeyPath = General.CombinePath(productInfo.EditionRegKey, @"Products\" + productInfo.ProductCode + @"\Clients");

                    List<string> lstClients = new List<string>();
                    List<string> lstClientIds = new List<string>();

                    if (RegistryEx.KeyExists(RegKeyPath))
                    {
                        lstClients = RegistryEx.GetValueNames(RegKeyPath);
                    }

                    RaiseLogMessage(string.Format("SEPRO-Clients RegKey '{0}' contains following items: '{1}'", RegKeyPath, string.Join("," , lstClients.ToArray())));

                    foreach (string client in lstClients)
                    {
                        RaiseLogMessage("Analyzing client: " + client);

                        RegKeyPath = General.CombinePath(productInfo.EditionRegKey, @"Products\" + client + @"\DisplayName");

                        string strClientName = RegistryEx.GetValue<string>(RegKeyPath, null);


                        RaiseLogMessage("Name of the client: " + strClientName);

                        //Check client was uninstalled //Check the not removed Global Toolbox Feature
                        if (string.IsNullOrEmpty(strClientName))
                        {
                            RaiseLogMessage(LogMessageSeverity.Important, "Client seem to be no more present, despite the presense of the client entry. Client will be ignored");
                            continue;
                        }


                        ProductDs.LocalizedConditionRow LConditionRow = productDs.LocalizedCondition.NewLocalizedConditionRow();

                        LConditionRow.Condition = "CondOptProduct_" + client;
                        LConditionRow.Message = strClientName;
                        // The condition checks the __FA_ property of the client's valid property
                        // name against "Remove". For a name N the value reads [__FA_N]='Remove'.
                        LConditionRow.ConditionValue ="[__FA_" + Property.GetValidPropertyName(client) +"]='"+ SelectionAction.Remove.ToString()+"'";

                        lstClientIds.Add(LConditionRow.Condition);

                        productDs.LocalizedCondition.AddLocalizedConditionRow(LConditionRow);
                    }

                    // Builds one visible feature, named after the product code, at level 1. Its
                    // title is the product's DisplayName and DisplayVersion, and every client
                    // condition is joined into its uninstall conditions.
                    ProductDs.FeatureRow newFeature = productDs.Feature.NewFeatureRow();
                    newFeature.Display = 1;
                    newFeature.Feature = Property.GetValidPropertyName(productInfo.ProductCode);
                    string strFeatureTitle = RegistryEx.GetValue<string>(General.CombinePath(productInfo.ProductRegKey, "DisplayName"), string.Empty) + " " + RegistryEx.GetValue<string>(General.CombinePath(productInfo.ProductRegKey, WellKnownProductProperty.DisplayVersion.FriendlyName), string.Empty);

                    newFeature.Title = strFeatureTitle;
                    newFeature.Version = 1;
                    newFeature.Level = 1;
                    if (lstClientIds.Count > 0)
                    {
                        newFeature.ConditionUninstall = string.Join(",", lstClientIds.ToArray());
                    }

                    productDs.Feature.AddFeatureRow(newFeature);

                    //Assigning the features to the component. If a REG or FILE or FONT component is not referenced, the install fails.
                    //It is not possible to reference the file or registry in the FeatureComponent table
                
                    List<string> lstAssignedComponents = new List<string>();

                    // Each component id, compared upper-case, is moved to the new feature once. A
                    // component listed by several rows keeps its other rows on their old features
                    // until those features are deleted.
                    foreach (ProductDs.FeatureComponentRow row in productDs.FeatureComponent)
                    {
                        string str = row.Component_.ToUpperInvariant();
                        if (!lstAssignedComponents.Contains(str))
                        {
                            row.FeatureRow = newFeature;
                            lstAssignedComponents.Add(str);
                        }
                    }
                    // Walks backwards so deleting rows does not shift the indexes still to be
                    // visited. AcceptChanges then commits the deletions, leaving the new feature
                    // as the only one.
                    for (int i = productDs.Feature.Count - 1; i >= 0; i--)
                    {
                        ProductDs.FeatureRow currentFeature = productDs.Feature[i];
                        if (!ReferenceEquals(currentFeature, newFeature))
                        {
                            currentFeature.Delete();
                        }
                    }
                    productDs.AcceptChanges();


                    RaiseLogMessage(LogMessageSeverity.Footer, "END initializing SEPRO for ARP: " + productInfo.ProductCode);

                    #endregion
                }

                productInfo = new ProductInfo();

                // Re-initializes from the rebuilt dataset. This result decides whether the
                // registry entry competes for its product code.
                initResult = productInfo.Initialize(productDs, false);
                if (!initResult.Failed)
                {
                    RaiseLogMessage("Initialized: " + productInfo.ToString());
                    // Outside ARP mode a registry entry only joins the All map. There it can
                    // supersede a bundle entry and block that product from being initialized.
                    if (!readyToUseProductsAll.ContainsKey(productInfo.ProductCode))
                    {
                        readyToUseProductsAll.Add(productInfo.ProductCode, productInfo);
                        if (Installer.CommandLine.ARPMode)
                        {
                            readyToUseProductsNew.Add(productInfo.ProductCode, productInfo);
                        }
                    }
                    else
                    {
                        ProductInfo previousPi = readyToUseProductsAll[productInfo.ProductCode];
                        /* Increase reliability of version comparison. */
                        CVersion cur4DigitVersion = new CVersion(productInfo.Release.OnlyFourParts);
                        CVersion prev4DigitVersion = new CVersion(previousPi.Release.OnlyFourParts);
                        // Unlike the bundle loop, a higher four-part Release alone is enough to
                        // replace the previous entry, even without an equal ProductVersion.
                        if ((productInfo.ProductVersion > previousPi.ProductVersion) ||
                            (cur4DigitVersion > prev4DigitVersion))
                        {
                            readyToUseProductsAll[productInfo.ProductCode] = productInfo;
                            if (Installer.CommandLine.ARPMode)
                            {
                                readyToUseProductsNew[productInfo.ProductCode] = productInfo;
                            }
                        }
                    }
                }
                else
                {
                    RaiseLogMessage(LogMessageSeverity.Important, "Error initializing product configuration: " + initResult.ErrorMessage);
                }

                m_ProductInfos.Add(productInfo);
            }

            // Links bundle infos to installed (non-bundle) infos with the same code. Each
            // installed info points back to the last bundle info processed, and each bundle info
            // keeps the installed info with the highest ProductVersion.
            foreach (ProductInfo productInfo in m_ProductInfos)
            {
                productInfo.RefreshInstallState();
                if (productInfo.IsBundleProduct)
                {
                    foreach (ProductInfo piSearched in m_ProductInfos)
                    {
                        if (productInfo.ProductCode == piSearched.ProductCode && !piSearched.IsBundleProduct)
                        {
                            piSearched.CorrespondingProductInfo = productInfo;

                            if (productInfo.CorrespondingProductInfo == null)
                            {
                                productInfo.CorrespondingProductInfo = piSearched;
                            }
                            else if (productInfo.CorrespondingProductInfo.ProductVersion < piSearched.ProductVersion)
                            {
                                productInfo.CorrespondingProductInfo = piSearched;
                            }
                        }
                    }
                }
            }

            RaiseLogMessage(LogMessageSeverity.Footer, "END analyzing product configurations from registry");

            #endregion

            #region Initializing products

            severity = LogMessageSeverity.Header;
            messageBefore = "START initializing products. Requested products count: ";
            itemsCount = readyToUseProductsNew.Count;
            RaiseLogMessage(severity, messageBefore + itemsCount.ToString());

            // Only requested infos become Products. Each one is skipped on an info-level result,
            // initialized when it is still the best for its code, and otherwise marked as
            // superseded.
            foreach (ProductInfo currentProductInfo in readyToUseProductsNew.Values)
            {
                if (currentProductInfo.InitResult.IsInfo)
                {
                    RaiseLogMessage(" ");
                    RaiseLogMessage(LogMessageSeverity.Notice, "Skip initializing product (due not fulfilled condition): " + currentProductInfo);
                    RaiseLogMessage(" ");
                    continue;
                }

                // A reference mismatch means a newer or more valuable entry, usually from the
                // registry, replaced this one in the All map.
                if (ReferenceEquals(currentProductInfo, readyToUseProductsAll[currentProductInfo.ProductCode]))
                {
                    RaiseLogMessage("Start initializing product: " + currentProductInfo.ToString());

                    // Product creation is wrapped in an add-on notification. A failed notifier
                    // result stops the product from being created, and a created product is handed
                    // back through notifier.Data.
                    using (AddOnNotifier notifier = new AddOnNotifier(InstallerAction.ProductInit, currentProductInfo.InitResult, currentProductInfo.ProductDataSet))
                    {
                        if (!notifier.Result.Failed)
                        {
                            Product product = new Product();

                            // The environment passes itself so the product can reach it while
                            // initializing.
                            InstallerResult productResult = product.Initialize(currentProductInfo.ProductDataSet, setupUnits, this);
                            if (!productResult.Failed)
                            {
                                RaiseLogMessage("Product initialized: " + product.ToString());
                                m_Products.Add(product);
                                notifier.Data = product;
                            }
                            else
                            {
                                // The worst result is copied into the info's InitResult instead of
                                // the environment result. The mandatory check later decides
                                // whether it fails the whole run.
                                productResult = InstallerResult.GetWorstResult(productResult);
                                currentProductInfo.InitResult.SetInstallerResult(productResult.Result, productResult.ErrorMessage);
                                if (productResult.Failed)
                                {
                                    RaiseLogMessage("Product initialized failed (but not as error treated): " + productResult.ErrorMessage);
                                }
                            }
                        }
                    }
                }
                else
                {
                    ProductInfo other = readyToUseProductsAll[currentProductInfo.ProductCode];
                    // Copies the display data of the winning entry into this info's properties,
                    // for example "[ProductName] [DisplayVersion]" resolved against the installed
                    // product.
                    new Property("AlreadyInstalled", other.ResolveProperties("[ProductName] [DisplayVersion]"), currentProductInfo.Properties);
                    new Property("AlreadyInstalledRelease", other.ResolveProperties("[Release]"), currentProductInfo.Properties);
                    new Property("AlreadyInstalledDisplayVersion", other.ResolveProperties("[DisplayVersion]"), currentProductInfo.Properties);
                    new Property("AlreadyInstalledProductName", other.ResolveProperties("[ProductName]"), currentProductInfo.Properties);

                    // If the edition version is lower than the installed product's version, the
                    // reason is a more valuable edition; otherwise it is a newer version.
                    if (currentProductInfo.ProductEditionVersion < other.ProductVersion)
                    {
                        currentProductInfo.InitResult.SetInstallerResult(InstallerError.ProductInitMoreValuableEditionInstalled, "Bigger edition of the product is already installed");
                    }
                    else
                    {
                        currentProductInfo.InitResult.SetInstallerResult(InstallerError.ProductInitNewerVersionInstalled, "Bigger version of the product is already installed");
                    }

                    RaiseLogMessage("Product configuration will be ignored due to not actual version: " + currentProductInfo.ToString());
                }
            }
            RaiseLogMessage(LogMessageSeverity.Footer, "END initializing products");

            #endregion

            #region Set Flag IsMandatory

            RaiseLogMessage(LogMessageSeverity.Header, "START looking for mandatory products");
            List<ProductInfo> mandatoryProductInfos = new List<ProductInfo>();

            if (Installer.IsInitialized && Installer.Parameterization != null && Installer.Parameterization.LanlenorIniInstance != null)
            {
                RaiseLogMessage("Parameterization is present. Checking MANDATORYSEPRO key in GENERAL section of LANLENOR.ini...");
                // The value is a list of product codes separated by ',' or ';'. Empty entries are
                // dropped, so "A;B,,C" gives A, B and C.
                string msp = Installer.Parameterization.LanlenorIniInstance.ReadSectionValue<string>(LanlenorIni.Definition.General.MandatorySepro, string.Empty);
                RaiseLogMessage("MANDATORYSEPRO=" + msp);
                if (!string.IsNullOrEmpty(msp))
                {
                    string[] mandatorySepros = msp.Split(new char[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (string sepro in mandatorySepros)
                    {
                        // Lookup uses the case-insensitive comparer of the New map. Codes known
                        // only from the registry outside ARP mode count as missing and add a
                        // failing child result.
                        if (readyToUseProductsNew.ContainsKey(sepro))
                        {
                            RaiseLogMessage("Setting 'mandatory' flag for SEPRO: " + sepro);

                            ProductInfo pi = readyToUseProductsNew[sepro];
                            if (!pi.IsMandatory)
                            {
                                pi.IsMandatory = true;
                                mandatoryProductInfos.Add(pi);
                            }
                        }
                        else
                        {
                            RaiseLogMessage(LogMessageSeverity.Important, "Mandatory SEPRO is not present in the bundle: " + sepro);
                            result.ChildResults.Add(new InstallerResult(InstallerAction.ProductInit, InstallerError.ProductInitFailed, "Mandatory SEPRO not found: " + sepro));
                        }
                    }
                }
            }

            // With exactly one requested product, that product is mandatory. The loop body runs
            // once and breaks.
            if (readyToUseProductsNew.Count == 1)
            {
                RaiseLogMessage("There is only one requested SEPRO in current session. It becomes 'mandatory' flag automatically");
                foreach (ProductInfo productInfo in readyToUseProductsNew.Values)
                {
                    RaiseLogMessage(productInfo.CodeVersionKey + " is mandatory");

                    if (productInfo.IsMandatory == false)
                    {
                        productInfo.IsMandatory = true;
                        mandatoryProductInfos.Add(productInfo);
                    }
                    break;
                }
            }

            // When nothing is mandatory and no product initialized, every requested entry becomes
            // mandatory. That way their init failures reach the result in the next step.
            if (mandatoryProductInfos.Count == 0 && m_Products.Count == 0)
            {
                RaiseLogMessage(LogMessageSeverity.Attention, "No products were initialized and no product is defined as mandatory. Doing so as if all products were mandatory.");

                foreach (ProductInfo productInfo in readyToUseProductsNew.Values)
                {
                    productInfo.IsMandatory = true;
                    mandatoryProductInfos.Add(productInfo);
                }
            }
            #region Set Environment Error for mandatory SEPRO  not found

            if (!result.Failed)
            {
                // Each mandatory info whose own initialization failed adds its InitResult as a
                // child result, so the failure is carried in the returned result.
                foreach (ProductInfo productInfo in m_ProductInfos)
                {
                    if (productInfo.IsMandatory == true && productInfo.InitResult.Failed == true)
                    {
                        RaiseLogMessage(LogMessageSeverity.Important, "Mandatory product could not be initialized. Setting failure flag for " + productInfo.CodeVersionKey);
                        result.ChildResults.Add(productInfo.InitResult);
                    }
                }
            }

            #endregion
            RaiseLogMessage(LogMessageSeverity.Footer, "END looking for mandatory products");

            #endregion

            if (!result.Failed)
            {
                foreach (ProductLanguage pl in Installer.ProductLanguages)
                {
                    pl.RefreshInstallState();
                    // Languages that must be installed are requested local before any command-line
                    // language selection is applied.
                    if (pl.MustBeInstalled && pl.State != SelectionState.Local)
                    {
                        pl.SetRequest(SelectionAction.AddLocal);
                    }
                }

                #region Language is specified in InputArgs as InstallLanguage or InstallLanguages (different calling recomendations)

                string langs = null;
                // InstallLanguage is read first; InstallLanguages is only used when the first is
                // missing or empty.
                if (Installer.GlobalProperties.Contains(WellKnownProductProperty.InstallLanguage.FriendlyName))
                {
                    langs = Installer.GlobalProperties[WellKnownProductProperty.InstallLanguage.FriendlyName].Value;
                }

                if (string.IsNullOrEmpty(langs) && Installer.GlobalProperties.Contains(WellKnownProductProperty.InstallLanguages.FriendlyName))
                {
                    langs = Installer.GlobalProperties[WellKnownProductProperty.InstallLanguages.FriendlyName].Value;
                }
                if (!string.IsNullOrEmpty(langs))
                {
                    RaiseLogMessage(LogMessageSeverity.Important, string.Format("Commandline parameter {0} found: {1}", WellKnownProductProperty.InstallLanguage.FriendlyName, langs));
                    if (!string.IsNullOrEmpty(langs))
                    {
                        // Listed languages are requested local, and every other language not
                        // marked MustBeInstalled is requested for removal. For "A;B", A and B are
                        // added and C is removed. Empty entries are logged as not found.
                        string[] selectedLangs = langs.Split(new char[] { ';', ',' });
                        List<ProductLanguage> langsThatShouldBeInstalled = new List<ProductLanguage>();
                        foreach (string slang in selectedLangs)
                        {
                            if (Installer.ProductLanguages.Contains(slang))
                            {
                                ProductLanguage pl = Installer.ProductLanguages[slang];
                                langsThatShouldBeInstalled.Add(pl);
                                pl.SetRequest(SelectionAction.AddLocal);
                                RaiseLogMessage("Setting request for INSTALLING of product language: " + pl);
                            }
                            else
                            {
                                RaiseLogMessage(LogMessageSeverity.Important, "Requested install language not found: " + slang);
                            }
                        }
                        foreach (ProductLanguage pl in Installer.ProductLanguages)
                        {
                            if (!langsThatShouldBeInstalled.Contains(pl) && !pl.MustBeInstalled)
                            {
                                pl.SetRequest(SelectionAction.Remove);
                                RaiseLogMessage("Setting request for REMOVING of product language: " + pl);
                            }
                        }
                    }
                }

                #endregion

                m_IsMaintenanceMode = false;
                m_IsInstallLevelActive = true;
                m_IsUpgradeMode = false;
                // An interrupted installation turns install levels off, because its saved feature
                // requests are restored at the end.
                if (Installer.InterruptedInstallation.InterruptedInstallationDetected)
                {
                    m_IsInstallLevelActive = false;
                }

                #region Install Mode

                // State codes: 0 means no unit said anything, 1 means some unit said NO, 2 means
                // some unit said YES. The value is passed by ref, so it accumulates across all
                // products.
                int installedDesktopIconState = 0;
                string msiDesktop = WellKnownBundleProperty.CreateDesktopIcon.FriendlyName;
                List<string> mandatoryProductsCodes = new List<string>();
                foreach (ProductInfo mpi in mandatoryProductInfos)
                {
                    mandatoryProductsCodes.Add(mpi.ProductCode);
                }

                int installedStartMenuShortcutState = 0;
                string msiStartMenu = WellKnownBundleProperty.CreateStartMenu.FriendlyName;

                foreach (Product p in m_Products)
                {
                    p.RefreshInstallState();
                    // The first product moves the mode from Undef to Install; without products the
                    // mode stays Undef.
                    if (InstallationMode == InstallMode.Undef)
                    {
                        InstallationMode = InstallMode.Install;
                    }

                    // Only mandatory products that are already present affect maintenance and
                    // upgrade. The mode ends up as the value set by the last such product
                    // processed.
                    if ((p.State != SelectionState.Absent) && mandatoryProductsCodes.Contains(p.ProductCode))
                    {
                        m_IsMaintenanceMode = true;
                        InstallationMode = InstallMode.Modify;

                        // Equal versions mean plain maintenance, so the install level no longer
                        // limits the user's selection. A lower installed version switches to
                        // Upgrade.
                        if (p.VersionInstalled == p.VersionAvailable)
                        {
                            m_IsInstallLevelActive = false;
                        }
                        else if (p.VersionInstalled < p.VersionAvailable)
                        {
                            m_IsUpgradeMode = true;
                            InstallationMode = InstallMode.Upgrade;
                        }
                    }

                    ReadMsiPropertyValue(p, msiDesktop, ref installedDesktopIconState);
                    ReadMsiPropertyValue(p, msiStartMenu, ref installedStartMenuShortcutState);

                    RaiseLogMessage(LogMessageSeverity.Header, "PRODUCT PROPERTIES initialized:");

                    foreach (Property property in p.Properties)
                    {
                        RaiseLogMessage(property.ToString());
                    }

                    RaiseLogMessage(LogMessageSeverity.Footer, "END PRODUCT PROPERTIES list");
                }

                if (Installer.IsInitialized && Installer.Parameterization != null && Installer.Parameterization.LanlenorIniInstance != null)
                {
                    // An integer in the ini replaces the state gathered from the products. For
                    // example "2" leads to YES, "1" to NO, and "0" leaves the property unset.
                    string createDt = Installer.Parameterization.LanlenorIniInstance.ReadSectionValue<string>(LanlenorIni.Definition.DialogProductSelection.ShowCreateDesktopIconCheckbox, string.Empty);
                    if (!string.IsNullOrEmpty(createDt))
                    {
                        int doCreate = 0;
                        if (Int32.TryParse(createDt, out doCreate))
                        {
                            RaiseLogMessage("Global bundle CreateDesktpIcon setting read from Lanlenor2.ini : " + doCreate);
                            installedDesktopIconState = doCreate;
                        }
                        else
                        {
                            RaiseLogMessage(LogMessageSeverity.Important, "Setting " + LanlenorIni.Definition.DialogProductSelection.ShowCreateDesktopIconCheckbox + " could not be parced, please check in lanlenor2.ini");
                        }
                    }
                }

                // 1 maps to "NO" and 2 to "YES". The desktop property is never set in PlayMode,
                // while the start-menu property below has no such condition.
                if ((installedDesktopIconState > 0) && !Installer.CommandLine.PlayMode)
                {
                    Installer.BundleProperties.SetPropertyValue(msiDesktop, installedDesktopIconState == 1 ? "NO" : "YES");

                    RaiseLogMessage("Setting global CREATEDESKTOPICON property to " + Installer.BundleProperties[msiDesktop].Value);
                }
                else
                {
                    RaiseLogMessage("Global CREATEDESKTOPICON propety won't be set");
                }

                if (installedStartMenuShortcutState > 0)
                {
                    Installer.BundleProperties.SetPropertyValue(msiStartMenu, installedStartMenuShortcutState == 1 ? "NO" : "YES");

                    RaiseLogMessage("Setting global CREATESTARTMENUICON property to " + Installer.BundleProperties[msiStartMenu].Value);
                }
                else
                {
                    RaiseLogMessage("Global CREATESTARTMENUICON propety won't be set");
                }

                #endregion

                #region Install / Uninstall Order

                // The uninstall order is always computed, because GetChangedUnits and the
                // inventory maps depend on it. The install order is computed only outside ARP
                // mode.
                result.ChildResults.Add(InitializeUninstallOrder(setupUnits));


                if (!Installer.CommandLine.ARPMode)
                {
                    result.ChildResults.Add(InitializeInstallOrderGraph(setupUnits));
                }
                else
                {
                    m_InstallOrder = new List<string>();
                }

                #endregion

            }

            if (!result.Failed)
            {
                // Runs after the orders, since it only lists products whose installed version is
                // known.
                CreateBundleProperyForInstalledProducts();
            }

            if (!result.Failed)
            {
                if (Installer.CommandLine.ARPMode)
                {
                    List<String> lstAllSetupLanguages = new List<string>();

                    foreach (Product p in m_Products)
                    {
                        String setupParPath;
                        // In ARP mode the bundle title comes from LANLENOR_ARP_DisplayName, then
                        // MAIN_EDITIONDISPLAYNAME, then the package DisplayName cut at the first "
                        // - ". For example "Name - Edition" gives "Name". Each product with a main
                        // package overwrites the title.
                        if (p.EditionMainPackage != null)
                        {
                            #region Get EditionName

                            setupParPath = null;

                            if (setupParPath == null)
                            {
                                if (p.EditionMainPackage.Properties.Contains("LANLENOR_ARP_DisplayName"))
                                {
                                    setupParPath = p.EditionMainPackage.Properties["LANLENOR_ARP_DisplayName"].Value;
                                }

                                if (string.IsNullOrEmpty(setupParPath))
                                {
                                    if (p.EditionMainPackage.Properties.Contains("MAIN_EDITIONDISPLAYNAME"))
                                    {
                                        setupParPath = p.EditionMainPackage.Properties["MAIN_EDITIONDISPLAYNAME"].Value;
                                    }
                                    if (string.IsNullOrEmpty(setupParPath))
                                    {
                                        setupParPath = p.EditionMainPackage.DisplayName;
                                        
                                        if (!string.IsNullOrEmpty(setupParPath))
                                        {
                                            setupParPath = setupParPath.Split(new String[] { " - " }, StringSplitOptions.None)[0];
                                        }
                                    }
                                }

                                Installer.BundleProperties[WellKnownBundleProperty.BundleTitle.ToString()].RawValue = setupParPath;
                                Installer.BundleProperties[WellKnownBundleProperty.BundleTitleShort.ToString()].RawValue = setupParPath;
                            }

                            #endregion
                        }

                        // Each product's last installed bundle may list setup languages. Lists are
                        // merged in first-seen order without duplicates, so "a;b" and "b;c" give
                        // "a;b;c".
                        string lastInstalledBundle = RegistryEx.GetValue<string>(General.CombinePath(p.ProductRegKey, "LastInstallBundle"), null);

                        if (!string.IsNullOrEmpty(lastInstalledBundle))
                        {
                            string regValuePath = General.CombinePath(p.BundlesRegKey, lastInstalledBundle); //BundleRegkeyPath
                            regValuePath = General.CombinePath(regValuePath, "SetupLanguages");

                            string setupLanguages = RegistryEx.GetValue<string>(regValuePath, string.Empty);

                            if (!string.IsNullOrEmpty(setupLanguages))
                            {
                                RaiseLogMessage(string.Format("Setup Language order found in registry. Product: {0}; Order: {1}; Bundle: {2} ", p.ProductCode, setupLanguages, regValuePath));
                                var lstSetuplanguages = setupLanguages.Split(';');

                                foreach (var s in lstSetuplanguages)
                                {
                                    if (!lstAllSetupLanguages.Contains(s))
                                        lstAllSetupLanguages.Add(s);
                                }
                            }
                        }
                    }
                    if (lstAllSetupLanguages.Count > 0)
                    {
                        Installer.Parameterization.SetupLanguageOrder = string.Join(";", lstAllSetupLanguages.ToArray());
                    }
                }
            }

            if (!result.Failed)
            {
                // The interrupted installation is restored last, so its saved languages, desktop
                // icon and feature requests override the requests set above.
                if (Installer.InterruptedInstallation.InterruptedInstallationDetected)
                {
                    ReinitializeInterruptedInstallation();
                }
            }

            RaiseLogMessage(LogMessageSeverity.Header, "START Product Environment initialization summary");

            if (!result.Failed)
            {
                // A run without errors but without any product is turned into a failure here.
                if (Products == null || Products.Count == 0)
                {
                    RaiseLogMessage(LogMessageSeverity.Error, "ProductEnvironment analysis completed without errors, but no products could be initialized. Setting error state.");
                    result.ChildResults.Add(new InstallerResult(InstallerAction.ProductInit, InstallerError.ProductInitFailed, "Couldn't initialize no products"));
                }
            }

            if (Installer.CommandLine.UnattendedMode)
            {
                if (Installer.CommandLine.Properties.ContainsKey(WellKnownProductProperty.InstallLevel.FriendlyName))
                {
                    if (!Installer.InterruptedInstallation.InterruptedInstallationDetected)
                    {
                        // Only logs a warning. The INSTALLLEVEL argument is not applied in this
                        // method.
                        if (!IsInstallLevelActive)
                        {
                            RaiseLogMessage(LogMessageSeverity.Warning, " Ignoring INSTALLLEVEL command line parameter! This argument will not be evaluated in case of maintenance installation (modify / repair). It will only be considered in first installation.");
                        }
                    }

                }
            }

            // Logs each child result, as Warning or Error for failures and as plain text
            // otherwise.
            foreach (InstallerResult childResult in result.ChildResults)
            {
                if (childResult.Failed)
                {
                    LogMessageSeverity severity1 = LogMessageSeverity.Error;
                    if (childResult.IsWarning)
                    {
                        severity1 = LogMessageSeverity.Warning;
                    }
                    RaiseLogMessage(severity1, childResult.ErrorMessage);
                }
                else
                {
                    RaiseLogMessage(childResult.ToString());
                }
            }


            RaiseLogMessage(LogMessageSeverity.Footer, "END Product Environment initialization summary");

            RestoreContext();
            return result;
        }

        /// <summary>
        /// Scans the product's BundleProductPlus units for the property unless the product itself
        /// disables it. YES sets the value to 2 and stops; NO sets it to 1 only when it is still 0.
        /// Units NO then YES give 1, then 2; a value of 2 from an earlier product is never lowered.
        /// </summary>
        private void ReadMsiPropertyValue(Product product, string msiPropertyName, ref int msiPropertyValue)
        {
            RaiseLogMessage(string.Format("Start check SEPRO {0} settings...", msiPropertyName));

            // A missing product-level property counts as enabled; a present one must convert to
            // true for the units to be checked.
            if (!product.Properties.Contains(msiPropertyName) || General.ConvertString(product.Properties[msiPropertyName].Value, true))
            {
                foreach (SetupUnit setupUnit in product.SetupUnitsThisProduct)
                {
                    if ((setupUnit.SetupClass & UnitType.BundleProductPlus) == UnitType.BundleProductPlus)
                    {
                        MsiSetupPlus msiSetupPlus = setupUnit.MsiSetup as MsiSetupPlus;
                        if (msiSetupPlus != null && msiSetupPlus.Properties.Contains(msiPropertyName))
                        {
                            bool desktopState = General.ConvertString(msiSetupPlus.Properties[msiPropertyName].Value, false);
                            if (desktopState)
                            {
                                RaiseLogMessage(string.Format("{0} property is set to 'YES' in SetupUnit: {1}", msiPropertyName, setupUnit.Name));
                                msiPropertyValue = 2;
                                break;
                            }
                            else
                            {
                                RaiseLogMessage(string.Format("{0} property is set to 'NO' in SetupUnit: {1}", msiPropertyName, setupUnit.Name));
                                if (msiPropertyValue == 0)
                                {
                                    msiPropertyValue = 1;
                                }
                            }
                        }
                        else
                        {
                            RaiseLogMessage(LogMessageSeverity.Debug, string.Format("{0} property is not available in SetupUnit: {1}", msiPropertyName, setupUnit.ToString()));
                        }
                    }
                    else
                    {
                        RaiseLogMessage(LogMessageSeverity.Debug, "Ignore not Plus SetupUnit: " + setupUnit.ToString());
                    }
                }
            }
            else
            {
                RaiseLogMessage(string.Format("{0} functionality is disabled on SEPRO level", msiPropertyName));
            }

            RaiseLogMessage(string.Format("Value for {0} of this SEPRO determined: {1}", msiPropertyName, msiPropertyValue.ToString()));
            RaiseLogMessage(string.Format("End check SEPRO {0} settings...", msiPropertyName));
        }


        /// <summary>
        /// Replays the saved state of an interrupted run: setup language, install directory (when
        /// changeable), product languages, desktop icon and per-feature requests. The install level
        /// is also switched off so these requests are not overridden.
        /// </summary>
        private void ReinitializeInterruptedInstallation()
        {
            SetContext("ReinitializeInterruptedInstallation()");
            InterruptedInstallation ii = Installer.InterruptedInstallation;

            RaiseLogMessage(LogMessageSeverity.Header, "RESTORING interrupted installation");

            m_IsInstallLevelActive = false;
            RaiseLogMessage("Setting setup language to: " + ii.SetupLanguage.ToString());
            Installer.SetupLanguageId = ii.SetupLanguage;

            if (Installer.InstallDirCanBeChanged)
            {
                RaiseLogMessage("Setting InstallDir to " + ii.InstallDir);
                Installer.InstallDir = ii.InstallDir;
            }
            else
            {
                RaiseLogMessage("InstallDir cannot be changed");
            }
            foreach (ProductLanguage pl in Installer.ProductLanguages)
            {
                // Saved languages are requested local unless already intended; every other
                // language is requested for removal unless already not intended.
                if (ii.ProductLanguages.Contains(pl.Id))
                {
                    if (!pl.IntendsToBeInstalled())
                    {
                        pl.SetRequest(SelectionAction.AddLocal);
                        RaiseLogMessage("Install product language: " + pl);
                    }
                    else
                    {
                        RaiseLogMessage("Product language already intends to be local: " + pl);
                    }
                }
                else
                {
                    if (pl.IntendsToBeInstalled())
                    {
                        pl.SetRequest(SelectionAction.Remove);
                        RaiseLogMessage("Uninstall product language: " + pl);
                    }
                    else
                    {
                        RaiseLogMessage("Product language already intends NOT to be installed: " + pl);
                    }
                }
            }

            Installer.BundleProperties.SetPropertyValue(WellKnownBundleProperty.CreateDesktopIcon.FriendlyName, ii.CreateDesktopIcon);

            RaiseLogMessage("Setting CREATEDESKTOPICON property to: " + ii.CreateDesktopIcon);

            List<ProductFeature> toggleLocal = new List<ProductFeature>();
            List<ProductFeature> toggleRemove = new List<ProductFeature>();
            List<ProductFeature> toggleReinstall = new List<ProductFeature>();
            foreach (Product p in Products)
            {
                foreach (ProductFeature pf in p.Features)
                {
                    // Saved requests are keyed "product:feature", for example "P1:F2". Features
                    // without a saved entry keep their current request.
                    string featureRequestString = p.Name + ":" + pf.Name;

                    if (ii.Features.ContainsKey(featureRequestString))
                    {
                        SelectionAction requestAction = ii.Features[featureRequestString];

                        // Only AddLocal, Reinstall and Remove are replayed; other saved actions
                        // are logged but ignored.
                        switch (requestAction)
                        {
                            case SelectionAction.AddLocal:
                                toggleLocal.Add(pf);
                                break;
                            case SelectionAction.Reinstall:
                                toggleReinstall.Add(pf);
                                break;
                            case SelectionAction.Remove:
                                toggleRemove.Add(pf);
                                break;
                        }
                        RaiseLogMessage(featureRequestString + " -> " + ii.Features[featureRequestString].ToString());
                    }
                    else
                    {
                        RaiseLogMessage(LogMessageSeverity.Attention, "Request for the feature is not defined: " + featureRequestString);
                    }
                }
            }
            // Removals are applied first, then reinstalls, then local installs. Product states are
            // refreshed only after all three.
            if (toggleRemove.Count > 0)
            {
                ProductFeature.SetMassRequest(SelectionAction.Remove, toggleRemove);
            }
            if (toggleReinstall.Count > 0)
            {
                ProductFeature.SetMassRequest(SelectionAction.Reinstall, toggleReinstall);
            }
            if (toggleLocal.Count > 0)
            {
                ProductFeature.SetMassRequest(SelectionAction.AddLocal, toggleLocal);
            }
            foreach (Product p in Products)
            {
                p.RefreshInstallState();
            }
            RaiseLogMessage(LogMessageSeverity.Footer, "END RESTORING interrupted installation");
            RestoreContext();
        }

        /// <summary>
        /// Builds the ListOfInstalledProducts bundle property. Each installed product gets one line
        /// " - Name Version", taken from the first ProductInfo whose edition version or Release
        /// equals the installed version. The text starts with a line break, so two products give a
        /// line break followed by the two lines.
        /// </summary>
        private void CreateBundleProperyForInstalledProducts()
        {
            List<string> result = new List<string>();
            Dictionary<string, Product> products = new Dictionary<string, Product>();
            foreach (Product product in Products)
            {
                // Only products with a known installed version are listed.
                if (product.VersionInstalled != (CVersion)null)
                {
                    products.Add(product.ProductCode, product);
                }
            }

            List<string> listAlreadyUsedProducts = new List<string>();
            foreach (ProductInfo productInfo in ProductInfos)
            {
                if (products.ContainsKey(productInfo.ProductCode) && !listAlreadyUsedProducts.Contains(productInfo.ProductCode))
                {
                    Product product = products[productInfo.ProductCode];
                    if ((productInfo.ProductEditionVersion == product.VersionInstalled) ||
                        (productInfo.Release == product.VersionInstalled)
                        )
                    {
                        listAlreadyUsedProducts.Add(productInfo.ProductCode);
                        result.Add(" - " + productInfo.ResolveProperties("[ProductName] [DisplayVersion]"));
                    }
                }
            }

            string installedProducts = String.Join(Environment.NewLine, result.ToArray());
            installedProducts = Environment.NewLine + installedProducts;

            new Property(WellKnownBundleProperty.ListOfInstalledProducts.FriendlyName, installedProducts, Installer.BundleProperties);
        }

        /// <summary>
        /// Sums the disk space that pending changes need. Each changed unit gets an intended
        /// action, and each of its media features a factor of -1, 0, 1 or the upgrade factor. The
        /// factor times 1024*1024 is multiplied by the feature's cost values. For example,
        /// CostInstallDir 12.5 with factor 1 adds 13107200 bytes.
        /// </summary>
        public CostingSize GetDiskCost(MediaContentDs mediaContent, NamedElements<ProductLanguage> prodLangs, String installDir)
        {
            SetContext("GetDiskCost()");
            RaiseLogMessage(LogMessageSeverity.Header, "START calculating disk cost");
            CostingSize result = new CostingSize();
            if (mediaContent != null && mediaContent.SetupUnit.Rows.Count > 0)
            {
                RaiseLogMessage("MediaContent database found");
                /* Members used
                * -  SetupUnit : description/identification of setup units - Hopefully no unresolvable cycle
                * -  Feature    : size  properties
                */
                List<SetupUnit> toProcess = GetChangedUnits();

                foreach (SetupUnit setupUnit in toProcess)
                {
                    // Absent with AddLocal means install, present with Remove means removal, and
                    // present with AddLocal or Reinstall means reinstall. Any other combination
                    // stays Null and costs nothing.
                    SelectionAction intentedState = SelectionAction.Null;
                    if (setupUnit.State == SelectionState.Absent && setupUnit.Action == SelectionAction.AddLocal)
                    {
                        intentedState = SelectionAction.AddLocal;
                    }

                    else if (setupUnit.State != SelectionState.Absent && setupUnit.Action == SelectionAction.Remove)
                    {
                        intentedState = SelectionAction.Remove;
                    }

                    else if (setupUnit.State != SelectionState.Absent /*local*/)
                    {
                        if (setupUnit.Action == SelectionAction.AddLocal || setupUnit.Action == SelectionAction.Reinstall)
                        {
                            intentedState = SelectionAction.Reinstall;
                        }
                    }
                    RaiseLogMessage(LogMessageSeverity.Debug, String.Format("Analyzing setup unit '{0}' for action '{1}'", setupUnit.Name, intentedState));

                    SetupPackageChanges spc = null;
                    // Feature-level changes are only known for BundleProductPlus units loaded from
                    // the bundle.
                    if ((setupUnit.SetupClass & UnitType.BundleProductPlus) == UnitType.BundleProductPlus)
                    {
                        if (setupUnit is SetupUnitFromBundle)
                        {
                            SetupUnitFromBundle sufb = setupUnit as SetupUnitFromBundle;
                            spc = new SetupPackageChanges(sufb, sufb.InstallState == InstallState.Reinstalled, false);
                        }
                    }

                    // Units are looked up by media 0 and name; a unit missing from the media data
                    // contributes nothing.
                    MediaContentDs.SetupUnitRow foundSetupUnit =
                            mediaContent.SetupUnit.FindByMedia_SetupUnit(0, setupUnit.Name);

                    if (foundSetupUnit != null)
                    {
                        /* Get or set the properties */
                        MediaContentDs.FeatureRow[] configData =
                            foundSetupUnit.GetFeatureRows();

                        foreach (MediaContentDs.FeatureRow feat in configData)
                        {
                            decimal costing = 0;
                            decimal tempCosting = 0;

                            // Language-neutral features start as present. During a reinstall their
                            // own action is Null, so only package changes count.
                            SelectionState ps = SelectionState.Local;  //where 0 is local, else remove

                            SelectionAction pa = intentedState;
                            if (intentedState == SelectionAction.Reinstall)
                            {
                                pa = SelectionAction.Null;
                            }

                            string localString = feat.LCID.ToString();
                            // A feature whose LCID matches a product language takes that
                            // language's state and action. When installing a unit, a language that
                            // will be installed is treated as newly added.
                            if (prodLangs.Contains(localString))
                            {
                                ProductLanguage pl = prodLangs[localString];
                                ps = pl.State;
                                pa = pl.Action;
                                if (intentedState == SelectionAction.AddLocal)
                                {
                                    if (pl.IntendsToBeInstalled())
                                    {
                                        ps = SelectionState.Absent;
                                        pa = SelectionAction.AddLocal;
                                    }
                                }
                            }

                            SelectionAction packageFeatureAction = intentedState;
                            SelectionState client = SelectionState.Local;  //where 0 is local, else remove
                            // The package change lists decide the feature's action. An added
                            // feature is also marked as not yet present on the client.
                            if (spc != null)
                            {
                                if (spc.FeaturesAdd.Contains(feat.Feature))
                                {
                                    packageFeatureAction = SelectionAction.AddLocal;
                                    client = SelectionState.Absent;
                                }
                                else if (spc.FeaturesRemove.Contains(feat.Feature))
                                {
                                    packageFeatureAction = SelectionAction.Remove;
                                }
                                else if (spc.FeaturesLocal.Contains(feat.Feature))
                                {
                                    packageFeatureAction = SelectionAction.Reinstall;
                                }
                            }

                            // A reinstall always uses the temporary space once. Neutral features
                            // (LCID 0) count by their package action, and a reinstalled one counts
                            // its upgrade factor, or 0 when none is set.
                            if (intentedState == SelectionAction.Reinstall)
                            {
                                tempCosting = 1; /* Dieses Setup Unit wird re-installiert */

                                if (localString == "0")
                                {
                                    if (packageFeatureAction == SelectionAction.AddLocal)
                                    {
                                        costing = 1;
                                    }
                                    else if (packageFeatureAction == SelectionAction.Remove)
                                    {
                                        costing = -1;
                                    }
                                    else if (packageFeatureAction == SelectionAction.Reinstall)
                                    {
                                        if (feat.IsUpgradeFactorNull() == false)
                                        {
                                            costing = feat.UpgradeFactor;
                                        }
                                    }
                                }
                                else
                                {
                                    // A language feature counts +1 when an add or reinstall meets
                                    // something absent. The removal check runs afterwards and sets
                                    // -1 when both sides are present and either removes, so it
                                    // takes precedence.
                                    if (pa == SelectionAction.AddLocal || pa == SelectionAction.Reinstall)
                                    {
                                        if (packageFeatureAction == SelectionAction.AddLocal || packageFeatureAction == SelectionAction.Reinstall)
                                        {
                                            if (ps == SelectionState.Absent || client == SelectionState.Absent)
                                            {
                                                costing = 1;
                                            }
                                        }
                                    }

                                    if (ps != SelectionState.Absent && client != SelectionState.Absent)
                                    {
                                        if (pa == SelectionAction.Remove || packageFeatureAction == SelectionAction.Remove)
                                        {
                                            costing = -1;
                                        }
                                    }
                                }
                            }
                            else if (intentedState == SelectionAction.AddLocal)
                            {
                                if (pa == SelectionAction.AddLocal && packageFeatureAction == SelectionAction.AddLocal)
                                {
                                    costing = 1;
                                }
                            }
                            else if (intentedState == SelectionAction.Remove)
                            {
                                if (ps != SelectionState.Absent && client != SelectionState.Absent)
                                {
                                    costing = -1;
                                }
                            }

                            // When no reinstall forced it, temporary space follows the magnitude
                            // of the main factor, so a removal with factor -1 still needs
                            // temporary space.
                            if (tempCosting == 0)
                            {
                                tempCosting = Math.Abs(costing);
                            }

                            //die Groesseninformation  NORMS_CostSystem  und  NORMS_CostInstallDir in MB werden im Installer mit 1024 multipliziert um auf Byte zu kommen ! 
                            costing = (costing) * 1024 * 1024;
                            tempCosting = (tempCosting) * 1024 * 1024;

                            // Products are truncated to whole bytes by the long casts.
                            CostingSize ncs = new CostingSize((long)(feat.CostSystem * costing), (long)(feat.CostInstallDir * costing), (long)(feat.CostTemp * tempCosting), installDir);

                            {
                                if ((costing != 0) && (feat.CostSystem != 0 || feat.CostInstallDir != 0 || feat.CostTemp != 0))
                                {
                                    RaiseLogMessage(LogMessageSeverity.Debug, String.Format("Adding costing size for feature '{0}' LCID '{1}': {2}", feat.Feature, feat.LCID, ncs));
                                }
                            }

                            result.AddSize(ncs);
                        }
                    }
                }

                RaiseLogMessage("Calculated disk cost: " + result.ToString());
            }
            else
            {
                RaiseLogMessage("MediaContent database NOT found. Disk space calculation will be skipped");
            }
            RaiseLogMessage(LogMessageSeverity.Footer, "END calculating disk cost");
            RestoreContext();
            return result;
        }

        /// <summary>
        /// Sums the size of in-use BundleProductPlus units of products whose EditionMain matches,
        /// ignoring case. It reuses GetDiskCost's rules with two differences: every present unit
        /// not being removed counts as reinstall, and a missing upgrade factor counts as 1.
        /// </summary>
        public CostingSize GetARPSize(MediaContentDs mediaContent, NamedElements<ProductLanguage> prodLangs, String installDir, String EditionMain)
        {
            SetContext("GetARPSize()");
            RaiseLogMessage(LogMessageSeverity.Header, "START calculating ARP size");
            CostingSize result = new CostingSize();
            if (mediaContent != null && mediaContent.SetupUnit.Rows.Count > 0)
            {
                RaiseLogMessage("MediaContent database found");
                /* Members used
                * -  SetupUnit : description/identification of setup units - Hopefully no unresolvable cycle
                * -  Feature    : size  properties
                */

                List<SetupUnit> toProcess = new List<SetupUnit>();
                // Units come from the matching products instead of GetChangedUnits. Each unit is
                // listed once even when several products share it.
                foreach (Product p in m_Products)
                {
                    if (string.Compare(p.EditionMain, EditionMain, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        foreach (SetupUnit su in p.SetupUnitsThisProduct)
                        {
                            if ((su.SetupClass & UnitType.BundleProductPlus) == UnitType.BundleProductPlus)
                            {
                                if (su.IsInUse() && !toProcess.Contains(su))
                                {
                                    toProcess.Add(su);
                                }
                            }
                        }
                    }
                }

                foreach (SetupUnit setupUnit in toProcess)
                {
                    SelectionAction intentedState = SelectionAction.Null;
                    if (setupUnit.State == SelectionState.Absent && setupUnit.Action == SelectionAction.AddLocal)
                    {
                        intentedState = SelectionAction.AddLocal;
                    }
                    else if (setupUnit.State != SelectionState.Absent && setupUnit.Action == SelectionAction.Remove)
                    {
                        intentedState = SelectionAction.Remove;
                    }
                    else if (setupUnit.State != SelectionState.Absent && setupUnit.Action != SelectionAction.Remove)
                    {
                        intentedState = SelectionAction.Reinstall;
                    }
                    RaiseLogMessage(LogMessageSeverity.Debug, String.Format("Analyzing setup unit '{0}' for action '{1}'", setupUnit.Name, intentedState));

                    SetupPackageChanges spc = null;
                    if ((setupUnit.SetupClass & UnitType.BundleProductPlus) == UnitType.BundleProductPlus)
                    {
                        if (setupUnit is SetupUnitFromBundle)
                        {
                            SetupUnitFromBundle sufb = setupUnit as SetupUnitFromBundle;
                            spc = new SetupPackageChanges(sufb, sufb.InstallState == InstallState.Reinstalled, false);
                        }
                    }

                    MediaContentDs.SetupUnitRow foundSetupUnit =
                            mediaContent.SetupUnit.FindByMedia_SetupUnit(0, setupUnit.Name);

                    if (foundSetupUnit != null)
                    {
                        /* Get or set the properties */
                        MediaContentDs.FeatureRow[] configData =
                            foundSetupUnit.GetFeatureRows();

                        foreach (MediaContentDs.FeatureRow feat in configData)
                        {
                            decimal costing = 0;
                            decimal tempCosting = 0;

                            SelectionState ps = SelectionState.Local;  //where 0 is local, else remove

                            SelectionAction pa = intentedState;
                            if (intentedState == SelectionAction.Reinstall)
                            {
                                pa = SelectionAction.Null;
                            }

                            string localString = feat.LCID.ToString();
                            if (prodLangs.Contains(localString))
                            {
                                ProductLanguage pl = prodLangs[localString];
                                ps = pl.State;
                                pa = pl.Action;
                                if (intentedState == SelectionAction.AddLocal)
                                {
                                    if (pl.IntendsToBeInstalled())
                                    {
                                        ps = SelectionState.Absent;
                                        pa = SelectionAction.AddLocal;
                                    }
                                }
                            }

                            SelectionAction packageFeatureAction = intentedState;
                            SelectionState client = SelectionState.Local;  //where 0 is local, else remove
                            if (spc != null)
                            {
                                if (spc.FeaturesAdd.Contains(feat.Feature))
                                {
                                    packageFeatureAction = SelectionAction.AddLocal;
                                    client = SelectionState.Absent;
                                }
                                else if (spc.FeaturesRemove.Contains(feat.Feature))
                                {
                                    packageFeatureAction = SelectionAction.Remove;
                                }
                                else if (spc.FeaturesLocal.Contains(feat.Feature))
                                {
                                    packageFeatureAction = SelectionAction.Reinstall;
                                }
                            }

                            if (intentedState == SelectionAction.Reinstall)
                            {
                                tempCosting = 1; /* Dieses Setup Unit wird re-installiert */

                                if (localString == "0")
                                {
                                    if (packageFeatureAction == SelectionAction.AddLocal)
                                    {
                                        costing = 1;
                                    }
                                    else if (packageFeatureAction == SelectionAction.Remove)
                                    {
                                        costing = -1;
                                    }
                                    else if (packageFeatureAction == SelectionAction.Reinstall)
                                    {
                                        if (feat.IsUpgradeFactorNull() == false)
                                        {
                                            costing = feat.UpgradeFactor;
                                        }
                                        else
                                        {
                                            // A missing upgrade factor counts as the full size
                                            // here, whereas GetDiskCost uses 0.
                                            costing = 1;
                                        }
                                    }
                                }
                                else
                                {
                                    if (pa == SelectionAction.AddLocal || pa == SelectionAction.Reinstall)
                                    {
                                        if (packageFeatureAction == SelectionAction.AddLocal || packageFeatureAction == SelectionAction.Reinstall)
                                        {
                                            if (ps == SelectionState.Absent || client == SelectionState.Absent)
                                            {
                                                costing = 1;
                                            }
                                        }
                                    }

                                    if (ps != SelectionState.Absent && client != SelectionState.Absent)
                                    {
                                        if (pa == SelectionAction.Remove || packageFeatureAction == SelectionAction.Remove)
                                        {
                                            costing = -1;
                                        }
                                    }
                                }
                            }
                            else if (intentedState == SelectionAction.AddLocal)
                            {
                                if (pa == SelectionAction.AddLocal && packageFeatureAction == SelectionAction.AddLocal)
                                {
                                    costing = 1;
                                }
                            }
                            else if (intentedState == SelectionAction.Remove)
                            {
                                if (ps != SelectionState.Absent && client != SelectionState.Absent)
                                {
                                    costing = -1;
                                }
                            }

                            if (tempCosting == 0)
                            {
                                tempCosting = Math.Abs(costing);
                            }


                            costing = (costing) * 1024 * 1024;
                            tempCosting = (tempCosting) * 1024 * 1024;

                            CostingSize ncs = new CostingSize((long)(feat.CostSystem * costing), (long)(feat.CostInstallDir * costing), (long)(feat.CostTemp * tempCosting), installDir);

                            {
                                if ((costing != 0) && (feat.CostSystem != 0 || feat.CostInstallDir != 0 || feat.CostTemp != 0))
                                {
                                    RaiseLogMessage(LogMessageSeverity.Debug, String.Format("Adding costing size for feature '{0}' LCID '{1}': {2}", feat.Feature, feat.LCID, ncs));
                                }
                            }

                            result.AddSize(ncs);
                        }
                    }
                }

                RaiseLogMessage("Calculated ARP size: " + result.ToString());
            }
            else
            {
                RaiseLogMessage("MediaContent database NOT found. ARP size calculation will be skipped");
            }
            RaiseLogMessage(LogMessageSeverity.Footer, "END calculating ARP size");
            RestoreContext();
            return result;
        }

        /// <summary>
        /// calculates, what multiply of size of a SetupUnit in the list is installed or to be installed
        /// </summary>
        /// <param name="mediaContent"></param>
        /// <param name="prodLangs"></param>
        /// <param name="installDir"></param>
        /// <returns></returns>
        public CostingSize GetDiskCost2(MediaContentDs mediaContent, NamedElements<ProductLanguage> prodLangs, String installDir)
        {
            CostingSize result = new CostingSize();
            if (mediaContent != null && mediaContent.SetupUnit.Rows.Count > 0)
            {
                // Maps each language id to one action. Present with Remove gives Remove, not local
                // with AddLocal or Reinstall gives AddLocal, any other present language gives
                // Reinstall, and the rest get Null.
                Dictionary<int, SelectionAction> selectedLCIDs = new Dictionary<int, SelectionAction>();

                foreach (ProductLanguage pl in prodLangs)
                {
                    if (pl.State != SelectionState.Absent && pl.Action == SelectionAction.Remove)
                    {
                        selectedLCIDs.Add(pl.Id, SelectionAction.Remove);
                    }
                    if (pl.State != SelectionState.Local)
                    {
                        if (pl.Action == SelectionAction.AddLocal || pl.Action == SelectionAction.Reinstall)
                        {
                            selectedLCIDs.Add(pl.Id, SelectionAction.AddLocal);
                        }
                    }
                    if (pl.State != SelectionState.Absent && !selectedLCIDs.ContainsKey(pl.Id))
                    {
                        selectedLCIDs.Add(pl.Id, SelectionAction.Reinstall);
                    }
                    if (!selectedLCIDs.ContainsKey(pl.Id))
                    {
                        selectedLCIDs.Add(pl.Id, SelectionAction.Null);
                    }
                }



                foreach (int key in selectedLCIDs.Keys)
                {
                }
                List<SetupUnit> toProcess = GetChangedUnits();

                foreach (SetupUnit setupUnit in toProcess)
                {
                    SelectionAction intentedState = SelectionAction.Null;
                    if (setupUnit.State == SelectionState.Absent && setupUnit.Action == SelectionAction.AddLocal)
                    {
                        intentedState = SelectionAction.AddLocal;
                    }

                    else if (setupUnit.State != SelectionState.Absent && setupUnit.Action == SelectionAction.Remove)
                    {
                        intentedState = SelectionAction.Remove;
                    }

                    else if (setupUnit.State != SelectionState.Absent /*local*/)
                    {
                        if (setupUnit.Action == SelectionAction.AddLocal || setupUnit.Action == SelectionAction.Reinstall)
                        {
                            intentedState = SelectionAction.Reinstall;
                        }
                    }

                    SetupPackageChanges spc = null;
                    // Package feature changes are computed only for units being reinstalled.
                    if ((setupUnit.SetupClass & UnitType.BundleProductPlus) == UnitType.BundleProductPlus &&
                        intentedState == SelectionAction.Reinstall)
                    {
                        if (setupUnit is SetupUnitFromBundle)
                        {
                            SetupUnitFromBundle sufb = setupUnit as SetupUnitFromBundle;
                            spc = new SetupPackageChanges(sufb, sufb.InstallState == InstallState.Reinstalled);
                        }
                    }

                    MediaContentDs.SetupUnitRow foundSetupUnit =
                            mediaContent.SetupUnit.FindByMedia_SetupUnit(0, setupUnit.Name);

                    if (foundSetupUnit != null)
                    {
                        /* Get or set the properties */
                        MediaContentDs.FeatureRow[] configData =
                            foundSetupUnit.GetFeatureRows();

                        foreach (MediaContentDs.FeatureRow feat in configData)
                        {
                            Int32 costing = 0;

                            SelectionAction ps = SelectionAction.Null;
                            // Features without LCID count as reinstalled, unless the language map
                            // itself has an entry for 0.
                            if (feat.LCID == 0)
                            {
                                /* No LCID components will be always reinstalled. They don't have an extra tag */
                                ps = SelectionAction.Reinstall;
                            }
                            if (selectedLCIDs.ContainsKey(feat.LCID))
                            {
                                // action corresponding to ProductLanguage state
                                ps = selectedLCIDs[feat.LCID];
                            }

                            SelectionAction packageFeatureAction = SelectionAction.Null;
                            if (spc != null)
                            {
                                if (spc.FeaturesAdd.Contains(feat.Feature))
                                {
                                    packageFeatureAction = SelectionAction.AddLocal;
                                }
                                else if (spc.FeaturesRemove.Contains(feat.Feature))
                                {
                                    packageFeatureAction = SelectionAction.Remove;
                                }
                                else if (spc.FeaturesLocal.Contains(feat.Feature))
                                {
                                    packageFeatureAction = SelectionAction.Reinstall;
                                }
                            }

                            // For example, a reinstalled unit with a language mapped to Remove and
                            // no package change gives -1. An added language with no package
                            // removal gives +1.
                            switch (intentedState)
                            {
                                case SelectionAction.AddLocal:
                                    if (ps == SelectionAction.Reinstall || ps == SelectionAction.AddLocal)
                                    {
                                        if (packageFeatureAction == SelectionAction.Null || packageFeatureAction == SelectionAction.AddLocal)
                                        {
                                            costing = 1;
                                        }
                                    }
                                    break;
                                case SelectionAction.Remove:
                                    if (ps == SelectionAction.Null || ps == SelectionAction.Reinstall)
                                    {
                                        if (packageFeatureAction == SelectionAction.Null || packageFeatureAction == SelectionAction.Reinstall)
                                        {
                                            costing = -1;
                                        }
                                    }
                                    break;
                                case SelectionAction.Reinstall:
                                    if ((ps == SelectionAction.Remove && packageFeatureAction != SelectionAction.AddLocal) ||
                                        (packageFeatureAction == SelectionAction.Remove && ps != SelectionAction.AddLocal))
                                    {
                                        costing = -1;
                                    }
                                    else if ((ps == SelectionAction.AddLocal && packageFeatureAction != SelectionAction.Remove) ||
                                        (packageFeatureAction == SelectionAction.AddLocal && ps != SelectionAction.Remove))
                                    {
                                        costing = 1;
                                    }
                                    break;
                            }
                            // The factor is turned into a megabyte multiplier; temporary space
                            // uses its absolute value.
                            costing = costing * 1024 * 1024;

                            CostingSize ncs = new CostingSize(feat.CostSystem * costing,
                                feat.CostInstallDir * costing, feat.CostTemp * Math.Abs(costing), installDir);

                            result.AddSize(ncs);

                        }
                    }
                }
            }
            return result;
        }


        /// <summary>
        /// Returns the title of the first feature with this name across all products, or an empty
        /// string when none matches.
        /// </summary>
        public string GetNodeTitleString(string strProductFeatureName)
        {
            List<ProductFeature> features = new List<ProductFeature>();

            string strValue = "";
            features = FindFeatures(strProductFeatureName);

            if (features.Count > 0)
            {
                strValue = features[0].Title;
            }
            return strValue;
        }

        /// <summary>
        /// Liest das im Produkt angegebene Property mit Namen <paramref name="strPropertyName"/> aus dem Feature <paramref name="strProductFeatureName"/>  aus.
        /// </summary>
        /// <param name="strProductFeatureName"></param>
        /// <param name="strPropertyName"></param>
        /// <returns></returns>
        public string GetNodeDescriptionFromProperty(string strProductFeatureName, string strPropertyName)
        {
            // Every product that has the feature and the property overwrites the result, so the
            // last such product wins.
            string strValue = "";
            foreach (Product p in m_Products)
            {
                if (p.Features.Contains(strProductFeatureName))
                {
                    if (p.Properties.Contains(strPropertyName))
                    {
                        strValue = p.Properties.Get(strPropertyName).Value;
                    }
                }
            }
            return strValue;
        }



        /// <summary>
        /// Returns the description of the first matching feature that is not foreign, or an empty
        /// string.
        /// </summary>
        public string GetNodeDescriptionString(string strProductFeatureName)
        {
            List<ProductFeature> features = new List<ProductFeature>();

            string strValue = "";
            features = FindFeatures(strProductFeatureName);
            foreach (ProductFeature pf in features)
            {
                if (pf.IsForegnFeature == false)
                {
                    strValue = pf.Description;
                    break;
                }
            }

            return strValue;
        }


        /// <summary>
        /// Collects lock descriptions at the highest lock level seen across all matching features.
        /// For levels 2, 3 and 3, the two level-3 locks remain. When no direct locks exist, child
        /// features are searched the same way. Duplicate descriptions are dropped and the rest are
        /// joined with line breaks.
        /// </summary>
        public string GetNodeLockString(string strProductFeatureName)
        {
            List<ProductFeature> features = new List<ProductFeature>();

            string strValue = "";
            List<InstallableItemLock> lockValues = new List<InstallableItemLock>();
            bool isLocked = false;
            features = FindFeatures(strProductFeatureName);
            if (features.Count > 0)
            {
                foreach (ProductFeature pf in features)
                {
                    isLocked = pf.IsLocked;
                    if (pf.LockedBy.Count > 0)
                    {
                        foreach (InstallableItemLock iil in pf.LockedBy)
                        {
                            #region Filter output

                            if (lockValues.Count == 0)
                            {
                                lockValues.Add(iil);
                            }
                            else
                            {
                                if (lockValues[0].lockLevel == iil.lockLevel)
                                {
                                    lockValues.Add(iil);
                                }
                                else if (lockValues[0].lockLevel < iil.lockLevel)
                                {
                                    lockValues.Clear();
                                    lockValues.Add(iil);
                                }
                            }

                            #endregion
                        }
                    }

                    if (lockValues.Count == 0)
                    {
                        // Children are searched for non-folder features, and for folder features
                        // only when the feature itself is locked.
                        if (pf.IsFolderFeature == false || (pf.IsFolderFeature == true && isLocked == true))
                        {
                            foreach (ProductFeature pf1 in pf.ChildFeatures)
                            {
                                isLocked = pf1.IsLocked;
                                if (pf1.LockedBy.Count > 0)
                                {
                                    foreach (InstallableItemLock iil in pf1.LockedBy)
                                    {
                                        #region Filter output

                                        if (lockValues.Count == 0)
                                        {
                                            lockValues.Add(iil);
                                        }
                                        else
                                        {
                                            if (lockValues[0].lockLevel == iil.lockLevel)
                                            {
                                                lockValues.Add(iil);
                                            }
                                            else if (lockValues[0].lockLevel < iil.lockLevel)
                                            {
                                                lockValues.Clear();
                                                lockValues.Add(iil);
                                            }
                                        }

                                        #endregion
                                    }
                                }
                            }
                        }
                    }
                }
            }

            foreach (InstallableItemLock iil in lockValues)
            {
                // A description already contained in the text collected so far is skipped.
                if (!strValue.Contains(iil.lockDescription))
                {
                    strValue = strValue + iil.lockDescription + Environment.NewLine;
                }
            }

            if (!String.IsNullOrEmpty(strValue))
            {
                // Literal backslash sequences stored in the descriptions become real line breaks.
                // The \r\n form is replaced first so no stray r remains.
                strValue = strValue.Replace("\\r\\n", Environment.NewLine);
                strValue = strValue.Replace("\\n", Environment.NewLine);
            }
            return strValue;
        }

        /// <summary>
        /// Feststellen, ob setupcode nicht in Produkte oder Clients vorkommen
        /// </summary>
        /// <param name="uninstallOrder"></param>
        /// <returns></returns>
        private List<SetupUnit> RemoveUninstallableUnits(List<SetupUnit> uninstallOrder)
        {
            SetContext("RemoveUninstallableUnits()");
            RaiseLogMessage("Some of the units are selected for uninstall. Checking, whether some units will be skipped while uninstallation due residual clients...");

            // Keeps a unit only if every SEPA parent is a unit already kept earlier in the list,
            // and every SEPRO parent is the code of an initialized product. The result therefore
            // depends on the list order, with parents listed before their dependents.
            List<SetupUnit> result = new List<SetupUnit>();
            List<SetupUnit> uninstallableUnits = new List<SetupUnit>();

            List<string> productCodeList = new List<string>();
            foreach (Product product in Installer.ProductEnvironment.Products)
            {
                if (!productCodeList.Contains(product.ProductCode))
                {
                    productCodeList.Add(product.ProductCode);
                }
            }

            foreach (SetupUnit unit in uninstallOrder)
            {
                Dictionary<string, SoftPart> parentClientsIDs = new Dictionary<string, SoftPart>();
                // The unit must have an inventory key and a graph entry for these lookups.
                string uniqueID = m_InventoryUnitToKey[unit];
                parentClientsIDs = m_InventoryGraph[uniqueID].ParentParts;

                foreach (SoftPart partID in parentClientsIDs.Values)
                {
                    // Parents of other part types are ignored. One offending parent is enough to
                    // drop the unit.
                    if ((partID.PartType == SoftPartType.SEPA && (!m_InventoryKeyToUnit.ContainsKey(partID.UniqueId) || !result.Contains(m_InventoryKeyToUnit[partID.UniqueId]))) ||
                        (partID.PartType == SoftPartType.SEPRO && !productCodeList.Contains(partID.Name)))
                    {
                        if (!uninstallableUnits.Contains(unit))
                        {
                            uninstallableUnits.Add(unit);
                            RaiseLogMessage(String.Format("Setup unit {0} is uninstallable, locked by client {1}", unit.Name, partID.Name));
                        }
                    }
                }
                if (!uninstallableUnits.Contains(unit))
                {
                    result.Add(unit);
                }

            }

            RestoreContext();
            return result;
        }

        /// <summary>
        /// Looks for MSI-cache units of type MainMsiSetup or BundleProductPlus whose remaining
        /// clients are all being removed. Such a unit is added to the list and requested for
        /// removal. The method repeats while anything was added, so a chain of units freed one
        /// after another is handled.
        /// </summary>
        private void AddNoMoreUsedUnits(List<SetupUnit> unusedList, Dictionary<SetupUnit, List<string>> unitClients)
        {
            SetContext("AddNoMoreUsedUnits()");
            bool addMore = false;
            RaiseLogMessage("Some of the units are selected for uninstall. Checking, whether some other units will be unused and should be uninstalled too...");
            foreach (SetupUnit unit in unitClients.Keys)
            {
                if (unit is SetupUnitFromMsiCache && !unusedList.Contains(unit))
                {
                    if (unit.SetupClass == UnitType.MainMsiSetup || (unit.SetupClass & UnitType.BundleProductPlus) == UnitType.BundleProductPlus)
                    {
                        List<string> clientsForThisUnit = unitClients[unit];
                        if (clientsForThisUnit.Count > 0)
                        {
                            // The client ids are copied first because unusedList grows inside the
                            // loop below and must not change while it is enumerated.
                            List<string> uninstalledUnitsIDs = new List<string>();
                            foreach (SetupUnit unusedUnit in unusedList)
                            {
                                uninstalledUnitsIDs.Add(m_InventoryUnitToKey[unusedUnit]);
                            }

                            foreach (string uninstalledUnitID in uninstalledUnitsIDs)
                            {
                                if (clientsForThisUnit.Contains(uninstalledUnitID))
                                {
                                    // Removes entries from the shared client lists, so later
                                    // passes only see clients that are not being removed.
                                    clientsForThisUnit.Remove(uninstalledUnitID);
                                }
                                // A unit that had clients and loses all of them becomes unused.
                                // For clients K1 and K2, removing both frees the unit.
                                if (clientsForThisUnit.Count == 0 && !unusedList.Contains(unit))
                                {
                                    RaiseLogMessage("Setup unit will become unused: " + unit.ToString());
                                    unusedList.Add(unit);
                                    unit.SetRequest(SelectionAction.Remove);
                                    addMore = true;
                                }
                            }
                        }
                    }
                }
            }
            if (addMore)
            {
                AddNoMoreUsedUnits(unusedList, unitClients);
            }
            RestoreContext();
        }

        /// <summary>
        /// Decides which setup units change. It adjusts requests first, then gathers removals in
        /// uninstall order, including language packs and units freed by them, and filters out those
        /// still needed. Installs and reinstalls follow in install order. Units have their requests
        /// changed as a side effect, so each call can alter the selection.
        /// </summary>
        public List<SetupUnit> GetChangedUnits()
        {
            List<SetupUnit> unitsToReturn = new List<SetupUnit>();

            // Outside ARP mode, Remove requests on MSI-cache units are reset to Null before
            // anything is gathered.
            if (!Installer.CommandLine.ARPMode) //  changes in ARP mode will not be apllied, when Remove is set
            {
                foreach (SetupUnit su in SetupUnits)
                {
                    if (su is SetupUnitFromMsiCache && su.Action == SelectionAction.Remove)
                    {
                        su.SetRequest(SelectionAction.Null);
                    }
                }

            }

            // During a repair, units installed in a higher version than the one available have
            // their request cleared.
            if (m_InstallMode == InstallMode.Repair)
            {
                foreach (SetupUnit su in this.SetupUnits)
                {
                    if (su.VersionInstalled > su.VersionAvailable)
                    {
                        if (su.VersionInstalled != su.VersionAvailable)
                        {
                            su.SetRequest(SelectionAction.Null);
                        }
                    }
                }
            }

            foreach (String setupUnit in UninstallOrder)
            {
                if (SetupUnits.Contains(setupUnit))
                {
                    /*
                     * Korrektur - bei Uninstall lsst sich auch ein un-referenziertes Paket ber die Komponentenauswahl bedienen.
                     */
                    SetupUnit su = (SetupUnit)SetupUnits[setupUnit];
                    // Only units requested for removal are gathered here, in uninstall order.
                    if (su.Action == SelectionAction.Remove)  // unused or direct removed by feature selcetion
                    {
                        MsiSetup msiSU = su.MsiSetup as MsiSetup;
                        if (msiSU != null)
                        {
                            List<string> clientsOfSetupUnit = msiSU.GetClientsList();
                            foreach (string client in clientsOfSetupUnit)
                            {
                                string setupUnitname = String.Empty;
                                string clientProductCode = String.Empty;
                                // Clients starting with SEBU_ are skipped. A client like "Abc_{X}"
                                // yields product code "{X}" and unit name "Abc"; a client without
                                // braces is used as the unit name.
                                if (!client.StartsWith("SEBU_", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    if (client.IndexOf('{') != -1)
                                    {
                                        int guidEnd = client.LastIndexOf('}');
                                        if (guidEnd > 0)
                                        {
                                            int productCodeStart = client.LastIndexOf('{', guidEnd - 1);
                                            clientProductCode = client.Substring(productCodeStart, guidEnd - productCodeStart + 1);
                                            setupUnitname = client.Substring(0, productCodeStart);
                                            setupUnitname = setupUnitname.TrimEnd('_');
                                        }
                                    }
                                    else
                                    {
                                        setupUnitname = client;
                                    }

                                    if (SetupUnits.Contains(setupUnitname))
                                    {
                                        SetupUnit clientSetupUnit = (SetupUnit)SetupUnits[setupUnitname];


                                        MsiSetup msiClient = clientSetupUnit.MsiSetup as MsiSetup;

                                        // Only cached language-pack clients are removed together
                                        // with their parent unit.
                                        if (msiClient != null && msiClient.IsLanguagePack && msiClient.IsFromMsiCache && !unitsToReturn.Contains(clientSetupUnit))
                                        {
                                            clientSetupUnit.SetRequest(SelectionAction.Remove);
                                            unitsToReturn.Add(clientSetupUnit);
                                        }
                                    }

                                }
                            }
                            // For an OtherApplications unit without clients, cached language packs
                            // whose name contains the unit name followed by "_" are removed
                            // instead.
                            if (clientsOfSetupUnit.Count == 0)
                            {
                                if ((su.SetupClass & UnitType.OtherApplications) == UnitType.OtherApplications)
                                {
                                    string lastPiece = msiSU.Name + "_";
                                    foreach (SetupUnit tmpClientSetupUnit in SetupUnits)
                                    {
                                        if (tmpClientSetupUnit.MsiSetup != null
                                                && tmpClientSetupUnit.MsiSetup.IsFromMsiCache
                                                && tmpClientSetupUnit.MsiSetup.IsLanguagePack
                                                && tmpClientSetupUnit.MsiSetup.Name.Contains(lastPiece)
                                                && !unitsToReturn.Contains(tmpClientSetupUnit)
                                            )
                                        {
                                            tmpClientSetupUnit.SetRequest(SelectionAction.Remove);
                                            unitsToReturn.Add(tmpClientSetupUnit);
                                        }
                                    }
                                }
                            }

                        }

                        if (!unitsToReturn.Contains(su))
                        {
                            unitsToReturn.Add(su);
                        }
                    }

                    // In upgrade mode, units being reinstalled while absent lose the cached
                    // language packs listed among their clients.
                    if (IsUpgradeMode == true)
                    {
                        if (su.InstallState == InstallState.Absent)
                        {
                            if (su.Action == SelectionAction.Reinstall)
                            {
                                MsiSetup msiSU = su.MsiSetup as MsiSetup;
                                if (msiSU != null)
                                {
                                    string mlist = msiSU.GetClientsListString();
                                    if (!string.IsNullOrEmpty(mlist))
                                    {
                                        foreach (SetupUnit tmpClientSetupUnit in SetupUnits)
                                        {
                                            if ((su.SetupClass & UnitType.BundleProductPlus) == UnitType.BundleProductPlus)
                                            {
                                                if (tmpClientSetupUnit.MsiSetup != null && tmpClientSetupUnit.MsiSetup.InstalledProductCode != null && mlist.Contains(tmpClientSetupUnit.MsiSetup.InstalledProductCode.ToString()))
                                                {
                                                    MsiSetup msiClient = tmpClientSetupUnit.MsiSetup as MsiSetup;
                                                    if (msiClient.IsLanguagePack && msiClient.IsFromMsiCache && !unitsToReturn.Contains(tmpClientSetupUnit))
                                                    {
                                                        // For BundleProductPlus units this only happens when
                                                        // the available version is a service pack of the
                                                        // installed one.
                                                        if (CVersion.IsServicePack(su.VersionAvailable.OnlyFourParts, su.VersionInstalled.OnlyFourParts))
                                                        {
                                                            tmpClientSetupUnit.SetRequest(SelectionAction.Remove);
                                                            unitsToReturn.Add(tmpClientSetupUnit);
                                                        }
                                                    }
                                                }
                                            }
                                            else if ((su.SetupClass & UnitType.OtherApplications) == UnitType.OtherApplications)
                                            {
                                                MsiSetup msiClient = tmpClientSetupUnit.MsiSetup as MsiSetup;
                                                if (msiClient != null)
                                                {
                                                    string clientNameWithProductCode = msiClient.Name + "_" + msiClient.ProductCode;
                                                    string clientNameWithoutProductCode = msiClient.Name;

                                                    if (msiClient.IsFromMsiCache && msiClient.IsLanguagePack)
                                                    {
                                                        if (mlist.Contains(clientNameWithProductCode) || mlist.Contains(clientNameWithoutProductCode))
                                                        {
                                                            if (!unitsToReturn.Contains(tmpClientSetupUnit))
                                                            {
                                                                tmpClientSetupUnit.SetRequest(SelectionAction.Remove);
                                                                unitsToReturn.Add(tmpClientSetupUnit);
                                                            }
                                                        }
                                                    }
                                                }
                                            }

                                        }

                                    }

                                    if ((su.SetupClass & UnitType.OtherApplications) == UnitType.OtherApplications)
                                    {

                                        string lastPiece = msiSU.Name + "_";
                                        foreach (SetupUnit tmpClientSetupUnit in SetupUnits)
                                        {
                                            if (tmpClientSetupUnit.MsiSetup != null
                                                    && tmpClientSetupUnit.MsiSetup.IsFromMsiCache
                                                    && tmpClientSetupUnit.MsiSetup.IsLanguagePack
                                                    && tmpClientSetupUnit.MsiSetup.Name.Contains(lastPiece)
                                                    && !unitsToReturn.Contains(tmpClientSetupUnit)
                                                )
                                            {
                                                tmpClientSetupUnit.SetRequest(SelectionAction.Remove);
                                                unitsToReturn.Add(tmpClientSetupUnit);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }


            // Builds a map from each inventory part that is a known setup unit to the keys of its
            // parent parts. AddNoMoreUsedUnits uses it to find units left without clients.
            if (unitsToReturn.Count > 0)
            {
                Dictionary<SetupUnit, List<string>> upperClientToLowerClientsDict = new Dictionary<SetupUnit, List<string>>();

                foreach (SoftPart clientSoftPart in m_InventoryGraph.Values)
                {
                    if (m_InventoryKeyToUnit.ContainsKey(clientSoftPart.UniqueId))
                    {
                        List<string> clientClients = new List<string>();
                        foreach (string key in clientSoftPart.ParentParts.Keys)
                        {
                            clientClients.Add(key);
                        }
                        upperClientToLowerClientsDict.Add(m_InventoryKeyToUnit[clientSoftPart.UniqueId], clientClients);
                    }
                }
                AddNoMoreUsedUnits(unitsToReturn, upperClientToLowerClientsDict);
            }

            if (unitsToReturn.Count > 0)
            {
                // Removals that still have remaining clients are filtered out after the freed
                // units have been added.
                unitsToReturn = RemoveUninstallableUnits(unitsToReturn);
            }

            // Units without MSI package (installed by their own programs, versions from the SPF file) are not
            // part of the machine inventory and its uninstall order: they are removed in reverse install order.
            for (int i = m_InstallOrder.Count - 1; i >= 0; i--)
            {
                if (SetupUnits.Contains(m_InstallOrder[i]) && !m_UninstallOrder.Contains(m_InstallOrder[i]))
                {
                    SetupUnit su = (SetupUnit)SetupUnits[m_InstallOrder[i]];
                    if (su.Action == SelectionAction.Remove && su.MsiSetup == null)
                    {
                        unitsToReturn.Add(su);
                    }
                }
            }

            // Installs and reinstalls are appended after all removals, in install order.
            foreach (String setupUnit in InstallOrder)
            {
                if (SetupUnits.Contains(setupUnit))
                {
                    SetupUnit su = (SetupUnit)SetupUnits[setupUnit];
                    if (su.Action == SelectionAction.Reinstall || su.Action == SelectionAction.AddLocal)
                    {
                        unitsToReturn.Add(su);
                    }
                }
            }

            /*
             * 
             * Fr den Configurator bentigen wir die x64/WOW Pakete als "Anhngsel" an die x86-Pakete:
             * Der Configurator agiert im Namen von x86, die x64/WOW - Pakete werden so (optimalerweise!) mit x86 mitbehandelt.
             * */

            if (Installer.CommandLine.ConfiguratorMode)
            {
                // In configurator mode, each unit is followed by its "64" and "WOW" variants when
                // they exist and are not already in the list. Each variant gets the unit's
                // request. Unit X brings X64 and XWOW.
                List<SetupUnit> tmpList = new List<SetupUnit>();

                foreach (SetupUnit unit in unitsToReturn)
                {
                    tmpList.Add(unit);
                    string[] bitnesPacks = { unit.Name + "64", unit.Name + "WOW" };
                    foreach (string otherbitnesspack in bitnesPacks)
                    {
                        if (SetupUnits.Contains(otherbitnesspack))
                        {
                            SetupUnit tmpUnit = (SetupUnits[otherbitnesspack] as SetupUnit);
                            if (!unitsToReturn.Contains(tmpUnit))
                            {
                                tmpUnit.SetRequest(unit.Request);
                                tmpList.Add(tmpUnit);
                            }
                        }
                    }
                }

                unitsToReturn = tmpList;
            }
            return unitsToReturn;
        }

        /// <summary>
        /// Called in upgrade state to unintall language packs that are removed during upgrade
        /// </summary>
        /// <returns></returns>
        public List<int> GetChangedLCIDsWhileProductUpgrade()
        {
            // Returns the language ids of cached language packs being removed, minus the ids of
            // non-cached language packs being added. Removing A and B while adding B gives A.
            // Because GetChangedUnits runs here, unit requests may change.
            List<int> result = new List<int>();
            List<int> reinstall = new List<int>();


            foreach (SetupUnit su in GetChangedUnits())
            {
                if (su.MsiSetup != null)
                {
                    if (su.Action == SelectionAction.Remove && su.MsiSetup.IsFromMsiCache && su.MsiSetup.IsLanguagePack)
                    {
                        MsiSetup msiClient = su.MsiSetup as MsiSetup;
                        if (msiClient != null)
                        {
                            int lcid = msiClient.Inst_Lang;
                            if (lcid > 0 && !result.Contains(lcid))
                            {
                                result.Add(lcid);
                            }
                        }
                    }

                    if (su.Action == SelectionAction.AddLocal && !su.MsiSetup.IsFromMsiCache && su.MsiSetup.IsLanguagePack)
                    {
                        MsiSetup msiClient = su.MsiSetup as MsiSetup;
                        if (msiClient != null)
                        {
                            int lcid = msiClient.Inst_Lang;
                            if (lcid > 0 && !reinstall.Contains(lcid))
                            {
                                reinstall.Add(lcid);
                            }
                        }
                    }
                }
            }

            foreach (int i in reinstall)
            {
                result.Remove(i);
            }

            return result;
        }

        #region Setting / changing feature request

        /// <summary>
        /// Sets the request for the feature
        /// </summary>
        /// <param name="featureName"></param>
        /// <param name="request"></param>
        public void SetRequest(string featureName, SelectionAction request)
        {
            // Applies the request to every feature with this name in every product, then rolls
            // requests and locks up the tree and refreshes all component requests.
            if (RequestChangeIsAllowed(featureName) == false)
            {
                return;
            }

            foreach (ProductFeature pf in FindFeatures(featureName))
            {
                pf.SetRequest(request);
            }
            UpdateParentRequests();
            foreach (Product p in Products)
            {
                foreach (ProductComponent pc in p.Components)
                {
                    pc.RefreshRequest();
                }
            }
        }

        /// <summary>
        /// Toggles the request for the parameter featureName
        /// </summary>
        /// <param name="featureName"></param>
        public void ToggleRequest(string featureName)
        {
            // Toggles every feature with this name, then updates parents and components as
            // SetRequest does.
            if (RequestChangeIsAllowed(featureName) == false)
            {
                return;
            }

            foreach (ProductFeature pf in FindFeatures(featureName))
            {
                pf.ToggleRequest();
            }
            UpdateParentRequests();
            foreach (Product p in Products)
            {
                foreach (ProductComponent pc in p.Components)
                {
                    pc.RefreshRequest();
                }
            }
        }

        /// <summary>
        /// Returns whether changing the request for the specified (sub)feature is
        /// forbidden due a lock by another feature/component.
        /// </summary>
        /// <param name="strProductFeatureName">Verify for this featurename, whether feature request is allowed.</param>
        /// <returns>False, if feature request change is forbidden.</returns>
        public bool RequestChangeIsAllowed(string strProductFeatureName)
        {
            // A folder feature may change when at least one matching feature is unlocked. Any
            // other feature may change only when none of the matches are locked. A name with no
            // matches is never allowed, because allLocked stays true and isLocked stays false.
            bool retVal = true;
            bool isLocked = false;
            bool allLocked = true;
            bool isFolderFeature = false;

            foreach (ProductFeature foundFeature in FindFeatures(strProductFeatureName))
            {
                if (foundFeature.IsLocked)
                {
                    isLocked = true;
                }
                else
                {
                    allLocked = false;
                }

                if (foundFeature.IsFolderFeature)
                {
                    isFolderFeature = true;
                }
            }


            if (isFolderFeature)
            {
                if (!isLocked && allLocked)
                {
                    retVal = false;

                }
                else if (isLocked && !allLocked)
                {
                    retVal = true;
                }
                else if (isLocked && allLocked)
                {
                    retVal = false;
                }
                else
                {
                    retVal = true;
                }
            }
            else
            {
                if (!isLocked && allLocked)
                {
                    retVal = false;

                }
                else if (isLocked && !allLocked)
                {
                    retVal = false;
                }
                else if (isLocked && allLocked)
                {
                    retVal = false;
                }
                else
                {
                    retVal = true;
                }
            }

            return retVal;
        }
        #endregion


        /// <summary>
        /// Matches names case-sensitively across all products. Before Initialize the result is
        /// empty.
        /// </summary>
        public List<ProductFeature> FindFeatures(string featureName)
        {
            List<ProductFeature> featureList = new List<ProductFeature>();
            if (m_Products != null)
            {
                foreach (Product p in m_Products)
                {
                    foreach (ProductFeature pf in p.Features)
                    {
                        if (String.Compare(pf.Name, featureName, StringComparison.Ordinal) == 0)
                        {
                            featureList.Add(pf);
                        }
                    }
                }
            }
            return featureList;
        }

        /// <summary>
        /// Returns every feature whose action is neither Null nor Remove.
        /// </summary>
        public List<ProductFeature> FindNotRemoveActionalbleFeature()
        {
            List<ProductFeature> featureList = new List<ProductFeature>();
            if (m_Products != null)
            {
                foreach (Product p in m_Products)
                {
                    foreach (ProductFeature pf in p.Features)
                    {
                        if (pf.Action != SelectionAction.Null && pf.Action != SelectionAction.Remove)
                        {
                            featureList.Add(pf);
                        }
                    }
                }
            }
            return featureList;
        }

        public List<ProductFeature> FindFeaturesCorrespondingToTbRFeature(string TbRFeatureName)
        {
            List<ProductFeature> featureList = new List<ProductFeature>();

            List<ProductFeature> TbRFeatures = FindFeatures(TbRFeatureName);
            if (TbRFeatures.Count > 0)
            {
                string lcid = TbRFeatures[0].GetTbRLanguageID();
                if (!string.IsNullOrEmpty(lcid))
                {
                    // Every "_" plus language id is removed from the name, so "Help_X" with id X
                    // looks up "Help". A feature without a language id returns an empty list.
                    string featureName = TbRFeatureName.Replace("_" + lcid, "");

                    if (m_Products != null)
                    {
                        foreach (Product p in m_Products)
                        {
                            foreach (ProductFeature pf in p.Features)
                            {
                                if (String.Compare(pf.Name, featureName, StringComparison.Ordinal) == 0)
                                {
                                    featureList.Add(pf);
                                }
                            }
                        }
                    }
                }
            }


            return featureList;
        }

        public List<ProductFeature> FindFeaturesCorrespondingToTbRFeature(ProductFeature pfTbRFeature)
        {
            List<ProductFeature> featureList = new List<ProductFeature>();
            if (pfTbRFeature != null)
            {
                // Returns the source features of LPRequires relations that point at this feature.
                foreach (ProductFeatureRelation pfr in pfTbRFeature.RelationTarget)
                {
                    if (pfr.RelationType == FeatureRelationType.LPRequires)
                    {
                        featureList.Add(pfr.SrcFeature);
                    }
                }
            }

            return featureList;
        }


        /// <summary>
        /// Sets the features request of all items to at least the content of their successors
        /// i.e. if a component requires a feature, the features request must be set to at least
        /// add local
        /// </summary>
        public void UpdateParentRequests()
        {
            // Every feature is also processed as a root, so deeper subtrees are recomputed several
            // times.
            if (m_Products != null)
            {
                foreach (Product p in m_Products)
                {
                    foreach (ProductFeature pf in p.Features)
                    {
                        UpdateProductFeatureRequestRecursive(pf);
                        UpdateProductFeatureLockingRecursive(pf);
                    }
                }
            }
        }

        /// <summary>
        /// Recursive helper function for updating all parent requests in the tree.
        /// </summary>
        /// <param name="pfToUpdate">ProductFeature to update.</param>
        private void UpdateProductFeatureRequestRecursive(ProductFeature pfToUpdate)
        {
            // Children are resolved by name across all products, so same-named features in other
            // products also count as children.
            List<ProductFeature> subFeatures = new List<ProductFeature>();
            foreach (ProductFeature pfChild in pfToUpdate.ChildFeatures)
            {
                subFeatures.AddRange(FindFeatures(pfChild.Name));
            }

            foreach (ProductFeature pfSubParent in subFeatures)
            {
                UpdateProductFeatureRequestRecursive(pfSubParent);
            }

            List<SelectionAction> requestList = new List<SelectionAction>();

            foreach (ProductFeature pfSubChild in subFeatures)
            {
                requestList.Add(pfSubChild.Request);
            }
            // Folder features take the combined request as it is. Other features are only raised
            // to AddLocal or Reinstall and are never lowered by their children.
            SelectionAction sumRequest = ActionLogic.GetSumRequest(requestList, new List<SelectionState>(), pfToUpdate.IsFolderFeature);

            if (pfToUpdate.IsFolderFeature)
            {
                if (pfToUpdate.Request != sumRequest)
                {
                    pfToUpdate.SetRequestNotRecursive(sumRequest);
                }
            }
            else
            {
                if (sumRequest == SelectionAction.AddLocal || sumRequest == SelectionAction.Reinstall)
                {
                    pfToUpdate.SetRequestNotRecursive(sumRequest);
                }
            }
        }

        /// <summary>
        /// Recursive helper function for updating all parent IsLocked state in the tree.
        /// </summary>
        /// <param name="pfToUpdate">ProductFeature to update.</param>
        private void UpdateProductFeatureLockingRecursive(ProductFeature pfToUpdate)
        {
            List<ProductFeature> subFeatures = new List<ProductFeature>();
            foreach (ProductFeature pfChild in pfToUpdate.ChildFeatures)
            {
                subFeatures.AddRange(FindFeatures(pfChild.Name));
            }

            foreach (ProductFeature pfSubParent in subFeatures)
            {
                UpdateProductFeatureLockingRecursive(pfSubParent);
            }

            List<bool> lockList = new List<bool>();
            foreach (ProductFeature pfSubChild in subFeatures)
            {
                lockList.Add(pfSubChild.IsLocked);
            }

            // The combined lock is always written, even for a feature without children, where an
            // empty list is combined.
            bool sumLock = ActionLogic.GetSumLock(lockList, pfToUpdate.IsFolderFeature);
            pfToUpdate.IsLocked1 = sumLock;
        }

    }
}
