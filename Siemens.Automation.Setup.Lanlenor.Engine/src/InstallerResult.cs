/*
 * Models the outcome of an installer action as a tree, where each InstallerResult holds its own
 * InstallerError code, detail properties such as an error message, and child results for
 * sub-actions. Classification works in two layers: a bare code is judged by the text of its enum
 * name, and a node is judged by merging its own code with its whole subtree, where per-node
 * warning and info flags turn an error into a warning or info. GetRelevantResults flattens the
 * tree to nodes whose own code is notable, and GetExitCode and GetWorstResult build on that list.
 * FindResult and PrintOutSummary walk the same tree depth-first.
 */
using System;
using System.Collections.Generic;
using Siemens.Automation.Setup.Lanlenor.Engine.Prop;
using System.Diagnostics;
using Siemens.Automation.Setup.Core;

namespace Siemens.Automation.Setup.Lanlenor.Engine
{
    /// <summary>
    /// Represents the result of an action that was performed elsewhere
    /// </summary>
    [DebuggerDisplay("{ToString()}")]
    public class InstallerResult : OperationResult<InstallerError>
    {
        /// <summary>
        /// Name of the detail property that holds an error message; it is matched
        /// case-insensitively whenever details are read or removed.
        /// </summary>
        public const string s_ErrorMessageProperty = "ErrorMessage";
        /// <summary>
        /// When set, an error-classified code on this node counts as a warning in
        /// ClassifyResult(InstallerResult), and GetExitCode skips it when looking for the error
        /// code. It takes precedence over m_IsInfo if both are set.
        /// </summary>
        bool m_IsWarning = false;
        /// <summary>
        /// Downgrades an error-classified code to info; only consulted when m_IsWarning is false.
        /// </summary>
        bool m_IsInfo = false;
        InstallerAction m_Action;
        PropertyList m_PropMgr;

        public InstallerResult(InstallerAction action, InstallerError result)
            : this(action, result, false, false, null)
        {

        }

        public InstallerResult(InstallerAction action, InstallerError result, string errorMessage)
            : this(action, result, false, false, errorMessage)
        {

        }

        public InstallerResult(InstallerAction action, InstallerError result, bool isWarning, bool isInfo, string errorMessage)
            : base(result)
        {
            m_Action = action;
            m_IsWarning = isWarning;
            m_IsInfo = isInfo;
            // Seeds the property list from the bundle properties once the Installer is
            // initialized, otherwise starts with an empty list.
            if (Installer.IsInitialized)
            {
                m_PropMgr = new PropertyList(Installer.BundleProperties);
            }
            else
            {
                // needed for external clients, since the binary might have been changed
                // after they were compiled!
                m_PropMgr = new PropertyList(); 
            }

            // A null or empty message adds no detail, so GetErrorMessage can then only return the
            // base message.
            if (!string.IsNullOrEmpty(errorMessage))
            {
                m_Details.Add(new Prop.Property(s_ErrorMessageProperty, errorMessage, m_PropMgr));
            }

        }

        /// <summary>
        /// Field initializers run before the constructor body, so this list already exists when the
        /// constructor adds the error message detail.
        /// </summary>
        List<Prop.Property> m_Details = new List<Property>();
        /// <summary>
        /// Sub-action results exposed through ChildResults; every recursive walk in this class
        /// descends through this list.
        /// </summary>
        List<InstallerResult> m_ChildResults = new List<InstallerResult>();

        public List<InstallerResult> ChildResults
        {
            get { return m_ChildResults; }
            
        }

        public PropertyList Properties
        {
            get { return m_PropMgr; }
        }

        public InstallerAction Action
        {
            get { return m_Action; }
        }

        public List<Prop.Property> Details
        {
            get { return m_Details; }
        }

        public void SetInstallerResult(InstallerError result)
        {
            SetInstallerResult(result, null);
        }

