// Stand-in for Siemens.Automation.Setup.Core.Runtime.Worker.InstallWorkerTemplate of the maker's library Siemens.Automation.Setup.Core (not served anywhere).
using Siemens.Automation.Setup.Core;

namespace Siemens.Automation.Setup.Core.Runtime.Worker
{
    public abstract class InstallWorkerTemplate : MessageSender, IInstallWorker
    {
        protected abstract object[] GetStartArguments();
        protected abstract object DoWorkInternal(params object[] args);
    }
}
