using Siemens.Automation.Setup.Core;
using Siemens.Automation.Setup.Core.Msi.Schema;
using Siemens.Automation.Setup.Core.Tools;
using Siemens.Automation.Setup.Core.Exec;

namespace Siemens.Automation.Setup.Lanlenor.Engine.Exec
{
}
