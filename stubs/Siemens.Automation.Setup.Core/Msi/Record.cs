// Stand-in for Siemens.Automation.Setup.Core.Msi.Record of the maker's library Siemens.Automation.Setup.Core (not served anywhere).
using System;
using System.Collections.Generic;

namespace Siemens.Automation.Setup.Core.Msi
{
    /// <summary>
    /// A row of a View (libmsi record); fields count from 1.
    /// </summary>
    public class Record : MsiHandle
    {
        #region Fields

        private IntPtr m_Native;
        private readonly Dictionary<int, IntPtr> m_Streams = new Dictionary<int, IntPtr>();

        #endregion

        #region Construction

        internal Record(IntPtr native)
        {
            m_Native = native;
        }

        /// <summary>Creates an empty record with the given number of fields (e.g. for query parameters).</summary>
        public Record(int fieldCount)
            : this(LibMsi.libmsi_record_new((uint)fieldCount))
        {
        }

        #endregion

        #region Properties

        /// <summary>Number of fields.</summary>
        public int FieldCount
        {
            get { return (int)LibMsi.libmsi_record_get_field_count(Native); }
        }

        internal IntPtr Native
        {
            get { CheckOpen(); return m_Native; }
        }

        #endregion

        #region Methods

        /// <summary>True if the field is null.</summary>
        public bool IsNull(int field)
        {
            return LibMsi.libmsi_record_is_null(Native, (uint)field);
        }

        /// <summary>The field as string ("" for null; integers as their digits).</summary>
        public string GetString(int field)
        {
            IntPtr p = LibMsi.libmsi_record_get_string(Native, (uint)field);
            string s = LibMsi.FromUtf8(p);
            if (p != IntPtr.Zero)
                LibMsi.g_free(p);
            return s ?? string.Empty;
        }

        /// <summary>
        /// Reads the next bytes of a stream field into the buffer (as MsiRecordReadStream: successive calls continue);
        /// returns the number of bytes read, 0 at the end.
        /// </summary>
        public int GetStream(int field, byte[] buffer, int size)
        {
            IntPtr stream;
            if (!m_Streams.TryGetValue(field, out stream))
            {
                stream = LibMsi.libmsi_record_get_stream(Native, (uint)field);
                m_Streams.Add(field, stream);
            }
            if (stream == IntPtr.Zero)
                return 0;
            int total = 0;
            byte[] chunk = new byte[Math.Min(size, buffer.Length)];
            while (total < chunk.Length)
            {
                IntPtr error;
                long n = LibMsi.g_input_stream_read(stream, chunk, new UIntPtr((uint)(chunk.Length - total)), IntPtr.Zero, out error).ToInt64();
                LibMsi.Check(error, "Reading stream field " + field);
                if (n <= 0)
                    break;
                Array.Copy(chunk, 0, buffer, total, (int)n);
                total += (int)n;
            }
            return total;
        }

        /// <inheritdoc/>
        protected override void OnClose()
        {
            foreach (IntPtr stream in m_Streams.Values)
            {
                if (stream != IntPtr.Zero)
                    LibMsi.g_object_unref(stream);
            }
            m_Streams.Clear();
            if (m_Native != IntPtr.Zero)
            {
                LibMsi.g_object_unref(m_Native);
                m_Native = IntPtr.Zero;
            }
        }

        #endregion
    }
}
