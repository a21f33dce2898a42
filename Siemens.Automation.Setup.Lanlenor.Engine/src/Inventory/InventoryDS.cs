using System.Data;
using Siemens.Automation.Setup.Lanlenor.Engine.Param;

namespace Siemens.Automation.Setup.Lanlenor.Engine.Inventory
{
    /// <summary>
    /// Typed DataSet of the software inventory (written as Inventory_&lt;yyyyMMdd_HHmmss&gt;_&lt;ctx&gt;.xml):
    /// installed setup units, edition mains, products and their units and clients, bundles, language packs.
    /// Every column is a string; table and column names are the XML element names (no namespace, no nesting).
    /// </summary>
    public partial class InventoryDS : DataSet
    {
        #region Construction

        /// <summary>Creates the empty inventory.</summary>
        public InventoryDS()
        {
            // The DataSet name is the root element of the written inventory XML, so renaming it
            // changes the file format.
            DataSetName = "InventoryDS";
            // An empty namespace keeps every element unqualified, so the written XML carries no
            // xmlns.
            Namespace = string.Empty;
            // Each table takes its name from its own constructor, and the accessor properties
            // below look the tables up by those same strings. Tables stay in the collection in the
            // order they are added here.
            Tables.Add(new SetupUnitDataTable());
            Tables.Add(new EditionMainDataTable());
            Tables.Add(new ProductDataTable());
            Tables.Add(new ProductUnitDataTable());
            Tables.Add(new UnitClientDataTable());
            Tables.Add(new ProductProductDataTable());
            Tables.Add(new BundleDataTable());
            Tables.Add(new BundleProductDataTable());
            Tables.Add(new LanguagePackDataTable());
            Tables.Add(new ProductLanguageDataTable());
        }

        #endregion

        #region Tables

        /// <summary>
        /// Tables[name] returns null for an unknown name. A table renamed in its constructor but
        /// not here makes its property return null instead of throwing.
        /// </summary>
        public SetupUnitDataTable SetupUnit { get { return (SetupUnitDataTable)Tables["SetupUnit"]; } }
        public EditionMainDataTable EditionMain { get { return (EditionMainDataTable)Tables["EditionMain"]; } }
        public ProductDataTable Product { get { return (ProductDataTable)Tables["Product"]; } }
        public ProductUnitDataTable ProductUnit { get { return (ProductUnitDataTable)Tables["ProductUnit"]; } }
        public UnitClientDataTable UnitClient { get { return (UnitClientDataTable)Tables["UnitClient"]; } }
        public ProductProductDataTable ProductProduct { get { return (ProductProductDataTable)Tables["ProductProduct"]; } }
        public BundleDataTable Bundle { get { return (BundleDataTable)Tables["Bundle"]; } }
        public BundleProductDataTable BundleProduct { get { return (BundleProductDataTable)Tables["BundleProduct"]; } }
        public LanguagePackDataTable LanguagePack { get { return (LanguagePackDataTable)Tables["LanguagePack"]; } }
        public ProductLanguageDataTable ProductLanguage { get { return (ProductLanguageDataTable)Tables["ProductLanguage"]; } }

        /// <summary>Base of the inventory tables: string columns of the given names.</summary>
        public abstract class StringTable<TRow> : TypedTable<TRow> where TRow : DataRow
        {
            protected StringTable(string tableName, params string[] columns) : base(tableName)
            {
                // Columns are added in argument order, and the Add...Row methods pass their values
                // by position. Reordering a column list therefore moves values into the wrong
                // columns without any error.
                foreach (string column in columns)
                {
                    AddColumn(column, typeof(string));
                }
            }
        }

        #endregion

        #region SetupUnit, EditionMain

        /// <summary>Installed setup units.</summary>
        public partial class SetupUnitDataTable : StringTable<SetupUnitRow>
        {
            /// <summary>
            /// There are fourteen columns, matched one to one by the parameters of AddSetupUnitRow.
            /// SetupType, RegKey, Is64Bit, InstallLocation and LocalPackage have no typed property
            /// on SetupUnitRow and can only be read by column name. Is64Bit is a string like every
            /// other column.
            /// </summary>
            public SetupUnitDataTable() : base("SetupUnit", "Name", "EditionMain", "SetupType", "RegKey", "ProductCode", "UpgradeCode", "ClientEntry",
                "DisplayName", "Is64Bit", "InstallLocation", "Release", "TechnVersion", "DisplayVersion", "LocalPackage")
            {
            }

