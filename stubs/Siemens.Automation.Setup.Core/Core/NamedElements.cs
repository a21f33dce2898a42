// Stand-in for Siemens.Automation.Setup.Core.NamedElements of the maker's library Siemens.Automation.Setup.Core (not served anywhere).
// An ordered collection of named elements, found by name (case-insensitive unless another comparer is given).
using System;
using System.Collections;
using System.Collections.Generic;

namespace Siemens.Automation.Setup.Core
{
    /// <summary>
    /// What <see cref="NamedElements{T}.Add(T, DuplicateBehavior)"/> does when an element of that name exists.
    /// </summary>
    public enum DuplicateBehavior
    {
        /// <summary>The new element replaces the existing one at its position.</summary>
        Replace,
        /// <summary>The existing element is kept.</summary>
        Ignore,
        /// <summary>An ArgumentException is thrown.</summary>
        Throw
    }

    /// <summary>
    /// Ordered collection of elements with unique names.
    /// </summary>
    public class NamedElements<T> : MessageSender, IEnumerable<T> where T : INamedElement
    {
        #region private members
        private readonly List<T> m_Items = new List<T>();
        private readonly Dictionary<string, T> m_ByName;
        #endregion

        #region construction
        /// <summary>A collection whose names compare case-insensitively.</summary>
        public NamedElements()
            : this(null)
        {
        }

        /// <summary>A collection whose names compare with the given comparer (null: case-insensitive).</summary>
        public NamedElements(IEqualityComparer<string> comparer)
        {
            m_ByName = new Dictionary<string, T>(comparer ?? StringComparer.OrdinalIgnoreCase);
        }
        #endregion

        #region properties
        /// <summary>Number of elements.</summary>
        public int Count
        {
            get { return m_Items.Count; }
        }

        /// <summary>Names of the elements, in order.</summary>
        public IEnumerable<string> Keys
        {
            get
            {
                foreach (T item in m_Items)
                    yield return item.Name;
            }
        }

        /// <summary>Element at the given position.</summary>
        public T this[int index]
        {
            get { return m_Items[index]; }
        }

        /// <summary>Element of the given name, default(T) if there is none.</summary>
        public virtual T this[string name]
        {
            get { return Get(name); }
        }
        #endregion

        #region methods
        /// <summary>Adds an element; an element of the same name is replaced.</summary>
        public void Add(T item)
        {
            Add(item, DuplicateBehavior.Replace);
        }

        /// <summary>Adds an element; <paramref name="duplicate"/> says what happens when the name exists.</summary>
        public void Add(T item, DuplicateBehavior duplicate)
        {
            Add(item, item.Name, duplicate);
        }

        /// <summary>Adds an element under another name than its own; an element of that name is replaced.</summary>
        public void Add(T item, string name)
        {
            Add(item, name, DuplicateBehavior.Replace);
        }

        private void Add(T item, string name, DuplicateBehavior duplicate)
        {
            name = name ?? string.Empty;
            T existing;
            if (m_ByName.TryGetValue(name, out existing))
            {
                if (duplicate == DuplicateBehavior.Throw)
                    throw new ArgumentException("An element with this name exists already: " + name);
                if (duplicate == DuplicateBehavior.Ignore)
                    return;
                m_Items[m_Items.IndexOf(existing)] = item;
            }
            else
            {
                m_Items.Add(item);
            }
            m_ByName[name] = item;
        }

        /// <summary>Removes the element of the given name; false if there was none.</summary>
        public bool Remove(string name)
        {
            T existing;
            if (name == null || !m_ByName.TryGetValue(name, out existing))
                return false;
            m_ByName.Remove(name);
            m_Items.Remove(existing);
            return true;
        }

        /// <summary>Removes the element of the item's name; false if there was none.</summary>
        public bool Remove(T item)
        {
            return item != null && Remove(item.Name ?? string.Empty);
        }

        /// <summary>Removes all elements.</summary>
        public void Clear()
        {
            m_Items.Clear();
            m_ByName.Clear();
        }

        /// <summary>True if an element with the item's name is in the collection.</summary>
        public virtual bool Contains(T item)
        {
            return item != null && m_ByName.ContainsKey(item.Name ?? string.Empty);
        }

        /// <summary>True if an element of that name is in the collection.</summary>
        public virtual bool Contains(string name)
        {
            return name != null && m_ByName.ContainsKey(name);
        }

        /// <summary>The element of that name, default(T) if there is none.</summary>
        public virtual T Get(string name)
        {
            T existing;
            if (name != null && m_ByName.TryGetValue(name, out existing))
                return existing;
            return default(T);
        }

        public IEnumerator<T> GetEnumerator()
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
