// Stand-in for Siemens.Automation.Setup.Core.Msi.EditionMainLpMapping of the maker's library Siemens.Automation.Setup.Core (not served anywhere).
namespace Siemens.Automation.Setup.Core.Msi
{
    public class EditionMainLpMapping
    {
    }
}
