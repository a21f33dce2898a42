/*
 * Carries the outcome of a product start-condition check: the condition's name, value, message and
 * flag attributes, plus the ProductInfo whose placeholders resolve the message and product name
 * for display.
 */
namespace Siemens.Automation.Setup.Lanlenor.Engine.Environ
{
    using System;
    using Siemens.Automation.Setup.Core;
    using Siemens.Automation.Setup.Lanlenor.Engine.Prod;

    public class ProductInitResult : MessageSender
    {
        private AttributesManager<StartConditionAttributes> m_Attributes;
        private ProductInfo m_ProductInfo;

        #region Constructors

        public ProductInitResult()
        {
        }
        
        #endregion


        #region Properties

        public ProductInfo ProductInfo
        {
            get { return m_ProductInfo; }
            set { m_ProductInfo = value; }
        }

        public string ConditionName { get; set; }

        public string ConditionValue { get; set; }

        public string ConditionMessage { get; set; }

        public int Attributes
        {
            // The attributes manager is created only by the setter, so Attributes must be set
            // before it is read.
            get { return m_Attributes.IntValue; }
            set { m_Attributes = new AttributesManager<StartConditionAttributes>(value); }
        }

        #endregion

        #region Methods

        public string GetResultMessage()
        {
            // Requires ProductInfo to be set. Bracketed placeholders in ConditionMessage are
            // replaced from the product's properties.
            return m_ProductInfo.ResolveProperties(ConditionMessage);
        }

        public string GetProductName()
        {
            // For example, this yields the product name followed by its display version, separated
            // by a space.
            return m_ProductInfo.ResolveProperties("[ProductName] [DisplayVersion]");
        }
        #endregion

        /// <summary>
        /// ShowMessage is zero, meaning the absence of the HideMessage bit, so it cannot be tested
        /// as a set flag.
        /// </summary>
        [Flags]
        public enum StartConditionAttributes
        {
            ShowMessage = 0,
            HideMessage = 1
        }
    }
}
