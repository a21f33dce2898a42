using Siemens.Automation.Setup.Core;
using Siemens.Automation.Setup.Core.Msi.Schema;
using Siemens.Automation.Setup.Core.Tools;
using Siemens.Automation.Setup.Core.Msi.Interop;
using Siemens.Automation.Setup.Core.PrepareInstall;

namespace Siemens.Automation.Setup.Lanlenor.Engine.Exec
{
    /// <summary>
    /// Types of integrated action steps, these values will be saved in ADSSTEP.
    /// </summary>
    public enum StepArt
    {
        NotSpecified              =  0,
        InventoryBefore           =  3,
        Citamis                   =  5,
        SecurityControl           = 10,
        SecurityControlFeature    = 15,
        StartApplBefore           = 20,
        ClassicCompPrepare        = 30,
        SetupUnit                 = 40,
        Checkpoint                = 45,
        ClassicCompAfterUninstall = 50,
        ClassicCompAfterInstall   = 60,
        ProductRegistration       = 70,
        ClassicCompRollback       = 80,
        WUS                       = 81,
        RunningProcesses          = 82,
        HspInstall                = 83,
        MspInstall                = 84,
        SystemConfiguration       = 85,
        ImmediateReboot           = 87,
        StartApplAfter            = 90,
        SetupIsComplete           = 95,
        InventoryAfter            = 97,
        LicenseTransfer           = 100,
        SetupSummary              = 105,
        SetupReport               = 110
    }
    /// <summary>
    /// Represents the work state of an Executor and its work item.
    /// </summary>
    public enum StepState
    {    
        /// <summary>
        /// Is set in the Init() method so that Init of all executors will be executed before any execution.
        /// </summary>
        BeforeStart = 0, 
        /// <summary>
        /// Execution has been started.
        /// </summary>
        Executing = 1,   
        /// <summary>
        /// Execution was returned with an error.
        /// </summary>
        Failed = 2,      
        /// <summary>
        /// On previous error, the executor will be executed again after user choose this option. 
        /// </summary>
        Retry = 3,       
        /// <summary>
        /// Execution complete without an error.
        /// </summary>
        Complete = 4,    
        /// <summary>
        /// On previous error, the entire setup will be canceled after user choose this option. 
        /// </summary>
        Cancel = 5,      
        /// <summary>
        ///  On previous error, execution of the executor's work item has skipped after user choose this option.
        /// </summary>
        Skip = 6,        
        /// <summary>
        /// On previous error, the setup will be paused and a checkpoint record will inserted after user choose this option. 
        /// </summary>
        Pause = 7,       
    }
}
