// Stand-in for the Windows Installer enums of Siemens.Automation.Setup.Core.Msi.Interop (maker's library, not served).
// Values are those of msi.h.
namespace Siemens.Automation.Setup.Core.Msi.Interop
{
    /// <summary>User interface level of Windows Installer (msi.h INSTALLUILEVEL).</summary>
    public enum INSTALLUILEVEL
    {
        INSTALLUILEVEL_NOCHANGE = 0,
        INSTALLUILEVEL_DEFAULT = 1,
        INSTALLUILEVEL_NONE = 2,
        NONE = 2,
        INSTALLUILEVEL_BASIC = 3,
        INSTALLUILEVEL_REDUCED = 4,
        INSTALLUILEVEL_FULL = 5
    }
}
