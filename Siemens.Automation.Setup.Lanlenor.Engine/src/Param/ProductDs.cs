using System;
using System.Data;

namespace Siemens.Automation.Setup.Lanlenor.Engine.Param
{
    /// <summary>
    /// Typed DataSet of a product definition (Product.xml; also kept compressed in the registry).
    /// Table and column names are the XML element names; the XML has no namespace and no nesting.
    /// </summary>
    public partial class ProductDs : DataSet
    {
        #region Construction

        /// <summary>Creates the empty data set with all tables and relations.</summary>
        public ProductDs()
        {
            // DataSetName becomes the root element name when the set is written with WriteXml.
            // With Namespace empty, the tables match the elements of Product.xml, which have no
            // namespace.
            DataSetName = "ProductDs";
            Namespace = string.Empty;
            // All tables are added before the relations below. Relate reaches the tables through
            // the table properties, which look them up by name and would yield null for a table
            // not yet added.
            Tables.Add(new SetupUnitDataTable());
            Tables.Add(new ComponentDataTable());
            Tables.Add(new FeatureDataTable());
            Tables.Add(new FeatureComponentDataTable());
            Tables.Add(new FeatureRelationDataTable());
            Tables.Add(new LocalizedConditionDataTable());
            Tables.Add(new StartConditionDataTable());
            Tables.Add(new PropertyDataTable());
            Tables.Add(new PropertyResourceDataTable());
            Tables.Add(new PropertyLocatorDataTable());
            Tables.Add(new LanguageDataTable());
            Tables.Add(new ProductUpdateDataTable());
            Tables.Add(new ProductUpdateComponentDataTable());
            Tables.Add(new AddOnDataTable());
            Tables.Add(new AddOnFeatureRelationDataTable());
            Tables.Add(new IspPathDataTable());
            // Component.SetupUnit_ holds the SpfCode of its unit.
            TypedSchema.Relate(this, RelSetupUnitComponent, SetupUnit, "SpfCode", Component, "SetupUnit_");
            // This self relation builds the feature tree: a child's Parent_ holds the Feature
            // value of its parent. Root features have a null Parent_.
            TypedSchema.Relate(this, RelFeatureFeature, Feature, "Feature", Feature, "Parent_");
            // FeatureComponent is the many-to-many link, with one row per feature and component
            // pair. It joins Feature through Feature_ here and Component through Component_ on the
            // next line.
            TypedSchema.Relate(this, RelFeatureFeatureComponent, Feature, "Feature", FeatureComponent, "Feature_");
            TypedSchema.Relate(this, RelComponentFeatureComponent, Component, "Component", FeatureComponent, "Component_");
            // The join is on the int LCID. A PropertyResource's LCID_ must equal a Language.LCID
            // for LanguageRow to find its language.
            TypedSchema.Relate(this, RelLanguagePropertyResource, Language, "LCID", PropertyResource, "LCID_");
            // ProductUpdateComponent.ProductUpdate_ holds the ProductUpdateKey of its update.
            TypedSchema.Relate(this, RelProductUpdateComponent, ProductUpdate, "ProductUpdateKey", ProductUpdateComponent, "ProductUpdate_");
        }

        /// <summary>
        /// Each name is used both when the relation is built and by the row accessors that follow
        /// it; renaming only one side breaks those accessors.
        /// </summary>
        internal const string RelSetupUnitComponent = "SetupUnit_Component";
        internal const string RelFeatureFeature = "Feature_Feature";
        internal const string RelFeatureFeatureComponent = "Feature_FeatureComponent";
        internal const string RelComponentFeatureComponent = "Component_FeatureComponent";
        internal const string RelLanguagePropertyResource = "Language_PropertyResource";
        internal const string RelProductUpdateComponent = "ProductUpdate_ProductUpdateComponent";

        #endregion

        #region Source file

        /// <summary>The Product.xml this data set was read from (null if not read from a file).</summary>
        public string CorrespondingXMLFile { get; set; }

