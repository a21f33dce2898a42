// Stand-in for Siemens.Automation.Setup.Core.Msi.Schema.MsiDS of the maker's library Siemens.Automation.Setup.Core (not served anywhere).
namespace Siemens.Automation.Setup.Core.Msi.Schema
{
    public partial class MsiDS : System.Data.DataSet
    {
        public partial class ADS_LANLENOR_ConditionsDataTable : System.Data.DataTable
        {
        }
        public partial class ADS_LANLENOR_ConditionsRow : System.Data.DataRow
        {
            internal ADS_LANLENOR_ConditionsRow(System.Data.DataRowBuilder rb) : base(rb) { }
        }
        public partial class ADS_LANLENOR_FileProcessInUseDataTable : System.Data.DataTable
        {
        }
        public partial class ADS_LANLENOR_FileProcessInUseRow : System.Data.DataRow
        {
            internal ADS_LANLENOR_FileProcessInUseRow(System.Data.DataRowBuilder rb) : base(rb) { }
        }
        public partial class ADS_LANLENOR_ProductsForbiddenDataTable : System.Data.DataTable
        {
        }
        public partial class ADS_LANLENOR_ProductsForbiddenRow : System.Data.DataRow
        {
            internal ADS_LANLENOR_ProductsForbiddenRow(System.Data.DataRowBuilder rb) : base(rb) { }
        }
        public partial class ADS_LANLENOR_ProductsRequiredDataTable : System.Data.DataTable
        {
        }
        public partial class ADS_LANLENOR_ProductsRequiredRow : System.Data.DataRow
        {
            internal ADS_LANLENOR_ProductsRequiredRow(System.Data.DataRowBuilder rb) : base(rb) { }
        }
        public partial class ADS_LANLENOR_PropertiesDataTable : System.Data.DataTable
        {
        }
        public partial class ADS_LANLENOR_PropertiesRow : System.Data.DataRow
        {
            internal ADS_LANLENOR_PropertiesRow(System.Data.DataRowBuilder rb) : base(rb) { }
        }
        public partial class ADS_LANLENOR_ResourcesDataTable : System.Data.DataTable
        {
        }
        public partial class ADS_LANLENOR_ResourcesRow : System.Data.DataRow
        {
            internal ADS_LANLENOR_ResourcesRow(System.Data.DataRowBuilder rb) : base(rb) { }
        }
        public partial class ADS_LANLENOR_StartApplAfterDataTable : System.Data.DataTable
        {
        }
        public partial class ADS_LANLENOR_StartApplAfterRow : System.Data.DataRow
        {
            internal ADS_LANLENOR_StartApplAfterRow(System.Data.DataRowBuilder rb) : base(rb) { }
        }
        public partial class ADS_LANLENOR_StartApplBeforDataTable : System.Data.DataTable
        {
        }
        public partial class ADS_LANLENOR_StartApplBeforRow : System.Data.DataRow
        {
            internal ADS_LANLENOR_StartApplBeforRow(System.Data.DataRowBuilder rb) : base(rb) { }
        }
        public partial class FeatureDataTable : System.Data.DataTable
        {
        }
        public partial class FeatureRow : System.Data.DataRow
        {
            internal FeatureRow(System.Data.DataRowBuilder rb) : base(rb) { }
        }
        public partial class FileDataTable : System.Data.DataTable
        {
        }
        public partial class FileRow : System.Data.DataRow
        {
            internal FileRow(System.Data.DataRowBuilder rb) : base(rb) { }
        }
        public partial class PropertyDataTable : System.Data.DataTable
        {
        }
        public partial class PropertyRow : System.Data.DataRow
        {
            internal PropertyRow(System.Data.DataRowBuilder rb) : base(rb) { }
        }
    }
}
