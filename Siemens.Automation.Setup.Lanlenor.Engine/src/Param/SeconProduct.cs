/*
 * Loads one product's settings from an INI section and keeps the numbered SeconEntry records that
 * apply. The install and common directories are parsed as properties against a property list. An
 * anchor, an upgrade code, a 64-bit flag and a timeout are read alongside them. Entries without a
 * condition are always kept, and entries with one are kept only when CheckTerms accepts it, with
 * each such decision logged through the MessageSender base. After Initialize, callers read the
 * kept entries and NeedsSeconActivity, and may set InstallDir and UpgradeCode only while they are
 * still null.
 */
using System;
using System.Collections.Generic;
using Siemens.Automation.Setup.Core.Param;
using Siemens.Automation.Setup.Core.Tools;
using Siemens.Automation.Setup.Core;

namespace Siemens.Automation.Setup.Lanlenor.Engine.Param
{
    public class SeconProduct : MessageSender
    {
        private Prop.Property m_InstallDir;
        private Prop.Property m_CommonDir;
        private string m_Anchor;
        private string m_UpgradeCode;

        private List<SeconEntry> m_SeconEntries;
        private string m_WorkDirectory;
        private Prop.PropertyList m_PropMgr;

        /// <summary>
        /// Used when the section has no timeout key. The same 20 is also passed as the fallback
        /// argument to GetValue.
        /// </summary>
        private int m_Timeout = 20;
        private bool m_Supports64Bit;

        public int Timeout
        {
            get { return m_Timeout; }
        }
        public bool Supports64Bit
        {
            get { return m_Supports64Bit; }
        }
        public Lanlenor.Engine.Prop.PropertyList PropMgr
        {
            get { return m_PropMgr; }
        }
        public string WorkDirectory
        {
            get { return m_WorkDirectory; }
        }

        /// <summary>
        /// Returns false only for a null section, and in that case it leaves all state untouched.
        /// Otherwise it resets the entry list and returns true, whatever keys are present.
        /// </summary>
        public bool Initialize(Core.Param.IIniSection section, string workDir)
        {
            bool bSuccess = false;
            if (section != null)
            {
                // m_InstallDir and m_UpgradeCode are not cleared here. The reads below write the
                // fields directly, so the write-once setters do not apply during Initialize.
                m_CommonDir = null;
                m_Anchor = null;
                m_SeconEntries = new List<SeconEntry>();
                m_WorkDirectory = workDir;

                if (Installer.IsInitialized)
                {
                    // The same list is passed to every SeconEntry, so entry values resolve against
                    // the same properties as the directories.
                    m_PropMgr = new Prop.PropertyList(Installer.BundleProperties);
                }
                else
                {
                    // Add temporaries to global bundle properties. A local variable cannot be added as
                    // it is resolved outside of this method while the object is valid only within.
                    m_PropMgr = new Prop.PropertyList(Prop.GlobalProperties.GetInstance());
                }

                String strValue = null;

                if (section.ContainsKey(SpfFile.Definition.SeCon.InstallDir.FriendlyName))
                {
                    strValue = section.GetValue<string>(SpfFile.Definition.SeCon.InstallDir.FriendlyName, null);

                    // An empty or missing value leaves m_InstallDir as it was, which is null on a
                    // fresh object, rather than storing an empty property.
                    if (!String.IsNullOrEmpty(strValue))
                    {
                        m_InstallDir = Prop.Property.ParseStringAsProperty(
                                            SpfFile.Definition.SeCon.InstallDir.FriendlyName,
                                            strValue, m_PropMgr);
                    }
                }

                if (section.ContainsKey(SpfFile.Definition.SeCon.CommonDir.FriendlyName))
                {
                    strValue = section.GetValue<string>(SpfFile.Definition.SeCon.CommonDir.FriendlyName, null);

                    if (!String.IsNullOrEmpty(strValue))
                    {
                        m_CommonDir = Prop.Property.ParseStringAsProperty(
                                            SpfFile.Definition.SeCon.CommonDir.FriendlyName,
                                            strValue, m_PropMgr);
                    }
                }
                if (section.ContainsKey(SpfFile.Definition.SeCon.Anchor.FriendlyName))
                {
                    // Anchor and upgrade code are stored as raw strings, even when empty, without
                    // property parsing.
                    m_Anchor = section.GetValue<string>(SpfFile.Definition.SeCon.Anchor.FriendlyName, null);
                }
                if (section.ContainsKey(SpfFile.Definition.SeCon.UpgradeCode.FriendlyName))
                {
                    m_UpgradeCode = section.GetValue<string>(SpfFile.Definition.SeCon.UpgradeCode.FriendlyName, null);
                }
                if (section.ContainsKey(SpfFile.Definition.SeCon.Supports64Bit.FriendlyName))
                {
                    m_Supports64Bit = section.GetValue<bool>(SpfFile.Definition.SeCon.Supports64Bit.FriendlyName, false);
                }

                if (section.ContainsKey(SpfFile.Definition.SeCon.Timeout.FriendlyName))
                {
                    m_Timeout = section.GetValue<int>(SpfFile.Definition.SeCon.Timeout.FriendlyName, 20);
                }
                // Counting starts at 1 because SeconEntry.Initialize rejects numbers below 1.
                int iCounter = 1;


                SeconEntry seconTermEntry = new SeconEntry();
                // The loop ends at the first number for which none of the four keys exists, so
                // with entries 1, 2 and 4 only 1 and 2 are read. An entry whose condition fails is
                // dropped, but numbering still continues past it.
                while (seconTermEntry.Initialize(section, iCounter, m_PropMgr, workDir))
                {
                    if (string.IsNullOrEmpty(seconTermEntry.Condition))
                    {
                        m_SeconEntries.Add(seconTermEntry);
                    }
                    else
                    {
                        // CheckSeconTerms takes a list, so the single condition is wrapped in a
                        // one-item list.
                        List<String> condition = new List<String>();
                        condition.Add(seconTermEntry.Condition);
                        bool checkResult = CheckSeconTerms(condition);
                        if (checkResult)
                        {
                            m_SeconEntries.Add(seconTermEntry);
                            base.RaiseLogMessage(LogMessageSeverity.Information, string.Format("SECON TERM's condition ({0}) is fulfilled", seconTermEntry.Condition));
                        }
                        else
                        {
                            base.RaiseLogMessage(LogMessageSeverity.Information, string.Format("SECON TERM's condition ({0}) is not fulfilled", seconTermEntry.Condition));
                        }
                    }

                    // A fresh object is needed for each number because the list keeps references.
                    // Reusing one object would make stored entries change with the next read.
                    seconTermEntry = new SeconEntry();
                    iCounter++;
                }
                bSuccess = true;
            }
            return bSuccess;
        }

