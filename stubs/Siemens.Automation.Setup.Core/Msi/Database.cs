// Stand-in for Siemens.Automation.Setup.Core.Msi.Database of the maker's library Siemens.Automation.Setup.Core (not served anywhere).
// Reads .msi/.msp files for real through libmsi.
using System;
using System.IO;
using System.Text.RegularExpressions;
using Siemens.Automation.Setup.Core.Msi.Interop;

namespace Siemens.Automation.Setup.Core.Msi
{
    /// <summary>How a database is opened (msiquery.h MSIDBOPEN_*).</summary>
    [Flags]
    public enum OpenDatabase
    {
        ReadOnly = 0,
        Transact = 1,
        Direct = 2,
        Create = 3,
        CreateDirect = 4,
        PatchFile = 16
    }

    /// <summary>
    /// An open Windows Installer database (.msi, or .msp with OpenDatabase.PatchFile).
    /// </summary>
    public class Database : MsiHandle
    {
        #region Fields

        private IntPtr m_Native;
        private readonly string m_FilePath;
        private readonly OpenDatabase m_Mode;

        #endregion

        #region Construction

        /// <summary>Opens the database file.</summary>
        /// <exception cref="FileNotFoundException">The file does not exist.</exception>
        /// <exception cref="SetupMsiException">The file is no Windows Installer database.</exception>
        public Database(string filePath, OpenDatabase mode)
        {
            m_FilePath = filePath;
            m_Mode = mode;
            Open();
        }

        #endregion

        #region Properties

        /// <summary>Path of the database file.</summary>
        public string FilePath
        {
            get { return m_FilePath; }
        }

        /// <summary>True for a patch package (.msp).</summary>
        public bool IsPatch
        {
            get { return (m_Mode & OpenDatabase.PatchFile) != 0; }
        }

        internal IntPtr Native
        {
            get { CheckOpen(); return m_Native; }
        }

        #endregion

        #region Methods

        /// <summary>Opens the file with libmsi (again, dropping transforms applied in memory).</summary>
        private void Open()
        {
            OnClose();
            string nativePath = NativePath(m_FilePath);
            if (!File.Exists(nativePath) && (m_Mode & ~OpenDatabase.PatchFile) != OpenDatabase.Create)
            {
                Close();
                throw new FileNotFoundException("Windows Installer database not found", m_FilePath);
            }
            uint flags = 0;
            switch (m_Mode & ~OpenDatabase.PatchFile)
            {
                case OpenDatabase.ReadOnly: flags = LibMsi.DB_FLAGS_READONLY; break;
                case OpenDatabase.Transact: flags = LibMsi.DB_FLAGS_TRANSACT; break;
                case OpenDatabase.Create: flags = LibMsi.DB_FLAGS_CREATE; break;
            }
            if ((m_Mode & OpenDatabase.PatchFile) != 0)
                flags |= LibMsi.DB_FLAGS_PATCH;
            IntPtr error;
            m_Native = LibMsi.libmsi_database_new(LibMsi.Utf8(nativePath), flags, IntPtr.Zero, out error);
            string message = LibMsi.TakeError(error);
            if (m_Native == IntPtr.Zero || message != null)
            {
                Close();
                throw MsiH.Fail((m_Mode & OpenDatabase.PatchFile) != 0 ? MSIERROR.ERROR_PATCH_PACKAGE_INVALID : MSIERROR.ERROR_INSTALL_PACKAGE_INVALID,
                    "Cannot open database '" + m_FilePath + "': " + (message ?? "no Windows Installer " + ((m_Mode & OpenDatabase.PatchFile) != 0 ? "patch" : "database")));
            }
        }

        /// <summary>Prepares an SQL query (not executed yet). "ALTER TABLE _TransformView FREE" drops the transforms applied.</summary>
        public View OpenView(string query)
        {
            if (Regex.IsMatch(query, @"^\s*ALTER\s+TABLE\s+`?_TransformView`?\s+FREE\s*$", RegexOptions.IgnoreCase))
            {
                Open();
                return new View(query);
            }
            return new View(this, query);
        }

        /// <summary>Prepares and executes an SQL query.</summary>
        public View OpenExecuteView(string query)
        {
            View view = OpenView(query);
            try
            {
                view.Execute();
            }
            catch
            {
                view.Close();
                throw;
            }
            return view;
        }

        /// <summary>True if the database holds the table.</summary>
        public bool TableExists(string table)
        {
            using (View view = OpenExecuteView("SELECT `Name` FROM `_Tables` WHERE `Name`='" + table.Replace("'", "") + "'"))
            {
                Record record;
                if (!view.Fetch(out record))
                    return false;
                record.Close();
                return true;
            }
        }

        /// <summary>Applies a transform file (.mst) to the database in memory.</summary>
        public void ApplyTransform(string transformFile)
        {
            IntPtr error;
            bool ok = LibMsi.libmsi_database_apply_transform(Native, LibMsi.Utf8(NativePath(transformFile)), out error);
            string message = LibMsi.TakeError(error);
            if (!ok || message != null)
                throw MsiH.Fail(MSIERROR.ERROR_INSTALL_TRANSFORM_FAILURE, "Cannot apply transform '" + transformFile + "': " + message);
        }

        /// <inheritdoc/>
        protected override void OnClose()
        {
            if (m_Native != IntPtr.Zero)
            {
                LibMsi.g_object_unref(m_Native);
                m_Native = IntPtr.Zero;
            }
        }

        /// <summary>A Windows path as the native library needs it (backslashes become slashes off Windows).</summary>
        internal static string NativePath(string path)
        {
            if (path != null && Path.DirectorySeparatorChar == '/')
                path = path.Replace('\\', '/');
            return path;
        }

        #endregion
    }
}
