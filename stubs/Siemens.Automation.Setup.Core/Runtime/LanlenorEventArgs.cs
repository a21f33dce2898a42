// Stand-in for Siemens.Automation.Setup.Core.Runtime.Worker.LanlenorEventArgs of the maker's library Siemens.Automation.Setup.Core (not served anywhere).
namespace Siemens.Automation.Setup.Core.Runtime.Worker
{
    public class LanlenorEventArgs<T>
    {
    }
}
