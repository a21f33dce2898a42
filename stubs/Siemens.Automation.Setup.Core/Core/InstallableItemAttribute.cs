// Stand-in for Siemens.Automation.Setup.Core.InstallableItemAttribute of the maker's library Siemens.Automation.Setup.Core (not served anywhere).
namespace Siemens.Automation.Setup.Core
{
    /// <summary>
    /// Bit flags of the Attributes column of features, components and their relations (Product.xml).
    /// </summary>
    [System.Flags]
    public enum InstallableItemAttribute
    {
        /// <summary>No attribute.</summary>
        None = 0,
        /// <summary>The item is optional: its state does not count for the product.</summary>
        Optional = 0x1,
        /// <summary>The item is not registered (its registration is optional).</summary>
        SkipRegistration = 0x2
    }
}
