// Stand-in for Siemens.Automation.Setup.Core.RT of the maker's library (not served anywhere).
namespace Siemens.Automation.Setup.Core
{
    /// <summary>
    /// Named setup unit types as the setup packages state them (compared with IMsiSetup.SetupType).
    /// </summary>
    public static class RT
    {
        /// <summary>A product package.</summary>
        public const UnitType SETUPUNIT__PRODUCT = UnitType.Product;

        /// <summary>A language pack package.</summary>
        public const UnitType SETUPUNIT__LANGUAGE_PACK = UnitType.LanguagePack;
    }
}
