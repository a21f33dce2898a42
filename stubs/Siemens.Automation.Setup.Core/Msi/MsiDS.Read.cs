// Stand-in for Siemens.Automation.Setup.Core.Msi.Schema.MsiDS.ReadFromDatabase of the maker's library Siemens.Automation.Setup.Core (not served anywhere).
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;

namespace Siemens.Automation.Setup.Core.Msi.Schema
{
    public partial class MsiDS
    {
        #region Constants

        /// <summary>Property row holding the patch code when the Property table is read from a patch package.</summary>
        public const string PatchCodeProperty = "PatchCode";

        #endregion

        #region ReadFromDatabase

        /// <summary>
        /// Fills the data tables named in tables from the database tables of the same name (columns matched by name).
        /// Tables the database does not hold stay empty. From a patch package, Property is read from MsiPatchMetadata
        /// plus PatchCode; _SummaryInformation gets one row per summary property (id, value).
        /// </summary>
        /// <param name="database">The open database.</param>
        /// <param name="append">False: the tables are cleared first.</param>
        /// <param name="sender">Receives the log messages.</param>
        /// <param name="tables">Names of the tables to read.</param>
        public void ReadFromDatabase(Database database, bool append, MessageSender sender, List<string> tables)
        {
            ReadFromDatabase(database, append, sender, IntPtr.Zero, tables);
        }

        /// <summary>
        /// As ReadFromDatabase(database, append, sender, tables); with a session handle (MsiH.MsiOpenPackageEx) the
        /// Property table gets the session's properties (as set by its sequences).
        /// </summary>
        public void ReadFromDatabase(Database database, bool append, MessageSender sender, IntPtr hInstall, List<string> tables)
        {
            MsiSession session = MsiHandle.FromHandle(hInstall) as MsiSession;
            bool enforce = EnforceConstraints;
            EnforceConstraints = false;
            foreach (string name in tables)
            {
                DataTable dt = Tables[name];
                if (dt == null)
                {
                    Log(sender, LogMessageSeverity.Debug, "The data set has no table " + name);
                    continue;
                }
                if (!append)
                    dt.Clear();
                if (name == "_SummaryInformation")
                    ReadSummaryInformation(database, dt);
                else if (name == "Property" && session != null)
                    AddRows(dt, session.Properties);
                else if (name == "Property" && database.IsPatch)
                    ReadPatchProperties(database, dt);
                else if (database.TableExists(name))
                    ReadTable(database, dt, sender);
                else
                    Log(sender, LogMessageSeverity.Debug, "Table " + name + " does not exist in " + database.FilePath);
            }
            try
            {
                EnforceConstraints = enforce;
            }
            catch (ConstraintException ex)
            {
                Log(sender, LogMessageSeverity.Warning, "Constraints of the tables read from " + database.FilePath + " do not hold: " + ex.Message);
            }
            AcceptChanges();
        }

        #endregion

        #region Helpers

        private static void ReadTable(Database database, DataTable dt, MessageSender sender)
        {
            List<string> dbColumns;
            using (View all = database.OpenView("SELECT * FROM `" + dt.TableName + "`"))
                dbColumns = new List<string>(all.ColumnNames);
            List<DataColumn> columns = new List<DataColumn>();
            foreach (DataColumn c in dt.Columns)
            {
                if (dbColumns.Contains(c.ColumnName))
                    columns.Add(c);
            }
            if (columns.Count == 0)
                return;
            string query = "SELECT `" + string.Join("`, `", columns.ConvertAll(c => c.ColumnName)) + "` FROM `" + dt.TableName + "`";
            using (View view = database.OpenExecuteView(query))
            {
                Record record;
                while (view.Fetch(out record))
                {
                    using (record)
                    {
                        DataRow row = dt.NewRow();
                        for (int i = 0; i < columns.Count; i++)
                            row[columns[i]] = Convert(record, i + 1, columns[i]);
                        try
                        {
                            dt.Rows.Add(row);
                        }
                        catch (ConstraintException ex)
                        {
                            Log(sender, LogMessageSeverity.Warning, "Row of " + dt.TableName + " skipped: " + ex.Message);
                        }
                    }
                }
            }
        }

        private static object Convert(Record record, int field, DataColumn column)
        {
            Type type = column.DataType;
            if (type == typeof(string))
                return record.GetString(field);
            if (record.IsNull(field))
                return column.AllowDBNull ? DBNull.Value : System.Convert.ChangeType(0, type, CultureInfo.InvariantCulture);
            string text = record.GetString(field);
            if (type == typeof(bool))
                return text == "1" || string.Equals(text, "true", StringComparison.OrdinalIgnoreCase) || string.Equals(text, "yes", StringComparison.OrdinalIgnoreCase);
            return System.Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }

        private static void AddRows(DataTable dt, IDictionary<string, string> properties)
        {
            foreach (KeyValuePair<string, string> p in properties)
            {
                DataRow row = dt.NewRow();
                row[dt.Columns.Contains("Property") ? dt.Columns.IndexOf("Property") : 0] = p.Key;
                row[dt.Columns.Contains("Value") ? dt.Columns.IndexOf("Value") : 1] = p.Value;
                dt.Rows.Add(row);
            }
        }

        private static void ReadPatchProperties(Database database, DataTable dt)
        {
            MsiPatchInfo info = MsiPatchInfo.Read(database.FilePath);
            Dictionary<string, string> properties = new Dictionary<string, string>(info.Metadata);
            properties[PatchCodeProperty] = info.PatchCode;
            AddRows(dt, properties);
        }

        private static void ReadSummaryInformation(Database database, DataTable dt)
        {
            using (SummaryInformation si = new SummaryInformation(database))
            {
                foreach (PropertyId id in Enum.GetValues(typeof(PropertyId)))
                {
                    object value = si.GetProperty((int)id);
                    if (value == null)
                        continue;
                    DataRow row = dt.NewRow();
                    row[0] = System.Convert.ChangeType((int)id, dt.Columns[0].DataType, CultureInfo.InvariantCulture);
                    row[1] = dt.Columns[1].DataType == typeof(string) ? System.Convert.ToString(value, CultureInfo.InvariantCulture) : value;
                    dt.Rows.Add(row);
                }
            }
        }

        private static void Log(MessageSender sender, LogMessageSeverity severity, string message)
        {
            if (sender != null)
                sender.RaiseLogMessage(severity, message);
        }

        #endregion
    }
}
