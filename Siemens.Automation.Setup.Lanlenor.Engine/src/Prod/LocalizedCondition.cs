/*
 * Wraps one localized condition row: the row's Condition column becomes the name, and the
 * condition value is evaluated by the owning product. The message has the product's placeholders
 * resolved on each read, so it reflects current property values.
 */
using Siemens.Automation.Setup.Core;

namespace Siemens.Automation.Setup.Lanlenor.Engine.Prod
{
    [System.Diagnostics.DebuggerDisplay("{ToString()}")]
    public class LocalizedCondition : NamedElement
    {
        private string m_ConditionValue;
        private string m_Message;

        private Product m_Product;

        public string Message
        {
            get
            {
                // Resolve placeholders
                return m_Product.Properties.ResolvePlaceholders(m_Message);
            }
        }

        public bool Evaluate()
        {
            return m_Product.EvaluateCondition(m_ConditionValue);
        }


        public string ConditionValue
        {
            get { return m_ConditionValue; }
        }
		
        public LocalizedCondition(Param.ProductDs.LocalizedConditionRow condRow, Product prod)
        {
            SetName(condRow.Condition);
            m_ConditionValue = condRow.ConditionValue;
            m_Message = string.Empty;

            // A null message column keeps the empty default instead of reading the row's value.
            if (!condRow.IsMessageNull())
            {
                m_Message = condRow.Message;
            }

            this.m_Product = prod;
        }

        public override string ToString()
        {
            return string.Format("{0}: {1} - {2}", this.Name, this.ConditionValue, this.Message);
        }
        
    }
}
