using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using HSR = Siemens.Automation.Setup.Lanlenor.Engine.Exec.Result;
using HSE = Siemens.Automation.Setup.Lanlenor.Engine.Exec;
using System.Resources;
using Siemens.Automation.Setup.Core;
using Siemens.Automation.Setup.Lanlenor.Engine;

namespace Siemens.Automation.Setup.Lanlenor.Engine.Exec.Result
{
    #region --- InstallResultClass ---
    ///<summary>Represents a single result (e.g a single ComponentData or an option parameter used for the Component install)</summary>
    [DebuggerDisplay("InstallResult = {SPFCode}({Title})")]
    public class InstallResultClass : MessageSender, IInstallResult
    {
        #region --- fields ---

        ///<summary>The component identifier (if available)</summary>
        private string m_SpfCode;

        ///<summary>Title: This string contains the component title</summary>
        private string m_Title;

        ///<summary>Details of the result (Commandline, Exception or some other error message)</summary>
        private string m_Details;

        ///<summary>license key found during installation run</summary>
        private string m_LicenseKey;

        ///<summary>Own result code</summary>
        private ResultCodeType m_ResultCode;

        ///<summary>Own reboot request</summary>
        private RebootFlag m_RebootRequest;

        ///<summary>Type of action installation, uninstallation, info, etc</summary>
        private ResultActionType m_ActionType;

        ///<summary>Child Results - if parent component is a container!</summary>
        private List<IInstallResult> m_ChildResults = new List<IInstallResult>();

        ///<summary>Relevant log files</summary>
        private List<string> m_RelevantLogs = new List<string>();

        ///<summary>Relevant message resource ids collected during install process</summary>
        private List<int> m_MessageResourceIds = new List<int>();

        #endregion

        #region --- props ---

        /// <summary>What kind of action caused the result, Install? Uninstall? or some other action?</summary>
        public ResultActionType ActionType
        {
            get { return m_ActionType; }
            set { m_ActionType = value; }
        }

        /// <summary>get the title of the component (readable name)</summary>
        public string Title
        {
            get { return m_Title; }
            set { m_Title = value; }
        }

        /// <summary>messages which need to be added to the result by LANLENOR</summary>
        public List<int> MessageResourceIds
        {
            get { return m_MessageResourceIds; }
        }

        /// <summary>the log files relevant for this result</summary>
        public List<string> RelevantLogs
        {
            get { return m_RelevantLogs; }
        }

        /// <summary>the SPF-Code of the component, nn the form of Mxxxxxx-xxx, xxxx-xxx, Mxxxxxx... (e.g. M0014485-100, 1SAU200-100, M1002552)</summary>
        public virtual string SPFCode
        {
            get { return m_SpfCode; }
        }

        /// <summary>one or more lines which clarifies why this result has the result-type it has (e.g. Info, Error, Warning, Abort)</summary>
        public virtual string Details
        {
            get { return m_Details; }
            set { m_Details = value; }
        }

        /// <summary>calculates the recursive result</summary>
        /// <returns>The recursive result of this item including all childs</returns>
        private ResultCodeType GetResultCodeRecursive()
        {
            ResultCodeType curType = this.m_ResultCode;

            // Only direct children are read, but each child's ResultCode is itself recursive, so
            // the whole subtree counts. The highest ResultCodeType value wins, so severity depends
            // on the declared order of the enum.
            foreach (IInstallResult res in this.ChildResults)
            {
                ResultCodeType type = res.ResultCode;
                if (type > curType)
                {
                    curType = type;
                }
            }

            return curType;
        }

        /// <summary>Get the result code if this item only</summary>
        public virtual ResultCodeType ResultCodeCurrent
        {
            get { return this.m_ResultCode; }
        }

        /// <summary>Get the result code (if childs is present)</summary>
        public virtual ResultCodeType ResultCode 
        {
            get { return this.GetResultCodeRecursive(); }
            // The setter changes only this item's own code. Reading the property back can return a
            // higher code from a child.
            set { this.m_ResultCode = value; }
        }

        /// <summary>calculates the current recursive Reboot request</summary>
        /// <returns>The reboot request of this item including all typed by or-ing the flags together</returns>
        private RebootFlag GetRebootRequestRecursive()
        {
            RebootFlag curType = this.m_RebootRequest;

            // This is recursive through each child's RebootRequest, so a flag set anywhere in the
            // subtree is also set here. An item with no children returns its own request
            // unchanged.
            foreach (IInstallResult res in this.ChildResults)
            {
                RebootFlag type = res.RebootRequest;
                curType = curType |= type;  // Or'ing the flags together

            }

            return curType;
        }

