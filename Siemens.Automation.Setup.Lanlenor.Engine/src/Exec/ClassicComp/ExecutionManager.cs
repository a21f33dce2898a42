using System;
using System.Collections.Generic;
using System.Data;
using Siemens.Automation.Setup.Core;
using Siemens.Automation.Setup.Core.Tools;

namespace Siemens.Automation.Setup.Lanlenor.Engine.Exec.ClassicComp
{
    /// <summary>
    /// Classic component management (singleton). Keeps the relations of plus packages (PP) to global
    /// components (GC) and keeps the client entries of the GCs in the registry in step with the
    /// installation: it removes the entries of PPs before they are uninstalled, writes them before PPs
    /// are installed or repaired, and finds the GCs that no PP uses anymore.
    /// </summary>
    public class ExecutionManager : MessageSender
    {
        #region private members
        /// <summary>
        /// This is a lazily created single instance. The lock keeps two threads from creating
        /// separate instances.
        /// </summary>
        private static ExecutionManager s_Instance;
        private static readonly object s_Lock = new object();

        private readonly RelationManager m_Relations = new RelationManager();
        private readonly List<string> m_UnusedComponents = new List<string>();
        /// <summary>
        /// Report stamps every message with this state, so SetState must run before a phase sends
        /// its messages.
        /// </summary>
        private ProcessingState m_State = ProcessingState.Unchanged;
        #endregion

        #region events
        /// <summary>Messages about the processing of the relations.</summary>
        public event MessageHandler ProcessingMessage;
        #endregion

        private ExecutionManager()
        {
        }

        /// <summary>The one instance.</summary>
        public static ExecutionManager GetInstance()
        {
            lock (s_Lock)
            {
                if (s_Instance == null)
                    s_Instance = new ExecutionManager();
                return s_Instance;
            }
        }

        #region properties
        /// <summary>The relations of plus packages and global components.</summary>
        public RelationManager Relations
        {
            get { return m_Relations; }
        }

        /// <summary>SPF codes of the installed GCs of the bundle that no client uses (after FinishProcessing).</summary>
        public List<string> UnusedComponents
        {
            get { return m_UnusedComponents; }
        }
        #endregion

        #region processing
        /// <summary>Starts a new processing of the filled relations.</summary>
        public void PrepareProcessing()
        {
            // The list is cleared so that unused components found in an earlier processing do not
            // carry over.
            m_UnusedComponents.Clear();
            SetState(ProcessingState.Unchanged);
            Report(false, string.Format("Relations prepared: {0} global components, {1} plus packages, {2} relations",
                m_Relations.DataSet.GlobalComponent.Rows.Count, m_Relations.DataSet.PlusPackage.Rows.Count,
                m_Relations.DataSet.PackageComponentRelation.Rows.Count), null, null);
        }

        /// <summary>Removes the client entries of the PPs that will be uninstalled.</summary>
        public void BeforeUninstall()
        {
            SetState(ProcessingState.BeforeUninstall);
            foreach (BundleDependencies.PackageComponentRelationRow rel in m_Relations.DataSet.PackageComponentRelation.Rows)
            {
                BundleDependencies.PlusPackageRow pp = rel.PlusPackageRow;
                BundleDependencies.GlobalComponentRow gc = rel.GlobalComponentRow;
                // Only relations whose plus package has the WillBeUninstalled flag are handled.
                if (pp == null || gc == null || !HasStatus(pp, BundleItemStatusChange.WillBeUninstalled))
                    continue;
                string client = GetClientEntry(pp);
                // An entry is removed only if it exists, so a second call reports nothing for
                // entries that are already gone.
                if (m_Relations.ClientEntryExists(gc.SPFCode, client))
                {
                    bool removed = m_Relations.RemoveClientEntry(gc.SPFCode, client);
                    Report(!removed, (removed ? "Client entry removed: " : "Client entry could not be removed: ") + client, pp.SPFCode, gc.SPFCode);
                }
            }
        }

