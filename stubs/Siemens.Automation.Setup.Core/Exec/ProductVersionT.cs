// Stand-in for Siemens.Automation.Setup.Core.ProductVersionT of the maker's library (not served anywhere).
using System.Xml.Serialization;

namespace Siemens.Automation.Setup.Core
{
    /// <summary>
    /// A product version in the request and response XML of CompatibilityCheck.exe
    /// (elements of CompatibilityCheck.AddedProducts and RemovedProducts).
    /// </summary>
    public class ProductVersionT
    {
        private string m_Id;

        /// <summary>The ProductVersionId of the component.</summary>
        [XmlAttribute]
        public string id
        {
            get { return m_Id; }
            set { m_Id = value; }
        }
    }
}
