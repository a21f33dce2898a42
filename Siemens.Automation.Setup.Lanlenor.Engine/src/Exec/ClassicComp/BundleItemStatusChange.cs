using System;
using Siemens.Automation.Setup.Core.Msi.Interop;
using Siemens.Automation.Setup.Core.Msi;
using Siemens.Automation.Setup.Core.Msi.Schema;
using Siemens.Automation.Setup.Core.Tools;
using Siemens.Automation.Setup.Core;

namespace Siemens.Automation.Setup.Lanlenor.Engine.Exec.ClassicComp
{
    #region enums

    /// <summary>
    /// types of installation request that are different from the current (default) value.
    /// </summary>
    [Flags]
    public enum BundleItemStatusChange
    {
        /// <summary>
        /// Bits combine, e.g. WillBeInstalled | WillBeRepaired = 3. NoChange is 0, so it can never
        /// be tested as a set bit.
        /// </summary>
        NoChange         = 0,
        WillBeInstalled  = 1,
        WillBeRepaired   = 2,     // repair an existing installation
        WillBeUninstalled = 4
    }
    #endregion
}
