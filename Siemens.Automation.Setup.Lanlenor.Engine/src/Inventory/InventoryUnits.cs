using System;
using System.Collections.Generic;
using System.Data;
using Siemens.Automation.Setup.Core;
using Siemens.Automation.Setup.Core.Msi;
using Siemens.Automation.Setup.Core.Msi.Schema;
using Siemens.Automation.Setup.Core.Tools;
using Siemens.Automation.Setup.Lanlenor.Engine.Prod;
using Siemens.Automation.Setup.Lanlenor.Engine.Prop;

namespace Siemens.Automation.Setup.Lanlenor.Engine.Inventory
{
    #region InventorySetupUnit

    /// <summary>
    /// An installed setup unit as the machine inventory (<see cref="InventoryBase"/>) sees it: an installed MSI package
    /// read from its local package, a patch, or a LANLENOR installation; with the client entries registered for it.
    /// </summary>
    public class InventorySetupUnit
    {
        #region private members
        private const string s_EditionKeyProperty = "EditionKey";
        /// <summary>
        /// Property names match case-insensitively, so "ProductCode" and "PRODUCTCODE" share one
        /// entry, and a later write replaces an earlier one.
        /// </summary>
        private readonly Dictionary<string, string> m_Properties = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly List<string> m_Clients = new List<string>();
        private readonly List<InventorySetupUnit> m_ClientOf = new List<InventorySetupUnit>();
        private readonly Dictionary<string, bool> m_ClientEntryRegKeys = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
        #endregion

        #region constructors

        /// <summary>
        /// A unit read from the Property and ADS_LANLENOR_Properties tables of its installed package.
        /// Its clients are the value names under its registry key's Clients subkey (32- and 64-bit view).
        /// </summary>
        public InventorySetupUnit(MsiDS setupUnitProperties)
        {
            // Order matters: ADS_LANLENOR_Properties is read second, so a name present in both
            // tables takes its value from ADS_LANLENOR_Properties.
            ReadTable(setupUnitProperties.Property);
            ReadTable(setupUnitProperties.ADS_LANLENOR_Properties);

            // This is the first non-empty value in argument order. For example, with RK_ShortName
            // empty and SHORTNAME "ABC", shortName is "ABC". It is null if all three are missing
            // or empty.
            string shortName = FirstProperty("RK_ShortName", "SHORTNAME", "REG_KEY");
            // Name falls back from ADS_SHORTNAME_VERSINI to the short name and then to
            // ProductName. If none is set it stays null, which makes SetupType unknown below.
            Name = FirstProperty("ADS_SHORTNAME_VERSINI") ?? shortName ?? FirstProperty("ProductName");
            ClientEntry = Name;
            DisplayName = FirstProperty("ProductName");

            string editionKey = FirstProperty(s_EditionKeyProperty);
            // An EditionKey holding the literal text "[EDITION_KEY]" counts as no edition key, so
            // the unit is treated as global.
            EditionKey = string.Equals(editionKey, "[EDITION_KEY]", StringComparison.OrdinalIgnoreCase) ? null : editionKey;

            string productCode = FirstProperty("ProductCode");
            MsiGuid guid = null;
            // ProductCode is set only when TryToInitialize returns no error text. A missing or
            // unparsable code leaves it null, and the unit then becomes UnitTypeUnknown.
            if (productCode != null && string.IsNullOrEmpty(MsiGuid.TryToInitialize(productCode, out guid)))
            {
                ProductCode = guid;
            }

            // a LANLENOR plus package names its kind in ADS_SETUPTYPE; any other Siemens package is a product of its own
            if (ProductCode == null || string.IsNullOrEmpty(Name))
            {
                SetupType = UnitType.UnitTypeUnknown;
            }
            else
            {
                SetupType = FirstProperty("ADS_SETUPTYPE") != null ? UnitType.UnitTypeQuery : UnitType.UnitTypeSetupQuery;
            }

            string installedSw = FirstProperty("RK_InstallSW");
            // The registry key needs both RK_InstallSW and the short name. Without either, RegKey
            // stays null and Clients stays empty.
            if (installedSw != null && shortName != null)
            {
                // Outer backslashes are trimmed from RK_InstallSW. For example, "\Software\X\"
                // with short name "ABC" gives the HKLM root name followed by Software\X\ABC.
                RegKey = General.CombinePath(RegistryEx.GetRootKeyName(RegistryEx.MsiRootKey.HkeyLocalMachine), General.CombinePath(installedSw.Trim('\\'), shortName));
                ReadClients(RegKey + @"\Clients");
            }
        }