        /// <summary>Reads Product.xml from the file and remembers its path in <see cref="CorrespondingXMLFile"/>.</summary>
        public new XmlReadMode ReadXml(string fileName)
        {
            // The path is set before reading, so it is kept even when the read fails.
            CorrespondingXMLFile = fileName;
            // This method hides DataSet.ReadXml instead of overriding it. A call through a DataSet
            // reference, or through any other ReadXml overload, reads the data without touching
            // CorrespondingXMLFile.
            return base.ReadXml(fileName);
        }

        #endregion

        #region Tables

        /// <summary>
        /// Each name here must equal the name passed to that table's constructor, or the property
        /// returns null.
        /// </summary>
        public SetupUnitDataTable SetupUnit { get { return (SetupUnitDataTable)Tables["SetupUnit"]; } }
        public ComponentDataTable Component { get { return (ComponentDataTable)Tables["Component"]; } }
        public FeatureDataTable Feature { get { return (FeatureDataTable)Tables["Feature"]; } }
        public FeatureComponentDataTable FeatureComponent { get { return (FeatureComponentDataTable)Tables["FeatureComponent"]; } }
        public FeatureRelationDataTable FeatureRelation { get { return (FeatureRelationDataTable)Tables["FeatureRelation"]; } }
        public LocalizedConditionDataTable LocalizedCondition { get { return (LocalizedConditionDataTable)Tables["LocalizedCondition"]; } }
        public StartConditionDataTable StartCondition { get { return (StartConditionDataTable)Tables["StartCondition"]; } }
        public PropertyDataTable Property { get { return (PropertyDataTable)Tables["Property"]; } }
        public PropertyResourceDataTable PropertyResource { get { return (PropertyResourceDataTable)Tables["PropertyResource"]; } }
        public PropertyLocatorDataTable PropertyLocator { get { return (PropertyLocatorDataTable)Tables["PropertyLocator"]; } }
        public LanguageDataTable Language { get { return (LanguageDataTable)Tables["Language"]; } }
        public ProductUpdateDataTable ProductUpdate { get { return (ProductUpdateDataTable)Tables["ProductUpdate"]; } }
        public ProductUpdateComponentDataTable ProductUpdateComponent { get { return (ProductUpdateComponentDataTable)Tables["ProductUpdateComponent"]; } }
        public AddOnDataTable AddOn { get { return (AddOnDataTable)Tables["AddOn"]; } }
        public AddOnFeatureRelationDataTable AddOnFeatureRelation { get { return (AddOnFeatureRelationDataTable)Tables["AddOnFeatureRelation"]; } }
        public IspPathDataTable IspPath { get { return (IspPathDataTable)Tables["IspPath"]; } }

        #endregion

        #region SetupUnit

        /// <summary>Setup units (SPF codes) of the product, in install order (Index).</summary>
        public partial class SetupUnitDataTable : TypedTable<SetupUnitRow>
        {
            public SetupUnitDataTable() : base("SetupUnit")
            {
                AddColumn("SpfCode", typeof(string));
                // Index gives the install order, but the table keeps rows in the order they were
                // read, so sort by Index wherever the order matters.
                AddColumn("Index", typeof(int));
                AddColumn("Condition", typeof(string));
                AddColumn("Attributes", typeof(int));
                // SpfCode is unique, which lets Component.SetupUnit_ refer to a unit by it alone.
                SetPrimaryKey("SpfCode");
            }

            public SetupUnitRow FindBySpfCode(string spfCode) { return FindByKey(spfCode); }
        }

        public partial class SetupUnitRow : TypedRow
        {
            internal SetupUnitRow(DataRowBuilder rb) : base(rb) { }

            public string SpfCode { get { return Get<string>("SpfCode"); } set { Set("SpfCode", value); } }
            public int Index { get { return Get<int>("Index"); } set { Set("Index", value); } }
        }

        #endregion

        #region Component

        /// <summary>Components: a part of a setup unit, switched by MSI features and properties.</summary>
        public partial class ComponentDataTable : TypedTable<ComponentRow>
        {
            public ComponentDataTable() : base("Component")
            {
                AddColumn("Component", typeof(string));
                // Holds the SpfCode of the owning SetupUnit row.
                AddColumn("SetupUnit_", typeof(string));
                AddColumn("Version", typeof(int));
                AddColumn("Attributes", typeof(int));
                AddColumn("Condition", typeof(string));
                AddColumn("MsiFeatures", typeof(string));
                AddColumn("MsiProperties", typeof(string));
                AddColumn("ProductVersionId", typeof(string));
                // Component names are unique across all setup units, which lets
                // FeatureComponent.Component_ refer to a component by name alone.
                SetPrimaryKey("Component");
            }

        }

