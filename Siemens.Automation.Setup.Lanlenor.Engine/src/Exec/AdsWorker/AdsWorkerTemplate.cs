using System;
using Siemens.Automation.Setup.Core;
using Siemens.Automation.Setup.Core.Runtime.Worker;
using Siemens.Automation.Setup.Lanlenor.Engine.Exec.Result;
using Siemens.Automation.Setup.Lanlenor.Engine.Prod;

namespace Siemens.Automation.Setup.Lanlenor.Engine.Exec.AdsWorker
{
    /// <summary>
    /// Base of the workers that execute a setup unit or a start application. It wraps a base worker
    /// (MsiWorker, ExeWorker, ...) that does the real work: PrepareWorker lets the concrete class configure
    /// the base worker, StartAsync starts it and its completion is evaluated in OnWorkerCompleted, which
    /// sets InstallResult and re-raises Completed with this worker as sender.
    /// </summary>
    public class AdsWorkerTemplate : MessageSender, IInstallWorker
    {
        #region private members
        private readonly IInstallWorker m_BaseWorker;
        private string m_Name;
        private SelectionAction m_Action = SelectionAction.Null;
        private IInstallResult m_InstallResult;
        #endregion

        #region events
        /// <summary>Raised when the work is done; the sender is this worker.</summary>
        public event EventHandler<OperationCompletedEventArgs<int>> Completed;

        /// <summary>Progress of the base worker; the sender is this worker.</summary>
        public event EventHandler<OperationProgressEventArgs<OperationProgressEventType>> Progress;
        #endregion

        #region construction
        /// <summary>Creates the worker around the base worker that does the real work.</summary>
        public AdsWorkerTemplate(IInstallWorker baseWorker)
        {
            m_BaseWorker = baseWorker;
            // baseWorker must not be null; a null throws here when the handlers are subscribed.
            m_BaseWorker.Completed += BaseWorker_Completed;
            m_BaseWorker.Progress += BaseWorker_Progress;
            // m_Name is still null here; this placeholder only keeps InstallResult non-null until
            // PrepareWorker runs.
            m_InstallResult = new InstallResultClass(m_Name, ResultCodeType.Error, ResultActionType.Other, "Worker has not been prepared");
        }
        #endregion

        #region properties
        /// <summary>Name of the setup unit (or key path of the start application).</summary>
        public string Name
        {
            get { return m_Name; }
        }

        /// <summary>The action to execute on the setup unit.</summary>
        public SelectionAction Action
        {
            get { return m_Action; }
        }

        /// <summary>The result of the worker; never null.</summary>
        public IInstallResult InstallResult
        {
            get { return m_InstallResult; }
            protected set
            {
                // Null is ignored so that InstallResult is never null.
                if (value != null)
                    m_InstallResult = value;
            }
        }
        #endregion

        #region public methods
        /// <summary>
        /// Takes name and action from the arguments and lets the concrete worker prepare the base worker.
        /// Only a result OK means that the worker may be started.
        /// </summary>
        public OperationResult<WorkerPrepareResult> PrepareWorker(AdsWorkerArguments args)
        {
            SetContext("PrepareWorker()");
            // With null arguments the previous name and action stay, and OnWorkerPrepare still
            // receives null.
            if (args != null)
            {
                m_Name = args.Name;
                m_Action = args.Action;
            }
            // Resets any result from an earlier run, so a worker that is prepared but never
            // started reports an error instead of a stale outcome.
            m_InstallResult = new InstallResultClass(m_Name, ResultCodeType.Error, GetResultActionType(), "Worker has not been executed");

            OperationResult<WorkerPrepareResult> result = OnWorkerPrepare(m_BaseWorker, args);
            if (result == null)
            {
                // A null from an override counts as Error, so callers never receive null.
                result = new OperationResult<WorkerPrepareResult>(WorkerPrepareResult.Error, "Worker preparation returned no result");
            }
            // Skip and NothingToDo mean the worker is not started, so this Skipped result is the
            // final one.
            if (result.Result == WorkerPrepareResult.Skip || result.Result == WorkerPrepareResult.NothingToDo)
            {
                m_InstallResult = new InstallResultClass(m_Name, ResultCodeType.Skipped, GetResultActionType(), "Execution skipped: " + result.Result.ToString());
            }
            RaiseLogMessage(LogMessageSeverity.Verbose, string.Format("Prepared worker for {0} ({1}): {2}", m_Name, m_Action, result.Result));
            // Pairs with the SetContext call at the start of this method.
            RestoreContext();
            return result;
        }