        /// <summary>
        /// Returns false without checking anything for a null or empty list. Otherwise the result
        /// is exactly what CheckTerms.Check returns, between start and finish log messages.
        /// </summary>
        private bool CheckSeconTerms(List<String> seconConditions)
        {
            bool checkResult = false;
            if (seconConditions != null && seconConditions.Count > 0)
            {
                base.RaiseLogMessage(string.Format("SECON TERM Check started"));
                InstallerResult checkTermResult = new InstallerResult(InstallerAction.PrerequisitesAnalyze, InstallerError.Success);
                CheckTerms ct = new CheckTerms();
                checkResult = ct.Check(seconConditions);

                // Messages are inspected in the order error, warning, information, and the first
                // non-empty one decides which result object is built. A failed check with no
                // message gets a generic text instead.
                if (!string.IsNullOrEmpty(ct.ErrorMessage))
                {
                    checkTermResult = new InstallerResult(InstallerAction.PrerequisitesAnalyze, InstallerError.PrerequisitesFailure, false, false, ct.ErrorMessage);
                }
                else if (!string.IsNullOrEmpty(ct.WarningMessage))
                {
                    checkTermResult = new InstallerResult(InstallerAction.PrerequisitesAnalyze, InstallerError.PrerequisitesFailure, true, false, ct.WarningMessage);
                }
                else if (!string.IsNullOrEmpty(ct.InformationMessage))
                {
                    checkTermResult.ChildResults.Add(new InstallerResult(InstallerAction.PrerequisitesAnalyze, InstallerError.PrerequisitesFailure, false, true, ct.InformationMessage));
                }
                else if (!checkResult)
                {
                    checkTermResult = new InstallerResult(InstallerAction.PrerequisitesAnalyze, InstallerError.PrerequisitesFailure, false, false, "Unexpected Secon terms check error");
                }
                base.RaiseLogMessage(string.Format("SECON TERM Check Finished"));
            }

            return checkResult;

        }

        public string UpgradeCode
        {
            get { return m_UpgradeCode; }
            // Assigning null while the field is still null keeps it open for a later set.
            set
            {
                // only a value can be set where no value exists. This way there
                // cannot be multiple services with different values
                if (m_UpgradeCode == null)
                {
                    m_UpgradeCode = value;
                }
                else
                {
                    throw new ApplicationException("UpgradeCode can be set only once");
                }
            }
        }

        public string Anchor
        {
            get { return m_Anchor; }
        }

        public Lanlenor.Engine.Prop.Property CommonDir
        {
            get { return m_CommonDir; }
        }

        public Lanlenor.Engine.Prop.Property InstallDir
        {
            get { return m_InstallDir; }
            // As with UpgradeCode, assigning null while empty leaves the property settable, and
            // any later non-null assignment throws ApplicationException.
            set
            {
                // only a value can be set where no value exists. This way there
                // cannot be multiple services with different values
                if (m_InstallDir == null)
                {
                    m_InstallDir = value;
                }
                else
                {
                    throw new ApplicationException("InstallDir can be set only once");
                }
            }
        }

        public bool NeedsSeconActivity
        {
            get 
            {
                // False before Initialize has run, because the list is then null. Also false when
                // every numbered entry was dropped by its condition.
                return m_SeconEntries != null && m_SeconEntries.Count > 0;                
            }
        }

        public List<SeconEntry> SeconEntries
        {
            get { return m_SeconEntries; }
        }
    }
}
