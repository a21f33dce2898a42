 /*
  * Declares the outcomes a worker's prepare step can report. Success and Running are aliases of OK
  * with the same value 0, so they compare equal to OK, and ToString on that value may print any
  * one of the three names.
  */
 using System.Security.AccessControl;
 using System.Xml.Serialization;
 using Siemens.Automation.Setup.Core;
 using Siemens.Automation.Setup.Core.Msi;
 using Siemens.Automation.Setup.Core.Msi.Interop;
 using Siemens.Automation.Setup.Core.Msi.Schema;
 using Siemens.Automation.Setup.Core.Tools;
 using Siemens.Automation.Setup.Lanlenor.Engine.AddOn;
 using Siemens.Automation.Setup.Lanlenor.Engine.Environ.AdsLanlenorItems;
 using Siemens.Automation.Setup.Lanlenor.Engine.Exec.CustomWorker;
 using Siemens.Automation.Setup.Lanlenor.Engine.Exec.PlugIn;

namespace Siemens.Automation.Setup.Lanlenor.Engine.Exec.AdsWorker
{
    #region enum for prepare results

    public enum WorkerPrepareResult
    {
        OK,
        Skip,
        ProcessRunning,
        NoMedia,
        NothingToDo,
        Error,
        Success = OK,   // spelling of ExecutionEngine
        Running = OK    // AdsWorkerSetupPackage: the unit may run, so ADDLOCAL/REMOVE go to the worker
    }

    #endregion

}
