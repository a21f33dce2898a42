using System;
using System.Data;
using Siemens.Automation.Setup.Lanlenor.Engine.Param;

namespace Siemens.Automation.Setup.Lanlenor.Engine.Exec.ClassicComp
{
    /// <summary>
    /// Typed DataSet of the classic component management: global components (shared, counted by client entries),
    /// plus packages using them, and the relations between both (critical, needs the component afterwards).
    /// </summary>
    public partial class BundleDependencies : DataSet
    {
        #region Construction

        /// <summary>
        /// Parent and SetParent in the rows look up the relations by these names, so they must stay
        /// equal to the names given to Relate.
        /// </summary>
        internal const string RelGlobalComponent = "GlobalComponent_PackageComponentRelation";
        internal const string RelPlusPackage = "PlusPackage_PackageComponentRelation";

        /// <summary>Creates the empty data set with its tables and relations.</summary>
        public BundleDependencies()
        {
            DataSetName = "BundleDependencies";
            Namespace = string.Empty;
            Tables.Add(new GlobalComponentDataTable());
            Tables.Add(new PlusPackageDataTable());
            Tables.Add(new PackageComponentRelationDataTable());
            // The tables are added before the relations because the table properties read them
            // from Tables by name.
            TypedSchema.Relate(this, RelGlobalComponent, GlobalComponent, "SPFCode", PackageComponentRelation, "SPFCodeGC");
            TypedSchema.Relate(this, RelPlusPackage, PlusPackage, "SPFCode", PackageComponentRelation, "SPFCodePP");
        }

        #endregion

        #region Tables

        /// <summary>
        /// These names must match the names passed to the base constructors of the tables, or the
        /// properties return null.
        /// </summary>
        public GlobalComponentDataTable GlobalComponent { get { return (GlobalComponentDataTable)Tables["GlobalComponent"]; } }
        public PlusPackageDataTable PlusPackage { get { return (PlusPackageDataTable)Tables["PlusPackage"]; } }
        public PackageComponentRelationDataTable PackageComponentRelation { get { return (PackageComponentRelationDataTable)Tables["PackageComponentRelation"]; } }

        #endregion

        #region GlobalComponent

        /// <summary>Global (shared) components, by SPF code.</summary>
        public partial class GlobalComponentDataTable : TypedTable<GlobalComponentRow>
        {
            public GlobalComponentDataTable() : base("GlobalComponent")
            {
                AddColumn("SPFCode", typeof(string));
                AddColumn("RK_AUTSWKey", typeof(string));
                AddColumn("InstalledBefore", typeof(bool), false);
                AddColumn("ExpectedStatusChange", typeof(int), 0);
                AddColumn("IsInBundle", typeof(bool), false);
                AddColumn("Is64Bit", typeof(bool), false);
                SetPrimaryKey("SPFCode");
            }

            public GlobalComponentRow FindBySPFCode(string spfCode) { return FindByKey(spfCode); }
            public GlobalComponentRow NewGlobalComponentRow() { return NewTypedRow(); }
            public void AddGlobalComponentRow(GlobalComponentRow row) { Rows.Add(row); }
        }

        public partial class GlobalComponentRow : TypedRow
        {
            internal GlobalComponentRow(DataRowBuilder rb) : base(rb) { }

            public string SPFCode { get { return Get<string>("SPFCode"); } set { Set("SPFCode", value); } }
            public string RK_AUTSWKey { get { return Get<string>("RK_AUTSWKey"); } set { Set("RK_AUTSWKey", value); } }
            public bool InstalledBefore { get { return Get<bool>("InstalledBefore"); } set { Set("InstalledBefore", value); } }
            public bool IsInBundle { get { return Get<bool>("IsInBundle"); } set { Set("IsInBundle", value); } }
            public bool Is64Bit { get { return Get<bool>("Is64Bit"); } set { Set("Is64Bit", value); } }

