using System;
using Siemens.Automation.Setup.Core;
using Siemens.Automation.Setup.Lanlenor.Engine;
using Siemens.Automation.Setup.Lanlenor.Engine.AddOn;

namespace Lanlenor.AddOn.Probe
{
    /// <summary>A test add-on: writes each notification LANLENOR sends it into LANLENOR's log.</summary>
    public class ProbeAddOn : ILanlenorAddOn
    {
        /// <summary>
        /// Messages go to the log through this sender, so every test that checks for "ProbeAddOn"
        /// lines depends on it.
        /// </summary>
        private readonly MessageSender m_Log = new MessageSender("ProbeAddOn");

        public string GetAddOnName() { return "ProbeAddOn"; }

        public string GetAddOnAuthor() { return "Lanlenor.Tests"; }

        /// <summary>
        /// The add-on's version is the version of the assembly it is built into.
        /// </summary>
        public CVersion GetAddOnVersion() { return new CVersion(GetType().Assembly.GetName().Version.ToString()); }

        /// <summary>The LANLENOR version this add-on was built with.</summary>
        public CVersion GetMinimalRequiredLanlenorVersion() { return new CVersion(typeof(ILanlenorAddOn).Assembly.GetName().Version.ToString()); }

        public string GetBundleProductCode() { return string.Empty; }

        public InstallerResult InitializeAddOn(Installer installer)
        {
            m_Log.RaiseLogMessage(LogMessageSeverity.Info, "ProbeAddOn initialized");
            return new InstallerResult(InstallerAction.ExecutionInit, InstallerError.Success);
        }

        public InstallerResult ProcessNotification(Installer installer, InstallerAction step, AddOnNotificationContext context, object data)
        {
            // For a progress notification, data is an OperationProgressEventArgs; for anything
            // else the cast gives null and data is printed as it is.
            OperationProgressEventArgs progress = data as OperationProgressEventArgs;
            // The tests match "progress=N minutes=M" with a regular expression, so changing this
            // format breaks them.
            m_Log.RaiseLogMessage(LogMessageSeverity.Info, string.Format("ProbeAddOn notified: {0} {1} {2}", step, context,
                progress != null ? string.Format("progress={0} minutes={1}", progress.Progress, progress.Message) : data));
            // Every notification is answered with success for the step it came with.
            return new InstallerResult(step, InstallerError.Success);
        }
    }
}
