/*
 * Holds one dependency between a parent and a dependent product feature, with a source and a
 * target action and a condition string that other code reads. Action strings from the data are
 * reduced to only two values, Remove or AddLocal, by ParseActionString, and a zero attributes
 * value turns the lock on. ToString renders the chain for the debugger display.
 */
using System;

using Siemens.Automation.Setup.Core;

namespace Siemens.Automation.Setup.Lanlenor.Engine.Prod
{
    [System.Diagnostics.DebuggerDisplay("{ToString()}")]
    public class ProductFeatureDependency : Core.MessageSender
    {
        #region Public Interface
        public ProductFeature ParentFeature
        {
            get { return this.m_ParentFeature; }
        }

        public bool EnableLock
        {
            get { return this.m_EnableLock; }
        }

        public SelectionAction SourceAction
        {
            get { return this.m_SourceAction; }
        }

        public SelectionAction TargetAction
        {
            get { return this.m_TargetAction; }
        }

        public string Condition
        {
            get { return this.m_Condition; }
        }

        public ProductFeature DependentFeature
        {
            get { return this.m_DependentFeature; }
        }

        /// <summary>
        /// Evaluates the specified action string and returns an equivalent enum value.
        /// </summary>
        /// <param name="actionString"></param>
        /// <returns></returns>
        public static SelectionAction ParseActionString(string actionString)
        {
            // Null is treated like the empty string, which is itself an uncheck keyword, so a
            // missing action parses as Remove.
            if (actionString == null)
                actionString = string.Empty;

            SelectionAction action = SelectionAction.AddLocal;

            // The comparison ignores case but needs a whole-string match: "OFF" or "remove" give
            // Remove, while "Reinstall" or "off " with a trailing space fall through to AddLocal,
            // so this never returns Null or Reinstall.
            foreach (string keyword in s_UncheckKeywords)
            {
                if (string.Compare(keyword, actionString, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    action = SelectionAction.Remove;
                    break;
                }
            }
            return action;
        }
        #endregion


        #region *** Private & Protected ***
        /// <summary>
        /// Includes the enum names of Null and Remove, so strings produced by
        /// SelectionAction.ToString for those two values parse back as Remove.
        /// </summary>
        private static readonly string[] s_UncheckKeywords = { SelectionAction.Null.ToString(), SelectionAction.Remove.ToString(), "Uncheck", "0", "-", "off", string.Empty };

        private ProductFeature m_DependentFeature;
        private string m_Condition;
        private SelectionAction m_TargetAction;
        private bool m_EnableLock;
        private SelectionAction m_SourceAction;
        private ProductFeature m_ParentFeature;


        /// <summary>
        /// Construct a new featureDependency given its dependent and condition.
        /// </summary>
        public ProductFeatureDependency(ProductFeature srcFeature,
                                        ProductFeature trgFeature,
                                        string sourceAction,
                                        string targetAction,
                                        string condition,
                                        int attributes)
        {
            this.m_ParentFeature = srcFeature;
            this.m_DependentFeature = trgFeature;
            this.m_SourceAction = ParseActionString(sourceAction);
            this.m_TargetAction = ParseActionString(targetAction);
            this.m_Condition = condition;
            // Any nonzero attributes value switches the lock off, not only a particular flag.
            this.m_EnableLock = (attributes == 0);
        }

        #region *** ToString Override ***

        /// <summary>
        /// Overrides Object implementation of ToString
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Example output: "A -> AddLocal -> B -> Remove (Lock)" for parent A, dependent B and
            // zero attributes; both features must be non-null for their names to be read.
            return string.Format("{0} -> {1} -> {2} -> {3}{4}",
                                 m_ParentFeature.Name,
                                 m_SourceAction,
                                 m_DependentFeature.Name,
                                 m_TargetAction,
                                 EnableLock ? " (Lock)" : string.Empty);
        }

        #endregion

        #endregion

    }
}
