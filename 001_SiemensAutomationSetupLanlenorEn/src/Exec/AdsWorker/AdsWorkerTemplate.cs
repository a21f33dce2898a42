using Siemens.Automation.Setup.Core;
using Siemens.Automation.Setup.Core.Runtime.Worker;

namespace Siemens.Automation.Setup.Lanlenor.Engine.Exec.AdsWorker
{
    public class AdsWorkerTemplate : MessageSender
    {
        protected virtual OperationResult<WorkerPrepareResult> OnWorkerPrepare(IInstallWorker baseWorker, AdsWorkerArguments args) { return null; }
        protected virtual void OnWorkerStart() { }
        protected virtual void OnWorkerCompleted(object sender, OperationCompletedEventArgs<int> e) { }
    }
}
