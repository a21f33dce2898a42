// Stand-in for Siemens.Automation.Setup.Core.Msi.Schema.ISortableItem of the maker's library Siemens.Automation.Setup.Core (not served anywhere).
namespace Siemens.Automation.Setup.Core.Msi.Schema
{
    /// <summary>An item of a SortedItems list: sorted by Index, found by Key.</summary>
    public interface ISortableItem<TIndex, TKey>
    {
        /// <summary>Sort position.</summary>
        TIndex Index { get; }

        /// <summary>Unique key.</summary>
        TKey Key { get; }
    }
}