        public partial class ComponentRow : TypedRow
        {
            internal ComponentRow(DataRowBuilder rb) : base(rb) { }

            public string Component { get { return Get<string>("Component"); } set { Set("Component", value); } }
            public string SetupUnit_ { get { return Get<string>("SetupUnit_"); } set { Set("SetupUnit_", value); } }
            public int Version { get { return Get<int>("Version"); } set { Set("Version", value); } }
            public int Attributes { get { return Get<int>("Attributes"); } set { Set("Attributes", value); } }
            public string Condition { get { return Get<string>("Condition"); } set { Set("Condition", value); } }
            public string MsiFeatures { get { return Get<string>("MsiFeatures"); } set { Set("MsiFeatures", value); } }
            public string MsiProperties { get { return Get<string>("MsiProperties"); } set { Set("MsiProperties", value); } }
            public string ProductVersionId { get { return Get<string>("ProductVersionId"); } set { Set("ProductVersionId", value); } }
            public bool IsAttributesNull() { return IsNull("Attributes"); }
            public bool IsConditionNull() { return IsNull("Condition"); }
            public bool IsMsiFeaturesNull() { return IsNull("MsiFeatures"); }
            public bool IsMsiPropertiesNull() { return IsNull("MsiProperties"); }
            public bool IsProductVersionIdNull() { return IsNull("ProductVersionId"); }

            /// <summary>The setup unit the component belongs to (SetupUnit_).</summary>
            public SetupUnitRow SetupUnitRow
            {
                // Follows SetupUnit_ to the SetupUnit row whose SpfCode it holds.
                get { return Parent<SetupUnitRow>(RelSetupUnitComponent); }
            }
        }

        #endregion

        #region Feature

        /// <summary>Features of the product (tree through Parent_).</summary>
        public partial class FeatureDataTable : TypedTable<FeatureRow>
        {
            public FeatureDataTable() : base("Feature")
            {
                AddColumn("Feature", typeof(string));
                AddColumn("Parent_", typeof(string));
                AddColumn("Title", typeof(string));
                AddColumn("Description", typeof(string));
                AddColumn("Level", typeof(int));
                AddColumn("Display", typeof(int));
                AddColumn("Version", typeof(int));
                AddColumn("Attributes", typeof(int));
                AddColumn("ConditionInstall", typeof(string));
                AddColumn("ConditionUninstall", typeof(string));
                // Feature names are unique, which lets Parent_, Feature_ and the relation tables
                // refer to a feature by name alone.
                SetPrimaryKey("Feature");
            }

            /// <summary>
            /// A row made here is not part of the table until AddFeatureRow adds it. Adding a
            /// Feature value already in the table violates the primary key.
            /// </summary>
            public FeatureRow NewFeatureRow() { return NewTypedRow(); }
            public void AddFeatureRow(FeatureRow row) { Rows.Add(row); }
        }

        public partial class FeatureRow : TypedRow
        {
            internal FeatureRow(DataRowBuilder rb) : base(rb) { }

            public string Feature { get { return Get<string>("Feature"); } set { Set("Feature", value); } }
            public string Parent_ { get { return Get<string>("Parent_"); } set { Set("Parent_", value); } }
            public string Title { get { return Get<string>("Title"); } set { Set("Title", value); } }
            public string Description { get { return Get<string>("Description"); } set { Set("Description", value); } }
            public int Level { get { return Get<int>("Level"); } set { Set("Level", value); } }
            public int Display { get { return Get<int>("Display"); } set { Set("Display", value); } }
            public int Version { get { return Get<int>("Version"); } set { Set("Version", value); } }
            public int Attributes { get { return Get<int>("Attributes"); } set { Set("Attributes", value); } }
            public string ConditionInstall { get { return Get<string>("ConditionInstall"); } set { Set("ConditionInstall", value); } }
            public string ConditionUninstall { get { return Get<string>("ConditionUninstall"); } set { Set("ConditionUninstall", value); } }
            /// <summary>
            /// True for root features, which have no parent.
            /// </summary>
            public bool IsParent_Null() { return IsNull("Parent_"); }
            public bool IsDescriptionNull() { return IsNull("Description"); }
            public bool IsAttributesNull() { return IsNull("Attributes"); }
            public bool IsConditionInstallNull() { return IsNull("ConditionInstall"); }
            public bool IsConditionUninstallNull() { return IsNull("ConditionUninstall"); }

