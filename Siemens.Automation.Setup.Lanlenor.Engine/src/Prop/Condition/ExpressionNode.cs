using System;
using System.Diagnostics;

namespace Siemens.Automation.Setup.Lanlenor.Engine.Prop.Condition
{
    /// <summary>
    /// Represents the base class for all nodes for the condition dom
    /// </summary>
    [DebuggerDisplay("{ToString()}")]
    public abstract class ExpressionNode
    {        
        /// <summary>
        /// Nodes form a binary tree. Each child keeps a back-link to its parent in m_Owner.
        /// </summary>
        private Token m_Token;
        private ExpressionNode m_Left;
        private ExpressionNode m_Right;
        private ExpressionNode m_Owner;

        /// <summary>
        /// Returns the token of this node
        /// </summary>
        public Token BaseToken
        {
            get { return m_Token; }
        }

        /// <summary>
        /// Formats the name of the node
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return string.Format("{0}: {1}", this.GetType().Name, this.BaseToken);
        }

        public ExpressionNode(Token token)
        {
            this.m_Token = token;
        }

        /// <summary>
        /// Passing null clears the slot, but the previous child keeps its Owner pointing at this
        /// node.
        /// </summary>
        public void AddRight(ExpressionNode Node)
        {
            this.m_Right = Node;
            if (Node != null)
            {
                Node.m_Owner = this;
            }
        }

        public void AddLeft(ExpressionNode Node)
        {
            this.m_Left = Node;
            if (Node != null)
            {
                Node.m_Owner = this;
            }
        }

        /// <summary>
        /// Needed for case insensitive processing, where the root operator id NodeValue and thus no BaseToken can be evaluated
        /// <seealso cref="NodeOperation" />
        /// </summary>
        public virtual void SetAsRootNode()
        {
            // Clearing the owner keeps a root node from reading a parent's token. NodeOperation
            // checks Owner to decide on case-insensitive mode.
            m_Owner = null;
        }

        public ExpressionNode Left
        {
            get { return this.m_Left; }
        }

        public ExpressionNode Right
        {
            get { return this.m_Right; }
        }        

        public ExpressionNode Owner
        {
            get { return this.m_Owner; }
        }

        /// <summary>
        /// Commits the current calculation.
        /// </summary>
        /// <param name="propManager">Property manager to use for calculation</param>
        /// <returns>TRUE for non-null and length not 0. Other result are:
        /// Logical not => NOT<br/>
        /// Logical and => AND<br/>
        /// Logic or => OR<br/>
        /// String comparison => Result of comparison</returns>
        public abstract bool Calculate(PropertyList propManager);
    }
}
