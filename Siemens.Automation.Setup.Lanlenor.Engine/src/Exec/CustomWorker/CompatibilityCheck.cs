// Root of CompCheck.xml (request to and answer of CompatibilityCheck.exe); belongs beside SIAGCWResult.cs.
using System.Xml.Serialization;

namespace Siemens.Automation.Setup.Lanlenor.Engine.Exec.CustomWorker
{
    /// <remarks/>
    [XmlRoot("CompatibilityCheck")]
    public class CompatibilityCheck
    {
        /// <remarks/>
        [XmlAttribute] public string version { get; set; }
        /// <remarks/>
        [XmlAttribute] public string language { get; set; }
        /// <remarks/>
        [XmlArrayItem("Product", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)] public ProductVersionT[] AddedProducts { get; set; }
        /// <remarks/>
        [XmlArrayItem("Product", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)] public ProductVersionT[] RemovedProducts { get; set; }
        /// <remarks/>
        public CompatibilityCheckCompatibility Compatibility { get; set; }
    }

    /// <remarks/>
    public class ProductVersionT
    {
        /// <remarks/>
        [XmlAttribute] public string id { get; set; }
    }
}
