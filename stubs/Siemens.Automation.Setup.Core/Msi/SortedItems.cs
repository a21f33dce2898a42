// Stand-in for Siemens.Automation.Setup.Core.Msi.Schema.SortedItems of the maker's library Siemens.Automation.Setup.Core (not served anywhere).
namespace Siemens.Automation.Setup.Core.Msi.Schema
{
    public class SortedItems<TKey,TValue,TItem>
    {
    }
}
