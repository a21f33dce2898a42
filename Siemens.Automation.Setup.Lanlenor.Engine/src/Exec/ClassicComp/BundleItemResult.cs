using Siemens.Automation.Setup.Core;
using Siemens.Automation.Setup.Core.Msi.Schema;

namespace Siemens.Automation.Setup.Lanlenor.Engine.Exec.ClassicComp
{
    #region enums

    /// <summary>
    /// Possible results for installation/repair/uninstallation of a single product bundle item.
    /// </summary>
    public enum BundleItemResult
    {
        /// <summary>
        /// NoResultYet is 0, so it is the default before any outcome is recorded.
        /// </summary>
        NoResultYet, 
        Successful,
        Failed
    }
    #endregion
}
