// Stand-in for Siemens.Automation.Setup.Core.Msi.View of the maker's library Siemens.Automation.Setup.Core (not served anywhere).
using System;
using Siemens.Automation.Setup.Core.Msi.Interop;

namespace Siemens.Automation.Setup.Core.Msi
{
    /// <summary>
    /// An SQL query on a Database (libmsi query).
    /// </summary>
    public class View : MsiHandle
    {
        #region Fields

        private IntPtr m_Native;
        private readonly string m_Query;
        private string[] m_ColumnNames;

        #endregion

        #region Construction

        internal View(Database database, string query)
        {
            m_Query = query;
            IntPtr error;
            m_Native = LibMsi.libmsi_query_new(database.Native, LibMsi.Utf8(query), out error);
            string message = LibMsi.TakeError(error);
            if (m_Native == IntPtr.Zero || message != null)
            {
                Close();
                throw MsiH.Fail(MSIERROR.ERROR_BAD_QUERY_SYNTAX, "Query failed: " + query + ": " + message);
            }
        }

        /// <summary>A view that has nothing to do (a statement the Database carried out itself).</summary>
        internal View(string query)
        {
            m_Query = query;
        }

        #endregion

        #region Properties

        /// <summary>Names of the selected columns.</summary>
        public string[] ColumnNames
        {
            get { return m_ColumnNames ?? (m_ColumnNames = ColumnInfo(LibMsi.COL_INFO_NAMES)); }
        }

        #endregion

        #region Methods

        /// <summary>Executes the query.</summary>
        public void Execute()
        {
            Execute(null);
        }

        /// <summary>Executes the query with parameters for its '?' markers.</summary>
        public void Execute(Record parameters)
        {
            CheckOpen();
            if (m_Native == IntPtr.Zero)
                return;
            IntPtr error;
            bool ok = LibMsi.libmsi_query_execute(m_Native, parameters == null ? IntPtr.Zero : parameters.Native, out error);
            string message = LibMsi.TakeError(error);
            if (!ok || message != null)
                throw MsiH.Fail(MSIERROR.ERROR_FUNCTION_FAILED, "Query execution failed: " + m_Query + ": " + message);
        }

        /// <summary>Fetches the next row; false (and record null) when there is none.</summary>
        public bool Fetch(out Record record)
        {
            record = Fetch();
            return record != null;
        }

        /// <summary>Fetches the next row, or null when there is none.</summary>
        public Record Fetch()
        {
            CheckOpen();
            if (m_Native == IntPtr.Zero)
                return null;
            IntPtr error;
            IntPtr native = LibMsi.libmsi_query_fetch(m_Native, out error);
            LibMsi.TakeError(error); // "no more items" comes as an error
            return native == IntPtr.Zero ? null : new Record(native);
        }

        /// <inheritdoc/>
        protected override void OnClose()
        {
            if (m_Native != IntPtr.Zero)
            {
                IntPtr error;
                LibMsi.libmsi_query_close(m_Native, out error);
                LibMsi.TakeError(error);
                LibMsi.g_object_unref(m_Native);
                m_Native = IntPtr.Zero;
            }
        }

        private string[] ColumnInfo(int info)
        {
            CheckOpen();
            IntPtr error;
            IntPtr native = LibMsi.libmsi_query_get_column_info(m_Native, info, out error);
            LibMsi.Check(error, "Column info of " + m_Query);
            using (Record record = new Record(native))
            {
                string[] result = new string[record.FieldCount];
                for (int i = 0; i < result.Length; i++)
                    result[i] = record.GetString(i + 1);
                return result;
            }
        }

        #endregion
    }
}