        /// <summary>Get the current reboot request if this item only</summary>
        public virtual RebootFlag RebootRequestCurrent
        {
            get { return this.m_RebootRequest; }
        }

        /// <summary>Get the reboot request (if childs are present)</summary>
        public virtual RebootFlag RebootRequest
        {
            get { return this.GetRebootRequestRecursive(); }
            // As with ResultCode, the setter stores only this item's request, while the getter ORs
            // in the requests of all children.
            set { this.m_RebootRequest = value; }
        }

        /// <summary>Check if a result indicates a success (ERROR | CANCEL | ABORT are fail results, all other are success)</summary>
        /// <param name="resultCode">the result code from AppboardOL.ResultCode or InstallResultClass.ResultCode</param>
        public static bool IsResultSuccessfull(ResultCodeType resultCode)
        {
            // Every other code, such as Warning, counts as success.
            if (resultCode == ResultCodeType.Error || resultCode == ResultCodeType.Cancel || resultCode == ResultCodeType.Abort)
                return false;

            return true;
        }
        /// <summary>complete result is successfull</summary>
        public virtual bool SetupSucceeded
        {
            get 
            {
                // This uses the recursive ResultCode, so one failed child makes the whole result
                // fail.
                return IsResultSuccessfull(this.ResultCode);
            }
        }

        /// <summary>Display debug information instead of the value none</summary>
        /// <returns>The debug information</returns>
        public override string ToString()
        {
            // Placeholder {3} is the runtime type name, so derived classes show their own name.
            return string.Format("Result of '{3}', Setup Succeeded: {0}; Reboot Required: {1}; Child Results Count: {2}; Details: {4}", 
                this.SetupSucceeded, this.RebootRequest.ToString(), this.m_ChildResults.Count, this.GetType().Name, this.m_Details);
        }

        /// <summary>Child results of this component (errors of the msi engine)</summary>
        public virtual List<IInstallResult> ChildResults
        {
            get { return this.m_ChildResults; }
        }
        #endregion

        /// <summary>new 2012-08-24 return license key for which it was found in the target media</summary>
        protected string p_LicenseKey
        {
            get { return m_LicenseKey; }
            set { m_LicenseKey = value; }
        }

        /// <summary>new 2012-08-24 return license key for which it was found in the target media</summary>
        public virtual string LicenseKey
        {
            get { return m_LicenseKey; }
        }

        #region --- public methods ---

        /// <summary>Get the results for an specific spfcode</summary>
        /// <param name="spfCode">the component identifier (SPF-Code) in the form of M0014485-100, 1SAU200-300 M1002629</param>
        /// <returns>if exactly this spfCode was found</returns>
        public virtual IInstallResult FindItem(string spfCode)
        {
            IInstallResult res = null;
            // string.Compare is culture-sensitive and treats two nulls as equal, so a null spfCode
            // matches an item whose SPFCode is null.
            if (string.Compare(spfCode, this.SPFCode) == 0)
            {
                res = this;
            }
            else
            {
                // This is a depth-first search in child order. The first match is returned and the
                // remaining children are not visited; the result is null when nothing matches.
                foreach (IInstallResult item in this.m_ChildResults)
                {
                    res = item.FindItem(spfCode);
                    if (res != null)
                        break;
                }
            }

            return res;
        }

        /// <summary>Set the reboot request</summary>
        /// <param name="request">request</param>
        public virtual void SetRebootRequest(int request)
        {
            // The int is cast to the flags enum without any check, so any bit pattern is stored as
            // it is.
            RebootRequest = (RebootFlag)request;
        }

        /// <summary>Are the items of this class filtered ? -> then don't add them to any collection of result items</summary>
        /// <param name="filter">the filter value user may specified</param>
        /// <returns>if true, my items where filtered, e.g. if teh user requested succeded items, and the current state is not succeeded</returns>
        private bool AreMineItemsFiltered(ResultFilter filter)
        {
            // This starts as filtered. A filter that is not All and has neither Failed nor
            // Succeeded set hides this item's own entries.
            bool filtered = true;
            AttributesManager<ResultFilter> manager = new AttributesManager<ResultFilter>(filter);

            if (filter == ResultFilter.All)
                filtered = false;
            else
            {
                // The check uses ResultCodeCurrent, so a container is judged only by its own code;
                // its children are judged in their own calls. If both Failed and Succeeded are
                // set, every item passes.
                if (manager.IsSet(ResultFilter.Failed) && !IsResultSuccessfull(this.ResultCodeCurrent))
                    filtered = false;

                if (manager.IsSet(ResultFilter.Succeeded) && IsResultSuccessfull(this.ResultCodeCurrent))
                    filtered = false;
            }

            return filtered;
        }