        /// <summary>Checks that the GCs to uninstall are gone.</summary>
        public void AfterUninstall(object context)
        {
            SetState(ProcessingState.AfterUninstall);
            foreach (BundleDependencies.GlobalComponentRow gc in m_Relations.DataSet.GlobalComponent.Rows)
            {
                if (HasStatus(gc, BundleItemStatusChange.WillBeUninstalled) && m_Relations.IsComponentInstalled(gc.SPFCode))
                    Report(true, "Global component is still installed after uninstall: release " + m_Relations.GetReleaseOfComponent(gc.SPFCode), null, gc.SPFCode);
            }
        }

        /// <summary>Restores missing client entries of the PPs that will be repaired.</summary>
        public void BeforeRepair()
        {
            SetState(ProcessingState.BeforeRepair);
            // Key creation is off here, unlike BeforeInstallation.
            WriteClientEntries(BundleItemStatusChange.WillBeRepaired, false);
        }

        /// <summary>End of the repair phase.</summary>
        public void AfterRepair(object context)
        {
            SetState(ProcessingState.AfterRepair);
        }

        /// <summary>Writes the client entries of the PPs that will be installed (creating the GC keys).</summary>
        public void BeforeInstallation()
        {
            SetState(ProcessingState.BeforeInstallation);
            WriteClientEntries(BundleItemStatusChange.WillBeInstalled, true);
        }

        /// <summary>Checks that the GCs needed by installed PPs are installed.</summary>
        public void AfterInstallation(object context)
        {
            SetState(ProcessingState.AfterInstallation);
            foreach (BundleDependencies.PackageComponentRelationRow rel in m_Relations.DataSet.PackageComponentRelation.Rows)
            {
                BundleDependencies.PlusPackageRow pp = rel.PlusPackageRow;
                BundleDependencies.GlobalComponentRow gc = rel.GlobalComponentRow;
                if (pp == null || gc == null || !HasStatus(pp, BundleItemStatusChange.WillBeInstalled))
                    continue;
                if (!m_Relations.IsComponentInstalled(gc.SPFCode))
                    Report(GetBool(rel, "Critical"), "Global component needed by the plus package is not installed", pp.SPFCode, gc.SPFCode);
            }
        }

        /// <summary>Ends the processing and finds the installed GCs without clients.</summary>
        public void FinishProcessing(object context)
        {
            SetState(ProcessingState.Finished);
            m_UnusedComponents.Clear();
            foreach (BundleDependencies.GlobalComponentRow gc in m_Relations.DataSet.GlobalComponent.Rows)
            {
                // Only installed global components are checked. Null or empty client entries make
                // a component count as unused.
                if (!m_Relations.IsComponentInstalled(gc.SPFCode))
                    continue;
                string[] clients = m_Relations.GetClientEntries(gc.SPFCode);
                if (clients == null || clients.Length == 0)
                {
                    m_UnusedComponents.Add(gc.SPFCode);
                    Report(false, "Global component is installed but used by no client", null, gc.SPFCode);
                }
            }
        }

