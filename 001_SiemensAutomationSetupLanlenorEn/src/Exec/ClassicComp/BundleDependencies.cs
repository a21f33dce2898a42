namespace Siemens.Automation.Setup.Lanlenor.Engine.Exec.ClassicComp
{
    public partial class BundleDependencies : System.Data.DataSet
    {
        public partial class GlobalComponentDataTable : System.Data.DataTable
        {
        }
        public partial class GlobalComponentRow : System.Data.DataRow
        {
            internal GlobalComponentRow(System.Data.DataRowBuilder rb) : base(rb) { }
        }
        public partial class PackageComponentRelationDataTable : System.Data.DataTable
        {
        }
        public partial class PackageComponentRelationRow : System.Data.DataRow
        {
            internal PackageComponentRelationRow(System.Data.DataRowBuilder rb) : base(rb) { }
        }
        public partial class PlusPackageDataTable : System.Data.DataTable
        {
        }
        public partial class PlusPackageRow : System.Data.DataRow
        {
            internal PlusPackageRow(System.Data.DataRowBuilder rb) : base(rb) { }
        }
    }
}