            /// <summary>Child features (rows whose Parent_ is this feature).</summary>
            public FeatureRow[] GetFeatureRows() { return Children<FeatureRow>(RelFeatureFeature); }

            /// <summary>Feature-component assignments of this feature.</summary>
            public FeatureComponentRow[] GetFeatureComponentRows() { return Children<FeatureComponentRow>(RelFeatureFeatureComponent); }
        }

        #endregion

        #region FeatureComponent

        /// <summary>Assignment of components to features.</summary>
        public partial class FeatureComponentDataTable : TypedTable<FeatureComponentRow>
        {
            public FeatureComponentDataTable() : base("FeatureComponent")
            {
                AddColumn("Feature_", typeof(string));
                AddColumn("Component_", typeof(string));
                AddColumn("Condition", typeof(string));
                // No primary key is set, so the same pair may appear twice. Reach rows through
                // FeatureRow.GetFeatureComponentRows rather than through a Find method.
                AddColumn("Attributes", typeof(int));
            }
        }

        public partial class FeatureComponentRow : TypedRow
        {
            internal FeatureComponentRow(DataRowBuilder rb) : base(rb) { }

            public string Feature_ { get { return Get<string>("Feature_"); } set { Set("Feature_", value); } }
            public string Component_ { get { return Get<string>("Component_"); } set { Set("Component_", value); } }
            public string Condition { get { return Get<string>("Condition"); } set { Set("Condition", value); } }
            public int Attributes { get { return Get<int>("Attributes"); } set { Set("Attributes", value); } }
            public bool IsConditionNull() { return IsNull("Condition"); }
            public bool IsAttributesNull() { return IsNull("Attributes"); }

            /// <summary>The feature (Feature_); setting it moves the assignment to that feature.</summary>
            public FeatureRow FeatureRow
            {
                get { return Parent<FeatureRow>(RelFeatureFeatureComponent); }
                // The setter rewrites Feature_ of this row, so the old feature's
                // GetFeatureComponentRows no longer returns it.
                set { SetParent(RelFeatureFeatureComponent, value); }
            }

            /// <summary>The component (Component_).</summary>
            public ComponentRow ComponentRow
            {
                get { return Parent<ComponentRow>(RelComponentFeatureComponent); }
            }
        }

        #endregion

        #region FeatureRelation

        /// <summary>Relations between features (SrcFeature_ Relation DstFeature_).</summary>
        public partial class FeatureRelationDataTable : TypedTable<FeatureRelationRow>
        {
            public FeatureRelationDataTable() : base("FeatureRelation")
            {
                // Read a row as SrcFeature_ Relation DstFeature_. Both ends hold Feature values,
                // but no relation in this data set ties them to the Feature table.
                AddColumn("SrcFeature_", typeof(string));
                AddColumn("Relation", typeof(string));
                AddColumn("DstFeature_", typeof(string));
                AddColumn("Condition", typeof(string));
                AddColumn("Attributes", typeof(int));
            }

            public FeatureRelationRow NewFeatureRelationRow() { return NewTypedRow(); }
        }

        public partial class FeatureRelationRow : TypedRow
        {
            internal FeatureRelationRow(DataRowBuilder rb) : base(rb) { }

