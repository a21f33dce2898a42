using System.Data;

namespace Siemens.Automation.Setup.Lanlenor.Engine.Param
{
    /// <summary>
    /// Typed DataSet of the bundle's Resources\MediaContent.xml: per setup unit (on a medium) the features with their
    /// disk costs (MB) and ETA weights. Table and column names are the XML element names (no namespace, no nesting).
    /// </summary>
    public partial class MediaContentDs : DataSet
    {
        #region Construction

        /// <summary>
        /// Shared by the constructor and SetupUnitRow.GetFeatureRows; both must use this same name
        /// or the child lookup finds no relation.
        /// </summary>
        internal const string RelSetupUnitFeature = "SetupUnit_Feature";

        /// <summary>Creates the empty data set with its tables and relation.</summary>
        public MediaContentDs()
        {
            DataSetName = "MediaContentDs";
            // Empty so that the tables match the XML elements, which carry no namespace.
            Namespace = string.Empty;
            Tables.Add(new SetupUnitDataTable());
            Tables.Add(new FeatureDataTable());
            // This runs only after both tables are added, because the SetupUnit and Feature
            // properties look the tables up by name. A feature links to its unit through the
            // SetupUnit name alone; Media_ takes no part in the link.
            TypedSchema.Relate(this, RelSetupUnitFeature, SetupUnit, "SetupUnit", Feature, "SetupUnit_");
        }

        #endregion

        #region Tables

        /// <summary>
        /// The names looked up here must equal the names passed to the table constructors, or the
        /// property returns null.
        /// </summary>
        public SetupUnitDataTable SetupUnit { get { return (SetupUnitDataTable)Tables["SetupUnit"]; } }
        public FeatureDataTable Feature { get { return (FeatureDataTable)Tables["Feature"]; } }

        /// <summary>Setup units per medium (Media_ 0: the bundle itself).</summary>
        public partial class SetupUnitDataTable : TypedTable<SetupUnitRow>
        {
            public SetupUnitDataTable() : base("SetupUnit")
            {
                AddColumn("Media_", typeof(int), 0);
                AddColumn("SetupUnit", typeof(string));
                // The same unit name may occur on several media, so the key is the pair.
                // FindByMedia_SetupUnit takes its values in this order.
                SetPrimaryKey("Media_", "SetupUnit");
            }

            public SetupUnitRow FindByMedia_SetupUnit(int media, string setupUnit) { return FindByKey(media, setupUnit); }
        }

        public partial class SetupUnitRow : TypedRow
        {
            internal SetupUnitRow(DataRowBuilder rb) : base(rb) { }

            /// <summary>Features of this setup unit (SetupUnit_ = SetupUnit).</summary>
            public FeatureRow[] GetFeatureRows() { return Children<FeatureRow>(RelSetupUnitFeature); }
        }

        /// <summary>Features of the setup units: language (LCID 0: neutral), costs in MB, upgrade factor, ETA weight.</summary>
        public partial class FeatureDataTable : TypedTable<FeatureRow>
        {
            public FeatureDataTable() : base("Feature")
            {
                AddColumn("SetupUnit_", typeof(string));
                AddColumn("Feature", typeof(string));
                AddColumn("LCID", typeof(int), 0);
                AddColumn("CostInstallDir", typeof(long), 0L);
                AddColumn("CostSystem", typeof(long), 0L);
                AddColumn("CostTemp", typeof(long), 0L);
                // These two columns get no default, so a row may hold null here. Check
                // IsUpgradeFactorNull and IsETAWeightNull before reading the values.
                AddColumn("UpgradeFactor", typeof(decimal));
                AddColumn("ETAWeight", typeof(int));
            }
        }

        public partial class FeatureRow : TypedRow
        {
            internal FeatureRow(DataRowBuilder rb) : base(rb) { }

            public string Feature { get { return Get<string>("Feature"); } set { Set("Feature", value); } }
            public int LCID { get { return Get<int>("LCID"); } set { Set("LCID", value); } }
            public long CostInstallDir { get { return Get<long>("CostInstallDir"); } set { Set("CostInstallDir", value); } }
            public long CostSystem { get { return Get<long>("CostSystem"); } set { Set("CostSystem", value); } }
            public long CostTemp { get { return Get<long>("CostTemp"); } set { Set("CostTemp", value); } }
            public decimal UpgradeFactor { get { return Get<decimal>("UpgradeFactor"); } set { Set("UpgradeFactor", value); } }
            public int ETAWeight { get { return Get<int>("ETAWeight"); } set { Set("ETAWeight", value); } }
            public bool IsUpgradeFactorNull() { return IsNull("UpgradeFactor"); }
            public bool IsETAWeightNull() { return IsNull("ETAWeight"); }
        }

        #endregion
    }
}
