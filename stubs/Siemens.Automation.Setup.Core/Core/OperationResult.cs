// Stand-in for Siemens.Automation.Setup.Core.OperationResult of the maker's library Siemens.Automation.Setup.Core (not served anywhere).
namespace Siemens.Automation.Setup.Core
{
    public class OperationResult<T>
    {
        protected virtual string GetErrorMessage() { return null; }
        protected virtual bool GetFailed() { return false; }
    }
}