            public string SrcFeature_ { get { return Get<string>("SrcFeature_"); } set { Set("SrcFeature_", value); } }
            public string Relation { get { return Get<string>("Relation"); } set { Set("Relation", value); } }
            public string DstFeature_ { get { return Get<string>("DstFeature_"); } set { Set("DstFeature_", value); } }
            public string Condition { get { return Get<string>("Condition"); } set { Set("Condition", value); } }
            public int Attributes { get { return Get<int>("Attributes"); } set { Set("Attributes", value); } }
            public bool IsConditionNull() { return IsNull("Condition"); }
            public bool IsAttributesNull() { return IsNull("Attributes"); }
        }

        #endregion

        #region LocalizedCondition, StartCondition

        /// <summary>Named conditions with a localized message.</summary>
        public partial class LocalizedConditionDataTable : TypedTable<LocalizedConditionRow>
        {
            public LocalizedConditionDataTable() : base("LocalizedCondition")
            {
                AddColumn("Condition", typeof(string));
                AddColumn("ConditionValue", typeof(string));
                AddColumn("Message", typeof(string));
            }

            public LocalizedConditionRow NewLocalizedConditionRow() { return NewTypedRow(); }
            public void AddLocalizedConditionRow(LocalizedConditionRow row) { Rows.Add(row); }
        }

        public partial class LocalizedConditionRow : TypedRow
        {
            internal LocalizedConditionRow(DataRowBuilder rb) : base(rb) { }

            public string Condition { get { return Get<string>("Condition"); } set { Set("Condition", value); } }
            public string ConditionValue { get { return Get<string>("ConditionValue"); } set { Set("ConditionValue", value); } }
            public string Message { get { return Get<string>("Message"); } set { Set("Message", value); } }
            public bool IsMessageNull() { return IsNull("Message"); }
        }

        /// <summary>Conditions (names of LocalizedCondition rows) checked before the product can be installed.</summary>
        public partial class StartConditionDataTable : TypedTable<StartConditionRow>
        {
            public StartConditionDataTable() : base("StartCondition")
            {
                // Holds the Condition name of a LocalizedCondition row. The two tables are joined
                // by value only, because no relation links them.
                AddColumn("Condition", typeof(string));
                AddColumn("Attributes", typeof(int));
            }
        }

        public partial class StartConditionRow : TypedRow
        {
            internal StartConditionRow(DataRowBuilder rb) : base(rb) { }

            public string Condition { get { return Get<string>("Condition"); } set { Set("Condition", value); } }
            public int Attributes { get { return Get<int>("Attributes"); } set { Set("Attributes", value); } }
        }

        #endregion

        #region Property, PropertyResource, PropertyLocator, Language

        /// <summary>Product properties (name, value).</summary>
        public partial class PropertyDataTable : TypedTable<PropertyRow>
        {
            public PropertyDataTable() : base("Property")
            {
                AddColumn("Property", typeof(string));
                AddColumn("Value", typeof(string));
                // Property names are unique, and FindByProperty looks a property up by its name.
                SetPrimaryKey("Property");
            }

            public PropertyRow FindByProperty(string property) { return FindByKey(property); }
        }

        public partial class PropertyRow : TypedRow
        {
            internal PropertyRow(DataRowBuilder rb) : base(rb) { }

            public string Property { get { return Get<string>("Property"); } set { Set("Property", value); } }
            public string Value { get { return Get<string>("Value"); } set { Set("Value", value); } }
        }

        /// <summary>Language dependent property values (LCID_ 0: language neutral).</summary>
        public partial class PropertyResourceDataTable : TypedTable<PropertyResourceRow>
        {
            public PropertyResourceDataTable() : base("PropertyResource")
            {
                AddColumn("Property", typeof(string));
                AddColumn("LCID_", typeof(int));
                AddColumn("Value", typeof(string));
                // The key order is LCID_ then Property, the reverse of the column order.
                // FindByLCID_Property takes its arguments in key order; for example,
                // FindByLCID_Property(0, name) gives the language-neutral value of that property.
                SetPrimaryKey("LCID_", "Property");
            }

            public PropertyResourceRow FindByLCID_Property(int lcid, string property) { return FindByKey(lcid, property); }
            public PropertyResourceRow NewPropertyResourceRow() { return NewTypedRow(); }
            public void AddPropertyResourceRow(PropertyResourceRow row) { Rows.Add(row); }
        }

