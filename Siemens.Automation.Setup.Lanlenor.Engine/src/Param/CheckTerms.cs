/*
 * Evaluates a list of installation precondition terms and collects the message keys of the terms
 * that fail into error, warning and information texts. A term can test a registry value, a file
 * version, a running process or physical RAM, or it can be an unconditional message. Each term
 * string is split into brace-delimited parts, and an optional leading condition= part is evaluated
 * against the bundle properties. The remaining parts are dispatched by their first element to a
 * type-specific checker, which shares state through the m_Actual* fields: it records the observed
 * value and severity, and AddMessage picks the message key from the parts and files it by
 * severity. Check must run before ResolveMessage, which turns the collected keys into text and
 * fills in each term's recorded value.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;

using Siemens.Automation.Setup.Core;
using Siemens.Automation.Setup.Core.Tools;
using Siemens.Automation.Setup.Lanlenor.Engine.Prop;
using Siemens.Automation.Setup.Lanlenor.Engine.Prop.Condition;

namespace Siemens.Automation.Setup.Lanlenor.Engine.Param
{
    /// <summary>
    /// Check does not reset the three message texts or the list of used keys, so reusing one
    /// instance across several Check calls keeps earlier results; only the warning and information
    /// texts have setters.
    /// </summary>
    public class CheckTerms : MessageSender
    {
        /// <summary>
        /// Parts of the term being checked, after any condition part was removed. Index 0 is the
        /// type; the message key is last, before a WARN/RETRY suffix, and for registry terms before
        /// the MustExist flag.
        /// </summary>
        private string[] m_ActualTermElements;
        /// <summary>
        /// Unsplit term text as given, used only in log output.
        /// </summary>
        private string m_ActualTerm;
        /// <summary>
        /// Value observed by the current checker: a registry value, file version, matching process
        /// name or RAM in MB. AddMessage stores it as the term's _TermValue property; it stays
        /// empty when nothing was found.
        /// </summary>
        private string m_ActualValue;
        /// <summary>
        /// Set in CheckActualTerm; AddMessage uses it to choose whether a failed term's key goes to
        /// the error, warning or information text.
        /// </summary>
        private LogMessageSeverity m_ActualSeverity;
        /// <summary>
        /// Keeps the running-process list from being refreshed more than once per Check call,
        /// however many PROCESS terms there are.
        /// </summary>
        bool m_ProcessListRefreshed;
        /// <summary>
        /// Upper-cased message keys already reported, in reporting order; it stops a key from being
        /// added twice and is the list ResolveMessage walks.
        /// </summary>
        private List<string> m_AlreadyUsedTerms = new List<string>();

        /// <summary>
        /// Holds "[KEY]" placeholders of failed error-severity terms. A term condition with a
        /// syntax error replaces the whole text with the parser's error message.
        /// </summary>
        private string m_ErrorMessage;
        public string ErrorMessage
        {
            get { return m_ErrorMessage; }
        }

        private string m_WarningMessage;
        public string WarningMessage
        {
            get { return m_WarningMessage; }
            set { m_WarningMessage = value; }
        }

        private string m_InformationMessage;
        public string InformationMessage
        {
            get { return m_InformationMessage; }
            set { m_InformationMessage = value; }
        }

        /// <summary>
        /// Properties named KEY_TermValue that hold each reported term's observed value; a new list
        /// is created at the start of every Check.
        /// </summary>
        PropertyList m_TermValues;
        public PropertyList TermValues
        {
            get { return m_TermValues; }
        }

        /// <summary>
        /// Each used key is resolved through propMgr as "[KEY]". The literal {TermValue} inside
        /// that text becomes "[KEY_TermValue]", which is then resolved from m_TermValues. Example:
        /// a key whose text is "Found {TermValue}" becomes "Found [KEY_TermValue]" and then "Found
        /// 2048". The messages are joined by CombineMessages, and the result is empty when no key
        /// was used.
        /// </summary>
        public string ResolveMessage(PropertyList propMgr)
        {
            string strMessage = string.Empty;
            if (m_AlreadyUsedTerms != null)
            {
                foreach (string strUsedTerm in m_AlreadyUsedTerms)
                {
                    string msg = propMgr.ResolvePlaceholders("[" + strUsedTerm + "]");
                    msg = msg.Replace("{TermValue}", "[" + strUsedTerm + "_TermValue]");
                    msg = m_TermValues.ResolvePlaceholders(msg);

                    if (string.IsNullOrEmpty(strMessage))
                    {
                        strMessage = msg;
                    }
                    else
                    {
                        CombineMessages(ref strMessage, msg);
                    }
                }
            }
            return strMessage;
        }

        /// <summary>
        /// Returns true only when every term passed or was skipped and ErrorMessage is empty; a
        /// null or empty list returns true before anything is logged. Any failing term makes it
        /// return false, including Warning and Important ones, because CheckActualTerm reports
        /// failure regardless of severity.
        /// </summary>
        public bool Check(List<string> ListTerms)
        {
            // Per-call reset, so that the first PROCESS term refreshes the process list and term
            // values from earlier calls are dropped.
            m_ProcessListRefreshed = false;
            m_TermValues = new PropertyList();

            if (ListTerms != null)
            {
                if (0 == ListTerms.Count)
                {
                    return true;
                }
            }
            else
            {
                return true;
            }

            bool AllTermValueesOk = true;
            bool RetryNeeded = true;
            bool TermValueOk = false;

            SetContext("CheckTerms()");
            RaiseLogMessage(LogMessageSeverity.DebugBegin, "START Checking execution conditions");
            
            //force R/O
            bool oldROA = RegistryEx.ReadOnlyAccess;
            // Registry access is forced read-only while the terms are checked; the saved setting
            // is put back after the loop.
            RegistryEx.ReadOnlyAccess = true;

            //enumerate thru Term Check
            foreach (var termItem in ListTerms)
            {
                var check = termItem;
                RaiseLogMessage(string.Format("TERM: '{0}'", check));

                //Currents Term -> TermErrorMsg or TermInfoMsg
                m_ActualTerm = check;

                // Strips the outer braces, then splits on "};{" or "}{". Example:
                // "{RAM};{4096};{MSG_RAM}" gives RAM, 4096 and MSG_RAM.
                check = check.TrimStart('{');
                check = check.TrimEnd('}');

                bool execTerm = true;
                var splitParts = new List<string>(check.Split(new string[] { "};{", "}{" }, StringSplitOptions.None));

                // evaluate term condition -> if exists or not fulfilled then skip
                if (!string.IsNullOrEmpty(splitParts[0]) && splitParts[0].StartsWith("condition=", StringComparison.OrdinalIgnoreCase))
                {
                    // A leading condition= part gates the term. A syntax error fails it and sets
                    // ErrorMessage, and a false condition counts it as passed without checking. A
                    // true condition removes the part so that index 0 is the term type again.
                    execTerm = false;
                    string termCondition = splitParts[0].Substring("condition=".Length);

                    RaiseLogMessage(string.Format("Condition='{0}'", termCondition));

                    var errMsg = ConditionEvaluator.GetSyntaxError(termCondition);
                    if (string.IsNullOrEmpty(errMsg))
                    {
                        execTerm = ConditionEvaluator.Evaluate(termCondition, Installer.BundleProperties);
                        if (execTerm)
                        {
                            splitParts.RemoveAt(0);
                            RaiseLogMessage("Condition is fulfilled. Checking term...");
                        }
                        else
                        {
                            TermValueOk = true; // not relevant, will be skipped (e.g. if info is in another language)
                            RaiseLogMessage("TERM will be ignored. TERM's condition is not fulfilled.");
                        }
                    }
                    else
                    {
                        m_ErrorMessage = errMsg;
                        TermValueOk = false; // a wrong syntax of ONE term leads to overall failure
                        execTerm = false;
                        RaiseLogMessage(LogMessageSeverity.Error, "Error parsing term condition: " + errMsg);
                    }
                }

                // When an interrupted installation is resumed after a reboot, only PROCESS terms
                // are really checked; every other type counts as passed.
                if (execTerm)
                {
                    // term parts
                    m_ActualTermElements = splitParts.ToArray();

                    //skip check in afterrebootmode while proceeding interrupted installations
                    if (Installer.CommandLine.AfterReboot
                        && Installer.InterruptedInstallation.InterruptedInstallationDetected
                        && string.Compare(splitParts[0], "PROCESS", StringComparison.OrdinalIgnoreCase) != 0)
                    {
                        // type different to PROCESS
                        TermValueOk = true;
                        RaiseLogMessage(string.Format("Checking of type='{0}' skipped in afterreboot while proceeding InterruptedInstallation", splitParts[0]));
                    }
                    else
                    {
                        TermValueOk = CheckActualTerm();
                    }
                }

                // Latches false: once a term fails, later passing terms cannot restore it.
                // TermValueOk is assigned on every path above, so it always reflects the current
                // term.
                if (AllTermValueesOk)
                {
                    AllTermValueesOk = TermValueOk;
                }

                RaiseLogMessage(" ");
            }

            // A non-empty ErrorMessage fails the call even when every term passed in this loop,
            // for instance text left from an earlier Check on the same instance.
            if (!string.IsNullOrEmpty(ErrorMessage) || false == AllTermValueesOk)
            {
                RetryNeeded = false;
            }

            RegistryEx.ReadOnlyAccess = oldROA;

            RaiseLogMessage(LogMessageSeverity.DebugEnd, "END Checking execution conditions");

            RestoreContext();

            return RetryNeeded;
        }

        /// <summary>
        /// Appends secondMessage to firstMessage with one blank line between, adding a line break
        /// first if firstMessage lacks one. Example: "A" and "B" give "A", newline, newline, "B".
        /// An empty second message leaves the first unchanged, and an empty first takes the second.
        /// The result is written through ref and also returned.
        /// </summary>
        private string CombineMessages(ref string firstMessage, string secondMessage)
        {
            if (!string.IsNullOrEmpty(secondMessage))
            {
                if (!string.IsNullOrEmpty(firstMessage))
                {
                    if (!firstMessage.EndsWith(Environment.NewLine))
                    {
                        firstMessage += Environment.NewLine;
                    }
                    firstMessage += Environment.NewLine + secondMessage;
                }
                else
                {
                    firstMessage = secondMessage;
                }
            }

            return firstMessage;
        }

        /// <summary>
        /// Adds the message with the help of the message
        /// </summary>
        /// <param name="blnNoMsg">if set to <c>true</c> [BLN no MSG].</param>
        private void AddMessage(bool blnNoMsg)
        {
            // Offset 1 is for registry terms, whose message key is followed by the MustExist flag.
            AddMessage(blnNoMsg, 1);
        }

        /// <summary>
        /// Adds the message with the help of the message
        /// </summary>
        /// <param name="blnNoMsg">if set to <c>true</c> [BLN no MSG].</param>
        /// <param name="ReducePosition">Reduces the position, if subprogram is added (for example: RETRY)</param>
        private void AddMessage(bool blnNoMsg, int ReducePosition)
        {
            SetContext("AddMessage()");

            // Counts back from the last part: offset 0 selects the last part, and a trailing WARN
            // or RETRY part moves one further back. Example: a registry term with 7 parts and
            // offset 1 gives index 5; with WARN appended there are 8 parts, offset 2 and again
            // index 5. A true blnNoMsg skips all of this.
            if (false == blnNoMsg)
            {
                //Check that message isn't already used
                string condition = m_ActualTermElements[m_ActualTermElements.Length - 1];
                if (condition.StartsWith("WARN", StringComparison.OrdinalIgnoreCase) || condition.StartsWith("RETRY", StringComparison.OrdinalIgnoreCase))
                {
                    ReducePosition++;
                }

                string message = m_ActualTermElements[m_ActualTermElements.GetUpperBound(0) - ReducePosition];

                // Keys compare upper-cased, so a later failing term with the same key in any case
                // adds no text and no second _TermValue; the first term's value stays.
                if (false == m_AlreadyUsedTerms.Contains(message.ToUpperInvariant()))
                {
                    m_AlreadyUsedTerms.Add(message.ToUpperInvariant());

                    // Creates the KEY_TermValue property with m_TermValues as its list, which
                    // ResolveMessage later uses to fill {TermValue}.
                    new Property(message + "_TermValue", m_ActualValue, m_TermValues);

                    // Only the unresolved "[KEY]" placeholder is appended. Important goes to the
                    // information text, Warning to the warning text, and any other severity to the
                    // error text.
                    if (LogMessageSeverity.Important == m_ActualSeverity)
                    {
                        CombineMessages(ref m_InformationMessage, "[" + message + "]");
                        RaiseLogMessage(LogMessageSeverity.Debug, "Adding message to the Terms-IMPORTANT Dialog: " + message);
                    }
                    else if (LogMessageSeverity.Warning == m_ActualSeverity)
                    {
                        CombineMessages(ref m_WarningMessage, "[" + message + "]");
                        RaiseLogMessage(LogMessageSeverity.Debug, "Adding message to the Terms-WARNING Dialog: " + message);
                    }
                    else
                    {
                        CombineMessages(ref m_ErrorMessage, "[" + message + "]");
                        RaiseLogMessage(LogMessageSeverity.Debug, "Adding message to the Terms-FAILURE Dialog: " + message);
                    }
                }
            }
            RestoreContext();
        }

        private bool CheckActualTerm()
        {
            return CheckActualTerm(false);
        }

        /// <summary>
        /// Severity is decided in order: Error by default, then Warning if the last part starts
        /// with WARN. A process term then becomes Error when unattended and its second part starts
        /// with Forbidden, and Important otherwise, overriding WARN. A last part starting with
        /// RETRY sets Important. An unknown type is logged but returns true.
        /// </summary>
        private bool CheckActualTerm(bool blnNoMsg)
        {
            bool blnTermOk = true;
            m_ActualValue = string.Empty;

            m_ActualSeverity = LogMessageSeverity.Error;

            int cnt = m_ActualTermElements.Length;
            int last = cnt - 1;

            // deviating warn severity
            if (m_ActualTermElements[last].StartsWith("WARN", StringComparison.OrdinalIgnoreCase))
            {
                m_ActualSeverity = LogMessageSeverity.Warning;
            }

            if (m_ActualTermElements[0].StartsWith("Process", StringComparison.OrdinalIgnoreCase) && cnt > 1)
            {
                if (Installer.CommandLine.UnattendedMode && m_ActualTermElements[1].StartsWith("Forbidden", StringComparison.OrdinalIgnoreCase))
                {
                    m_ActualSeverity = LogMessageSeverity.Error;
                }
                else
                {
                    m_ActualSeverity = LogMessageSeverity.Important;
                }
            }

            if (m_ActualTermElements[last].StartsWith("RETRY", StringComparison.OrdinalIgnoreCase))
            {
                m_ActualSeverity = LogMessageSeverity.Important;
            }

            SetContext("CheckActualTerm()");

            // Type keys compare upper-cased. Registry terms pass offset 1 to AddMessage; RAM,
            // PROCESS, FILE and MESSAGE pass 0 because their key is the last part.
            switch (m_ActualTermElements[0].ToUpperInvariant())
            {
                case "REGISTRY":
                case "REGISTRY64":
                    {
                        if (!CheckRegistryTerm())
                        {
                            AddMessage(blnNoMsg);
                            blnTermOk = false;
                        }
                        break;
                    }
                case "RAM":
                    {
                        if (!CheckRAMTerm())
                        {
                            AddMessage(blnNoMsg, 0);
                            blnTermOk = false;
                        }
                        break;
                    }
                case "PROCESS":
                    {
                        // Only the first PROCESS term in a Check call refreshes
                        // Installer.RunningProcesses and logs its entries; later ones reuse that
                        // snapshot.
                        if (false == m_ProcessListRefreshed)
                        {
                            RaiseLogMessage(LogMessageSeverity.DebugBegin, "Refreshing list of running processes. Running are: ");

                            Installer.RunningProcesses.Refresh();

                            RaiseLogMessage(string.Empty);
                            foreach (RunningProcess p in Installer.RunningProcesses)
                            {
                                RaiseLogMessage(p.ToString());
                            }

                            RaiseLogMessage(LogMessageSeverity.DebugEnd, "END of running processes");
                            m_ProcessListRefreshed = true;
                        }
                        if (!CheckProcessTerm())
                        {
                            AddMessage(blnNoMsg, 0);
                            blnTermOk = false;
                        }

                        break;
                    }
                case "FILE":
                    {
                        if (!CheckFileTerm())
                        {
                            AddMessage(blnNoMsg, 0);
                            blnTermOk = false;
                        }

                        break;
                    }
                // Always fails and reports its key, so together with a condition= part it shows a
                // message exactly when the condition holds.
                case "MESSAGE":
                    {
                        AddMessage(blnNoMsg, 0);
                        blnTermOk = false;
                        break;
                    }
                default:
                    {
                        RaiseLogMessage(LogMessageSeverity.Error, "Wrong termkey format:" + m_ActualTerm);

                        break;
                    }
            }

            RestoreContext();

            return blnTermOk;
        }

        #region Registry
        /// <summary>
        /// Part positions of a registry term, e.g.
        /// {REGISTRY};{path};{REGSZ};{&gt;=};{1.0};{KEY};{1}. The seven names also serve as the
        /// minimum part count.
        /// </summary>
        private enum TermRegistryStructur
        {
            Type = 0,
            RegPath = 1,
            RegType = 2,
            OperatorType = 3,
            CompareValue = 4,
            TermMessage = 5,
            MustExist = 6
        }

        /// <summary>
        /// Returns false for too few parts or for a value type other than REGSZ or REGDWORD. EXIST
        /// and NOTEXIST, matched case-sensitively here, test only existence. For other operators an
        /// empty or missing value passes unless MustExist is "1". Otherwise the compare value is
        /// split on " OR ", and the term passes if any alternative matches via CheckOperator.
        /// Example: "1.0 OR 2.0" with "=" and value "2.0" passes on the second alternative.
        /// </summary>
        private bool CheckRegistryTerm()
        {
            bool isOk = false;

            string[] valuesToCompare = null;
            string strCompareValue = null;
            int i = 0;
            bool valueExists = false;

            SetContext("CheckRegistryTerm()");

            // A type ending in 64 switches RegistryEx to 64-bit mode; both return paths set it
            // back to false rather than to its earlier value.
            if (m_ActualTermElements[0].EndsWith("64"))
            {
                RegistryEx.Is64Mode = true;
            }

            string[] RegistryStructur = Enum.GetNames(typeof(TermRegistryStructur));
            if (RegistryStructur.Length > m_ActualTermElements.Length)
            {
                RaiseLogMessage(LogMessageSeverity.Error, "Registry Term is not well defined (wrong number of parameters): " + m_ActualTerm);
                if (m_ActualTermElements[0].EndsWith("64"))
                {
                    RegistryEx.Is64Mode = false;
                }
                RestoreContext();
                return false;
            }

            isOk = true;
            string strRegPath = m_ActualTermElements[(int)TermRegistryStructur.RegPath];

            // The value is read as a string with "" as fallback, and m_ActualValue stays empty
            // when the value is missing.
            valueExists = RegistryEx.ValueExists(strRegPath);
            if (valueExists)
            {
                m_ActualValue = RegistryEx.GetValue<string>(strRegPath, "");
                RaiseLogMessage(LogMessageSeverity.DebugRegistry, "Check Registry-Term value. " + strRegPath + "=" + m_ActualValue);
            }
            else
            {
                RaiseLogMessage(LogMessageSeverity.DebugRegistry, "Registry-Term value doesn't exist: " + strRegPath);
            }

            string strRegType = m_ActualTermElements[(int)TermRegistryStructur.RegType].ToUpperInvariant();
            switch (strRegType)
            {
                case "REGSZ":
                case "REGDWORD":
                    {
                        switch (m_ActualTermElements[(int)TermRegistryStructur.OperatorType])
                        {
                            case "EXIST":
                                {
                                    if (valueExists)
                                    {
                                        isOk = true;
                                    }
                                    else
                                    {
                                        isOk = false;
                                    }
                                    break;
                                }
                            case "NOTEXIST":
                                {
                                    if (!valueExists)
                                    {
                                        isOk = true;
                                    }
                                    else
                                    {
                                        isOk = false;
                                    }
                                    break;
                                }
                            default:
                                {
                                    // Covers both a missing and an empty value. isOk is still true
                                    // from above, so the term passes unless MustExist is "1".
                                    if (string.IsNullOrEmpty(m_ActualValue))
                                    {
                                        if (m_ActualTermElements[(int)TermRegistryStructur.MustExist] == "1")
                                        {
                                            isOk = false;
                                        }
                                        break;
                                    }
                                    valuesToCompare = m_ActualTermElements[(int)TermRegistryStructur.CompareValue].Split(new string[] { " OR " }, StringSplitOptions.None);
                                    isOk = false;
                                    for (i = 0; i <= valuesToCompare.GetUpperBound(0); i++)
                                    {
                                        strCompareValue = valuesToCompare[i];

                                        if (!string.IsNullOrEmpty(strCompareValue))
                                        {
                                            if (CheckOperator(m_ActualTermElements[(int)TermRegistryStructur.OperatorType], strCompareValue, m_ActualValue))
                                            {
                                                isOk = true;
                                            }
                                        }
                                        else
                                        {
                                            isOk = true;	//empty compare values should always yield a true for "or" operations
                                        }
                                    }
                                    break;
                                }
                        }
                        break;
                    }
                default:
                    {
                        RaiseLogMessage(LogMessageSeverity.Error, "The Registrykey has a wrong format: " + m_ActualTerm);
                        isOk = false;
                        break;
                    }
            }

            if (!isOk)
            {
                RaiseLogMessage(LogMessageSeverity.Debug, "RegistryTerm. The term value " + m_ActualTerm + " is not satisfied.");
            }
            else
            {
                RaiseLogMessage(LogMessageSeverity.DebugRegistry, "RegistryTerm. OK: " + m_ActualTerm);
            }

            if (m_ActualTermElements[0].EndsWith("64"))
            {
                RegistryEx.Is64Mode = false;
            }

            RestoreContext();
            return isOk;
        }
        #endregion

        #region File
        /// <summary>
        /// Part positions of a file term, e.g. {FILE};{path};{&gt;=};{2.0};{KEY}. No part count is
        /// checked, so version operators need index 3 present, while EXIST/NOTEXIST read only up to
        /// index 2.
        /// </summary>
        private enum TermFileStructure
        {
            Type = 0,
            FilePath = 1,
            OperatorType = 2,
            CompareValue = 3,
            TermMessage = 4
        }

        /// <summary>
        /// EXIST and NOTEXIST, in any case, test only presence. Any other operator compares the
        /// file's four-part file version with the compare value through CheckOperator. A missing
        /// file or an unparsable compare value stands in as the zero version. m_ActualValue is set
        /// only when the file exists.
        /// </summary>
        private bool CheckFileTerm()
        {
            bool isOk = false;

            SetContext("CheckFileTerm()");

            string filename = m_ActualTermElements[(int)TermFileStructure.FilePath];

            filename = Installer.BundleProperties.ResolvePlaceholders(filename);  //included because file name should be allowed to contain Siemens.Install.Path in principle

            //check that file exists
            bool fileExists = File.Exists(filename);
            RaiseLogMessage(LogMessageSeverity.DebugRegistry, string.Format("File-Term: Exists: {0}; Path: {1}", fileExists, filename));

            //parse user input regarding file existance and if not existing set virtual version to zero. otherwise continue
            string opType = m_ActualTermElements[(int)TermFileStructure.OperatorType];
            switch (opType.ToUpperInvariant())
            {
                case "EXIST":
                    isOk = fileExists;
                    break;
                case "NOTEXIST":
                    isOk = !fileExists;
                    break;
                default:
                    CVersion compareVersion = CVersion.Zero;

                    string fileVersion = m_ActualTermElements[(int)TermFileStructure.CompareValue];
                    if (!string.IsNullOrEmpty(fileVersion) && CVersion.IsValidVersionString(fileVersion))
                    {
                        compareVersion = new CVersion(fileVersion);
                        RaiseLogMessage(LogMessageSeverity.DebugRegistry, "File-Term: Required file version: " + compareVersion.ToString());
                    }
                    else
                    {
                        RaiseLogMessage(LogMessageSeverity.Error, "File-Term: Required file version couldn't be recognized as valid version string: " + fileVersion);
                    }

                    CVersion actFileVersion = CVersion.Zero;
                    if (fileExists)
                    {
                        //get actual file version
                        FileVersionInfo fileVersionInfo = FileVersionInfo.GetVersionInfo(filename);
                        // Builds major.minor.build.private from the version resource fields, e.g.
                        // 2.0.5.0.
                        actFileVersion = new CVersion(string.Format("{0}.{1}.{2}.{3}", fileVersionInfo.FileMajorPart, fileVersionInfo.FileMinorPart, fileVersionInfo.FileBuildPart, fileVersionInfo.FilePrivatePart));
                        m_ActualValue = actFileVersion.ToString();
                        RaiseLogMessage(LogMessageSeverity.DebugRegistry, "File-Term: Current file version: " + m_ActualValue);
                    }
                    else
                    {
                        RaiseLogMessage(LogMessageSeverity.DebugRegistry, "File-Term: Searched-for file doesn't exist. Zero-Version will be used for comparison: " + actFileVersion.ToString());
                    }

                    // Both versions are passed as strings, so CheckOperator parses them again.
                    isOk = CheckOperator(m_ActualTermElements[(int)TermFileStructure.OperatorType], compareVersion.ToString(), actFileVersion.ToString());
                    break;
            }

            if (!isOk)
            {
                RaiseLogMessage(m_ActualSeverity, "File-Term. The term value " + m_ActualTerm + " is not satisfied.");
            }
            else
            {
                RaiseLogMessage(LogMessageSeverity.DebugRegistry, "File-Term. OK: " + m_ActualTerm);
            }

            RestoreContext();
            return isOk;
        }
        #endregion

        #region Process
        /// <summary>
        /// Part positions of a process term, e.g. {PROCESS};{REQUIRED};{name.exe};{KEY}. At least
        /// four parts are required.
        /// </summary>
        private enum TermProcessStructure
        {
            Type = 0,
            ForbiddenOrRequired = 1,
            ProcessName = 2,
            TermMessage = 3
        }

        /// <summary>
        /// Only REQUIRED in part 1, in any case, makes the process required; any other text,
        /// including empty, makes it forbidden. The placeholder-resolved name must equal, ignoring
        /// case, a running process's name, main module name, full path, process name or window
        /// title. The first match stops the search and becomes m_ActualValue. A forbidden process
        /// passes when absent and a required one when present; a malformed term returns false.
        /// </summary>
        private bool CheckProcessTerm()
        {
            bool blnOk = false;

            SetContext("CheckProcessTerm()");

            bool blnFound = false;
            string[] ProcessStructur = Enum.GetNames(typeof(TermProcessStructure));
            if (ProcessStructur.Length > m_ActualTermElements.Length)
            {
                RaiseLogMessage(LogMessageSeverity.Error, "Process Term is not well defined (wrong number of parameters): " + m_ActualTerm);
            }
            else
            {
                string strProcessName = m_ActualTermElements[(int)TermProcessStructure.ProcessName];
                if (!string.IsNullOrEmpty(strProcessName))
                {
                    strProcessName = Installer.BundleProperties.ResolvePlaceholders(strProcessName);  //included because file name should be allowed to contain Siemens.Install.Path in principle

                    bool processForbidden = true;
                    string forbiddenOrRequired = m_ActualTermElements[(int)TermProcessStructure.ForbiddenOrRequired + 0];
                    if (!string.IsNullOrEmpty(forbiddenOrRequired))
                        if (string.Compare(forbiddenOrRequired, "REQUIRED", StringComparison.OrdinalIgnoreCase) == 0)
                            processForbidden = false;

                    // Uses the snapshot refreshed in CheckActualTerm; nothing is refreshed here.
                    RunningProcessList ProcessList = Installer.RunningProcesses;
                    foreach (RunningProcess i in ProcessList)
                    {
                        var strNames = new List<string> { i.Name, i.MainModuleName, i.FullPath, i.ProcessName, i.WindowTitle };
                        foreach (string name in strNames)
                        {
                            var compareResult = String.Compare(name, strProcessName, StringComparison.OrdinalIgnoreCase);
                            if (compareResult == 0)
                            {
                                m_ActualValue = name;
                                blnFound = true;
                                break;
                            }
                        }
                        if (blnFound)
                            break;
                    }

                    if (processForbidden)
                    {
                        if (blnFound)
                            RaiseLogMessage(m_ActualSeverity, "Process is forbidden, but currently running: " + strProcessName);
                        blnOk = !blnFound;
                    }
                    else
                    {
                        if (!blnFound)
                            RaiseLogMessage(m_ActualSeverity, "Process is required, but currently is not running: " + strProcessName);
                        blnOk = blnFound;
                    }
                }
                else
                {
                    RaiseLogMessage(LogMessageSeverity.Error, "Process Term is not well defined (ProcessName is empty): " + m_ActualTerm);
                }
            }

            if (blnOk)
            {
                RaiseLogMessage(LogMessageSeverity.DebugRegistry, "Process Term. OK: " + m_ActualTerm + ". Process running: " + (blnFound ? "YES" : "NO"));
            }

            RestoreContext();
            return blnOk;
        }
        #endregion

        #region RAM
        /// <summary>
        /// Part positions of a RAM term, e.g. {RAM};{4096};{KEY}, with the required amount in
        /// megabytes.
        /// </summary>
        private enum TermRAMStructur
        {
            Type = 0,
            RAM = 1,
            TermMessage = 2
        }

        /// <summary>
        /// Takes the larger of the WMI and API physical memory totals in bytes; if that is zero,
        /// the check is logged as disabled and passes. Otherwise bytes become whole megabytes:
        /// 8589934592 / 1024 / 1024 = 8192, which is stored as m_ActualValue. 8192 passes a
        /// requirement of 4096 but fails 16384. The required amount must parse as an unsigned
        /// 32-bit number.
        /// </summary>
        private bool CheckRAMTerm()
        {
            bool blnOk = true;

            SetContext("CheckRAMTerm()");

            // WMI value
            UInt64 wmiValue = General.GetPhysicalMemoryAmountWmi();

            // API value
            var memStatus = General.GetPhysicalMemoryAmountApi();

            // get the maximum value of both
            if ((UInt64)memStatus.TotalPhys > wmiValue)
            {
                wmiValue = (UInt64)memStatus.TotalPhys;
            }

            // check available memory
            if (wmiValue > 0)
            {

                UInt64 phymem = wmiValue / 1024 / 1024;

                m_ActualValue = phymem.ToString();

                UInt32 needmem = Convert.ToUInt32(m_ActualTermElements[(int)TermRAMStructur.RAM]);

                if (phymem >= needmem)
                {
                    RaiseLogMessage(LogMessageSeverity.DebugRegistry, "RAM Term. OK: " + m_ActualTerm + " Physical memory: " + phymem + "MB");
                }
                else
                {
                    RaiseLogMessage(m_ActualSeverity, string.Format("Minimum RAM requirement is not fullfilled. Required: {0}MB. Present: {1}MB", needmem, phymem));
                    blnOk = false;
                }
            }
            else
            {
                RaiseLogMessage(LogMessageSeverity.Error, string.Format("READING of Memory amount failed: {0} bytes of RAM detected. RAM CHECK will be disabled.", wmiValue));
            }

            RestoreContext();

            return blnOk;
        }
        #endregion

        /// <summary>
        /// Parses both strings as versions, using the zero version for anything that is not a valid
        /// version string. &gt;=, =&gt;, &lt;=, =&lt;, &gt; and &lt; compare versions. = and
        /// &lt;&gt; or != compare versions only when the compare value contains a dot, and
        /// otherwise compare raw strings case-sensitively; e.g. "=" with "5" and "05" is false.
        /// =~/~= and &lt;&gt;~/~&lt;&gt; compare strings ignoring case, so "abc" =~ "ABC" is true.
        /// Operators must match exactly, and any other operator yields false.
        /// </summary>
        private bool CheckOperator(string strOperator, string IsCompareVersion, string InstalledVersion)
        {
            bool blnVersionOk = false;
            CVersion installedVersion = CVersion.Zero, requiredVersion = CVersion.Zero;

            //convert version strings into comparable version objects
            if (CVersion.IsValidVersionString(InstalledVersion))
                installedVersion = new CVersion(InstalledVersion);
            if (CVersion.IsValidVersionString(IsCompareVersion))
                requiredVersion = new CVersion(IsCompareVersion);

            // compare operators without catch, they are checked before checkoperator is called using Versionstring.IsValidVersionString
            switch (strOperator)
            {
                case "=>":
                case ">=":
                    blnVersionOk = (installedVersion >= requiredVersion);
                    break;
                case "<=":
                case "=<":
                    blnVersionOk = (installedVersion <= requiredVersion);
                    break;
                case ">":
                    blnVersionOk = (installedVersion > requiredVersion);
                    break;
                case "<":
                    blnVersionOk = (installedVersion < requiredVersion);
                    break;
                case "<>":
                case "!=":
                    //version comparison when version has format xx.xx.xx.xx
                    if (IsCompareVersion.IndexOf(".", 0, StringComparison.OrdinalIgnoreCase) + 1 != 0)
                        blnVersionOk = installedVersion != requiredVersion;
                    //simple string-comparison when version has format xx...
                    else if (IsCompareVersion != InstalledVersion)
                        blnVersionOk = true;
                    else
                        blnVersionOk = false;
                    break;
                case "=":
                    //version comparison when version has format xx.xx.xx.xx
                    if (IsCompareVersion.IndexOf(".", 0, StringComparison.OrdinalIgnoreCase) + 1 != 0)
                        blnVersionOk = installedVersion == requiredVersion;
                    //simple string-comparison when version has format xx...
                    else if (IsCompareVersion == InstalledVersion)
                        blnVersionOk = true;
                    else
                        blnVersionOk = false;
                    break;
                case "=~":
                case "~=":
                    //String-compare ignoring case
                    blnVersionOk = (string.Compare(IsCompareVersion, InstalledVersion, StringComparison.OrdinalIgnoreCase) == 0);
                    break;
                case "<>~":
                case "~<>":
                    //String-compare not same ignoring case
                    blnVersionOk = string.Compare(IsCompareVersion, InstalledVersion, StringComparison.OrdinalIgnoreCase) != 0 ? true : false;
                    break;
            }

            return blnVersionOk;
        }
    }
}
