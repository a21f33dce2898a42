// Stand-in for Siemens.Automation.Setup.Core.Runtime.Worker.IInstallWorker of the maker's library Siemens.Automation.Setup.Core (not served anywhere).
using System;
using Siemens.Automation.Setup.Core;

namespace Siemens.Automation.Setup.Core.Runtime.Worker
{
    /// <summary>
    /// A piece of setup work that runs asynchronously and reports its end with an int result.
    /// </summary>
    public interface IInstallWorker
    {
        /// <summary>Raised once when the work has ended; the sender is the worker.</summary>
        event EventHandler<OperationCompletedEventArgs<int>> Completed;

        /// <summary>Raised for progress and status reports while the work runs.</summary>
        event EventHandler<OperationProgressEventArgs<OperationProgressEventType>> Progress;

        /// <summary>Starts the work and returns at once.</summary>
        void StartAsync();
    }
}
