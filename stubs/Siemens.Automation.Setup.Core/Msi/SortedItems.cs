// Stand-in for Siemens.Automation.Setup.Core.Msi.Schema.SortedItems of the maker's library Siemens.Automation.Setup.Core (not served anywhere).
using System.Collections;
using System.Collections.Generic;

namespace Siemens.Automation.Setup.Core.Msi.Schema
{
    /// <summary>
    /// A list of items kept in the order of their Index and found by their Key.
    /// </summary>
    public class SortedItems<TIndex, TKey, TItem> : IEnumerable<TItem>
        where TItem : ISortableItem<TIndex, TKey>
    {
        #region Fields

        private readonly List<TItem> m_Items = new List<TItem>();
        private readonly Dictionary<TKey, TItem> m_ByKey;
        private readonly IComparer<TIndex> m_IndexComparer;

        #endregion

        #region Construction

        /// <summary>An empty list with the default comparers.</summary>
        public SortedItems()
            : this(null, null)
        {
        }

        /// <summary>An empty list with the given index order and key equality (null: defaults).</summary>
        public SortedItems(IComparer<TIndex> indexComparer, IEqualityComparer<TKey> keyComparer)
        {
            m_IndexComparer = indexComparer ?? Comparer<TIndex>.Default;
            m_ByKey = new Dictionary<TKey, TItem>(keyComparer ?? EqualityComparer<TKey>.Default);
        }

        #endregion

        #region Members

        /// <summary>Number of items.</summary>
        public int Count
        {
            get { return m_Items.Count; }
        }

        /// <summary>The item with the key.</summary>
        public TItem this[TKey key]
        {
            get { return m_ByKey[key]; }
        }

        /// <summary>Adds an item at the place of its index (after items with the same index); replaces an item with the same key.</summary>
        public void Add(TItem item)
        {
            TItem old;
            if (m_ByKey.TryGetValue(item.Key, out old))
                m_Items.Remove(old);
            int pos = m_Items.Count;
            while (pos > 0 && m_IndexComparer.Compare(m_Items[pos - 1].Index, item.Index) > 0)
                pos--;
            m_Items.Insert(pos, item);
            m_ByKey[item.Key] = item;
        }

        /// <summary>True if an item has the key.</summary>
        public bool ContainsKey(TKey key)
        {
            return m_ByKey.ContainsKey(key);
        }

        /// <inheritdoc/>
        public IEnumerator<TItem> GetEnumerator()
        {
            return m_Items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion
    }
}
