// Stand-in for Siemens.Automation.Setup.Core.Param.SectionDefinition of the maker's library Siemens.Automation.Setup.Core (not served anywhere).
using System;

namespace Siemens.Automation.Setup.Core.Param
{
    /// <summary>
    /// Enum-like definition of one section of a <see cref="ConfigFile"/>. The definitions are the
    /// <c>public static readonly</c> fields of a nested <c>Definition</c> class that derives from this class.
    /// </summary>
    public class SectionDefinition
    {
        #region private members
        private readonly Type m_ValuesType;
        private readonly string m_SectionName;
        private readonly bool m_IsOptional;
        private readonly bool m_IsList;
        private readonly string m_ObsoleteMessage;
        #endregion

        #region constructors
        /// <summary>Defines a section that is not obsolete.</summary>
        public SectionDefinition(int value, Type valuesType, string sectionName, bool isOptional, bool isList)
            : this(value, valuesType, sectionName, isOptional, isList, null)
        {
        }

        /// <summary>Defines a section; a non-empty <paramref name="obsoleteMessage"/> marks it obsolete.</summary>
        /// <param name="value">number of the definition</param>
        /// <param name="valuesType">the <see cref="SectionValueDefinition"/> class that lists the keys of the section</param>
        /// <param name="sectionName">the name of the section in the file</param>
        /// <param name="isOptional">false if the file must hold the section</param>
        /// <param name="isList">true if the section holds free lines (not only defined keys)</param>
        /// <param name="obsoleteMessage">message logged when an obsolete section is found, null otherwise</param>
        public SectionDefinition(int value, Type valuesType, string sectionName, bool isOptional, bool isList, string obsoleteMessage)
        {
            m_ValuesType = valuesType;
            m_SectionName = sectionName;
            m_IsOptional = isOptional;
            m_IsList = isList;
            m_ObsoleteMessage = obsoleteMessage;
        }
        #endregion

        #region public properties
        /// <summary>The <see cref="SectionValueDefinition"/> class that lists the keys of the section.</summary>
        public Type ValuesType { get { return m_ValuesType; } }

        /// <summary>Name of the section in the file.</summary>
        public string SectionName { get { return m_SectionName; } }

        /// <summary>Name of the section in the file.</summary>
        public string FriendlyName { get { return m_SectionName; } }

        /// <summary>False if the file must hold this section.</summary>
        public bool IsOptional { get { return m_IsOptional; } }

        /// <summary>True if the section holds free lines.</summary>
        public bool IsList { get { return m_IsList; } }

        /// <summary>Message for an obsolete section; null if the section is not obsolete.</summary>
        public string ObsoleteMessage { get { return m_ObsoleteMessage; } }

        /// <summary>True if the section is obsolete.</summary>
        public bool IsObsolete { get { return !string.IsNullOrEmpty(m_ObsoleteMessage); } }
        #endregion

        /// <summary>Returns the section name.</summary>
        public override string ToString()
        {
            return m_SectionName;
        }
    }
}
