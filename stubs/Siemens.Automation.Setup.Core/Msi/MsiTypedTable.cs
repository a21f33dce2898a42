// Part of the stand-in for Siemens.Automation.Setup.Core.Msi.Schema.MsiDS (maker's library, not served anywhere): base of its typed tables and rows.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Reflection;

namespace Siemens.Automation.Setup.Core.Msi.Schema
{
    /// <summary>
    /// Base of the typed tables of <see cref="MsiDS"/>: rows of type <typeparamref name="TRow"/>, enumeration.
    /// String columns default to "" (an empty MSI string is null), other columns to DBNull.
    /// </summary>
    public abstract class MsiTypedTable<TRow> : DataTable, IEnumerable<TRow> where TRow : DataRow
    {
        #region Construction

        /// <summary>Creates the table named like the MSI table.</summary>
        protected MsiTypedTable(string tableName) : base(tableName)
        {
        }

        /// <summary>Adds a column named like the MSI column.</summary>
        protected void AddColumn(string name, Type type)
        {
            DataColumn column = Columns.Add(name, type);
            if (type == typeof(string))
            {
                column.DefaultValue = string.Empty;
            }
        }

        /// <summary>Adds string columns.</summary>
        protected void AddStringColumns(params string[] names)
        {
            foreach (string name in names)
            {
                AddColumn(name, typeof(string));
            }
        }

        #endregion

        #region Rows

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
            return typeof(TRow);
        }

        /// <inheritdoc/>
        protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
        {
            return (DataRow)Activator.CreateInstance(typeof(TRow), BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                null, new object[] { builder }, null);
        }

        #endregion
    }

    /// <summary>Base of the typed rows of <see cref="MsiDS"/>: typed get by column name (DBNull reads as default(T)).</summary>
    public abstract class MsiTypedRow : DataRow
    {
        /// <summary>Row constructor used by the table.</summary>
        protected MsiTypedRow(DataRowBuilder builder) : base(builder)
        {
        }

        /// <summary>Value of the column, default(T) when DBNull.</summary>
        protected T Get<T>(string column)
        {
            object value = this[column];
            return value is DBNull ? default(T) : (T)value;
        }
    }
}
