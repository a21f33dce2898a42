// Stand-in for Siemens.Automation.Setup.Core.Msi.MsiHandle of the maker's library Siemens.Automation.Setup.Core (not served anywhere).
using System;
using System.Collections.Generic;

namespace Siemens.Automation.Setup.Core.Msi
{
    /// <summary>
    /// A Windows Installer handle: a small number standing for an open object (database, view, record, summary
    /// information, install session) as msi.dll hands them out. Closing the handle frees the object.
    /// </summary>
    public class MsiHandle : IDisposable
    {
        #region Fields

        private static readonly Dictionary<long, MsiHandle> s_Handles = new Dictionary<long, MsiHandle>();
        private static long s_NextHandle = 0;
        private IntPtr m_Handle;

        #endregion

        #region Construction

        /// <summary>Registers the new object under a fresh handle.</summary>
        protected MsiHandle()
        {
            lock (s_Handles)
            {
                s_NextHandle++;
                m_Handle = new IntPtr(s_NextHandle);
                s_Handles.Add(s_NextHandle, this);
            }
        }

        #endregion

        #region Properties

        /// <summary>The handle number (what msi.dll would return as MSIHANDLE).</summary>
        public IntPtr InternalHandle
        {
            get { return m_Handle; }
        }

        /// <summary>True once the handle has been closed.</summary>
        public bool IsClosed
        {
            get { return m_Handle == IntPtr.Zero; }
        }

        #endregion

        #region Methods

        /// <summary>Closes the handle and frees the object behind it.</summary>
        public void Close()
        {
            lock (s_Handles)
            {
                if (m_Handle == IntPtr.Zero)
                    return;
                s_Handles.Remove(m_Handle.ToInt64());
                m_Handle = IntPtr.Zero;
            }
            OnClose();
        }

        /// <summary>Same as Close().</summary>
        public void Dispose()
        {
            Close();
        }

        /// <summary>Frees the object behind the handle (called once by Close).</summary>
        protected virtual void OnClose()
        {
        }

        /// <summary>The object of an open handle, or null.</summary>
        internal static MsiHandle FromHandle(IntPtr handle)
        {
            lock (s_Handles)
            {
                MsiHandle h;
                return s_Handles.TryGetValue(handle.ToInt64(), out h) ? h : null;
            }
        }

        /// <summary>Throws an ObjectDisposedException if the handle is closed.</summary>
        protected void CheckOpen()
        {
            if (IsClosed)
                throw new ObjectDisposedException(GetType().Name);
        }

        #endregion
    }
}
