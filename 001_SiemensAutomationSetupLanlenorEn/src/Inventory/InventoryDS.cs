namespace Siemens.Automation.Setup.Lanlenor.Engine.Inventory
{
    public partial class InventoryDS : System.Data.DataSet
    {
        public partial class BundleDataTable : System.Data.DataTable
        {
        }
        public partial class BundleProductDataTable : System.Data.DataTable
        {
        }
        public partial class BundleProductRow : System.Data.DataRow
        {
            internal BundleProductRow(System.Data.DataRowBuilder rb) : base(rb) { }
        }
        public partial class BundleRow : System.Data.DataRow
        {
            internal BundleRow(System.Data.DataRowBuilder rb) : base(rb) { }
        }
        public partial class EditionMainDataTable : System.Data.DataTable
        {
        }
        public partial class EditionMainRow : System.Data.DataRow
        {
            internal EditionMainRow(System.Data.DataRowBuilder rb) : base(rb) { }
        }
        public partial class LanguagePackDataTable : System.Data.DataTable
        {
        }
        public partial class LanguagePackRow : System.Data.DataRow
        {
            internal LanguagePackRow(System.Data.DataRowBuilder rb) : base(rb) { }
        }
        public partial class ProductDataTable : System.Data.DataTable
        {
        }
        public partial class ProductLanguageDataTable : System.Data.DataTable
        {
        }
        public partial class ProductLanguageRow : System.Data.DataRow
        {
            internal ProductLanguageRow(System.Data.DataRowBuilder rb) : base(rb) { }
        }
        public partial class ProductProductDataTable : System.Data.DataTable
        {
        }
        public partial class ProductProductRow : System.Data.DataRow
        {
            internal ProductProductRow(System.Data.DataRowBuilder rb) : base(rb) { }
        }
        public partial class ProductRow : System.Data.DataRow
        {
            internal ProductRow(System.Data.DataRowBuilder rb) : base(rb) { }
        }
        public partial class ProductUnitDataTable : System.Data.DataTable
        {
        }
        public partial class ProductUnitRow : System.Data.DataRow
        {
            internal ProductUnitRow(System.Data.DataRowBuilder rb) : base(rb) { }
        }
        public partial class SetupUnitDataTable : System.Data.DataTable
        {
        }
        public partial class SetupUnitRow : System.Data.DataRow
        {
            internal SetupUnitRow(System.Data.DataRowBuilder rb) : base(rb) { }
        }
        public partial class UnitClientDataTable : System.Data.DataTable
        {
        }
        public partial class UnitClientRow : System.Data.DataRow
        {
            internal UnitClientRow(System.Data.DataRowBuilder rb) : base(rb) { }
        }
    }
}
