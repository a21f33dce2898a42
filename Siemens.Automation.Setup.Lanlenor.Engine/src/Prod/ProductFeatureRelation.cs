/*
 * Holds a typed relation from a source to a destination product feature, built from loosely typed
 * data values. The relation text is mapped onto FeatureRelationType, and the condition and
 * attributes are normalized to a string and an int. IsActive evaluates the condition through the
 * source feature's product each time it is read.
 */
using System;
using Siemens.Automation.Setup.Core;

namespace Siemens.Automation.Setup.Lanlenor.Engine.Prod
{
    [System.Diagnostics.DebuggerDisplay("{ToString()}")]
    public class ProductFeatureRelation : MessageSender
    {
        private ProductFeature m_SrcFeature;
        private ProductFeature m_DstFeature;

        private FeatureRelationType m_RelationType;

        private string m_Condition;
        private int m_Attributes;

        public ProductFeatureRelation(ProductFeature srcFeature, object relation, ProductFeature dstFeature, object condition, object attributes)
        {
            m_SrcFeature = srcFeature;
            m_DstFeature = dstFeature;
            m_RelationType = ParseRelationString(relation);
            // Formatting turns both null and DBNull into an empty string, so Condition always
            // holds a string.
            m_Condition = string.Format("{0}", condition);

            if (attributes != null && attributes != System.DBNull.Value)
            {
                // A value that does not parse leaves the attributes at zero, because TryParse
                // writes zero on failure.
                int.TryParse(string.Format("{0}", attributes), out m_Attributes);
            }
        }

        public int Attributes
        {
            get { return m_Attributes; }
        }

        public string Condition
        {
            get { return m_Condition; }
        }

        public FeatureRelationType RelationType
        {
            get {  return m_RelationType;}
        }

        public ProductFeature DstFeature
        {
            get { return m_DstFeature; }
            set { m_DstFeature = value; }
        }

        public ProductFeature SrcFeature
        {
            get { return m_SrcFeature; }
            set { m_SrcFeature = value; }
        }

        public bool IsActive
        {
            get
            {
                return m_SrcFeature.Product.EvaluateCondition(m_Condition);
            }
        }

        public static FeatureRelationType ParseRelationString(object relation)
        {
            string strRelation = string.Format("{0}", relation);
            FeatureRelationType relType = FeatureRelationType.Requires;

            // Only the first letter of each enum name is compared, in the order Enum.GetValues
            // returns them (by underlying value), so if two names share an initial the earlier one
            // wins. Text that matches no initial, including an empty string, yields Requires.
            foreach (FeatureRelationType relTypeValue in Enum.GetValues(typeof(FeatureRelationType)))
            {
                if (strRelation.StartsWith(relTypeValue.ToString().Substring(0, 1), StringComparison.OrdinalIgnoreCase))
                {
                    relType = relTypeValue;
                    break;
                }
            }
            return relType;
        }

        #region *** ToString Override ***

        /// <summary>
        /// Overrides Object implementation of ToString
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return string.Format("{0} {1} {2}", m_SrcFeature.Name, m_RelationType, m_DstFeature.Name);
        }

        #endregion

    }
}
