using System;
using System.Collections.Generic;
using Siemens.Automation.Setup.Core;
using Siemens.Automation.Setup.Core.Param;
using Siemens.Automation.Setup.Core.Msi;
using Siemens.Automation.Setup.Lanlenor.Engine;
using Siemens.Automation.Setup.Lanlenor.Engine.Param;
using Siemens.Automation.Setup.Lanlenor.Engine.Environ;

namespace Siemens.Automation.Setup.Lanlenor.Engine.Prod
{

    /// <summary>
    /// Directed graph of nodes keyed by a case-insensitive ID, used to find cycles and to order
    /// nodes so that each one follows its predecessors.
    /// </summary>
    public class SortGraph<T> 
    {
        private Dictionary<string, SortNode<T>> m_Nodes = new Dictionary<string, SortNode<T>>(StringComparer.OrdinalIgnoreCase);
        private enum NodeState { NotProcessed, BeingProcessed, Processed };

        public IEnumerable<SortNode<T>> NodeCollection { get { return m_Nodes.Values; } }
        public int NodeCount { get { return m_Nodes.Count; } }

        /// <summary>
        /// Returns the first node the dictionary enumerates, or null when empty. GetCycleForNode
        /// treats it as the start of the path, since a path graph only ever gains nodes.
        /// </summary>
        public SortNode<T> GetHeadNode()
        {
            foreach (SortNode<T> node in NodeCollection)
            {
                return node;
            }
            return null;
        }

        public SortNode<T> FindNode(string nodeId)
        {
            if (m_Nodes.ContainsKey(nodeId))
                return m_Nodes[nodeId];
            else
                return null;
        }

        /// <summary>
        /// Both nodes must already be in the graph; otherwise the edge is silently dropped.
        /// </summary>
        public void AddDirectedEdge(string from, string to)
        {
            SortNode<T> fromNode = FindNode(from);
            SortNode<T> toNode = FindNode(to);

            if (fromNode != null && toNode != null)
            {
                fromNode.AddNext(toNode);
            }
        }

        /// <summary>
        /// Add Node only if it is not already added
        /// </summary>
        public void AddNode(SortNode<T> node)
        {
            if (!m_Nodes.ContainsKey(node.ID))
            {
                m_Nodes.Add(node.ID, node);
            }
        }

        /// <summary>
        /// Checks the graph for cyclic references
        /// It expects that all path with cyclic references begin with the head node
        /// </summary>
        public SortGraph<T> GetCycles()
        {
            // Result holds copies of the cycle nodes, without Data, linked in path order with a
            // closing edge from last to first. A node lying in several cycles appears once, and
            // its edges merge. For example, A->B->C->A gives A->B, B->C and C->A.
            SortGraph<T> allCycles = new SortGraph<T>();

            // check for each node if it resides in a cycle
            foreach (SortNode<T> node in this.NodeCollection)
            {
                Dictionary<string, NodeState> nodeStates = new Dictionary<string, NodeState>();

                SortGraph<T> path = new SortGraph<T>();
                path = GetCycleForNode(path, node, nodeStates);
                
                if (path != null)
                {
                    // its a cycle, so add it to result list
                    SortNode<T> prevNodeCopy = null;
                    SortNode<T> firstNodeCopy = null;

                    foreach (SortNode<T> node2 in path.NodeCollection)
                    {
                        SortNode<T> newNode = new SortNode<T>(node2.ID);
                        allCycles.AddNode(newNode);

                        if (firstNodeCopy == null)
                        {
                            firstNodeCopy = newNode;
                        }

                        if (prevNodeCopy != null)
                        {
                            allCycles.AddDirectedEdge(prevNodeCopy.ID, newNode.ID);
                        }

                        prevNodeCopy = newNode;
                    }

                    if (firstNodeCopy != null && prevNodeCopy != null)
                    {
                        allCycles.AddDirectedEdge(prevNodeCopy.ID, firstNodeCopy.ID);
                    }
                }
            }

            return allCycles;
        }

