using System;
using System.Collections.Generic;
using System.Linq;
using Siemens.Automation.Setup.Core;

namespace Siemens.Automation.Setup.Lanlenor.Engine.Exec.CustomWorker
{
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Xml.Serialization;

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(CompatibilityStatementT))]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class ResultBaseT
    {

        private string displayMessageField;

        private string displayMessageTitleField;

        private ResultBaseTResult resultField;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string DisplayMessage
        {
            get
            {
                return this.displayMessageField;
            }
            set
            {
                this.displayMessageField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string DisplayMessageTitle
        {
            get
            {
                return this.displayMessageTitleField;
            }
            set
            {
                this.displayMessageTitleField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public ResultBaseTResult result
        {
            get
            {
                return this.resultField;
            }
            set
            {
                this.resultField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class CompatibilityStatementT : ResultBaseT
    {

        private CompatibilityStatementTIncompatibilityPair[] incompatibilityPairField;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("IncompatibilityPair", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public CompatibilityStatementTIncompatibilityPair[] IncompatibilityPair
        {
            get
            {
                return this.incompatibilityPairField;
            }
            set
            {
                this.incompatibilityPairField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class CompatibilityStatementTIncompatibilityPair : ResultBaseT
    {

        private string id1Field;

        private string id2Field;
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string id1
        {
            get
            {
                return this.id1Field;
            }
            set
            {
                this.id1Field = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string id2
        {
            get
            {
                return this.id2Field;
            }
            set
            {
                this.id2Field = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class CompatibilityCheckCompatibility
    {

        private CompatibilityStatementT issuesAddedRemovedProductsOnlyField;

        private CompatibilityStatementT issuesBeforeInstallationField;

        private CompatibilityStatementT issuesAfterInstallationField;


        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public CompatibilityStatementT IssuesAddedRemovedProductsOnly
        {
            get
            {
                return this.issuesAddedRemovedProductsOnlyField;
            }
            set
            {
                this.issuesAddedRemovedProductsOnlyField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public CompatibilityStatementT IssuesBeforeInstallation
        {
            get
            {
                return this.issuesBeforeInstallationField;
            }
            set
            {
                this.issuesBeforeInstallationField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public CompatibilityStatementT IssuesAfterInstallation
        {
            get
            {
                return this.issuesAfterInstallationField;
            }
            set
            {
                this.issuesAfterInstallationField = value;
            }
        }
    }

    // Result class for LANLENOR.Engine Software Compatibility check (SW Compatibility Check)
    // interface: CompatibilityCheck.Compatibility, etc.
    // in the project file (prod) the Class is called SIAGCWResult, in the actual code
    // CompatibilityResult has been choosen in order to provide a better understanding
   
    public class CompatibilityResult : MessageSender
    {
        /// <summary>
        /// Windows Title Text
        /// </summary>
        string m_TitleText = null;
        /// <summary>
        /// Warning Text
        /// </summary>
        string m_WarningText = null;
        /// <summary>
        /// Error Text
        /// </summary>
        string m_ErrorText = null;

        /// <summary>
        /// Gets a value indicating whether this instance is error.
        /// </summary>
        public bool IsError => (!(String.IsNullOrEmpty(m_ErrorText)));

        /// <summary>
        /// Gets a value indicating whether this instance is warning.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is warning; otherwise, <c>false</c>.
        /// </value>
        public bool IsWarning => (!(String.IsNullOrEmpty(m_WarningText)));

        /// <summary>
        /// Gets the error text.
        /// </summary>
        /// <value>
        /// The error text.
        /// </value>
        public string ErrorText => (m_ErrorText);

        /// <summary>
        /// Gets the warning text.
        /// </summary>
        /// <value>
        /// The warning text.
        /// </value>
        public string WarningText => (m_WarningText);

        /// <summary>
        /// Gets the title.
        /// </summary>
        public string Title => (m_TitleText);

        public CompatibilityResult()
        {
            // INTENDED
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CompatibilityResult" /> class.
        /// </summary>
        /// <param name="title">The title.</param>
        /// <param name="warning">The warning.</param>
        /// <param name="error">The error.</param>
        public CompatibilityResult(string warning, string error, string title)
        {
            m_WarningText = warning;
            m_ErrorText = error;
            m_TitleText = title;
        }

        /// <summary>
        /// Initializes the specified responses.
        /// </summary>
        /// <param name="responses">The responses.</param>
        public void Initialize(List<CompatibilityCheck> responses)
        {
            this.SetContext("Initialize()");
            m_WarningText = null;
            m_ErrorText = null;
            m_TitleText = null;
            if(responses != null && responses.Count > 0)
            {
                RaiseLogMessage("Initializing CompatiblityResult from response items: " + responses.Count);
                foreach (CompatibilityCheck response in responses)
                {
                    if (response != null && response.Compatibility != null )
                    {
                        // SWCCon "spelling error"
                        RaiseLogMessage("Issues AddedRemoved Products...");
                        this.AnalyzeCompatibilityStatement(response.Compatibility.IssuesAddedRemovedProductsOnly);
                    }
                    else
                    {
                        RaiseLogMessage("Item will be ignored due to empty compatibility response");
                    }
                }
            }
            else
            {
                RaiseLogMessage("Responses list is empty. Nothing to initialize");
            }
            this.RestoreContext();
        }

        /// <summary>
        /// Analyzes the compatibility statement.
        /// </summary>
        /// <param name="statement">The statement.</param>
        private void AnalyzeCompatibilityStatement(CompatibilityStatementT statement)
        {
            this.SetContext("AnalyzeCompatibilityStatement()");

            if (statement != null)
            {
                RaiseLogMessage("Statement result: " + statement.result.ToString());
                string[] loc_Strings = StatementToString(statement);
                RaiseLogMessage(string.Format("Result windowstitle: {0}; caption: {1}; Text: {2}", loc_Strings[0], loc_Strings[1], loc_Strings[2]));
                if (!String.IsNullOrEmpty(loc_Strings[0]))
                {
                    m_TitleText = loc_Strings[0];
                }
                switch (statement.result)
                {
                    case ResultBaseTResult.NoWarning:
                        break;
                    case ResultBaseTResult.UnknownProduct:
                        m_WarningText = AddText(m_WarningText, loc_Strings[1], Environment.NewLine);
                        m_WarningText = AddText(m_WarningText, loc_Strings[2], Environment.NewLine);
                        break;
                    case ResultBaseTResult.NoStartup:
                        m_WarningText = AddText(m_WarningText, loc_Strings[1], Environment.NewLine);
                        m_WarningText = AddText(m_WarningText, loc_Strings[2], Environment.NewLine);
                        break;
                    case ResultBaseTResult.PreventInstallation:
                        m_ErrorText = AddText(m_ErrorText, loc_Strings[1], Environment.NewLine);
                        m_ErrorText = AddText(m_ErrorText, loc_Strings[2], Environment.NewLine);
                        break;
                }
            }
            else
            {
                RaiseLogMessage("No issues - statement is NULL");
            }
            this.RestoreContext();
        }

        /// <summary>
        /// Adds the text.
        /// </summary>
        /// <param name="orignal">The orignal.</param>
        /// <param name="additional">The additional.</param>
        /// <param name="separator">The separator.</param>
        /// <returns></returns>
        private string AddText(string orignal, string additional, string separator)
        {
            string result = orignal;
            if (!String.IsNullOrEmpty(additional))
            {
                if (String.IsNullOrEmpty(result))
                {
                    result = string.Empty;
                }
                else
                {
                    result += separator;
                }
                result += additional;
            }
            return (result);
        }

        private string[] StatementToString(CompatibilityStatementT statement)
        {
            string[] result = new string[3];
            if (!String.IsNullOrEmpty(statement.DisplayMessageTitle))
            {
                result[0] = statement.DisplayMessageTitle;
            }
            
            if(!String.IsNullOrEmpty(statement.DisplayMessage))
            {
                result[1] = statement.DisplayMessage;
                result[2] = string.Empty;
                if (statement.IncompatibilityPair != null)
                {
                    foreach (CompatibilityStatementTIncompatibilityPair pair in statement.IncompatibilityPair)
                    {
                        result[2] += String.Format("{0}{3}\t{1}{3}\t{2}{3}{3}", pair.DisplayMessage, pair.id1, pair.id2, Environment.NewLine);
                    }
                    result[2] = result[2].TrimEnd(new char[] { '\n', '\r' });
                }
            }
            return (result);
        }
    }
}
