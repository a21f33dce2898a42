// Stand-in for Siemens.Automation.Setup.Core.Msi.Interop.MSIERROR of the maker's library Siemens.Automation.Setup.Core (not served anywhere).
namespace Siemens.Automation.Setup.Core.Msi.Interop
{
    public enum MSIERROR
    {
        ERROR_SUCCESS = 0,
    }
}