        /// <summary>
        /// Flattens the tree in pre-order, parent before children, keeping nodes whose own code
        /// alone is classified as anything beyond plain success. Children are visited even when
        /// their parent is not kept, so a success parent with a failing grandchild yields only the
        /// grandchild.
        /// </summary>
        public static List<InstallerResult> GetRelevantResults(InstallerResult result)
        {
            List<InstallerResult> resultList = new List<InstallerResult>();

            AttributesManager<InstallerResultClass> am = ClassifyResult(result.Result);

            //First add the results if the current result is relevant
            if (am.IsSet(InstallerResultClass.Info) ||
                am.IsSet(InstallerResultClass.Warnings) ||
                am.IsSet(InstallerResultClass.Errors) ||
                am.IsSet(InstallerResultClass.Reboot))
            {
                resultList.Add(result);
            }

            //Then check for the relevant child results
            foreach (InstallerResult r in result.ChildResults)
            {
                resultList.AddRange(GetRelevantResults(r));
            }

            //Return a merged result;
            return resultList;
        }

        /// <summary>
        /// An exit code already set to InstallFailure wins outright. Otherwise the relevant results
        /// are scanned in pre-order: the first one that fails and is a real error (its own code
        /// error-classified, not flagged as warning or info) supplies the code and ends the scan.
        /// Reboot results supply their code but the scan goes on, so a later error overrides them
        /// and a later reboot replaces an earlier one. With nothing relevant, 0 is returned.
        /// </summary>
        public static int GetExitCode(InstallerResult result)
        {
            int retValue = 0;

            if (Environment.ExitCode == (int)InstallerError.InstallFailure)
            {
                retValue = (int)InstallerError.InstallFailure;
            }
            else
            {
                List<InstallerResult> resultList = GetRelevantResults(result);

                foreach (InstallerResult res in resultList)
                {
                    //Find the error result
                    if (res.Failed && ClassifyResult(res.Result).IsSet(InstallerResultClass.Errors) && !res.m_IsWarning && !res.m_IsInfo)
                    {
                        retValue = (int)res.Result;
                        break;
                    }
                    else if (res.IsReboot)
                    {
                        retValue = (int)res.Result;
                    }
                }
            }

            return retValue;
        }

        /// <summary>
        /// Starts from a fresh Success placeholder, so a tree with no relevant results returns that
        /// placeholder. Only a strictly higher classification value replaces the current choice, so
        /// ties keep the earlier result, and the scan stops at the first failed result that gets
        /// chosen.
        /// </summary>
        public static InstallerResult GetWorstResult(InstallerResult result)
        {
            InstallerResult c = new InstallerResult(InstallerAction.Unspecified, InstallerError.Success);
            List<InstallerResult> resultList = GetRelevantResults(result);
            // Holds the last reboot result seen; it replaces the choice when the chosen result's
            // classification value is zero.
            InstallerResult rebootResult = null; //special case this 

            foreach (InstallerResult r in resultList)
            {
                if (r.IsReboot)
                {
                    rebootResult = r;
                }
                if (ClassifyResult(r).IntValue > ClassifyResult(c).IntValue)
                {
                    c = r;
                    if (r.GetFailed())
                    {
                        break;
                    }
                }

            }

            if (((int)ClassifyResult(c).Value == 0) &&
                (rebootResult != null))
            {
                c = rebootResult;
            }
            return c;
        }

