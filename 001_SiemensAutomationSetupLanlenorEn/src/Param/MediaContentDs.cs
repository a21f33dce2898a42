namespace Siemens.Automation.Setup.Lanlenor.Engine.Param
{
    public partial class MediaContentDs : System.Data.DataSet
    {
        public partial class FeatureDataTable : System.Data.DataTable
        {
        }
        public partial class FeatureRow : System.Data.DataRow
        {
            internal FeatureRow(System.Data.DataRowBuilder rb) : base(rb) { }
        }
        public partial class SetupUnitDataTable : System.Data.DataTable
        {
        }
        public partial class SetupUnitRow : System.Data.DataRow
        {
            internal SetupUnitRow(System.Data.DataRowBuilder rb) : base(rb) { }
        }
    }
}