        /// <summary>A unit of the given kind (patch, LANLENOR installation) with its product/patch code and registry key.</summary>
        public InventorySetupUnit(string name, UnitType setupType, MsiGuid productCode, string regKey)
        {
            Name = name;
            ClientEntry = name;
            DisplayName = name;
            SetupType = setupType;
            ProductCode = productCode;
            RegKey = regKey;
        }

        /// <summary>A unit of the given kind with its product/patch code.</summary>
        public InventorySetupUnit(string name, UnitType setupType, MsiGuid productCode)
            : this(name, setupType, productCode, null)
        {
        }

        /// <summary>A unit of the given kind.</summary>
        public InventorySetupUnit(string name, UnitType setupType)
            : this(name, setupType, null, null)
        {
        }

        #endregion

        #region public properties

        /// <summary>The unit's name (made unique in the inventory).</summary>
        public string Name { get; set; }
        /// <summary>The name other units list this unit under in their Clients key.</summary>
        public string ClientEntry { get; private set; }
        /// <summary>The edition key the unit is installed for, or null for global units.</summary>
        public string EditionKey { get; set; }
        /// <summary>The kind of unit.</summary>
        public UnitType SetupType { get; private set; }
        /// <summary>The product code (patch code for patches), or null.</summary>
        public MsiGuid ProductCode { get; private set; }
        /// <summary>The unit's registry key (full path), or null.</summary>
        public string RegKey { get; private set; }
        /// <summary>The product name.</summary>
        public string DisplayName { get; set; }
        /// <summary>True for 64-bit units (see <see cref="IsPackage64Bit"/>).</summary>
        public bool Is64Bit { get; set; }
        /// <summary>The install location.</summary>
        public string InstallLocation { get; set; }
        /// <summary>The cached MSI package.</summary>
        public string LocalPackage { get; set; }
        /// <summary>The package's properties (name → value).</summary>
        public Dictionary<string, string> Properties
        {
            get { return m_Properties; }
        }
        /// <summary>The client entries of the units (and products) using this unit.</summary>
        public List<string> Clients
        {
            get { return m_Clients; }
        }
        /// <summary>The units this unit is a client of.</summary>
        public List<InventorySetupUnit> ClientOf
        {
            get { return m_ClientOf; }
        }
        /// <summary>The registry values registering this unit as client (full path → 64-bit flag).</summary>
        public Dictionary<string, bool> ClientEntryRegKeys
        {
            get { return m_ClientEntryRegKeys; }
        }

        #endregion

        #region public methods

        /// <inheritdoc/>
        public override string ToString()
        {
            return string.Format("{0} ({1}; {2})", Name, SetupType, EditionKey);
        }

        #endregion

        #region private methods

        /// <summary>
        /// A null table is skipped. Rows with an empty Property are ignored. A null Value is stored
        /// as an empty string, which FirstProperty then treats as absent.
        /// </summary>
        private void ReadTable(DataTable table)
        {
            if (table == null)
            {
                return;
            }
            foreach (DataRow row in table.Rows)
            {
                string name = row["Property"] as string;
                if (!string.IsNullOrEmpty(name))
                {
                    m_Properties[name] = row["Value"] as string ?? string.Empty;
                }
            }
        }

