using Siemens.Automation.Setup.Core;
using Siemens.Automation.Setup.Core.Msi.Schema;
using Siemens.Automation.Setup.Core.Tools;
using Siemens.Automation.Setup.Core.Msi.Interop;
using Siemens.Automation.Setup.Core.Runtime.Worker;
using Siemens.Automation.Setup.Lanlenor.Engine.Exec.Result;
using Siemens.Automation.Setup.Lanlenor.Engine.Prod;
namespace Siemens.Automation.Setup.Lanlenor.Engine.Exec
{
   public class ExecutionStep
   {
      private StepArt m_Step;
      private string m_StepInfo;
      /// <summary>
      /// This starts as BeforeStart (0) until State is assigned.
      /// </summary>
      private StepState m_State;
      /// <summary>
      /// Result and Worker stay null until a caller assigns them.
      /// </summary>
      private IInstallResult m_Result;
      private IInstallWorker m_Worker;

      /// <summary>
      /// StepInfo stays null here, and string.Format prints null as empty, giving text such as
      /// "InventoryBefore (), BeforeStart".
      /// </summary>
      public ExecutionStep(StepArt step)
         : this(step, null)
      {
      }

      public IInstallWorker Worker
      {
         get { return m_Worker; }
         set { m_Worker = value; }
      }
      public ExecutionStep(StepArt step, string stepInfo)
      {
         m_Step = step;
         m_StepInfo = stepInfo;
      }

      public IInstallResult Result
      {
         get { return m_Result; }
         set { m_Result = value; }
      }

      public StepState State
      {
         get { return m_State; }
         set { m_State = value; }
      }

      public string StepInfo
      {
         get { return m_StepInfo; }
      }
      public StepArt Step
      {
         get { return m_Step; }
      }

      public override string ToString()
      {
         return string.Format("{0} ({1}), {2}", m_Step, m_StepInfo, m_State);
      }
   }

   public class ExecutionStepSetupUnit : ExecutionStep
   {
      private SetupUnit m_SetupUnit;
      private SetupUnitFromBundle m_SetupUnitFromBundle;

      ///<summary>Implemented in order to get access to the MsiSetup. If the setup unit is not a bundle setup unit, it will be null, otherwise it will be an instance!</summary>
      public SetupUnitFromBundle SetupUnitFromBundle
      {
         get { return m_SetupUnitFromBundle; }
      }


      ///<summary>Implemented in order to get access to all setup unit properties.</summary>
      public SetupUnit SetupUnit
      {
         get { return m_SetupUnit; }
      }

      /// <summary>
      /// su must not be null, because su.Name is read for the base constructor before this body
      /// runs.
      /// </summary>
      public ExecutionStepSetupUnit(SetupUnit su)
         :base (StepArt.SetupUnit, su.Name)
      {
         m_SetupUnit = su;
         // The 'as' cast leaves this null for any unit that is not a SetupUnitFromBundle, so
         // callers must check it before use.
         m_SetupUnitFromBundle = su as SetupUnitFromBundle;
      }

      public override string ToString()
      {
         // This suffix lists the setup class (when a unit exists) and the action after the base
         // step text.
         string addInfo = " - ";
         if (SetupUnit != null)
         {
            addInfo += SetupUnit.SetupClass.ToString() + ", ";
         }
         addInfo += SetupUnit.Action.ToString();

         // Because addInfo already starts with " - ", the text reads, for example, "SetupUnit
         // (Name), Complete -  - <class>, <action>".
         return string.Format("{0} ({1}), {2} - {3}", StepArt.SetupUnit, StepInfo, State, addInfo);
      }
   }


    /// <summary>
    /// Types of integrated action steps, these values will be saved in ADSSTEP.
    /// </summary>
    public enum StepArt
    {
        /// <summary>
        /// These numbers are stored, so existing values must not change; new steps need unused
        /// numbers.
        /// </summary>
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