        private SortGraph<T> GetCycleForNode(SortGraph<T> path, SortNode<T> nod, Dictionary<string, NodeState> nodeStates)
        {
            // add node to the cycle list
            path.AddNode(nod);

            if (nodeStates.ContainsKey(nod.ID))
            {
                if (nodeStates[nod.ID] == NodeState.BeingProcessed)
                {
                    // Only a path that returns to its start counts; reaching any other node still
                    // in progress ends this branch with null, and the search goes on with the next
                    // sibling.
                    if (path.GetHeadNode() == nod)
                    {
                        SortGraph<T> result = new SortGraph<T>();
                        // its a real cycle
                        // with all nodes from current patch with tag BeingProcessed
                        foreach (SortNode<T> node in path.NodeCollection)
                        {
                            // The path also holds nodes from branches already finished, and only
                            // those still being processed form the cycle.
                            if (nodeStates[node.ID] == NodeState.BeingProcessed)
                            {
                                result.AddNode(new SortNode<T>(node.ID));
                            }
                        }
                        return result;
                    }
                    else
                    {
                        // no real cycle, since there may be nodes before
                        // those not being processed
                        return null;
                    }
                }
                else if (nodeStates[nod.ID] == NodeState.Processed)
                {
                    // all ways from this node were checked
                    // no cycle could be found
                    return null;
                }
                else
                {
                    // Mark node that ways from it are being checked at the moment
                    // if a way with this node from will be found
                    // we could detect a cycle
                    nodeStates[nod.ID] = NodeState.BeingProcessed;
                }
            }
            else
            {
                // Mark node that ways from it are being checked at the moment
                // if a way with this node from will be found
                // we could detect a cycle
                nodeStates.Add(nod.ID, NodeState.BeingProcessed);
            }

            // visit all ways from this node
            foreach (SortNode<T> node in nod.NextNodes)
            {
                SortGraph<T> cycle = GetCycleForNode(path, node, nodeStates);
                if (cycle != null)
                {
                    return cycle;
                }
            }

            // all ways were visited and no cycle could be found, so mark current node that visiting is done
            nodeStates[nod.ID] = NodeState.Processed;

            return null;
        }

        // sorts the graph using depth-first-search algorithm
        // can be done only if graph does not contain cyclic references
        public SortGraph<T> Sort()
        {
            // Searches depth-first from each sink back along PreviousNodes and adds a node only
            // after all its predecessors. For example, A->B->C gives A, B, C.
            SortGraph<T> result = new SortGraph<T>();
            // A key here stops a node from being visited twice, which also ends recursion around a
            // cycle.
            Dictionary<string, List<string>> alreadyVisited = new Dictionary<string, List<string>>();

            // process every sink nodes
            // sink means that this node does not have any following nodes
            foreach (SortNode<T> node in NodeCollection)
            {
                if (node.HasNextNodes() == false)
                {
                    VisitNode(node, null, result, alreadyVisited);
                }
            }


            // we need to change sorted list in the wrong way
            // all nodes must link to previous one and not to the following
            SortNode<T> prevNode = null;
            // Result nodes are fresh copies with no edges or Data. Each is linked to the one
            // before it, and AddPrevious sets the matching next link too, giving a single chain.
            foreach (SortNode<T> node in result.NodeCollection)
            {
                if (prevNode != null)
                {
                    node.AddPrevious(prevNode);
                }
                prevNode = node;
            }

            return result;
        }

        private void VisitNode(SortNode<T> node, SortNode<T> from, SortGraph<T> sorted, Dictionary<string, List<string>> alreadyVisited)
        {
            string strNodeFromID = String.Empty;

            if (from != null)
                strNodeFromID = from.ID;

            if (!alreadyVisited.ContainsKey(node.ID))
            {
                alreadyVisited.Add(node.ID, new List<string>() { strNodeFromID });

                foreach (SortNode<T> n in node.PreviousNodes)
                {
                    VisitNode(n, node, sorted, alreadyVisited);
                }

                sorted.AddNode(new SortNode<T>(node.ID));
            }
            else
            {
                alreadyVisited[node.ID].Add(strNodeFromID);
            }
        }

        public void Remove(string nodeId)
        {
            // Only the entry in this graph is dropped; other nodes keep their edges to the removed
            // node.
            if (m_Nodes.ContainsKey(nodeId))
            {
                m_Nodes.Remove(nodeId);
            }
        }

        public bool Contains(string nodeId)
        {
            return m_Nodes.ContainsKey(nodeId);
        }

		public void AddProdutDataSet(ProductDs prodDs, List<string> includeOnlyList)
		{
			if (prodDs != null)
			{
				SortedDictionary<int, string> setupUnits = new SortedDictionary<int, string>();

				foreach (ProductDs.SetupUnitRow row in prodDs.SetupUnit)
				{
					// A null or empty list takes every unit. The filter is checked against the
					// upper-cased SpfCode, so entries must be upper case to match.
					if ((includeOnlyList != null) && (includeOnlyList.Count > 0))
					{
						if (includeOnlyList.Contains(row.SpfCode.ToUpperInvariant()))
						{
							// Two rows with the same Index make SortedDictionary.Add throw.
							setupUnits.Add(row.Index, row.SpfCode);
						}
					}
					else
					{
						setupUnits.Add(row.Index, row.SpfCode);
					}
				}

				// from now setupUnits contains a name of all setup units
				// sorted by index attribute

				SortNode<T> lastNode = null;
				// Chains units in ascending Index, so indexes 3:X, 1:Y, 2:Z give Y->Z->X. Existing
				// nodes are reused, so several datasets merge into one graph.
				foreach (string spfCode in setupUnits.Values)
				{
					SortNode<T> node = this.FindNode(spfCode);
					if (node == null)
					{
						node = new SortNode<T>(spfCode);
						this.AddNode(node);
					}
					if (lastNode != null)
					{
						lastNode.AddNext(node);
					}
					lastNode = node;
				}
			}
		}
    }

}
