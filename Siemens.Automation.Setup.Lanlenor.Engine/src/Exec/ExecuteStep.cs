using System.Security.AccessControl;
using Siemens.Automation.Setup.Core;
using Siemens.Automation.Setup.Core.Tools;
using Siemens.Automation.Setup.Lanlenor.Engine.Inventory;
using Siemens.Automation.Setup.Lanlenor.Engine.Environ;
using Siemens.Automation.Setup.Core.Msi;
using Siemens.Automation.Setup.Core.Msi.Interop;
using Siemens.Automation.Setup.Core.Msi.Schema;

namespace Siemens.Automation.Setup.Lanlenor.Engine.Exec
{
}
