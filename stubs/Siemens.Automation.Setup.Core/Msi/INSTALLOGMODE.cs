// Stand-in for Siemens.Automation.Setup.Core.Msi.Interop.INSTALLOGMODE of the maker's library Siemens.Automation.Setup.Core (not served anywhere).
using System;

namespace Siemens.Automation.Setup.Core.Msi.Interop
{
    /// <summary>Message kinds written to the Windows Installer log (msi.h INSTALLLOGMODE_*).</summary>
    [Flags]
    public enum INSTALLOGMODE
    {
        NONE = 0,
        FATALEXIT = 0x1,
        ERROR = 0x2,
        WARNING = 0x4,
        USER = 0x8,
        INFO = 0x10,
        FILESINUSE = 0x20,
        RESOLVESOURCE = 0x40,
        OUTOFDISKSPACE = 0x80,
        ACTIONSTART = 0x100,
        ACTIONDATA = 0x200,
        PROGRESS = 0x400,
        PROPERTYDUMP = 0x400,
        COMMONDATA = 0x800,
        VERBOSE = 0x1000,
        EXTRADEBUG = 0x2000,
        LOGONLYONERROR = 0x4000,
        /// <summary>Flush the log file after each line (msiexec /l!).</summary>
        FILEFLUSH = 0x10000
    }
}
