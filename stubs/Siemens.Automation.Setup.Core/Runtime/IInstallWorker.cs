// Stand-in for Siemens.Automation.Setup.Core.Runtime.Worker.IInstallWorker of the maker's library Siemens.Automation.Setup.Core (not served anywhere).
namespace Siemens.Automation.Setup.Core.Runtime.Worker
{
    public interface IInstallWorker
    {
    }
}
