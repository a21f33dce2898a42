using System;

namespace Siemens.Automation.Setup.Lanlenor.Engine.AddOn
{
    /// <summary>
    /// Notifies the loaded add-ons (<see cref="AddOnCollector"/>) of an installer step: the start when created,
    /// the finish when disposed. The add-ons' answers are merged into the step's result.
    /// </summary>
    public class AddOnNotifier : IDisposable
    {
        #region private members
        private readonly InstallerAction m_Step;
        private readonly InstallerResult m_Result;
        private object m_Data;
        private bool m_Disposed;
        #endregion

        #region constructor

        /// <summary>
        /// Notifies the add-ons that <paramref name="step"/> starts.
        /// </summary>
        /// <param name="step">the installer step</param>
        /// <param name="result">the step's result; the add-ons' results are added to it</param>
        /// <param name="data">data handed to the add-ons</param>
        public AddOnNotifier(InstallerAction step, InstallerResult result, object data)
        {
            m_Step = step;
            // Without a result from the caller, a new Success result collects the add-ons'
            // answers.
            m_Result = result ?? new InstallerResult(step, InstallerError.Success);
            m_Data = data;
            // The start notification is sent by the constructor, so create the notifier only when
            // the step begins, and dispose it when the step ends.
            Merge(AddOnCollector.NotifyAddOns(m_Step, AddOnNotificationContext.Start, m_Data));
        }

        #endregion

        #region public properties

        /// <summary>The step's result including the add-ons' answers.</summary>
        public InstallerResult Result
        {
            get { return m_Result; }
        }

        /// <summary>The data handed to the add-ons with the finish notification.</summary>
        public object Data
        {
            get { return m_Data; }
            set { m_Data = value; }
        }

        #endregion

        #region IDisposable

        /// <summary>
        /// Notifies the add-ons that the step has finished.
        /// </summary>
        public void Dispose()
        {
            if (!m_Disposed)
            {
                // Set before notifying, so a second Dispose sends no second Finish notification.
                m_Disposed = true;
                Merge(AddOnCollector.NotifyAddOns(m_Step, AddOnNotificationContext.Finish, m_Data));
            }
        }

        #endregion

        #region private methods

        private void Merge(InstallerResult addOnResult)
        {
            // NotifyAddOns gives no children when no add-ons are loaded; nothing is attached then.
            if (addOnResult == null || addOnResult.ChildResults.Count == 0)
            {
                return;
            }
            m_Result.ChildResults.Add(addOnResult);
            InstallerResult worst = InstallerResult.GetWorstResult(addOnResult);
            // Only the worst add-on failure is copied, and only if the step has not failed yet, so
            // an existing error is never overwritten.
            if (worst != null && worst.Failed && !m_Result.Failed)
            {
                m_Result.SetInstallerResult(worst.Result, worst.ErrorMessage);
            }
        }

        #endregion
    }
}
