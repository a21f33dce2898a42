// Stand-in for Siemens.Automation.Setup.Core.Msi.Interop.INSTALLLOGATTRIBUTES of the maker's library Siemens.Automation.Setup.Core (not served anywhere).
using System;

namespace Siemens.Automation.Setup.Core.Msi.Interop
{
    /// <summary>How the log file is written (msi.h INSTALLLOGATTRIBUTES_*).</summary>
    [Flags]
    public enum INSTALLLOGATTRIBUTES
    {
        NONE = 0,
        APPEND = 1,
        FLUSHEACHLINE = 2
    }
}
