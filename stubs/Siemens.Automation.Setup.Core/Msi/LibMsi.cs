// Stand-in for msi.dll's database functions of the maker's library Siemens.Automation.Setup.Core (not served anywhere): P/Invoke to Debian's libmsi.
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Siemens.Automation.Setup.Core.Msi
{
    /// <summary>
    /// P/Invoke declarations of libmsi (msitools), GLib and GIO, used by Database, View, Record and SummaryInformation.
    /// </summary>
    internal static class LibMsi
    {
        #region Constants

        private const string s_Lib = "libmsi.so.0";
        private const string s_GLib = "libglib-2.0.so.0";
        private const string s_GObject = "libgobject-2.0.so.0";
        private const string s_Gio = "libgio-2.0.so.0";

        internal const uint DB_FLAGS_READONLY = 1;
        internal const uint DB_FLAGS_CREATE = 2;
        internal const uint DB_FLAGS_TRANSACT = 4;
        internal const uint DB_FLAGS_PATCH = 8;

        internal const int COL_INFO_NAMES = 0;

        internal const int PROPERTY_TYPE_INT = 1;
        internal const int PROPERTY_TYPE_STRING = 2;
        internal const int PROPERTY_TYPE_FILETIME = 3;

        #endregion

        #region libmsi

        [DllImport(s_Lib)] internal static extern IntPtr libmsi_database_new(byte[] path, uint flags, IntPtr persist, out IntPtr error);
        [DllImport(s_Lib)] internal static extern bool libmsi_database_apply_transform(IntPtr db, byte[] file, out IntPtr error);
        [DllImport(s_Lib)] internal static extern IntPtr libmsi_query_new(IntPtr db, byte[] query, out IntPtr error);
        [DllImport(s_Lib)] internal static extern bool libmsi_query_execute(IntPtr query, IntPtr rec, out IntPtr error);
        [DllImport(s_Lib)] internal static extern IntPtr libmsi_query_fetch(IntPtr query, out IntPtr error);
        [DllImport(s_Lib)] internal static extern bool libmsi_query_close(IntPtr query, out IntPtr error);
        [DllImport(s_Lib)] internal static extern IntPtr libmsi_query_get_column_info(IntPtr query, int info, out IntPtr error);
        [DllImport(s_Lib)] internal static extern IntPtr libmsi_record_new(uint count);
        [DllImport(s_Lib)] internal static extern uint libmsi_record_get_field_count(IntPtr rec);
        [DllImport(s_Lib)] internal static extern bool libmsi_record_is_null(IntPtr rec, uint field);
        [DllImport(s_Lib)] internal static extern IntPtr libmsi_record_get_string(IntPtr rec, uint field);
        [DllImport(s_Lib)] internal static extern IntPtr libmsi_record_get_stream(IntPtr rec, uint field);
        [DllImport(s_Lib)] internal static extern IntPtr libmsi_summary_info_new(IntPtr db, uint updateCount, out IntPtr error);
        [DllImport(s_Lib)] internal static extern int libmsi_summary_info_get_property_type(IntPtr si, int prop, out IntPtr error);
        [DllImport(s_Lib)] internal static extern IntPtr libmsi_summary_info_get_string(IntPtr si, int prop, out IntPtr error);
        [DllImport(s_Lib)] internal static extern int libmsi_summary_info_get_int(IntPtr si, int prop, out IntPtr error);
        [DllImport(s_Lib)] internal static extern ulong libmsi_summary_info_get_filetime(IntPtr si, int prop, out IntPtr error);

        #endregion

        #region GLib, GObject, GIO

        [DllImport(s_GObject)] internal static extern void g_object_unref(IntPtr obj);
        [DllImport(s_GLib)] internal static extern void g_free(IntPtr mem);
        [DllImport(s_GLib)] internal static extern void g_error_free(IntPtr error);
        [DllImport(s_Gio)] internal static extern IntPtr g_input_stream_read(IntPtr stream, byte[] buffer, UIntPtr count, IntPtr cancellable, out IntPtr error);

        #endregion

        #region Helpers

        /// <summary>A zero-terminated UTF-8 copy of the string for a gchar* argument (null stays null).</summary>
        internal static byte[] Utf8(string s)
        {
            return s == null ? null : Encoding.UTF8.GetBytes(s + "\0");
        }

        /// <summary>Reads a zero-terminated UTF-8 string.</summary>
        internal static string FromUtf8(IntPtr p)
        {
            if (p == IntPtr.Zero)
                return null;
            int len = 0;
            while (Marshal.ReadByte(p, len) != 0)
                len++;
            byte[] bytes = new byte[len];
            Marshal.Copy(p, bytes, 0, len);
            return Encoding.UTF8.GetString(bytes);
        }

        /// <summary>Takes a GError: returns its message and frees it (null when there is no error).</summary>
        internal static string TakeError(IntPtr error)
        {
            if (error == IntPtr.Zero)
                return null;
            // struct GError { GQuark domain; gint code; gchar *message; }
            string message = FromUtf8(Marshal.ReadIntPtr(error, 8));
            g_error_free(error);
            return message;
        }

        /// <summary>Throws a SetupMsiException if a GError was set.</summary>
        internal static void Check(IntPtr error, string what)
        {
            // Every GError becomes ERROR_FUNCTION_FAILED with the GError message appended,
            // whatever went wrong; the msi.dll functions this stands in for return distinct codes
            // instead, such as ERROR_BAD_QUERY_SYNTAX for a malformed query.
            string message = TakeError(error);
            if (message != null)
                throw Interop.MsiH.Fail(Interop.MSIERROR.ERROR_FUNCTION_FAILED, what + ": " + message);
        }

        #endregion
    }
}
