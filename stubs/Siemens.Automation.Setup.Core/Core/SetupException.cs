// Stand-in for Siemens.Automation.Setup.Core.SetupException of the maker's library Siemens.Automation.Setup.Core (not served anywhere).
namespace Siemens.Automation.Setup.Core
{
    public class SetupException
    {
    }
}
