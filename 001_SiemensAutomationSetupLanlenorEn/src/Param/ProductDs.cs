namespace Siemens.Automation.Setup.Lanlenor.Engine.Param
{
    public partial class ProductDs : System.Data.DataSet
    {
        public partial class AddOnDataTable : System.Data.DataTable
        {
        }
        public partial class AddOnRow : System.Data.DataRow
        {
            internal AddOnRow(System.Data.DataRowBuilder rb) : base(rb) { }
        }
        public partial class ComponentDataTable : System.Data.DataTable
        {
        }
        public partial class ComponentRow : System.Data.DataRow
        {
            internal ComponentRow(System.Data.DataRowBuilder rb) : base(rb) { }
        }
        public partial class FeatureComponentDataTable : System.Data.DataTable
        {
        }
        public partial class FeatureComponentRow : System.Data.DataRow
        {
            internal FeatureComponentRow(System.Data.DataRowBuilder rb) : base(rb) { }
        }
        public partial class FeatureDataTable : System.Data.DataTable
        {
        }
        public partial class FeatureRelationDataTable : System.Data.DataTable
        {
        }
        public partial class FeatureRelationRow : System.Data.DataRow
        {
            internal FeatureRelationRow(System.Data.DataRowBuilder rb) : base(rb) { }
        }
        public partial class FeatureRow : System.Data.DataRow
        {
            internal FeatureRow(System.Data.DataRowBuilder rb) : base(rb) { }
        }
        public partial class LanguageDataTable : System.Data.DataTable
        {
        }
        public partial class LanguageRow : System.Data.DataRow
        {
            internal LanguageRow(System.Data.DataRowBuilder rb) : base(rb) { }
        }
        public partial class LocalizedConditionDataTable : System.Data.DataTable
        {
        }
        public partial class LocalizedConditionRow : System.Data.DataRow
        {
            internal LocalizedConditionRow(System.Data.DataRowBuilder rb) : base(rb) { }
        }
        public partial class ProductUpdateComponentDataTable : System.Data.DataTable
        {
        }
        public partial class ProductUpdateComponentRow : System.Data.DataRow
        {
            internal ProductUpdateComponentRow(System.Data.DataRowBuilder rb) : base(rb) { }
        }
        public partial class ProductUpdateDataTable : System.Data.DataTable
        {
        }
        public partial class ProductUpdateRow : System.Data.DataRow
        {
            internal ProductUpdateRow(System.Data.DataRowBuilder rb) : base(rb) { }
        }
        public partial class PropertyDataTable : System.Data.DataTable
        {
        }
        public partial class PropertyLocatorDataTable : System.Data.DataTable
        {
        }
        public partial class PropertyLocatorRow : System.Data.DataRow
        {
            internal PropertyLocatorRow(System.Data.DataRowBuilder rb) : base(rb) { }
        }
        public partial class PropertyResourceDataTable : System.Data.DataTable
        {
        }
        public partial class PropertyResourceRow : System.Data.DataRow
        {
            internal PropertyResourceRow(System.Data.DataRowBuilder rb) : base(rb) { }
        }
        public partial class PropertyRow : System.Data.DataRow
        {
            internal PropertyRow(System.Data.DataRowBuilder rb) : base(rb) { }
        }
        public partial class SetupUnitDataTable : System.Data.DataTable
        {
        }
        public partial class SetupUnitRow : System.Data.DataRow
        {
            internal SetupUnitRow(System.Data.DataRowBuilder rb) : base(rb) { }
        }
        public partial class StartConditionDataTable : System.Data.DataTable
        {
        }
        public partial class StartConditionRow : System.Data.DataRow
        {
            internal StartConditionRow(System.Data.DataRowBuilder rb) : base(rb) { }
        }
    }
}
