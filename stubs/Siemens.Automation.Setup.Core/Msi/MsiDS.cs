// Stand-in for Siemens.Automation.Setup.Core.Msi.Schema.MsiDS of the maker's library Siemens.Automation.Setup.Core (not served anywhere).
using System.Data;

namespace Siemens.Automation.Setup.Core.Msi.Schema
{
    /// <summary>
    /// Typed DataSet of the MSI tables the setup reads from a package: tables and columns are named exactly like the MSI
    /// tables and columns, so they are filled by name (ReadFromDatabase, in MsiDS.Read.cs). MSI integer columns are int,
    /// the others string. Case sensitive like MSI.
    /// </summary>
    public partial class MsiDS : DataSet
    {
        #region Construction

        internal const string RelFeatureParent = "Feature_Feature_Parent";

        /// <summary>Creates the empty data set with all tables.</summary>
        public MsiDS()
        {
            DataSetName = "MsiDS";
            Namespace = string.Empty;
            CaseSensitive = true;
            Tables.Add(new PropertyDataTable());
            Tables.Add(new _SummaryInformationDataTable());
            Tables.Add(new FeatureDataTable());
            Tables.Add(new FileDataTable());
            Tables.Add(new ADS_LANLENOR_BillboardDataTable());
            Tables.Add(new ADS_LANLENOR_ConditionsDataTable());
            Tables.Add(new ADS_LANLENOR_FileProcessInUseDataTable());
            Tables.Add(new ADS_LANLENOR_LanguageDataTable());
            Tables.Add(new ADS_LANLENOR_ProductsForbiddenDataTable());
            Tables.Add(new ADS_LANLENOR_ProductsRequiredDataTable());
            Tables.Add(new ADS_LANLENOR_PropertiesDataTable());
            Tables.Add(new ADS_LANLENOR_ResourcesDataTable());
            Tables.Add(new ADS_LANLENOR_StartApplBeforDataTable());
            Tables.Add(new ADS_LANLENOR_StartApplAfterDataTable());
            Relations.Add(new DataRelation(RelFeatureParent, Feature.Columns["Feature"], Feature.Columns["Feature_Parent"], false));
        }

        #endregion

        #region Tables

        public PropertyDataTable Property => (PropertyDataTable)Tables["Property"];
        public _SummaryInformationDataTable _SummaryInformation => (_SummaryInformationDataTable)Tables["_SummaryInformation"];
        public FeatureDataTable Feature => (FeatureDataTable)Tables["Feature"];
        public FileDataTable File => (FileDataTable)Tables["File"];
        public ADS_LANLENOR_BillboardDataTable ADS_LANLENOR_Billboard => (ADS_LANLENOR_BillboardDataTable)Tables["ADS_LANLENOR_Billboard"];
        public ADS_LANLENOR_ConditionsDataTable ADS_LANLENOR_Conditions => (ADS_LANLENOR_ConditionsDataTable)Tables["ADS_LANLENOR_Conditions"];
        public ADS_LANLENOR_FileProcessInUseDataTable ADS_LANLENOR_FileProcessInUse => (ADS_LANLENOR_FileProcessInUseDataTable)Tables["ADS_LANLENOR_FileProcessInUse"];
        public ADS_LANLENOR_LanguageDataTable ADS_LANLENOR_Language => (ADS_LANLENOR_LanguageDataTable)Tables["ADS_LANLENOR_Language"];
        public ADS_LANLENOR_ProductsForbiddenDataTable ADS_LANLENOR_ProductsForbidden => (ADS_LANLENOR_ProductsForbiddenDataTable)Tables["ADS_LANLENOR_ProductsForbidden"];
        public ADS_LANLENOR_ProductsRequiredDataTable ADS_LANLENOR_ProductsRequired => (ADS_LANLENOR_ProductsRequiredDataTable)Tables["ADS_LANLENOR_ProductsRequired"];
        public ADS_LANLENOR_PropertiesDataTable ADS_LANLENOR_Properties => (ADS_LANLENOR_PropertiesDataTable)Tables["ADS_LANLENOR_Properties"];
        public ADS_LANLENOR_ResourcesDataTable ADS_LANLENOR_Resources => (ADS_LANLENOR_ResourcesDataTable)Tables["ADS_LANLENOR_Resources"];
        public ADS_LANLENOR_StartApplBeforDataTable ADS_LANLENOR_StartApplBefor => (ADS_LANLENOR_StartApplBeforDataTable)Tables["ADS_LANLENOR_StartApplBefor"];
        public ADS_LANLENOR_StartApplAfterDataTable ADS_LANLENOR_StartApplAfter => (ADS_LANLENOR_StartApplAfterDataTable)Tables["ADS_LANLENOR_StartApplAfter"];

