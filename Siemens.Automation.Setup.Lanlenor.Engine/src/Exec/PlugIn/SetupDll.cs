/*
 * Declares a callback type that takes one integer return value and returns nothing, so its target
 * can only observe the value, not change it.
 */
using System.Security.AccessControl;
using System.Security.Principal;

using Siemens.Automation.Setup.Core;
using Siemens.Automation.Setup.Core.Msi;
using Siemens.Automation.Setup.Core.Msi.Schema;
using Siemens.Automation.Setup.Core.Msi.Interop;
using Siemens.Automation.Setup.Core.Tools;
using Siemens.Automation.Setup.Lanlenor.Engine.Environ;
using Siemens.Automation.Setup.Lanlenor.Engine.Inventory;
using Siemens.Automation.Setup.Lanlenor.Engine.Prod;

namespace Siemens.Automation.Setup.Lanlenor.Engine.Exec.PlugIn
{
    #region delegate

    public delegate void SeconReturnValueCallback(int iReturnValue);

    #endregion
}
