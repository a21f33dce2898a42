// Stand-in for Siemens.Automation.Setup.Core.Msi.SummaryInformation of the maker's library Siemens.Automation.Setup.Core (not served anywhere).
using System;

namespace Siemens.Automation.Setup.Core.Msi
{
    /// <summary>Summary information property ids (PIDSI_* / PID_* of msidefs.h).</summary>
    public enum PropertyId
    {
        PID_DICTIONARY = 0,
        PID_CODEPAGE = 1,
        PID_TITLE = 2,
        PID_SUBJECT = 3,
        PID_AUTHOR = 4,
        PID_KEYWORDS = 5,
        PID_COMMENTS = 6,
        PID_TEMPLATE = 7,
        PID_LASTAUTHOR = 8,
        PID_REVNUMBER = 9,
        PID_EDITTIME = 10,
        PID_LASTPRINTED = 11,
        PID_CREATE_DTM = 12,
        PID_LASTSAVE_DTM = 13,
        PID_PAGECOUNT = 14,
        PID_WORDCOUNT = 15,
        PID_CHARCOUNT = 16,
        PID_APPNAME = 18,
        PID_SECURITY = 19
    }

    /// <summary>
    /// The summary information stream of a database (read through libmsi).
    /// </summary>
    public class SummaryInformation : MsiHandle
    {
        #region Fields

        private IntPtr m_Native;

        #endregion

        #region Construction

        /// <summary>Opens the summary information of the database (read only).</summary>
        public SummaryInformation(Database database)
        {
            IntPtr error;
            m_Native = LibMsi.libmsi_summary_info_new(database.Native, 0, out error);
            string message = LibMsi.TakeError(error);
            if (m_Native == IntPtr.Zero)
            {
                Close();
                throw Interop.MsiH.Fail(Interop.MSIERROR.ERROR_FUNCTION_FAILED, "Cannot read summary information: " + message);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// The property: a string, an int, a DateTime (for file times), or null if absent.
        /// </summary>
        public object GetProperty(int propertyId)
        {
            CheckOpen();
            IntPtr error;
            int type = LibMsi.libmsi_summary_info_get_property_type(m_Native, propertyId, out error);
            if (LibMsi.TakeError(error) != null)
                return null;
            object value = null;
            switch (type)
            {
                case LibMsi.PROPERTY_TYPE_INT:
                    value = LibMsi.libmsi_summary_info_get_int(m_Native, propertyId, out error);
                    break;
                case LibMsi.PROPERTY_TYPE_STRING:
                    value = LibMsi.FromUtf8(LibMsi.libmsi_summary_info_get_string(m_Native, propertyId, out error));
                    break;
                case LibMsi.PROPERTY_TYPE_FILETIME:
                    value = DateTime.FromFileTimeUtc((long)LibMsi.libmsi_summary_info_get_filetime(m_Native, propertyId, out error));
                    break;
                default:
                    return null;
            }
            return LibMsi.TakeError(error) == null ? value : null;
        }

        /// <summary>The property as string ("" if absent).</summary>
        public string GetString(PropertyId propertyId)
        {
            return Convert.ToString(GetProperty((int)propertyId)) ?? string.Empty;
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

        #endregion
    }
}
