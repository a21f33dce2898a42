// Stand-in for Siemens.Automation.Setup.Core.Runtime.Worker.MsiWorker of the maker's library Siemens.Automation.Setup.Core (not served anywhere).
using Siemens.Automation.Setup.Core.Msi.Interop;

namespace Siemens.Automation.Setup.Core.Runtime.Worker
{
    public class MsiWorker : InstallWorkerTemplate
    {
        protected virtual MSIERROR DoMsiAction(string msiFile, string commandLine) { return MSIERROR.ERROR_SUCCESS; }
        protected override object[] GetStartArguments() { return null; }
        protected override object DoWorkInternal(params object[] args) { return null; }
    }
}
