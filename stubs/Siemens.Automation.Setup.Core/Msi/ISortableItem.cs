// Stand-in for Siemens.Automation.Setup.Core.Msi.Schema.ISortableItem of the maker's library Siemens.Automation.Setup.Core (not served anywhere).
namespace Siemens.Automation.Setup.Core.Msi.Schema
{
    public interface ISortableItem<TKey,TValue>
    {
    }
}