            /// <summary>Adds a setup unit row from the values in column order.</summary>
            public SetupUnitRow AddSetupUnitRow(string name, string editionMain, string setupType, string regKey, string productCode, string upgradeCode,
                string clientEntry, string displayName, string is64Bit, string installLocation, string release, string technVersion,
                string displayVersion, string localPackage)
            {
                return AddTypedRow(name, editionMain, setupType, regKey, productCode, upgradeCode, clientEntry, displayName, is64Bit,
                    installLocation, release, technVersion, displayVersion, localPackage);
            }
        }

        public partial class SetupUnitRow : TypedRow
        {
            internal SetupUnitRow(DataRowBuilder rb) : base(rb) { }

            public string Name { get { return Get<string>("Name"); } set { Set("Name", value); } }
            public string EditionMain { get { return Get<string>("EditionMain"); } set { Set("EditionMain", value); } }
            public string ProductCode { get { return Get<string>("ProductCode"); } set { Set("ProductCode", value); } }
            public string UpgradeCode { get { return Get<string>("UpgradeCode"); } set { Set("UpgradeCode", value); } }
            public string ClientEntry { get { return Get<string>("ClientEntry"); } set { Set("ClientEntry", value); } }
            public string DisplayName { get { return Get<string>("DisplayName"); } set { Set("DisplayName", value); } }
            public string Release { get { return Get<string>("Release"); } set { Set("Release", value); } }
            public string TechnVersion { get { return Get<string>("TechnVersion"); } set { Set("TechnVersion", value); } }
            public string DisplayVersion { get { return Get<string>("DisplayVersion"); } set { Set("DisplayVersion", value); } }
        }

        /// <summary>Edition mains (registry edition keys) and their display names.</summary>
        public partial class EditionMainDataTable : StringTable<EditionMainRow>
        {
            /// <summary>
            /// The table and its key column share the name EditionMain.
            /// </summary>
            public EditionMainDataTable() : base("EditionMain", "EditionMain", "DisplayName")
            {
                // EditionMain is the only table here that sets a primary key, and
                // FindByEditionMain relies on it. None of the other tables sets a key.
                SetPrimaryKey("EditionMain");
            }

            public EditionMainRow FindByEditionMain(string editionMain) { return FindByKey(editionMain); }
            public EditionMainRow NewEditionMainRow() { return NewTypedRow(); }
            public void AddEditionMainRow(EditionMainRow row) { Rows.Add(row); }
            public EditionMainRow AddEditionMainRow(string editionMain, string displayName) { return AddTypedRow(editionMain, displayName); }
        }

        public partial class EditionMainRow : TypedRow
        {
            internal EditionMainRow(DataRowBuilder rb) : base(rb) { }

            public string EditionMain { get { return Get<string>("EditionMain"); } set { Set("EditionMain", value); } }
            public string DisplayName { get { return Get<string>("DisplayName"); } set { Set("DisplayName", value); } }
        }

        #endregion

        #region Product, ProductUnit, UnitClient, ProductProduct

        /// <summary>Installed products.</summary>
        public partial class ProductDataTable : StringTable<ProductRow>
        {
            /// <summary>
            /// A product is identified by Name together with EditionMain. ProductUnit,
            /// BundleProduct and ProductLanguage refer to a product by that pair.
            /// </summary>
            public ProductDataTable() : base("Product", "Name", "EditionMain", "DisplayName", "Release", "TechnVersion", "DisplayVersion", "ProductVersion")
            {
            }

            public ProductRow NewProductRow() { return NewTypedRow(); }
            public void AddProductRow(ProductRow row) { Rows.Add(row); }
        }

        public partial class ProductRow : TypedRow
        {
            internal ProductRow(DataRowBuilder rb) : base(rb) { }

