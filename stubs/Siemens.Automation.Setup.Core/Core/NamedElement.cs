// Stand-in for Siemens.Automation.Setup.Core.NamedElement of the maker's library Siemens.Automation.Setup.Core (not served anywhere).
namespace Siemens.Automation.Setup.Core
{
    public class NamedElement : MessageSender, INamedElement
    {
    }
}
