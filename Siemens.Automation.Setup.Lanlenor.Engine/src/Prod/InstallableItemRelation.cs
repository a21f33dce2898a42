using System;

using Siemens.Automation.Setup.Core;
using Siemens.Automation.Setup.Lanlenor.Engine.Param;
using Siemens.Automation.Setup.Lanlenor.Engine.Prop;
using Siemens.Automation.Setup.Lanlenor.Engine.Prop.Condition;

namespace Siemens.Automation.Setup.Lanlenor.Engine.Prod
{
	/// <summary>
	/// This is the type of Element, which is called TreeNode in installation class...
	/// There are also pointers to all the following parents... 
	/// </summary>
	public class InstallableItemRelation : NamedElement
	{
        /// <summary>
        /// Links one item into a tree and holds the condition and attribute flags for that link.
        /// </summary>
        private InstallableItem m_Item = null;
		private string m_Condition;
    	private AttributesManager<InstallableItemAttribute> m_Attributes;
        private Prop.PropertyList m_PropMgr;

    	public AttributesManager<InstallableItemAttribute> Attributes
		{
			get { return m_Attributes; }
		}

        public string Condition
        {
            get { return m_Condition; }
        }

        public bool IsConditionSatisfied
        {
		    get
		    {
		        return ConditionEvaluator.Evaluate(this.m_Condition, this.m_PropMgr);
		    }
        }

        public InstallableItem Item
		{
			get { return m_Item; }
		}

		/// <summary>
		/// Constructor with basic settings and relation to product
		/// </summary>
		/// <param name="item"></param>
		/// <param name="condition"></param>
		/// <param name="attributes"></param>
        public InstallableItemRelation(InstallableItem item, object condition, object attributes, Prop.PropertyList propMgr)
		{
            m_Item = item;
			// Null and DBNull both format as an empty string, so Condition is never null.
			m_Condition = string.Format("{0}", condition);

			int iAttributes = 0;

			// A missing value, or text that does not parse such as "12x", leaves the attribute
			// flags at 0.
			if (attributes != null && attributes != System.DBNull.Value)
			{
				int.TryParse(string.Format("{0}", attributes), out iAttributes);
			}

			m_Attributes = new AttributesManager<InstallableItemAttribute>(iAttributes);
            this.m_PropMgr = propMgr;

            // The relation takes the item's name, so item must not be null.
            SetName(item.Name);
		}
	}
}
