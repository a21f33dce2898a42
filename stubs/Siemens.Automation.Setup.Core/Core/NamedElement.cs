// Stand-in for Siemens.Automation.Setup.Core.NamedElement of the maker's library Siemens.Automation.Setup.Core (not served anywhere).
namespace Siemens.Automation.Setup.Core
{
    /// <summary>
    /// Base of named elements whose name is set by the derived class.
    /// </summary>
    public class NamedElement : MessageSender, INamedElement
    {
        #region private members
        private string m_Name;
        #endregion

        /// <summary>The name of the element.</summary>
        public string Name
        {
            get { return m_Name; }
        }

        /// <summary>Sets the name of the element.</summary>
        protected void SetName(string name)
        {
            m_Name = name;
        }

        public override string ToString()
        {
            return m_Name ?? string.Empty;
        }
    }
}
