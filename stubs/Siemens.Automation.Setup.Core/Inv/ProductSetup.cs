// Stand-in for Siemens.Automation.Setup.Core.ProductSetup of the maker's library Siemens.Automation.Setup.Core (not served anywhere).
namespace Siemens.Automation.Setup.Core
{
    /// <summary>
    /// Classes of product setups.
    /// </summary>
    public static class ProductSetup
    {
        /// <summary>
        /// Setup classes as <see cref="UnitType"/> flags to test a setup unit's class with.
        /// </summary>
        public static class SetupClassEnum
        {
            /// <summary>A setup package of an edition (edition main or edition client: BaseSetup, PlatformSetup).</summary>
            public const UnitType Edition = UnitType.SetupPackage | UnitType.BundleProductPlus;
        }
    }
}
