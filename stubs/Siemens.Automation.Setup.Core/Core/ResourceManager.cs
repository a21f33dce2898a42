// Stand-in for Siemens.Automation.Setup.Core.MessageResourceManager.ResourceManager of the maker's library Siemens.Automation.Setup.Core (not served anywhere).
namespace Siemens.Automation.Setup.Core.MessageResourceManager
{
    public class ResourceManager
    {
    }
}
