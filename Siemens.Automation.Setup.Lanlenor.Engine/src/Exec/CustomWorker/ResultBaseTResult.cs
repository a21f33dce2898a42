using System;
using Siemens.Automation.Setup.Core;
using Siemens.Automation.Setup.Core.Msi.Schema;
using Siemens.Automation.Setup.Core.Tools;
using Siemens.Automation.Setup.Core.Msi.Interop;

namespace Siemens.Automation.Setup.Lanlenor.Engine.Exec.CustomWorker
{
    #region enums

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public enum ResultBaseTResult
    {

        /// <remarks/>
        NoWarning,

        /// <remarks/>
        UnknownProduct,

        /// <remarks/>
        NoStartup,

        /// <remarks/>
        PreventInstallation,
    }
    #endregion

}