        /// <summary>
        /// Prepares the installation of a GC: clears the result values of a previous classic setup run in the
        /// Siemens Setup key (read back by InstallResultClassicComponent), writes the setup language and the
        /// optional "NAME=VALUE" option there, and registers the clients of PPs to be installed.
        /// </summary>
        public bool PrepareGCInstallation(string spfCode, string setupLanguage, string option)
        {
            SetContext("PrepareGCInstallation()");
            bool ok = true;
            try
            {
                string setupKey = RegistryEx.GetRootKeyName(RegistryEx.MsiRootKey.LocalMachine) + @"\" +
                                  RegistryEx.GetKnownSiemensKey(RegistryEx.KnownSiemensKeys.Setup);
                // Result values of an earlier classic setup run are deleted so that they cannot be
                // read back as the outcome of this run.
                foreach (string name in new string[] { "SetupSucceeded", "Restart", "LogFile", "MsiReturn" })
                {
                    string value = General.CombinePath(setupKey, name);
                    if (RegistryEx.ValueExists(value))
                        RegistryEx.DeleteValue(value);
                }
                RegistryEx.WriteValue(General.CombinePath(setupKey, "SetupLanguage"), setupLanguage ?? string.Empty);
                // An option without '=' is ignored. The split is at the first '=' only, so "A=B=C"
                // writes "B=C" under the name "A".
                if (!string.IsNullOrEmpty(option) && option.Contains("="))
                {
                    string[] parts = option.Split(new char[] { '=' }, 2);
                    RegistryEx.WriteValue(General.CombinePath(setupKey, parts[0]), parts[1]);
                }

                foreach (BundleDependencies.PackageComponentRelationRow rel in m_Relations.DataSet.PackageComponentRelation.Rows)
                {
                    BundleDependencies.PlusPackageRow pp = rel.PlusPackageRow;
                    BundleDependencies.GlobalComponentRow gc = rel.GlobalComponentRow;
                    // SPF codes are compared ignoring case.
                    if (pp == null || gc == null || string.Compare(gc.SPFCode, spfCode, StringComparison.OrdinalIgnoreCase) != 0)
                        continue;
                    if (HasStatus(pp, BundleItemStatusChange.WillBeInstalled) || HasStatus(pp, BundleItemStatusChange.WillBeRepaired))
                        ok &= m_Relations.AddClientEntry(gc.SPFCode, GetClientEntry(pp), true);
                }
                Report(!ok, "Installation of the global component prepared", null, spfCode);
            }
            catch (Exception ex)
            {
                RaiseLogMessage(ex);
                Report(true, "Preparing the installation failed: " + ex.Message, null, spfCode);
                ok = false;
            }
            // The catch does not rethrow, so the context is restored and false is returned after
            // an exception as well.
            RestoreContext();
            return ok;
        }
        #endregion

        #region private methods
        private void WriteClientEntries(BundleItemStatusChange status, bool forceKeyCreation)
        {
            foreach (BundleDependencies.PackageComponentRelationRow rel in m_Relations.DataSet.PackageComponentRelation.Rows)
            {
                BundleDependencies.PlusPackageRow pp = rel.PlusPackageRow;
                BundleDependencies.GlobalComponentRow gc = rel.GlobalComponentRow;
                if (pp == null || gc == null || !HasStatus(pp, status))
                    continue;
                string client = GetClientEntry(pp);
                if (!m_Relations.ClientEntryExists(gc.SPFCode, client))
                {
                    bool added = m_Relations.AddClientEntry(gc.SPFCode, client, forceKeyCreation);
                    Report(!added, (added ? "Client entry written: " : "Client entry could not be written: ") + client, pp.SPFCode, gc.SPFCode);
                }
            }
        }

        private static bool HasStatus(DataRow row, BundleItemStatusChange status)
        {
            object value = row["ExpectedStatusChange"];
            // A DBNull status counts as having no flag set.
            if (value == null || value == DBNull.Value)
                return false;
            // All bits of status must be set. For example, a stored value of 3 matches status 1
            // but not status 4.
            return (((BundleItemStatusChange)Convert.ToInt32(value)) & status) == status;
        }

        private static bool GetBool(DataRow row, string column)
        {
            object value = row[column];
            return value != null && value != DBNull.Value && Convert.ToBoolean(value);
        }

        private static string GetClientEntry(BundleDependencies.PlusPackageRow pp)
        {
            string client = pp["ClientEntry"] as string;
            // A plus package without a client entry of its own uses its SPF code as the client
            // name.
            return string.IsNullOrEmpty(client) ? pp.SPFCode : client;
        }

        private void SetState(ProcessingState state)
        {
            m_State = state;
            RaiseLogMessage(LogMessageSeverity.Verbose, "Classic component processing: " + state.ToString());
        }

        private void Report(bool isError, string details, string spfCodePP, string spfCodeGC)
        {
            // The handler is copied first so that an unsubscribe between the check and the call
            // cannot make it null. When nothing is subscribed, the message goes to the log
            // instead, with Error severity when isError is true.
            MessageHandler handler = ProcessingMessage;
            if (handler != null)
                handler(this, new MessageEventArgs(m_State, isError, details, spfCodePP, spfCodeGC));
            else
                RaiseLogMessage(isError ? LogMessageSeverity.Error : LogMessageSeverity.Information,
                    string.Format("{0} -> {1}: {2}", spfCodePP, spfCodeGC, details));
        }
        #endregion
    }
}