        #endregion

        #region Standard MSI tables

        /// <summary>MSI table Property.</summary>
        public partial class PropertyDataTable : MsiTypedTable<PropertyRow>
        {
            public PropertyDataTable() : base("Property") { AddStringColumns("Property", "Value"); }
        }

        public partial class PropertyRow : MsiTypedRow
        {
            internal PropertyRow(DataRowBuilder rb) : base(rb) { }

            public string Property => Get<string>("Property");
            public string Value => Get<string>("Value");
        }

        /// <summary>The summary information stream as a table (PropertyId as in MsiSummaryInfoGetProperty, Value as text).</summary>
        public partial class _SummaryInformationDataTable : MsiTypedTable<_SummaryInformationRow>
        {
            public _SummaryInformationDataTable() : base("_SummaryInformation")
            {
                AddColumn("PropertyId", typeof(int));
                AddColumn("Value", typeof(string));
            }
        }

        public partial class _SummaryInformationRow : MsiTypedRow
        {
            internal _SummaryInformationRow(DataRowBuilder rb) : base(rb) { }

        }

        /// <summary>MSI table Feature (tree through Feature_Parent; root features have Feature_Parent "").</summary>
        public partial class FeatureDataTable : MsiTypedTable<FeatureRow>
        {
            public FeatureDataTable() : base("Feature")
            {
                AddStringColumns("Feature", "Feature_Parent", "Title", "Description");
                AddColumn("Display", typeof(int));
                AddColumn("Level", typeof(int));
                AddColumn("Directory_", typeof(string));
                AddColumn("Attributes", typeof(int));
            }
        }

        public partial class FeatureRow : MsiTypedRow
        {
            internal FeatureRow(DataRowBuilder rb) : base(rb) { }

            public string Feature => Get<string>("Feature");
            public string Feature_Parent => Get<string>("Feature_Parent");
            public string Title => Get<string>("Title");
            public string Description => Get<string>("Description");
            public int Display => Get<int>("Display");
            public int Level => Get<int>("Level");
            public string Directory_ => Get<string>("Directory_");
            public int Attributes => Get<int>("Attributes");

            /// <summary>Child features (Feature_Parent = this Feature).</summary>
            public FeatureRow[] GetFeatureRows()
            {
                return System.Array.ConvertAll(GetChildRows(RelFeatureParent), r => (FeatureRow)r);
            }
        }

        /// <summary>MSI table File.</summary>
        public partial class FileDataTable : MsiTypedTable<FileRow>
        {
            public FileDataTable() : base("File")
            {
                AddStringColumns("File", "Component_", "FileName");
                AddColumn("FileSize", typeof(int));
                AddStringColumns("Version", "Language");
                AddColumn("Attributes", typeof(int));
                AddColumn("Sequence", typeof(int));
            }
        }

        public partial class FileRow : MsiTypedRow
        {
            internal FileRow(DataRowBuilder rb) : base(rb) { }

            public int FileSize => Get<int>("FileSize");
        }

        #endregion

        #region ADS_LANLENOR_* tables

        /// <summary>Custom table ADS_LANLENOR_Billboard (read by name only; no column is used).</summary>
        public partial class ADS_LANLENOR_BillboardDataTable : MsiTypedTable<ADS_LANLENOR_BillboardRow>
        {
            public ADS_LANLENOR_BillboardDataTable() : base("ADS_LANLENOR_Billboard") { }
        }

        public partial class ADS_LANLENOR_BillboardRow : MsiTypedRow
        {
            internal ADS_LANLENOR_BillboardRow(DataRowBuilder rb) : base(rb) { }
        }

        /// <summary>Custom table ADS_LANLENOR_Conditions: conditions checked before installing.</summary>
        public partial class ADS_LANLENOR_ConditionsDataTable : MsiTypedTable<ADS_LANLENOR_ConditionsRow>
        {
            public ADS_LANLENOR_ConditionsDataTable() : base("ADS_LANLENOR_Conditions")
            {
                AddColumn("Index", typeof(int));
                AddColumn("Name", typeof(string));
                AddColumn("Type", typeof(int));
                AddColumn("Critical", typeof(int));
                AddStringColumns("Condition", "Message", "Result", "VersionMin", "VersionMax");
            }
        }