            public string Name { get { return Get<string>("Name"); } set { Set("Name", value); } }
            public string EditionMain { get { return Get<string>("EditionMain"); } set { Set("EditionMain", value); } }
            public string DisplayName { get { return Get<string>("DisplayName"); } set { Set("DisplayName", value); } }
            public string Release { get { return Get<string>("Release"); } set { Set("Release", value); } }
            public string TechnVersion { get { return Get<string>("TechnVersion"); } set { Set("TechnVersion", value); } }
            public string DisplayVersion { get { return Get<string>("DisplayVersion"); } set { Set("DisplayVersion", value); } }
            public string ProductVersion { get { return Get<string>("ProductVersion"); } set { Set("ProductVersion", value); } }
        }

        /// <summary>Setup units of the products.</summary>
        public partial class ProductUnitDataTable : StringTable<ProductUnitRow>
        {
            /// <summary>
            /// Product and EditionMain name the product, while SetupUnit and SetupUnitEditionMain
            /// name the unit. The unit's edition main may differ from the product's.
            /// </summary>
            public ProductUnitDataTable() : base("ProductUnit", "Product", "EditionMain", "SetupUnit", "SetupUnitEditionMain")
            {
            }

            public ProductUnitRow NewProductUnitRow() { return NewTypedRow(); }
            public void AddProductUnitRow(ProductUnitRow row) { Rows.Add(row); }

            public ProductUnitRow AddProductUnitRow(string product, string editionMain, string setupUnit, string setupUnitEditionMain)
            {
                return AddTypedRow(product, editionMain, setupUnit, setupUnitEditionMain);
            }
        }

        public partial class ProductUnitRow : TypedRow
        {
            internal ProductUnitRow(DataRowBuilder rb) : base(rb) { }

            public string Product { get { return Get<string>("Product"); } set { Set("Product", value); } }
            public string EditionMain { get { return Get<string>("EditionMain"); } set { Set("EditionMain", value); } }
            public string SetupUnit { get { return Get<string>("SetupUnit"); } set { Set("SetupUnit", value); } }
            public string SetupUnitEditionMain { get { return Get<string>("SetupUnitEditionMain"); } set { Set("SetupUnitEditionMain", value); } }
        }

        /// <summary>Client entries of the setup units.</summary>
        public partial class UnitClientDataTable : StringTable<UnitClientRow>
        {
            /// <summary>
            /// SetupUnit and SetupUnitEditionMain name the unit. ClientEntry names what uses it,
            /// which is either another setup unit's ClientEntry or a product name.
            /// </summary>
            public UnitClientDataTable() : base("UnitClient", "SetupUnit", "SetupUnitEditionMain", "ClientEntry")
            {
            }

            public UnitClientRow NewUnitClientRow() { return NewTypedRow(); }
            public void AddUnitClientRow(UnitClientRow row) { Rows.Add(row); }

            public UnitClientRow AddUnitClientRow(string setupUnit, string setupUnitEditionMain, string clientEntry)
            {
                return AddTypedRow(setupUnit, setupUnitEditionMain, clientEntry);
            }
        }

        public partial class UnitClientRow : TypedRow
        {
            internal UnitClientRow(DataRowBuilder rb) : base(rb) { }

            public string SetupUnit { get { return Get<string>("SetupUnit"); } set { Set("SetupUnit", value); } }
            public string SetupUnitEditionMain { get { return Get<string>("SetupUnitEditionMain"); } set { Set("SetupUnitEditionMain", value); } }
            public string ClientEntry { get { return Get<string>("ClientEntry"); } set { Set("ClientEntry", value); } }
        }

        /// <summary>Main product of a child product.</summary>
        public partial class ProductProductDataTable : StringTable<ProductProductRow>
        {
            /// <summary>
            /// The edition column here is called EditionName, not EditionMain. It serves as the
            /// edition main of both the main product and the child product.
            /// </summary>
            public ProductProductDataTable() : base("ProductProduct", "EditionName", "MainProduct", "ChildProduct")
            {
            }

            public ProductProductRow NewProductProductRow() { return NewTypedRow(); }
            public void AddProductProductRow(ProductProductRow row) { Rows.Add(row); }
        }

        public partial class ProductProductRow : TypedRow
        {
            internal ProductProductRow(DataRowBuilder rb) : base(rb) { }

            public string EditionName { get { return Get<string>("EditionName"); } set { Set("EditionName", value); } }
            public string MainProduct { get { return Get<string>("MainProduct"); } set { Set("MainProduct", value); } }
            public string ChildProduct { get { return Get<string>("ChildProduct"); } set { Set("ChildProduct", value); } }
        }

