// Stand-in for Siemens.Automation.Setup.Core.Runtime.Worker.OperationProgressEventType of the maker's library Siemens.Automation.Setup.Core (not served anywhere).
namespace Siemens.Automation.Setup.Core.Runtime.Worker
{
    /// <summary>
    /// Kind of a worker's progress report.
    /// </summary>
    public enum OperationProgressEventType
    {
        /// <summary>A status text of the worker (see InstallWorkerTemplate.OnMessage).</summary>
        Message = 0
    }
}
