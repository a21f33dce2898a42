using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Reflection;

namespace Siemens.Automation.Setup.Lanlenor.Engine.Param
{
    /// <summary>
    /// Base of the engine's hand-written typed data tables (ProductDs, MediaContentDs, InventoryDS, BundleDependencies):
    /// creates rows of type <typeparamref name="TRow"/>, enumerates them, and offers the column/key helpers the tables use.
    /// The columns are made in the derived table's constructor, so a table also works on its own (outside its DataSet).
    /// </summary>
    public abstract class TypedTable<TRow> : DataTable, IEnumerable<TRow> where TRow : DataRow
    {
        #region Construction

        /// <summary>Creates the table with the given name (the XML element name of its rows).</summary>
        protected TypedTable(string tableName) : base(tableName)
        {
        }

        /// <summary>Adds a column of the given type.</summary>
        protected DataColumn AddColumn(string name, Type type)
        {
            // Columns.Add throws when the table already has a column with this name.
            return Columns.Add(name, type);
        }

        /// <summary>Adds a column of the given type with a default value for new rows.</summary>
        protected DataColumn AddColumn(string name, Type type, object defaultValue)
        {
            DataColumn column = Columns.Add(name, type);
            // The default must be convertible to the column type, otherwise setting it throws.
            column.DefaultValue = defaultValue;
            return column;
        }

        /// <summary>Makes the named columns the primary key.</summary>
        protected void SetPrimaryKey(params string[] columnNames)
        {
            // Key order follows the order of the names, and FindByKey values must be given in that
            // same order.
            DataColumn[] key = new DataColumn[columnNames.Length];
            for (int i = 0; i < columnNames.Length; i++)
            {
                key[i] = Columns[columnNames[i]];
            }
            PrimaryKey = key;
        }

        #endregion

        #region Rows

        /// <summary>Number of rows.</summary>
        public int Count
        {
            get { return Rows.Count; }
        }

        /// <summary>Row at the given position.</summary>
        public TRow this[int index]
        {
            get { return (TRow)Rows[index]; }
        }

        /// <summary>Finds a row by its primary key values (null if none).</summary>
        protected TRow FindByKey(params object[] keyValues)
        {
            // Rows.Find throws when the table has no primary key; each value must match its key
            // column.
            return (TRow)Rows.Find(keyValues);
        }

        /// <summary>Creates a new detached row.</summary>
        protected TRow NewTypedRow()
        {
            // The row is detached: it joins the table only once it is added to Rows.
            return (TRow)NewRow();
        }

        /// <summary>Creates a row from the values (in column order), adds it and returns it.</summary>
        protected TRow AddTypedRow(params object[] values)
        {
            // Values map to columns by position; surplus values throw, and missing trailing values
            // take the column defaults.
            return (TRow)Rows.Add(values);
        }

        /// <summary>Enumerates the rows as <typeparamref name="TRow"/>.</summary>
        public IEnumerator<TRow> GetEnumerator()
        {
            foreach (DataRow row in Rows)
            {
                yield return (TRow)row;
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <inheritdoc/>
        protected override Type GetRowType()
        {
            // Must agree with NewRowFromBuilder: every row the table creates is a TRow, which is
            // what makes the casts in this class hold.
            return typeof(TRow);
        }

        /// <inheritdoc/>
        protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
        {
            // TRow needs a constructor taking a DataRowBuilder. NonPublic is included because such
            // constructors are protected, as in TypedRow. Without one, row creation throws.
            return (DataRow)Activator.CreateInstance(typeof(TRow), BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                null, new object[] { builder }, null);
        }

        #endregion
    }

    /// <summary>Schema helper of the engine's typed DataSets.</summary>
    internal static class TypedSchema
    {
        /// <summary>Adds a relation (without constraints, so rows may refer to absent keys) between the named columns.</summary>
        internal static void Relate(DataSet ds, string name, DataTable parent, string[] parentColumns, DataTable child, string[] childColumns)
        {
            DataColumn[] p = Array.ConvertAll(parentColumns, c => parent.Columns[c]);
            DataColumn[] c2 = Array.ConvertAll(childColumns, c => child.Columns[c]);
            // createConstraints is false: no unique key on the parent and no foreign key on the
            // child, so parent keys may repeat and children may point to absent parents. Relation
            // names must be unique within the DataSet.
            ds.Relations.Add(new DataRelation(name, p, c2, false));
        }

        /// <summary>Adds a one-column relation without constraints.</summary>
        internal static void Relate(DataSet ds, string name, DataTable parent, string parentColumn, DataTable child, string childColumn)
        {
            Relate(ds, name, parent, new[] { parentColumn }, child, new[] { childColumn });
        }
    }

    /// <summary>
    /// Base of the engine's hand-written typed rows: typed get/set by column name, parent and child rows by relation name.
    /// A DBNull field reads as default(T); the Is…Null methods tell it apart.
    /// </summary>
    public abstract class TypedRow : DataRow
    {
        /// <summary>Row constructor used by the table.</summary>
        protected TypedRow(DataRowBuilder builder) : base(builder)
        {
        }

        /// <summary>Value of the column, default(T) when DBNull.</summary>
        protected T Get<T>(string column)
        {
            object value = this[column];
            // The cast is an unboxing, so T must be exactly the stored type: an Int32 column read
            // as long throws.
            return value is DBNull ? default(T) : (T)value;
        }

        /// <summary>Sets the column (null becomes DBNull).</summary>
        protected void Set(string column, object value)
        {
            this[column] = value ?? DBNull.Value;
        }

        /// <summary>Parent row through the named relation (null when the row has none or the relation is absent).</summary>
        protected T Parent<T>(string relation) where T : DataRow
        {
            // Only the relation name is checked; the parent row is looked up through the relation.
            return Table.ParentRelations.Contains(relation) ? (T)GetParentRow(relation) : null;
        }

        /// <summary>Sets the parent row through the named relation (copies the parent's key into this row).</summary>
        protected void SetParent(string relation, DataRow parent)
        {
            // Unlike Parent, the relation name is used here without checking that it exists.
            SetParentRow(parent, Table.ParentRelations[relation]);
        }

        /// <summary>Child rows through the named relation (empty when the relation is absent).</summary>
        protected T[] Children<T>(string relation) where T : DataRow
        {
            if (!Table.ChildRelations.Contains(relation))
            {
                return new T[0];
            }
            // Copies into a new typed array; the cast throws if a child row is not a T.
            return Array.ConvertAll(GetChildRows(relation), r => (T)r);
        }
    }
}
