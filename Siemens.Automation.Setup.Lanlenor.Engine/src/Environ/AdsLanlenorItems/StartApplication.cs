/*
 * Loads the rows of the two start-application tables into a list keyed by each row's Index. Each
 * StartApplication copies its row's columns and turns the StartAt letters into StartAtFlag bits.
 * It converts the text flags NoWait, Critical and Silent into bools. It also evaluates its Windows
 * Installer condition once against the product handle while it is being built. The product's
 * properties must therefore already be set when a list is created if they are to affect
 * EvaluatedCondition; later changes do not.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Security.AccessControl;
using Microsoft.SqlServer.Server;
using Siemens.Automation.Setup.Core;
using Siemens.Automation.Setup.Core.Msi.Schema;
using Siemens.Automation.Setup.Core.Tools;
using Siemens.Automation.Setup.Core.Msi;
using Siemens.Automation.Setup.Core.Msi.Interop;

namespace Siemens.Automation.Setup.Lanlenor.Engine.Environ.AdsLanlenorItems
{
    #region StartApplicationList

    /// <summary>
    /// List of all informations about applications to be executed before and after product installation,
    /// Access to entries via index.
    /// </summary>
    public class StartApplicationList : SortedItems<int, int, StartApplication>
    {
        #region Construction

        /// <summary>
        /// Every row of the before table becomes one item, added with its Index as key; the edition
        /// name and the product handle are passed unchanged to each item.
        /// </summary>
        internal StartApplicationList(MsiDS.ADS_LANLENOR_StartApplBeforDataTable dt, String strEditionMain, IntPtr productHandle)
        {
            foreach (var row in dt.Rows)
            {
                StartApplication startApplication = new StartApplication((MsiDS.ADS_LANLENOR_StartApplBeforRow) row, strEditionMain, productHandle);
                Add(startApplication);
            }
        }

        /// <summary>
        /// Mirrors the before-table constructor for the after table; the two row types carry the
        /// same columns.
        /// </summary>
        internal StartApplicationList(MsiDS.ADS_LANLENOR_StartApplAfterDataTable dt, String strEditionMain, IntPtr productHandle)
        {
            foreach (var row in dt.Rows)
            {
                StartApplication startApplication = new StartApplication((MsiDS.ADS_LANLENOR_StartApplAfterRow) row, strEditionMain, productHandle);
                Add(startApplication);
            }
        }

        #endregion
    }
    #endregion

    #region StartApplication

    /// <summary>
    /// Represents what must or could been done before or after product installation.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("{ToString()}")]
    public class StartApplication : ISortableItem<int, int>
    {
        #region enums

        /// <summary>
        /// Bit flags naming the setup modes in which the application runs; AllNotBundle is 15
        /// (every mode but Bundle) and AllBundle is 31, the same modes plus Bundle.
        /// </summary>
        [Flags]
        public enum StartAtFlag
        {
            None      = 0,
            Install   = 1,
            Uninstall = 2,
            Repair    = 4,
            Modify    = 8,
            Bundle    = 16,

            AllNotBundle      = Install | Uninstall | Repair | Modify,
            AllBundle         = Install | Uninstall | Repair | Modify | Bundle
        }
        
        #endregion
        #region Construction

        internal StartApplication(MsiDS.ADS_LANLENOR_StartApplBeforRow row, String strEditionMain, IntPtr productHandle)
        {
            m_Index = row.Index;
            // m_StartAt already exists here because field initializers run before a constructor
            // body, so only its Value is replaced.
            m_StartAt.Value = ParseStartAtValue( row.StartAt );
            m_EditionMain = strEditionMain;
            m_Path = row.Path;
            m_Parameter = row.Parameter;
            m_WorkDir = row.WorkDir;
            m_IfDll = row.IfDll;
            m_IfFileLocked = row.IfFileLocked;
            m_IfVersion = row.IfVersion;
            // The condition text is kept and also evaluated at the end of the constructor; the
            // numeric result is cast straight onto ConditionReturnValue, so its 0 to 3 must line
            // up with False, True, None and Error.
            m_Condition = row.Condition;
            // NoWait, Critical and Silent are text columns converted to bool, with false passed to
            // ConvertString as the fallback value.
            m_NoWait = General.ConvertString<bool> (row.NoWait, false);
            m_Critical = General.ConvertString<bool> (row.Critical, false);
            m_Silent = General.ConvertString<bool> (row.Silent, false);
            m_ReturnError = row.ReturnError;
            // The three return-code columns stay as text; nothing in this class parses them.
            m_ReturnOk = row.ReturnOk;
            m_ReturnReboot = row.ReturnReboot;
            // Only a present, positive Timeout replaces the field's initial -1. A null, zero or
            // negative column leaves Timeout at -1; for example, 300 is kept and 0 gives -1.
            if (!row.IsTimeoutNull() && row.Timeout > 0)
            {
                m_Timeout = row.Timeout;
            }

            // now evaluate the condition at once during loading
            m_EvaluatedCondition = (ConditionReturnValue)MsiH.MsiEvaluateCondition(productHandle, m_Condition);
        }

        /// <summary>
        /// Same field-by-field copy as the before-row constructor, for after-table rows; a change
        /// to one constructor needs the same change here.
        /// </summary>
        internal StartApplication(MsiDS.ADS_LANLENOR_StartApplAfterRow row, String strEditionMain, IntPtr productHandle)
        {
            m_Index = row.Index;
            m_StartAt.Value = ParseStartAtValue(row.StartAt);
            m_EditionMain = strEditionMain;
            m_Path = row.Path;
            m_Parameter = row.Parameter;
            m_WorkDir = row.WorkDir;
            m_IfDll = row.IfDll;
            m_IfFileLocked = row.IfFileLocked;
            m_IfVersion = row.IfVersion;
            m_Condition = row.Condition;
            m_NoWait = General.ConvertString<bool>(row.NoWait, false);
            m_Critical = General.ConvertString<bool>(row.Critical, false);
            m_Silent = General.ConvertString<bool>(row.Silent, false);
            m_ReturnError = row.ReturnError;
            m_ReturnOk = row.ReturnOk;
            m_ReturnReboot = row.ReturnReboot;
            if (!row.IsTimeoutNull() && row.Timeout > 0)
            {
                m_Timeout = row.Timeout;
            }

            // now evaluate the condition at once during loading
            m_EvaluatedCondition = (ConditionReturnValue)MsiH.MsiEvaluateCondition(productHandle, m_Condition);
        }

        #endregion
        #region Methods

        public override string ToString()
        {
            // StartAt is formatted through its AttributesManager's own ToString; Condition,
            // Timeout and the return codes are left out.
            return String.Format("{0}; EditionMain: {1}; Path: {2}; Parameter: {3}; StartAt: {6}; Critical: {4}; Silent: {5};", m_Index, m_EditionMain,
                                 m_Path, m_Parameter, m_Critical, m_Silent, m_StartAt);
        }
        #endregion

        #region Helper methods

        /// <summary>
        /// Turns the StartAt text into flags. Null or empty text means every mode except Bundle
        /// (15). After trimming, the exact text "B" means all modes including Bundle (31).
        /// Otherwise each letter adds a bit: I Install, D or U Uninstall, R Repair, M Modify, B
        /// Bundle. Any other character, lowercase letters included, is ignored. For example, "IR"
        /// gives 1 | 4 = 5, and "BI" gives 17, not 31. Text of only spaces is not empty before
        /// trimming, so it ends at None (0).
        /// </summary>
        private StartAtFlag ParseStartAtValue(String startAtString)
        {
            if (String.IsNullOrEmpty(startAtString))
            {
                return StartAtFlag.AllNotBundle;
            }
            
            // now remove surrounding whitespaces
            startAtString = startAtString.Trim();
            if (startAtString == "B")
            {
                return StartAtFlag.AllBundle;
            }

            StartAtFlag startAtFlag = StartAtFlag.None;
            foreach (char c in startAtString)
            {
                switch (c)
                {
                    case 'I':
                        startAtFlag |= StartAtFlag.Install;
                        break;
                    case 'D':
                    case 'U':
                        startAtFlag |= StartAtFlag.Uninstall;
                        break;
                    case 'R':
                        startAtFlag |= StartAtFlag.Repair;
                        break;
                    case 'M':
                        startAtFlag |= StartAtFlag.Modify;
                        break;
                    case 'B':
                        startAtFlag |= StartAtFlag.Bundle;
                        break;
                }
            }

            return startAtFlag;
        }
        #endregion

        #region Properties

        /// <summary>
        /// ADSKeyPath: EditionMain::Path using upper case for better comparison.
        /// </summary>
        public String KeyPath
        {
            get
            {
                // Builds "EDITIONMAIN::PATH" in invariant upper case so keys compare without
                // regard to case; "Pro" and "setup.exe" give "PRO::SETUP.EXE". If either part is
                // null or empty, the key is the empty string.
                if ( !String.IsNullOrEmpty(m_EditionMain) && !String.IsNullOrEmpty(m_Path) )
                {
                    return ( m_EditionMain + "::" + m_Path ).ToUpperInvariant();
                }
                return String.Empty;
            }
        }

        /// <summary>
        /// ADSReturnReboot
        /// </summary>
        public String ReturnReboot
        {
            get { return m_ReturnReboot; }
        }

          /// <summary>
        /// ADSReturnOk
        /// </summary>
        public String ReturnOk
        {
            get { return m_ReturnOk; }
        }

        /// <summary>
        /// ADSReturnError
        /// </summary>
        public String ReturnError
        {
            get { return m_ReturnError; }
        }

        /// <summary>
        /// ADSNoWait
        /// </summary>
        public bool NoWait
        {
            get { return m_NoWait; }
        }

        /// <summary>
        /// ADSCritical
        /// </summary>
        public bool Critical
        {
            get { return m_Critical; }
            // Critical is the only property with a setter, so the value read from the row can be
            // changed after loading.
            set { m_Critical = value; }
        }

        /// <summary>
        /// ADSSilent
        /// </summary>
        public bool Silent
        {
            get { return m_Silent; }
        }

        /// <summary>
        /// ADSCondition
        /// </summary>
        public String Condition
        {
            get { return m_Condition; }
        }

        /// <summary>
        /// Returns the value after evaluation the condition or Condition.None
        /// </summary>
        public ConditionReturnValue EvaluatedCondition
        {
            get { return m_EvaluatedCondition; }
        }

        /// <summary>
        /// ADSIfDll
        /// </summary>
        public String IfDll
        {
            get { return m_IfDll; }
        }

        /// <summary>
        /// ADSIfFileLocked
        /// </summary>
        public String IfFileLocked
        {
            get { return m_IfFileLocked; }
        }


        /// <summary>
        /// ADSIfVersion
        /// </summary>
        public String IfVersion
        {
            get { return m_IfVersion; }
        }


        /// <summary>
        /// ADSParameter is appended directly after path
        /// </summary>
        public String Parameter
        {
            get { return m_Parameter; }
        }

        /// <summary>
        /// ADSEditionMain
        /// </summary>
        public String EditionMain
        {
            get { return m_EditionMain; }
        }

        /// <summary>
        /// ADSPath or MsiH.PropertyProductCode
        /// </summary>
        public String Path
        {
            get { return m_Path; }
        }

        /// <summary>
        /// ADSStartAt
        /// </summary>
        public AttributesManager<StartAtFlag> StartAt
        {
            get { return m_StartAt; }
        }

        /// <summary>
        /// Working directory
        /// </summary>
        public String WorkDir
        {
            get { return m_WorkDir; }
        }

        /// <summary>
        /// Index in corresponding table.
        /// </summary>
        public int Index
        {
            get { return m_Index; }
        }

        /// <summary>
        /// Same as Index, returned as key.
        /// </summary>
        public int Key
        {
            get { return m_Index; }
        }


        /// <summary>
        /// Timeout: maximum execution time before application will forcibly aborted.
        /// </summary>
        public Int32 Timeout
        {
            // -1 means the row gave no usable timeout; any other value is the positive number
            // taken from the row.
            get { return m_Timeout; }
        }

        #endregion

        #region private fields

        private int m_Index;
        /// <summary>
        /// Starts as None; each constructor overwrites its Value with the parsed StartAt flags.
        /// </summary>
        private AttributesManager<StartAtFlag> m_StartAt = new AttributesManager<StartAtFlag>(StartAtFlag.None);
        private String m_Condition;
        private String m_IfDll;
        private String m_IfFileLocked;
        private String m_IfVersion;
        private String m_Parameter;
        private String m_EditionMain;
        private String m_Path;
        private String m_WorkDir;
        private bool m_NoWait;
        private bool m_Critical;
        private bool m_Silent;
        private String m_ReturnError;
        private String m_ReturnOk;
        private String m_ReturnReboot;
        private Int32 m_Timeout = -1;
        /// <summary>
        /// Set once in the constructor and never recomputed.
        /// </summary>
        private ConditionReturnValue m_EvaluatedCondition;
        #endregion
    }
    #endregion
}
