using Siemens.Automation.Setup.Core.Runtime.Worker;
using Siemens.Automation.Setup.Lanlenor.Engine.Exec.Result;
using Siemens.Automation.Setup.Lanlenor.Engine.Prod;
namespace Siemens.Automation.Setup.Lanlenor.Engine.Exec
{
   public class ExecutionStep
   {
      private StepArt m_Step;
      private string m_StepInfo;
      private StepState m_State;
      private IInstallResult m_Result;
      private IInstallWorker m_Worker;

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

      public ExecutionStepSetupUnit(SetupUnit su)
         :base (StepArt.SetupUnit, su.Name)
      {
         m_SetupUnit = su;
         m_SetupUnitFromBundle = su as SetupUnitFromBundle;
      }

      public override string ToString()
      {
         string addInfo = " - ";
         if (SetupUnit != null)
         {
            addInfo += SetupUnit.SetupClass.ToString() + ", ";
         }
         addInfo += SetupUnit.Action.ToString();

         return string.Format("{0} ({1}), {2} - {3}", StepArt.SetupUnit, StepInfo, State, addInfo);
      }
   }

}
