// Stand-in for Siemens.Automation.Setup.Core.Msi.Interop.INSTALLTYPE of the maker's library Siemens.Automation.Setup.Core (not served anywhere).
namespace Siemens.Automation.Setup.Core.Msi.Interop
{
    /// <summary>Installation type of MsiApplyPatch (msi.h INSTALLTYPE).</summary>
    public enum INSTALLTYPE
    {
        msiInstallTypeDefault = 0,
        msiInstallTypeNetworkImage = 1,
        msiInstallTypeSingleInstance = 2
    }
}