        /// <summary>
        /// Sets result and error-description, for detailed error description.
        /// </summary>
        /// <param name="result"></param>
        /// <param name="errorMessage"></param>
        public void SetInstallerResult(InstallerError result, string errorMessage)
        {
            base.SetResult(result);
            if (!string.IsNullOrEmpty(errorMessage))
            {
                //detailed error description
                m_Details.Add(new Prop.Property(s_ErrorMessageProperty, errorMessage, m_PropMgr));
            }
            else
            {
                // With no message, any earlier error message is cleared from the property list and
                // the first ErrorMessage detail is dropped.
                if (m_PropMgr.Contains(s_ErrorMessageProperty))
                {
                    m_PropMgr.Remove(s_ErrorMessageProperty);
                }
                foreach (Prop.Property p in m_Details)
                {
                    if (string.Compare(p.Name,s_ErrorMessageProperty, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        m_Details.Remove(p);
                        // Leaving the loop right after Remove is required, because continuing a
                        // foreach over a modified List throws InvalidOperationException; as a
                        // result only the first matching detail is removed.
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Logs this result, then its children recursively, so each child's START and END lines
        /// appear nested between its parent's. A new MessageSender is created on every call.
        /// </summary>
        public void PrintOutSummary()
        {
            MessageSender log = new MessageSender("InstallerResult");
            log.SetContext ( "PrintOutSummary()");
            
            log.RaiseLogMessage(LogMessageSeverity.Verbose,"START Result " + Action.ToString());
            log.RaiseLogMessage("Own result: " + base.Result.ToString());
            foreach (Prop.Property property in Details)
            {
                if (property != null)
                {
                    log.RaiseLogMessage(property.Name + " - " + property.Value );
                }
            }
            foreach (InstallerResult childResult in ChildResults)
            {
                childResult.PrintOutSummary();
            }
            log.RaiseLogMessage(LogMessageSeverity.Info,"END Result " + Action.ToString() );
        }

        /// <summary>
        /// Gets the error message property inside the parameter.
        /// </summary>
        /// <returns></returns>
        protected override string GetErrorMessage()
        {
            // retrieve the basic result message
            string ret = base.GetErrorMessage();

            // The base message takes precedence; details are searched only when it is null or
            // empty, and the first ErrorMessage detail found is returned.
            if (string.IsNullOrEmpty(ret)) // If not specified, look for additional message in properties.
            {
                foreach (Prop.Property currentProp in m_Details)
                {
                    if ((currentProp != null) &&
                        string.Compare(currentProp.Name, s_ErrorMessageProperty, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        ret = currentProp.Value;
                        break;
                    }
                }
            }

            // return result
            return ret;
        }

        /// <summary>
        /// Find a result for a given action.
        /// </summary>
        /// <param name="action"></param>
        /// <returns>A results or null if not found.</returns>
        public InstallerResult FindResult(InstallerAction action)
        {
            // Depth-first pre-order search: this node first, then each child subtree in list
            // order, returning the first match.
            InstallerResult ret = null;

            if (Action == action)
            {
                ret = this;
            }
            else
            {
                foreach (InstallerResult currentResult in ChildResults)
                {
                    ret = currentResult.FindResult(action);
                    if (ret != null)
                    {
                        break;
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Find a result by an action and a certain error code.
        /// </summary>
        /// <param name="action"></param>
        /// <param name="error"></param>
        /// <returns></returns>
        public InstallerResult FindResult(InstallerAction action, InstallerError error)
        {
            InstallerResult ret = null;

            // Action and code must match on the same node; a node whose action matches but whose
            // code differs is not returned, and its children are still searched.
            if ((Action == action) && (GetResult() == error))
            {
                ret = this;
            }
            else
            {
                foreach (InstallerResult currentResult in ChildResults)
                {
                    ret = currentResult.FindResult(action, error);
                    if (ret != null)
                    {
                        break;
                    }
                }
            }
            return ret;        
        }


        /// <summary>
        /// Judged over the whole subtree: true only when some node's error is downgraded to a
        /// warning and no node in the subtree remains a real error.
        /// </summary>
        public bool IsWarning
        {
            get 
            {
                AttributesManager<InstallerResultClass> am = ClassifyResult(this);
                return (!am.IsSet(InstallerResultClass.Errors) && am.IsSet(InstallerResultClass.Warnings));
            }
        }

        /// <summary>
        /// Judged over the whole subtree, not only this node's own code.
        /// </summary>
        public bool IsInfo
        {
            get 
            {
                AttributesManager<InstallerResultClass> am = ClassifyResult(this);
                return (am.IsSet(InstallerResultClass.Info));
            }
        }

        public bool IsReboot
        {
            get
            {
                AttributesManager<InstallerResultClass> am = ClassifyResult(this);
                return (am.IsSet(InstallerResultClass.Reboot));
            }
        }

        /// <summary>
        /// Upper-cases the enum name: anything not starting with SUCCESS or NOTCOMPLETE gets
        /// Errors, and any name containing REBOOT also gets Reboot. A name starting with SUCCESS
        /// that contains REBOOT thus yields Reboot without Errors, while one starting otherwise and
        /// containing REBOOT yields both. This overload only ever adds Errors and Reboot to the
        /// initial Success.
        /// </summary>
        public static AttributesManager<InstallerResultClass> ClassifyResult(InstallerError result)
        {
            AttributesManager<InstallerResultClass> am = new AttributesManager<InstallerResultClass>(InstallerResultClass.Success);

            string resultName = result.ToString().ToUpperInvariant();

            if (!resultName.StartsWith("SUCCESS", StringComparison.OrdinalIgnoreCase)  &&
                !resultName.StartsWith("NOTCOMPLETE", StringComparison.OrdinalIgnoreCase) )
            {
                am.Set(InstallerResultClass.Errors);
            }

            if (resultName.Contains("REBOOT"))
            {
                am.Set(InstallerResultClass.Reboot);
            }

            return am;
        }

        /// <summary>
        /// Merges the classifications of this node and its subtree. Children that have children of
        /// their own are classified recursively; leaf children and the node itself are classified
        /// by their own code, and the res != result check keeps the node from recursing into itself
        /// forever. Each Errors result becomes Warnings if that entry is flagged as warning, else
        /// Info if flagged as info, so a flag on a child with children downgrades errors anywhere
        /// beneath it. Warnings and Info from recursive calls pass upward.
        /// </summary>
        public static AttributesManager<InstallerResultClass> ClassifyResult(InstallerResult result)
        {
            AttributesManager<InstallerResultClass> am = new AttributesManager<InstallerResultClass>(InstallerResultClass.Success);

            List<InstallerResult> reslist = new List<InstallerResult>(result.ChildResults);
            reslist.Add(result);

            foreach (InstallerResult res in reslist)
            {
                AttributesManager<InstallerResultClass> retval;
                if ((res.ChildResults.Count > 0) && (res != result) )
                {
                    retval = ClassifyResult(res);
                }
                else
                {
                    retval = ClassifyResult(res.Result);
                }
                if (retval.IsSet(InstallerResultClass.Reboot))
                {
                    am.Set(InstallerResultClass.Reboot);
                }
                if (retval.IsSet(InstallerResultClass.Errors))
                {
                    if (res.m_IsWarning)
                    {
                        am.Set(InstallerResultClass.Warnings);
                    }
                    else if (res.m_IsInfo)
                    {
                        am.Set(InstallerResultClass.Info);
                    }
                    else  // It's not a warning or info: it has to be an error.
                    {
                        am.Set(InstallerResultClass.Errors);
                    }
                }
                if (retval.IsSet(InstallerResultClass.Warnings))
                {
                    am.Set(InstallerResultClass.Warnings);
                }
                if (retval.IsSet(InstallerResultClass.Info))
                {
                    am.Set(InstallerResultClass.Info);
                }
            }
            return am;
        }
        
        /// <summary>
        /// Failure is judged over the whole subtree, so a node with a success code but an erroring
        /// descendant counts as failed; GetWorstResult calls this to stop its scan.
        /// </summary>
        protected override bool GetFailed()
        {
            AttributesManager<InstallerResultClass> am = ClassifyResult(this);
            return (am.IsSet(InstallerResultClass.Errors));
        }

        #region PrerequisatesFailOnStarter
        public static bool IsOfActionPrerequisiteAnalyze(InstallerResult s)
        {
            return (s.Action == InstallerAction.PrerequisitesAnalyze);
        }
        #endregion //PrerequisatesFailOnStarter

        /// <summary>
        /// Also used for the debugger display: action, own code, merged subtree classification,
        /// then the error message.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}: {1}({2}) {3}", Action, Result, ClassifyResult(this),ErrorMessage);
        }

    }

}
