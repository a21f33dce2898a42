using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Siemens.Automation.Setup.Lanlenor.Engine.Prod
{
    [DebuggerDisplay("{ToString()}")]
    public class SortNode<T>
    {
        private Dictionary<string, SortNode<T>> m_Previous = new Dictionary<string, SortNode<T>>(StringComparer.OrdinalIgnoreCase);
        private Dictionary<string, SortNode<T>> m_Next = new Dictionary<string, SortNode<T>>(StringComparer.OrdinalIgnoreCase);

        public string ID { get; private set; }

		/// <summary>
		/// finds node with the given id in teh list 'Next'
		/// </summary>
		public SortNode<T> FindNext(string nodeId)
		{
			if (m_Next.ContainsKey(nodeId))
			{
				return m_Next[nodeId];
			}
			else
				return null;
		}

		/// <summary>
		/// finds node with the given id in teh list 'Previous'
		/// </summary>
		public SortNode<T> FindPrevious(string nodeId)
		{
			if (m_Previous.ContainsKey(nodeId))
			{
				return m_Previous[nodeId];
			}
			else
				return null;
		}


        public bool HasPreviousNodes()
        {
            return (m_Previous.Count > 0);
        }

        public bool HasNextNodes()
        {
            return (m_Next.Count > 0);
        }

        /// <summary>
        /// All previous nodes of this node, the incoming edges
        /// </summary>
        public IEnumerable<SortNode<T>> PreviousNodes
        {
            get { return m_Previous.Values; }
        }

        /// <summary>
        /// All next nodes of this node, the outgoing edges
        /// </summary>
        public IEnumerable<SortNode<T>> NextNodes
        {
            get { return m_Next.Values; }
        }

        public T Data { get; set; }

        /// <summary>
        /// Only the id is set, and it cannot change afterwards.
        /// </summary>
        public SortNode(string id)
        {
            ID = id;
        }

        /// <summary>
        /// AddNext and AddPrevious call each other so both ends hold the edge. The entry is stored
        /// before the call back, so the second call finds it and stops. For example, a.AddNext(b)
        /// adds b to a's next and a to b's previous, then returns. Null, or an id already linked in
        /// any case, is ignored.
        /// </summary>
        public void AddNext(SortNode<T> next)
        {
            if (next != null && !m_Next.ContainsKey(next.ID))
            {
                m_Next.Add(next.ID, next);
                next.AddPrevious(this);
            }
        }

        public void AddPrevious(SortNode<T> previous)
        {
            if (previous != null && !m_Previous.ContainsKey(previous.ID))
            {
                m_Previous.Add(previous.ID, previous);
                previous.AddNext(this);
            }
        }

        public override string ToString()
        {
            return ID;
        }
    }
}
