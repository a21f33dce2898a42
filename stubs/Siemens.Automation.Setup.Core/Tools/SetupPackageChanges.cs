// Stand-in for Siemens.Automation.Setup.Core.Tools.SetupPackageChanges of the maker's library Siemens.Automation.Setup.Core (not served anywhere).
namespace Siemens.Automation.Setup.Core.Tools
{
    public class SetupPackageChanges
    {
    }
}
