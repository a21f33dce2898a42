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

    /// <summary>How the log file is written (msi.h INSTALLLOGATTRIBUTES_*).</summary>
    [Flags]
    public enum INSTALLLOGATTRIBUTES
    {
        NONE = 0,
        APPEND = 1,
        FLUSHEACHLINE = 2
    }

    /// <summary>Installation type of MsiApplyPatch (msi.h INSTALLTYPE).</summary>
    public enum INSTALLTYPE
    {
        msiInstallTypeDefault = 0,
        msiInstallTypeNetworkImage = 1,
        msiInstallTypeSingleInstance = 2
    }

    /// <summary>Error conditions suppressed when applying a transform (msiquery.h MSITRANSFORM_ERROR_*).</summary>
    [Flags]
    public enum MSITRANSFORMERRORCONDITIONS
    {
        NONE = 0,
        ADDEXISTINGROW = 0x1,
        DELMISSINGROW = 0x2,
        ADDEXISTINGTABLE = 0x4,
        DELMISSINGTABLE = 0x8,
        UPDATEMISSINGROW = 0x10,
        CHANGECODEPAGE = 0x20,
        VIEWTRANSFORM = 0x100
    }

    /// <summary>
    /// A Windows Installer function failed; ErrorCode is the MSIERROR value.
    /// </summary>
    public class SetupMsiException : System.Runtime.InteropServices.ExternalException
    {
        /// <summary>Creates the exception for an error code.</summary>
        public SetupMsiException(MSIERROR error, string message)
            : base(message, (int)error)
        {
        }

        /// <summary>The error code as MSIERROR.</summary>
        public MSIERROR Error
        {
            get { return (MSIERROR)ErrorCode; }
        }
    }
}
