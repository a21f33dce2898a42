// Stand-in for Siemens.Automation.Setup.Core.SetupClass of the maker's library Siemens.Automation.Setup.Core (not served anywhere).
namespace Siemens.Automation.Setup.Core
{
    /// <summary>
    /// Named setup classes, as <see cref="UnitType"/> flags to test a setup unit's class with.
    /// </summary>
    public static class SetupClass
    {
        /// <summary>A LANLENOR plus package of a bundle product.</summary>
        public const UnitType Plus = UnitType.BundleProductPlus;
    }
}