        public partial class ADS_LANLENOR_ConditionsRow : MsiTypedRow
        {
            internal ADS_LANLENOR_ConditionsRow(DataRowBuilder rb) : base(rb) { }

            public int Index => Get<int>("Index");
            public string Name => Get<string>("Name");
            public int Type => Get<int>("Type");
            public int Critical => Get<int>("Critical");
            public string Condition => Get<string>("Condition");
            public string Message => Get<string>("Message");
            public string Result => Get<string>("Result");
            public string VersionMin => Get<string>("VersionMin");
            public string VersionMax => Get<string>("VersionMax");
        }

        /// <summary>Custom table ADS_LANLENOR_FileProcessInUse: files and processes that must not be in use.</summary>
        public partial class ADS_LANLENOR_FileProcessInUseDataTable : MsiTypedTable<ADS_LANLENOR_FileProcessInUseRow>
        {
            public ADS_LANLENOR_FileProcessInUseDataTable() : base("ADS_LANLENOR_FileProcessInUse")
            {
                AddColumn("Index", typeof(int));
                AddColumn("Name", typeof(string));
                AddColumn("Type", typeof(int));
                AddStringColumns("Path", "AppName");
            }
        }

        public partial class ADS_LANLENOR_FileProcessInUseRow : MsiTypedRow
        {
            internal ADS_LANLENOR_FileProcessInUseRow(DataRowBuilder rb) : base(rb) { }

            public int Index => Get<int>("Index");
            public string Name => Get<string>("Name");
            public int Type => Get<int>("Type");
            public string Path => Get<string>("Path");
            public string AppName => Get<string>("AppName");
        }

        /// <summary>Custom table ADS_LANLENOR_Language: language codes (LCIDs) the package supports.</summary>
        public partial class ADS_LANLENOR_LanguageDataTable : MsiTypedTable<ADS_LANLENOR_LanguageRow>
        {
            public ADS_LANLENOR_LanguageDataTable() : base("ADS_LANLENOR_Language") { AddColumn("LanguageCode", typeof(int)); }
        }

        public partial class ADS_LANLENOR_LanguageRow : MsiTypedRow
        {
            internal ADS_LANLENOR_LanguageRow(DataRowBuilder rb) : base(rb) { }

            public int LanguageCode => Get<int>("LanguageCode");
        }

        /// <summary>Custom table ADS_LANLENOR_ProductsForbidden: products that must not be installed.</summary>
        public partial class ADS_LANLENOR_ProductsForbiddenDataTable : MsiTypedTable<ADS_LANLENOR_ProductsForbiddenRow>
        {
            public ADS_LANLENOR_ProductsForbiddenDataTable() : base("ADS_LANLENOR_ProductsForbidden")
            {
                AddColumn("Index", typeof(int));
                AddStringColumns("NameDispl", "ShortName", "VersionMin", "VersionMax");
            }
        }

        public partial class ADS_LANLENOR_ProductsForbiddenRow : MsiTypedRow
        {
            internal ADS_LANLENOR_ProductsForbiddenRow(DataRowBuilder rb) : base(rb) { }

            public int Index => Get<int>("Index");
            public string NameDispl => Get<string>("NameDispl");
            public string ShortName => Get<string>("ShortName");
            public string VersionMin => Get<string>("VersionMin");
            public string VersionMax => Get<string>("VersionMax");
        }

        /// <summary>Custom table ADS_LANLENOR_ProductsRequired: products that must (Required) be installed.</summary>
        public partial class ADS_LANLENOR_ProductsRequiredDataTable : MsiTypedTable<ADS_LANLENOR_ProductsRequiredRow>
        {
            public ADS_LANLENOR_ProductsRequiredDataTable() : base("ADS_LANLENOR_ProductsRequired")
            {
                AddColumn("Index", typeof(int));
                AddStringColumns("NameDispl", "ShortName", "VersionMin", "VersionMax", "Required");
            }
        }

        public partial class ADS_LANLENOR_ProductsRequiredRow : MsiTypedRow
        {
            internal ADS_LANLENOR_ProductsRequiredRow(DataRowBuilder rb) : base(rb) { }

            public int Index => Get<int>("Index");
            public string NameDispl => Get<string>("NameDispl");
            public string ShortName => Get<string>("ShortName");
            public string VersionMin => Get<string>("VersionMin");
            public string VersionMax => Get<string>("VersionMax");
            public string Required => Get<string>("Required");
        }