        #endregion

        #region Bundle, BundleProduct

        /// <summary>Installed bundles.</summary>
        public partial class BundleDataTable : StringTable<BundleRow>
        {
            /// <summary>
            /// Bundles carry no edition main, and BundleProduct.Bundle refers to Name alone.
            /// </summary>
            public BundleDataTable() : base("Bundle", "Name", "BundleTitle", "Release")
            {
            }

            public BundleRow NewBundleRow() { return NewTypedRow(); }
            public void AddBundleRow(BundleRow row) { Rows.Add(row); }
        }

        public partial class BundleRow : TypedRow
        {
            internal BundleRow(DataRowBuilder rb) : base(rb) { }

            public string Name { get { return Get<string>("Name"); } set { Set("Name", value); } }
            public string BundleTitle { get { return Get<string>("BundleTitle"); } set { Set("BundleTitle", value); } }
            public string Release { get { return Get<string>("Release"); } set { Set("Release", value); } }
        }

        /// <summary>Products of the bundles.</summary>
        public partial class BundleProductDataTable : StringTable<BundleProductRow>
        {
            public BundleProductDataTable() : base("BundleProduct", "Bundle", "EditionMain", "Product")
            {
            }

            public BundleProductRow NewBundleProductRow() { return NewTypedRow(); }
            public void AddBundleProductRow(BundleProductRow row) { Rows.Add(row); }
        }

        public partial class BundleProductRow : TypedRow
        {
            internal BundleProductRow(DataRowBuilder rb) : base(rb) { }

            public string Bundle { get { return Get<string>("Bundle"); } set { Set("Bundle", value); } }
            public string EditionMain { get { return Get<string>("EditionMain"); } set { Set("EditionMain", value); } }
            public string Product { get { return Get<string>("Product"); } set { Set("Product", value); } }
        }

        #endregion

        #region LanguagePack, ProductLanguage

        /// <summary>Installed language packs.</summary>
        public partial class LanguagePackDataTable : StringTable<LanguagePackRow>
        {
            /// <summary>
            /// LanguageLCID and Version are strings as well, and nothing in this class parses them.
            /// </summary>
            public LanguagePackDataTable() : base("LanguagePack", "LanguageID", "LanguageName", "LanguageLCID", "Version")
            {
            }

            public LanguagePackRow NewLanguagePackRow() { return NewTypedRow(); }
            public void AddLanguagePackRow(LanguagePackRow row) { Rows.Add(row); }
        }

        public partial class LanguagePackRow : TypedRow
        {
            internal LanguagePackRow(DataRowBuilder rb) : base(rb) { }

            public string LanguageID { get { return Get<string>("LanguageID"); } set { Set("LanguageID", value); } }
            public string LanguageName { get { return Get<string>("LanguageName"); } set { Set("LanguageName", value); } }
            public string LanguageLCID { get { return Get<string>("LanguageLCID"); } set { Set("LanguageLCID", value); } }
            public string Version { get { return Get<string>("Version"); } set { Set("Version", value); } }
        }

        /// <summary>Installed languages of the products.</summary>
        public partial class ProductLanguageDataTable : StringTable<ProductLanguageRow>
        {
            /// <summary>
            /// LanguageId here is spelled differently from LanguageID in LanguagePack. XML element
            /// names are case-sensitive, so each spelling is part of the file format.
            /// </summary>
            public ProductLanguageDataTable() : base("ProductLanguage", "Product", "EditionMain", "LanguageId", "Version")
            {
            }

            public ProductLanguageRow NewProductLanguageRow() { return NewTypedRow(); }
            public void AddProductLanguageRow(ProductLanguageRow row) { Rows.Add(row); }
        }

        public partial class ProductLanguageRow : TypedRow
        {
            internal ProductLanguageRow(DataRowBuilder rb) : base(rb) { }

            public string Product { get { return Get<string>("Product"); } set { Set("Product", value); } }
            public string EditionMain { get { return Get<string>("EditionMain"); } set { Set("EditionMain", value); } }
            public string LanguageId { get { return Get<string>("LanguageId"); } set { Set("LanguageId", value); } }
            public string Version { get { return Get<string>("Version"); } set { Set("Version", value); } }
        }

        #endregion
    }
}
