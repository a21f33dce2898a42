// Stand-in for Siemens.Automation.Setup.Core.Runtime.Worker.RT of the maker's library Siemens.Automation.Setup.Core (not served anywhere).
using Siemens.Automation.Setup.Core;

namespace Siemens.Automation.Setup.Core.Runtime.Worker
{
    /// <summary>
    /// Runtime constants: the setup unit types the workers tell apart.
    /// </summary>
    public static class RT
    {
        /// <summary>A product package.</summary>
        public const UnitType SETUPUNIT__PRODUCT = UnitType.Product;

        /// <summary>A language pack package.</summary>
        public const UnitType SETUPUNIT__LANGUAGE_PACK = UnitType.LanguagePack;
    }
}
