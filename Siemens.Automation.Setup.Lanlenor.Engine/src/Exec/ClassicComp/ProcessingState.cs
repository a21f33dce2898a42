using Siemens.Automation.Setup.Core;
using Siemens.Automation.Setup.Core.Msi;
using Siemens.Automation.Setup.Core.Msi.Schema;
using Siemens.Automation.Setup.Core.Msi.Interop;
using Siemens.Automation.Setup.Core.Tools;

namespace Siemens.Automation.Setup.Lanlenor.Engine.Exec.ClassicComp
{
    #region ProductProcessingState

    /// <summary>
    /// describes the state of processing of a product or one of its bundles
    /// </summary>
    public enum ProcessingState
    {
        /// <summary>
        /// Values are implicit, so Unchanged is 0 and the default. Inserting a member renumbers
        /// every member after it.
        /// </summary>
        Unchanged,
        BeforeUninstall,
        AfterUninstall,
        BeforeRepair,
        AfterRepair,
        BeforeInstallation,
        AfterInstallation,
        Finished
    }
    #endregion

}
