// Stand-in for Siemens.Automation.Setup.Core.Msi.Interop.MSITRANSFORMERRORCONDITIONS of the maker's library Siemens.Automation.Setup.Core (not served anywhere).
using System;

namespace Siemens.Automation.Setup.Core.Msi.Interop
{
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
}