        public partial class PropertyResourceRow : TypedRow
        {
            internal PropertyResourceRow(DataRowBuilder rb) : base(rb) { }

            public string Property { get { return Get<string>("Property"); } set { Set("Property", value); } }
            public int LCID_ { get { return Get<int>("LCID_"); } set { Set("LCID_", value); } }
            public string Value { get { return Get<string>("Value"); } set { Set("Value", value); } }

            /// <summary>The language (LCID_); setting it sets LCID_.</summary>
            public LanguageRow LanguageRow
            {
                get { return Parent<LanguageRow>(RelLanguagePropertyResource); }
                set { SetParent(RelLanguagePropertyResource, value); }
            }
        }

        /// <summary>Properties read from the registry (Type: root key 0-3, +10 for the 64-bit view).</summary>
        public partial class PropertyLocatorDataTable : TypedTable<PropertyLocatorRow>
        {
            public PropertyLocatorDataTable() : base("PropertyLocator")
            {
                AddColumn("Property", typeof(string));
                // Example: Type 12 reads root key 2 in the 64-bit view, and Type 2 reads the same
                // key without it.
                AddColumn("Type", typeof(int));
                AddColumn("Path", typeof(string));
                AddColumn("Name", typeof(string));
            }
        }

        public partial class PropertyLocatorRow : TypedRow
        {
            internal PropertyLocatorRow(DataRowBuilder rb) : base(rb) { }

            public string Property { get { return Get<string>("Property"); } set { Set("Property", value); } }
            public int Type { get { return Get<int>("Type"); } set { Set("Type", value); } }
            public string Path { get { return Get<string>("Path"); } set { Set("Path", value); } }
            public string Name { get { return Get<string>("Name"); } set { Set("Name", value); } }
            public bool IsNameNull() { return IsNull("Name"); }
        }

        /// <summary>Languages of the product.</summary>
        public partial class LanguageDataTable : TypedTable<LanguageRow>
        {
            public LanguageDataTable() : base("Language")
            {
                AddColumn("LCID", typeof(int));
                AddColumn("NameEn", typeof(string));
                AddColumn("NameNative", typeof(string));
                // LCID is unique and is the parent side for PropertyResource.LCID_.
                SetPrimaryKey("LCID");
            }

            public LanguageRow FindByLCID(int lcid) { return FindByKey(lcid); }
            public LanguageRow NewLanguageRow() { return NewTypedRow(); }
            public void AddLanguageRow(LanguageRow row) { Rows.Add(row); }
        }

        public partial class LanguageRow : TypedRow
        {
            internal LanguageRow(DataRowBuilder rb) : base(rb) { }

            public int LCID { get { return Get<int>("LCID"); } set { Set("LCID", value); } }
            public string NameEn { get { return Get<string>("NameEn"); } set { Set("NameEn", value); } }
            public string NameNative { get { return Get<string>("NameNative"); } set { Set("NameNative", value); } }
        }

        #endregion

        #region ProductUpdate

        /// <summary>Updates of an installed product (new release, names, versions) after its components were updated.</summary>
        public partial class ProductUpdateDataTable : TypedTable<ProductUpdateRow>
        {
            public ProductUpdateDataTable() : base("ProductUpdate")
            {
                AddColumn("ProductUpdateKey", typeof(string));
                AddColumn("Condition", typeof(string));
                AddColumn("ProductCode", typeof(string));
                AddColumn("NewRelease", typeof(string));
                AddColumn("NewDisplayName", typeof(string));
                AddColumn("NewDisplayVersion", typeof(string));
                AddColumn("NewTechnVersion", typeof(string));
                // ProductUpdateKey is unique, and ProductUpdateComponent rows point at it through
                // ProductUpdate_.
                SetPrimaryKey("ProductUpdateKey");
            }
        }

        public partial class ProductUpdateRow : TypedRow
        {
            internal ProductUpdateRow(DataRowBuilder rb) : base(rb) { }