        /// <summary>Calls OnWorkerStart and starts the base worker.</summary>
        public void StartAsync()
        {
            // OnWorkerStart runs first so its log message comes before any event of the base
            // worker.
            OnWorkerStart();
            m_BaseWorker.StartAsync();
        }

        /// <summary>The action as it is written into the Citamis file.</summary>
        public string GetCitamisAction()
        {
            // Only these three actions have a Citamis name; Null and every other action give
            // "None".
            switch (m_Action)
            {
                case SelectionAction.AddLocal:
                    return "Install";
                case SelectionAction.Reinstall:
                    return "Repair";
                case SelectionAction.Remove:
                    return "Uninstall";
                default:
                    return "None";
            }
        }

        /// <summary>The kind of result that the action produces.</summary>
        public ResultActionType GetResultActionType()
        {
            switch (m_Action)
            {
                case SelectionAction.AddLocal:
                    return ResultActionType.Install;
                case SelectionAction.Reinstall:
                    return ResultActionType.Repair;
                case SelectionAction.Remove:
                    return ResultActionType.Uninstall;
                default:
                    return ResultActionType.Other;
            }
        }
        #endregion

        #region overridables
        /// <summary>Configures the base worker for the arguments. The base has nothing to prepare.</summary>
        protected virtual OperationResult<WorkerPrepareResult> OnWorkerPrepare(IInstallWorker baseWorker, AdsWorkerArguments args)
        {
            return new OperationResult<WorkerPrepareResult>(WorkerPrepareResult.OK);
        }

        /// <summary>Called just before the base worker starts.</summary>
        protected virtual void OnWorkerStart()
        {
            RaiseLogMessage(LogMessageSeverity.Verbose, string.Format("Starting worker for {0} ({1})", m_Name, m_Action));
        }

        /// <summary>
        /// Evaluates the completion of the base worker. Overrides set InstallResult and call the base last:
        /// it raises Completed with this worker as sender.
        /// </summary>
        protected virtual void OnWorkerCompleted(object sender, OperationCompletedEventArgs<int> e)
        {
            // Copying the handler to a local keeps an unsubscribe between the check and the call
            // from causing a null reference.
            EventHandler<OperationCompletedEventArgs<int>> handler = Completed;
            if (handler != null)
                handler(this, e);
        }
        #endregion

        #region base worker events
        /// <summary>
        /// Sets a default result from the run outcome before OnWorkerCompleted, so overrides may
        /// replace it and subscribers of Completed see the final result.
        /// </summary>
        private void BaseWorker_Completed(object sender, OperationCompletedEventArgs<int> e)
        {
            // default result; the concrete worker replaces it when it can evaluate the run
            if (e.Cancelled)
            {
                m_InstallResult = new InstallResultClass(m_Name, ResultCodeType.Cancel, GetResultActionType(), "Execution cancelled");
            }
            else if (e.Error != null)
            {
                m_InstallResult = new InstallResultClass(m_Name, ResultCodeType.Error, GetResultActionType(), "Exception during execution: " + e.Error.Message);
            }
            else
            {
                // Only a return value of 0 counts as Success; any other value, for example 1,
                // gives Error with the value in the text.
                m_InstallResult = new InstallResultClass(m_Name, e.ReturnValue == 0 ? ResultCodeType.Success : ResultCodeType.Error,
                    GetResultActionType(), "Return value: " + e.ReturnValue);
            }
            OnWorkerCompleted(sender, e);
        }

        /// <summary>
        /// Forwards progress with this worker as sender, using the same local copy of the handler
        /// as OnWorkerCompleted.
        /// </summary>
        private void BaseWorker_Progress(object sender, OperationProgressEventArgs<OperationProgressEventType> e)
        {
            EventHandler<OperationProgressEventArgs<OperationProgressEventType>> handler = Progress;
            if (handler != null)
                handler(this, e);
        }
        #endregion
    }
}