        /// <summary>
        /// Returns the value of the first name whose value is non-empty, or null if there is none.
        /// </summary>
        private string FirstProperty(params string[] names)
        {
            foreach (string name in names)
            {
                string value;
                if (m_Properties.TryGetValue(name, out value) && !string.IsNullOrEmpty(value))
                {
                    return value;
                }
            }
            return null;
        }

        /// <summary>True if the platform of the package's summary information (template) is x64, as MsiSetup reads it.</summary>
        public static bool IsPackage64Bit(Database database)
        {
            using (SummaryInformation si = new SummaryInformation(database))
            {
                // Formatting through "{0}" turns a null template into an empty string, so a
                // package without a template gives false instead of throwing.
                return string.Format("{0}", si.GetProperty((int)PropertyId.PID_TEMPLATE)).IndexOf("x64", StringComparison.OrdinalIgnoreCase) >= 0;
            }
        }

        /// <summary>
        /// Reads the Clients value names from the 32-bit view first, then the 64-bit view. A name
        /// found in both views is added once; List.Contains compares case-sensitively.
        /// </summary>
        private void ReadClients(string clientsKey)
        {
            bool was64Mode = RegistryEx.Is64Mode;
            try
            {
                foreach (bool mode in new[] { false, true })
                {
                    RegistryEx.Is64Mode = mode;
                    if (RegistryEx.KeyExists(clientsKey))
                    {
                        foreach (string client in RegistryEx.GetValueNames(clientsKey))
                        {
                            if (!string.IsNullOrEmpty(client) && !m_Clients.Contains(client))
                            {
                                m_Clients.Add(client);
                            }
                        }
                    }
                }
            }
            finally
            {
                // The global RegistryEx view is restored even if reading throws, so later registry
                // calls keep the view they had before.
                RegistryEx.Is64Mode = was64Mode;
            }
        }

        #endregion
    }

    #endregion

    #region InventoryProductLanguage

    /// <summary>
    /// A language installed for a product (an entry of the inventory's ProductLanguage table).
    /// </summary>
    public class InventoryProductLanguage
    {
        /// <summary>The product code.</summary>
        public string ProductName { get; set; }
        /// <summary>The edition main of the product.</summary>
        public string EditionMain { get; set; }
        /// <summary>The language id.</summary>
        public string LanguageId { get; set; }
        /// <summary>The technical version of the installed language pack.</summary>
        public string LanguageTechnVersion { get; set; }
    }

    #endregion

    #region ProdInvInfo

    /// <summary>
    /// An installed product (from its Product.xml kept in the registry) with the values the inventory lists.
    /// </summary>
    public class ProdInvInfo
    {
        /// <summary>Wraps an initialized product info.</summary>
        public ProdInvInfo(ProductInfo info)
        {
            Info = info;
            EditionMain = string.IsNullOrEmpty(info.EditionRegKey) ? (info.EditionMain ?? string.Empty) : InventoryHelper.GetLastPartOfPath(info.EditionRegKey);
            Release = info.Release == null ? string.Empty : info.Release.Complete;
            TechnVersion = info.GetPropertyValue(WellKnownProductProperty.TechnVersion, string.Empty);
            DisplayName = info.GetPropertyValue(WellKnownProductProperty.ProductName, string.Empty);
            DisplayVersion = info.GetPropertyValue(WellKnownProductProperty.DisplayVersion, string.Empty);
            ProductVersion = info.ProductVersion == null ? string.Empty : info.ProductVersion.Complete;
        }

        /// <summary>The product info.</summary>
        public ProductInfo Info { get; private set; }
        /// <summary>The edition main (last part of the edition's registry key).</summary>
        public string EditionMain { get; private set; }
        /// <summary>The release.</summary>
        public string Release { get; private set; }
        /// <summary>The technical version.</summary>
        public string TechnVersion { get; private set; }
        /// <summary>The display name.</summary>
        public string DisplayName { get; private set; }
        /// <summary>The display version.</summary>
        public string DisplayVersion { get; private set; }
        /// <summary>The product version.</summary>
        public string ProductVersion { get; private set; }
    }

    #endregion
}
