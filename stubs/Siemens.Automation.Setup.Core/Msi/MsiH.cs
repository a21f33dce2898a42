// Stand-in for Siemens.Automation.Setup.Core.Msi.Interop.MsiH of the maker's library Siemens.Automation.Setup.Core (not served anywhere).
namespace Siemens.Automation.Setup.Core.Msi.Interop
{
    public static class MsiH
    {
    }
}
