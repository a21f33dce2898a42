// Stand-in for Siemens.Automation.Setup.Core.Param.SectionValueDefinition of the maker's library Siemens.Automation.Setup.Core (not served anywhere).
namespace Siemens.Automation.Setup.Core.Param
{
    /// <summary>
    /// Enum-like definition of one key of a section of a <see cref="ConfigFile"/>
    /// (<c>public static readonly</c> fields of classes derived from this class).
    /// </summary>
    public class SectionValueDefinition
    {
        #region private members
        private readonly string m_SectionName;
        private readonly string m_FriendlyName;
        private readonly bool m_IsOptional;
        private readonly string m_ObsoleteMessage;
        #endregion

        #region constructors
        /// <summary>Defines an optional key.</summary>
        public SectionValueDefinition(int value, string sectionName, string valueName)
            : this(value, sectionName, valueName, true, null)
        {
        }

        /// <summary>Defines a key that is not obsolete.</summary>
        public SectionValueDefinition(int value, string sectionName, string valueName, bool isOptional)
            : this(value, sectionName, valueName, isOptional, null)
        {
        }

        /// <summary>Defines a key; a non-empty <paramref name="obsoleteMessage"/> marks it obsolete.</summary>
        /// <param name="value">number of the definition</param>
        /// <param name="sectionName">the section that holds the key</param>
        /// <param name="valueName">the key</param>
        /// <param name="isOptional">false if the section must hold the key</param>
        /// <param name="obsoleteMessage">message logged when an obsolete key is found, null otherwise</param>
        public SectionValueDefinition(int value, string sectionName, string valueName, bool isOptional, string obsoleteMessage)
        {
            m_SectionName = sectionName;
            m_FriendlyName = valueName;
            m_IsOptional = isOptional;
            m_ObsoleteMessage = obsoleteMessage;
        }
        #endregion

        #region public properties
        /// <summary>The section that holds the key.</summary>
        public string SectionName { get { return m_SectionName; } }

        /// <summary>The key.</summary>
        public string FriendlyName { get { return m_FriendlyName; } }

        /// <summary>False if the section must hold the key.</summary>
        public bool IsOptional { get { return m_IsOptional; } }

        /// <summary>Message for an obsolete key; null if the key is not obsolete.</summary>
        public string ObsoleteMessage { get { return m_ObsoleteMessage; } }

        /// <summary>True if the key is obsolete.</summary>
        public bool IsObsolete { get { return !string.IsNullOrEmpty(m_ObsoleteMessage); } }
        #endregion

        /// <summary>Returns the key.</summary>
        public override string ToString()
        {
            return m_FriendlyName;
        }
    }
}