        /// <summary>Custom table ADS_LANLENOR_Properties: setup properties (name, value).</summary>
        public partial class ADS_LANLENOR_PropertiesDataTable : MsiTypedTable<ADS_LANLENOR_PropertiesRow>
        {
            public ADS_LANLENOR_PropertiesDataTable() : base("ADS_LANLENOR_Properties") { AddStringColumns("Property", "Value"); }
        }

        public partial class ADS_LANLENOR_PropertiesRow : MsiTypedRow
        {
            internal ADS_LANLENOR_PropertiesRow(DataRowBuilder rb) : base(rb) { }

            public string Property => Get<string>("Property");
            public string Value => Get<string>("Value");
        }

        /// <summary>Custom table ADS_LANLENOR_Resources: language dependent texts (LCID_, Property, Value).</summary>
        public partial class ADS_LANLENOR_ResourcesDataTable : MsiTypedTable<ADS_LANLENOR_ResourcesRow>
        {
            public ADS_LANLENOR_ResourcesDataTable() : base("ADS_LANLENOR_Resources")
            {
                AddColumn("LCID_", typeof(int));
                AddStringColumns("Property", "Value");
            }
        }

        public partial class ADS_LANLENOR_ResourcesRow : MsiTypedRow
        {
            internal ADS_LANLENOR_ResourcesRow(DataRowBuilder rb) : base(rb) { }

            public int LCID_ => Get<int>("LCID_");
            public string Property => Get<string>("Property");
            public string Value => Get<string>("Value");
        }

        /// <summary>Columns of ADS_LANLENOR_StartApplBefor and ADS_LANLENOR_StartApplAfter (programs started before/after the package).</summary>
        public abstract class StartApplTable<TRow> : MsiTypedTable<TRow> where TRow : DataRow
        {
            protected StartApplTable(string tableName) : base(tableName)
            {
                AddColumn("Index", typeof(int));
                AddStringColumns("StartAt", "Path", "Parameter", "WorkDir", "IfDll", "IfFileLocked", "IfVersion", "Condition",
                    "NoWait", "Critical", "Silent", "ReturnError", "ReturnOk", "ReturnReboot");
                AddColumn("Timeout", typeof(int));
            }
        }

        /// <summary>Row of ADS_LANLENOR_StartApplBefor or ADS_LANLENOR_StartApplAfter.</summary>
        public abstract class StartApplRow : MsiTypedRow
        {
            internal StartApplRow(DataRowBuilder rb) : base(rb) { }

            public int Index => Get<int>("Index");
            public string StartAt => Get<string>("StartAt");
            public string Path => Get<string>("Path");
            public string Parameter => Get<string>("Parameter");
            public string WorkDir => Get<string>("WorkDir");
            public string IfDll => Get<string>("IfDll");
            public string IfFileLocked => Get<string>("IfFileLocked");
            public string IfVersion => Get<string>("IfVersion");
            public string Condition => Get<string>("Condition");
            public string NoWait => Get<string>("NoWait");
            public string Critical => Get<string>("Critical");
            public string Silent => Get<string>("Silent");
            public string ReturnError => Get<string>("ReturnError");
            public string ReturnOk => Get<string>("ReturnOk");
            public string ReturnReboot => Get<string>("ReturnReboot");
            public int Timeout => Get<int>("Timeout");
            public bool IsTimeoutNull() { return IsNull("Timeout"); }
        }

        /// <summary>Custom table ADS_LANLENOR_StartApplBefor.</summary>
        public partial class ADS_LANLENOR_StartApplBeforDataTable : StartApplTable<ADS_LANLENOR_StartApplBeforRow>
        {
            public ADS_LANLENOR_StartApplBeforDataTable() : base("ADS_LANLENOR_StartApplBefor") { }
        }

        public partial class ADS_LANLENOR_StartApplBeforRow : StartApplRow
        {
            internal ADS_LANLENOR_StartApplBeforRow(DataRowBuilder rb) : base(rb) { }
        }

        /// <summary>Custom table ADS_LANLENOR_StartApplAfter.</summary>
        public partial class ADS_LANLENOR_StartApplAfterDataTable : StartApplTable<ADS_LANLENOR_StartApplAfterRow>
        {
            public ADS_LANLENOR_StartApplAfterDataTable() : base("ADS_LANLENOR_StartApplAfter") { }
        }

        public partial class ADS_LANLENOR_StartApplAfterRow : StartApplRow
        {
            internal ADS_LANLENOR_StartApplAfterRow(DataRowBuilder rb) : base(rb) { }
        }

        #endregion
    }
}
