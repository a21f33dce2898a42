// Stand-in for Siemens.Automation.Setup.Core.Runtime.Worker.InstallWorkerTemplate of the maker's library Siemens.Automation.Setup.Core (not served anywhere).
using System;
using System.Globalization;
using System.Threading;
using Siemens.Automation.Setup.Core;

namespace Siemens.Automation.Setup.Core.Runtime.Worker
{
    /// <summary>
    /// Base of the workers: <see cref="StartAsync"/> takes the arguments from <see cref="GetStartArguments"/>
    /// on the caller's thread, runs <see cref="DoWorkInternal"/> on a background thread and raises
    /// <see cref="Completed"/> with the return value as int (an enum or number), or with the exception it threw.
    /// </summary>
    public abstract class InstallWorkerTemplate : MessageSender, IInstallWorker
    {
        #region events
        /// <summary>Raised once when the work has ended; the sender is the worker.</summary>
        public event EventHandler<OperationCompletedEventArgs<int>> Completed;

        /// <summary>Raised for status texts while the work runs.</summary>
        public event EventHandler<OperationProgressEventArgs<OperationProgressEventType>> Progress;
        #endregion

        #region constructors
        /// <summary>Creates the worker.</summary>
        protected InstallWorkerTemplate()
        {
        }
        #endregion

        #region public methods
        /// <summary>Starts the work on a background thread and returns at once.</summary>
        public void StartAsync()
        {
            object[] args = null;
            Exception error = null;
            try
            {
                args = GetStartArguments();
            }
            catch (Exception ex)
            {
                error = ex;
            }
            Thread thread = new Thread(() => Run(args, error));
            thread.IsBackground = true;
            thread.Name = GetType().Name;
            thread.Start();
        }
        #endregion

        #region protected methods
        /// <summary>The arguments for <see cref="DoWorkInternal"/>, taken when the work starts.</summary>
        protected abstract object[] GetStartArguments();

        /// <summary>Does the work (on a background thread); the result is an int or an enum value.</summary>
        protected abstract object DoWorkInternal(params object[] args);

        /// <summary>Logs a status text and reports it through <see cref="Progress"/>.</summary>
        protected void OnMessage(string message)
        {
            RaiseLogMessage(LogMessageSeverity.Information, message);
            EventHandler<OperationProgressEventArgs<OperationProgressEventType>> handler = Progress;
            if (handler != null)
                handler(this, new OperationProgressEventArgs<OperationProgressEventType>(message, -1, OperationProgressEventType.Message));
        }
        #endregion

        #region private methods
        private void Run(object[] args, Exception error)
        {
            int result = 0;
            if (error == null)
            {
                try
                {
                    object value = DoWorkInternal(args);
                    result = value == null ? 0 : Convert.ToInt32(value, CultureInfo.InvariantCulture);
                }
                catch (Exception ex)
                {
                    error = ex;
                }
            }
            if (error != null)
                RaiseLogMessage(LogMessageSeverity.Error, GetType().Name + " ended with an exception: " + error.Message, error.ToString());
            EventHandler<OperationCompletedEventArgs<int>> handler = Completed;
            if (handler != null)
                handler(this, new OperationCompletedEventArgs<int>(result, error, false));
        }
        #endregion
    }
}
