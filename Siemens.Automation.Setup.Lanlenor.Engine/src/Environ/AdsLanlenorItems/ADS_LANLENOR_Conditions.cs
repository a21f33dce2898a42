using System;


using Siemens.Automation.Setup.Core;
using Siemens.Automation.Setup.Core.Msi.Interop;
using Siemens.Automation.Setup.Core.Msi.Schema;

namespace Siemens.Automation.Setup.Lanlenor.Engine.Environ.AdsLanlenorItems
{
    /// <summary>
    /// Represents a sorted list of conditions
    /// </summary>
    /// <remarks>
    /// See <see cref="ConditionItem.Index"/> for sorting criteria
    /// </remarks>
    public class ConditionList : SortedItems<int, int, ConditionItem>
    {
        /// <summary>
        /// Builds one item per row. Each item evaluates its condition while it is being
        /// constructed, so productHandle must refer to an open product session for the whole loop.
        /// </summary>
        internal ConditionList(MsiDS.ADS_LANLENOR_ConditionsDataTable dt, IntPtr productHandle)
        {
            foreach (MsiDS.ADS_LANLENOR_ConditionsRow row in dt.Rows)
            {
                ConditionItem newItem = new ConditionItem(row, productHandle);
                Add(newItem);
            }
        }
    }

    /// <summary>
    /// Represents a conditional item
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("{ToString()}")]
    public class ConditionItem : ISortableItem<int, int>
    {
        private int m_Index;
        private ConditionReturnValue m_ReturnValue = ConditionReturnValue.None;

        /// <summary>
        /// Whether this condition is critical.
        /// </summary>
        public AttributesManager<CriticalFlag> Critical { get { return m_Critical; } }
        private AttributesManager<CriticalFlag> m_Critical;
        private string m_Result;

        /// <summary>
        /// The result of the condition.
        /// </summary>
        public string Result { get { return m_Result; } }

        private int m_Type;

        /// <summary>
        /// The type of the condition.
        /// </summary>
        public int Type { get { return m_Type; } }

        private string m_VersionMax;

        /// <summary>
        /// the max value of the setup, not enabled at the moment.
        /// </summary>
        public string VersionMax { get { return m_VersionMax; } }

        /// <summary>
        /// the min value of the setup, not enabled at the moment.
        /// </summary>
        private string m_VersionMin;

        public string VersionMin { get { return m_VersionMin; } }
        private string m_Message;

        private string m_Condition;

        private string m_RealCondition;

        /// <summary>
        /// The name of the condition.
        /// </summary>
        public ConditionType Name { get { return m_Name; } }
        private ConditionType m_Name;


        /// <summary>
        /// The result of the condition
        /// </summary>
        public ConditionReturnValue ReturnValue { get { return m_ReturnValue; } }

        /// <summary>
        /// If evaluation of the condition fails, an error message.
        /// </summary>
        public string Message { get { return m_Message; } }
        
        /// <summary>
        /// Unique number to identify the item.
        /// </summary>
        public int Index { get { return m_Index; } }

        /// <summary>
        /// Returns the unique index as the key
        /// </summary>
        public int Key { get { return m_Index; } }

        /// <summary>
        /// Returns the condition name and its value
        /// </summary>
        public override string ToString()
        {
            // For classic products m_Condition holds only the bundle name, so that is what is
            // shown here rather than the raw condition string.
            return string.Format("{0}: {1}; {2}; {3}; Value: {4}", m_Index, m_Name, m_Critical, m_Condition, m_ReturnValue);
        }

        /// <summary>
        /// Gets the condition string
        /// </summary>
        public string Condition { get { return m_Condition; } }

        /// <summary>
        /// ReturnValue is set only here. This must run after m_Name and m_RealCondition have been
        /// assigned in the constructor.
        /// </summary>
        private void EvaluateCondition(IntPtr productHandle)
        {
            switch (Name)
            {
                // These four types are not evaluated here and keep None as their result.
                case ConditionType.CLASSICCOMP:
                case ConditionType.CLASSICPROD:
                case ConditionType.SETUPMETHOD:
                case ConditionType.REGVALUE:
                    m_ReturnValue = ConditionReturnValue.None;
                    break;
                default:
                    // The raw condition string is evaluated, not m_Condition. The MSI result code
                    // is cast straight to ConditionReturnValue.
                    m_ReturnValue = (ConditionReturnValue)MsiH.MsiEvaluateCondition(productHandle, m_RealCondition);
                    break;
            }
        }

        internal ConditionItem(MsiDS.ADS_LANLENOR_ConditionsRow rowCondition, IntPtr productHandle)
        {
            m_Index = rowCondition.Index;
            m_Type = rowCondition.Type;
            m_Critical = new AttributesManager<CriticalFlag>(rowCondition.Critical);
            m_Result = rowCondition.Result;
            m_VersionMax = rowCondition.VersionMax;
            m_VersionMin = rowCondition.VersionMin;
            m_Message = rowCondition.Message; //can be empty
            m_RealCondition = rowCondition.Condition; // can be empty
            // For classic products/components
            //  The Condition name has the form CLASSICPROD_<BundleName>_TECHNVERSION or CLASSICCOMP_<BundleName>_TECHNVERSION
            //  The Condition string has the form <UpgradableProdName>_TECHNVERSION or <ComponentVersionProperty>
            if (rowCondition.Name.StartsWith("CLASSICPROD_", StringComparison.Ordinal))
            {
                // The version property needs to be retrieved at the time of the result evaluation.We need the produt registration just discovered before to be written.
                // Thus exporting and evaluating the condition collected here happens in the final evaluation module.
                // The condition data list here only contains the bundle id
                m_Condition = rowCondition.Name.Split('_')[1];

                // An empty condition splits into a single empty part, so it is classified as a
                // component.
                string[] parts = rowCondition.Condition.Split('_');
                // Example: "Prod_TECHNVERSION" gives a product and "CompVersion" gives a
                // component. For the name "CLASSICPROD_Bundle_TECHNVERSION", m_Condition becomes
                // "Bundle".
                if (parts[parts.Length - 1] == "TECHNVERSION")
                {
                    // Product
                    m_Name = ConditionType.CLASSICPROD;
                }
                else
                {
                    // Component
                    m_Name = ConditionType.CLASSICCOMP;
                }
            }
            else
            {
                // The name must match an enum member exactly, including case. Otherwise m_Name and
                // m_Condition keep their defaults (m_Condition stays null), and EvaluateCondition
                // still runs with the default name.
                if (Enum.IsDefined(typeof(ConditionType), rowCondition.Name))
                {
                    m_Name = (ConditionType)Enum.Parse(typeof(ConditionType), rowCondition.Name);
                    m_Condition = rowCondition.Condition;
                }
            }
            EvaluateCondition(productHandle);
        }
    }

}
