using Siemens.Automation.Setup.Core;
using Siemens.Automation.Setup.Core.Msi.Schema;
using Siemens.Automation.Setup.Core.Tools;
using Siemens.Automation.Setup.Core.Msi.Interop;

namespace Siemens.Automation.Setup.Lanlenor.Engine.Inventory
{
    #region SoftPartType

    /// <summary>
    /// Types of product structure items.
    /// </summary>
    public enum SoftPartType
    {
        /// <summary>
        /// Unknown is the enum's default value (0), so an unset field reads as Unknown. Member
        /// names appear verbatim in SoftPart unique ids.
        /// </summary>
        Unknown,
        /// <summary>
        /// Server or engine
        /// </summary>
        SEPA,
        /// <summary>
        /// Project or proxy client
        /// </summary>
        SEPRO,
        /// <summary>
        /// Additional material
        /// </summary>
        SEBU,
        /// <summary>
        /// A product edition node.
        /// </summary>
        Edition
    }
    #endregion

}
