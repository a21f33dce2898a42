// Stand-in for Siemens.Automation.Setup.Core.MessageResourceManager.ResourceManager of the maker's library Siemens.Automation.Setup.Core (not served anywhere).
// The engine only names it in a using alias (Prod/ProductInfo.cs) and calls no member of it.
namespace Siemens.Automation.Setup.Core.MessageResourceManager
{
    /// <summary>
    /// Manager of the localized messages of the maker's library (no member is used by the engine).
    /// </summary>
    public static class ResourceManager
    {
    }
}