            /// <summary>
            /// Expected change (BundleItemStatusChange flags), stored as int. Takes an int or a BundleItemStatusChange;
            /// reads as a boxed int, so both (int) and (BundleItemStatusChange) casts work.
            /// </summary>
            public object ExpectedStatusChange
            {
                get { return Get<int>("ExpectedStatusChange"); }
                // Convert.ToInt32 takes both an int and a BundleItemStatusChange value. A null
                // value is stored as 0, which means no expected change.
                set { Set("ExpectedStatusChange", Convert.ToInt32(value)); }
            }

        }

        #endregion

        #region PlusPackage

        /// <summary>Plus packages (products using global components), by SPF code.</summary>
        public partial class PlusPackageDataTable : TypedTable<PlusPackageRow>
        {
            public PlusPackageDataTable() : base("PlusPackage")
            {
                AddColumn("SPFCode", typeof(string));
                AddColumn("DisplayName", typeof(string));
                AddColumn("ExpectedStatusChange", typeof(int), 0);
                AddColumn("ClientEntry", typeof(string));
                SetPrimaryKey("SPFCode");
            }

            public PlusPackageRow FindBySPFCode(string spfCode) { return FindByKey(spfCode); }
            public PlusPackageRow NewPlusPackageRow() { return NewTypedRow(); }
            public void AddPlusPackageRow(PlusPackageRow row) { Rows.Add(row); }
        }

        public partial class PlusPackageRow : TypedRow
        {
            internal PlusPackageRow(DataRowBuilder rb) : base(rb) { }

            public string SPFCode { get { return Get<string>("SPFCode"); } set { Set("SPFCode", value); } }
            public string DisplayName { get { return Get<string>("DisplayName"); } set { Set("DisplayName", value); } }
            public string ClientEntry { get { return Get<string>("ClientEntry"); } set { Set("ClientEntry", value); } }

            /// <summary>Expected change (BundleItemStatusChange flags) as in <see cref="GlobalComponentRow.ExpectedStatusChange"/>.</summary>
            public object ExpectedStatusChange
            {
                get { return Get<int>("ExpectedStatusChange"); }
                set { Set("ExpectedStatusChange", Convert.ToInt32(value)); }
            }

        }

        #endregion

        #region PackageComponentRelation

        /// <summary>Which plus package (SPFCodePP) uses which global component (SPFCodeGC).</summary>
        public partial class PackageComponentRelationDataTable : TypedTable<PackageComponentRelationRow>
        {
            public PackageComponentRelationDataTable() : base("PackageComponentRelation")
            {
                AddColumn("SPFCodePP", typeof(string));
                AddColumn("SPFCodeGC", typeof(string));
                AddColumn("Critical", typeof(bool), false);
                AddColumn("NeedGCAfter", typeof(bool), false);
                // The key is the pair of codes, so each plus package and global component pair has
                // at most one relation row.
                SetPrimaryKey("SPFCodePP", "SPFCodeGC");
            }

            public PackageComponentRelationRow FindBySPFCodePPSPFCodeGC(string spfCodePP, string spfCodeGC) { return FindByKey(spfCodePP, spfCodeGC); }
            public PackageComponentRelationRow NewPackageComponentRelationRow() { return NewTypedRow(); }
            public void AddPackageComponentRelationRow(PackageComponentRelationRow row) { Rows.Add(row); }
        }

        public partial class PackageComponentRelationRow : TypedRow
        {
            internal PackageComponentRelationRow(DataRowBuilder rb) : base(rb) { }

            public bool Critical { get { return Get<bool>("Critical"); } set { Set("Critical", value); } }
            public bool NeedGCAfter { get { return Get<bool>("NeedGCAfter"); } set { Set("NeedGCAfter", value); } }

            /// <summary>The global component (SPFCodeGC).</summary>
            public GlobalComponentRow GlobalComponentRow
            {
                // The callers in ExecutionManager skip a relation when this row or PlusPackageRow
                // is null.
                get { return Parent<GlobalComponentRow>(RelGlobalComponent); }
                set { SetParent(RelGlobalComponent, value); }
            }

            /// <summary>The plus package (SPFCodePP).</summary>
            public PlusPackageRow PlusPackageRow
            {
                get { return Parent<PlusPackageRow>(RelPlusPackage); }
                set { SetParent(RelPlusPackage, value); }
            }
        }

        #endregion
    }
}