        /// <summary>Get the relevant log files from all selected results (all results which can be filtered to summarize the output)</summary>
        /// <param name="filter">the filter to filter some results out</param>
        /// <returns>a list of named logfiles (full path)</returns>
        public virtual List<string> GetRelevantLogs(ResultFilter filter)
        {
            List<string> result = new List<string>();

            // Children are visited even when this item is filtered out, so a hidden parent still
            // passes on its children's logs.
            if (!AreMineItemsFiltered(filter))
            {
                result.AddRange(m_RelevantLogs);                
            }

            foreach (IInstallResult item in m_ChildResults)
            {
                List<string> childlogfiles = item.GetRelevantLogs(filter);

                foreach (string childFile in childlogfiles)
                {
                    // This item's own logs are added as they are. Only child entries are checked
                    // against what is already collected, which keeps the first occurrence in
                    // depth-first order.
                    if (!result.Contains(childFile))
                    {
                        result.Add(childFile);
                    }
                }
            }

            return result;
        }

        /// <summary>Get the MessageResourceIds from all results </summary>
        /// <returns>a list of message resource ids of this item and all childs</returns>
        public virtual List<int> GetMessageResourceIds()
        {
            List<int> result = this.m_MessageResourceIds;

            foreach (IInstallResult item in this.m_ChildResults)
            {
                List<int> childresult = item.GetMessageResourceIds();

                foreach (int child in childresult)
                {
                    if (!result.Contains(child))
                    {
                        result.Add(child);
                    }
                }
            }

            return result;
        }
        /// <summary>Get the SPF-Codes from all items of this tree</summary>
        /// <param name="filter">Filter condition: All, Failed, Succeeded</param>
        /// <returns>a list of SPFCodes</returns>
        public virtual List<string> GetSpfCodes(ResultFilter filter)
        {
            List<string> result = new List<string>();
            if (!AreMineItemsFiltered(filter))
            {
                // This item's SPF code is added even when it is null or empty. Duplicates are
                // skipped only among child codes.
                result.Add(this.m_SpfCode);
            }

            foreach (IInstallResult item in m_ChildResults)
            {
                List<string> childresult = item.GetSpfCodes(filter);

                foreach (string childitem in childresult)
                {
                    if (!result.Contains(childitem))
                    {
                        result.Add(childitem);
                    }
                }
            }

            return result;
        }
        #endregion

        #region --- constructors ---
        /// <summary>Build an result enitity and immediately add additional values.</summary>
        /// <param name="spfCode">Spf Code</param>
        /// <param name="result">result</param>
        /// <param name="action">the action that led to this result</param>
        /// <param name="details">Any additional info</param>
        /// <param name="title">if avaliable the name/title of the component</param>
        public InstallResultClass(string spfCode, ResultCodeType result, ResultActionType action, string details, string title)
        {
            this.m_SpfCode = spfCode;
            // A null or empty title falls back to the SPF code, so Title is only null or empty
            // when spfCode is too.
            this.Title = title;
            if (string.IsNullOrEmpty(this.Title))
                this.Title = spfCode;

            this.ResultCode = result;
            this.Details = details;
            this.ActionType = action;
        }

        /// <summary>Constructor with details</summary>
        /// <param name="spfCode">the component spf code</param>
        /// <param name="result">the result of the component</param>
        /// <param name="details">details</param>
        public InstallResultClass(string spfCode, ResultCodeType result, ResultActionType action, string details)
            : this(spfCode, result, action, details, null)
        {

        }

        /// <summary>Constructor without details</summary>
        /// <param name="spfCode">the component spf code</param>
        /// <param name="result">the result of the component</param>
        public InstallResultClass(string spfCode, ResultCodeType result, ResultActionType action)
            : this(spfCode, result, action, null, null)
        {
        }

        /// <summary>Constructor without details</summary>
        /// <param name="spfCode">the component spf code</param>
        /// <param name="result">the result of the component</param>
        public InstallResultClass(string spfCode, ResultCodeType result)
            : this(spfCode, result, ResultActionType.Other, null, null)
        {
        }

        /// <summary>Constructor without details and with success</summary>
        /// <param name="spfCode">the component spf code</param>
        public InstallResultClass(string spfCode)
            : this(spfCode, ResultCodeType.Success, ResultActionType.Other, null, null)
        {
        }
        #endregion
    }
    #endregion
}
