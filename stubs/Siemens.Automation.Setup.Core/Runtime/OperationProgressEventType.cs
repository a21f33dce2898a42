// Stand-in for Siemens.Automation.Setup.Core.Runtime.Worker.OperationProgressEventType of the maker's library Siemens.Automation.Setup.Core (not served anywhere).
namespace Siemens.Automation.Setup.Core.Runtime.Worker
{
    public enum OperationProgressEventType
    {
    }
}
