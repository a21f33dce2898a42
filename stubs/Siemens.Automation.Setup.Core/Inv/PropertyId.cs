// Stand-in for Siemens.Automation.Setup.Core.Msi.PropertyId of the maker's library Siemens.Automation.Setup.Core (not served anywhere).
namespace Siemens.Automation.Setup.Core.Msi
{
    /// <summary>
    /// Ids of summary information properties of an MSI package.
    /// </summary>
    public enum PropertyId
    {
        /// <summary>Platform and languages of the package (e.g. "x64;1033").</summary>
        PID_TEMPLATE = 7,
    }
}