            public string ProductUpdateKey { get { return Get<string>("ProductUpdateKey"); } set { Set("ProductUpdateKey", value); } }
            public string Condition { get { return Get<string>("Condition"); } set { Set("Condition", value); } }
            public string ProductCode { get { return Get<string>("ProductCode"); } set { Set("ProductCode", value); } }
            public string NewRelease { get { return Get<string>("NewRelease"); } set { Set("NewRelease", value); } }
            public string NewDisplayName { get { return Get<string>("NewDisplayName"); } set { Set("NewDisplayName", value); } }
            public string NewDisplayVersion { get { return Get<string>("NewDisplayVersion"); } set { Set("NewDisplayVersion", value); } }
            public string NewTechnVersion { get { return Get<string>("NewTechnVersion"); } set { Set("NewTechnVersion", value); } }

            /// <summary>Components that must be updated for this update (ProductUpdate_ = ProductUpdateKey).</summary>
            public ProductUpdateComponentRow[] GetProductUpdateComponentRows() { return Children<ProductUpdateComponentRow>(RelProductUpdateComponent); }
        }

        /// <summary>Components of a product update.</summary>
        public partial class ProductUpdateComponentDataTable : TypedTable<ProductUpdateComponentRow>
        {
            public ProductUpdateComponentDataTable() : base("ProductUpdateComponent")
            {
                AddColumn("ProductUpdate_", typeof(string));
                AddColumn("Component_", typeof(string));
                // No primary key is set, so the same component may be listed under several
                // updates.
                AddColumn("Condition", typeof(string));
            }
        }

        public partial class ProductUpdateComponentRow : TypedRow
        {
            internal ProductUpdateComponentRow(DataRowBuilder rb) : base(rb) { }

            public string Component_ { get { return Get<string>("Component_"); } set { Set("Component_", value); } }
            public string Condition { get { return Get<string>("Condition"); } set { Set("Condition", value); } }        }

        #endregion

        #region AddOn, IspPath

        /// <summary>Add-ons of the product and their visibility (Always, OnSelection).</summary>
        public partial class AddOnDataTable : TypedTable<AddOnRow>
        {
            public AddOnDataTable() : base("AddOn")
            {
                AddColumn("AddOn", typeof(string));
                AddColumn("Visibility", typeof(string));
            }

            /// <summary>The AddOn column.</summary>
            public DataColumn AddOnColumn { get { return Columns["AddOn"]; } }
        }

        public partial class AddOnRow : TypedRow
        {
            internal AddOnRow(DataRowBuilder rb) : base(rb) { }

            public string AddOn { get { return Get<string>("AddOn"); } set { Set("AddOn", value); } }
            public string Visibility { get { return Get<string>("Visibility"); } set { Set("Visibility", value); } }
        }

        /// <summary>Features an add-on belongs to.</summary>
        public partial class AddOnFeatureRelationDataTable : TypedTable<AddOnFeatureRelationRow>
        {
            public AddOnFeatureRelationDataTable() : base("AddOnFeatureRelation")
            {
                // Joined by value to AddOn and Feature; no relation is defined for this table.
                AddColumn("AddOn_", typeof(string));
                AddColumn("Feature_", typeof(string));
            }
        }

        public partial class AddOnFeatureRelationRow : TypedRow
        {
            internal AddOnFeatureRelationRow(DataRowBuilder rb) : base(rb) { }

            public string AddOn_ { get { return Get<string>("AddOn_"); } set { Set("AddOn_", value); } }
            public string Feature_ { get { return Get<string>("Feature_"); } set { Set("Feature_", value); } }
        }

        /// <summary>Paths (relative to the bundle) of hotfix/service packs (Mask *.msp or others) installed with the product.</summary>
        public partial class IspPathDataTable : TypedTable<IspPathRow>
        {
            public IspPathDataTable() : base("IspPath")
            {
                AddColumn("Path", typeof(string));
                AddColumn("Mask", typeof(string));
                AddColumn("Condition", typeof(string));
            }
        }

        public partial class IspPathRow : TypedRow
        {
            internal IspPathRow(DataRowBuilder rb) : base(rb) { }

            public string Path { get { return Get<string>("Path"); } set { Set("Path", value); } }
            public string Mask { get { return Get<string>("Mask"); } set { Set("Mask", value); } }
            public string Condition { get { return Get<string>("Condition"); } set { Set("Condition", value); } }
        }

        #endregion
    }
}
