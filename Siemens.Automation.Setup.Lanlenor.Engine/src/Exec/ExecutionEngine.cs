/*
 * Builds an ordered queue of installation steps from a product environment's changed setup units
 * and runs the steps one at a time through asynchronous workers. Initialize must run first: it
 * fills the queue with fixed leading and trailing steps around the setup-unit steps, collects
 * start-application entries into keyed and sorted dictionaries, and creates the progress
 * calculator. StartAsync starts the first step. Each worker's completion handler then records the
 * result, may ask the caller through ExecutionNeedUserInteraction, and calls StartNextStepAsync
 * again, so the queue advances as a chain of callbacks. Cancellation and reboot requests drain the
 * queue down to a few finishing steps. NotifyComplete ends the run and releases the wait that
 * Start blocks on.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Resources;
using System.Runtime.InteropServices;

using Siemens.Automation.Setup.Core;
using Siemens.Automation.Setup.Core.Runtime.Worker;
using Siemens.Automation.Setup.Lanlenor.Engine.AddOn;
using Siemens.Automation.Setup.Lanlenor.Engine.Environ;
using Siemens.Automation.Setup.Lanlenor.Engine.Environ.AdsLanlenorItems;
using Siemens.Automation.Setup.Lanlenor.Engine.Exec.AdsWorker;
using Siemens.Automation.Setup.Lanlenor.Engine.Exec.CustomWorker;
using Siemens.Automation.Setup.Lanlenor.Engine.Exec.Result;
using Siemens.Automation.Setup.Lanlenor.Engine.Prod;
using Siemens.Automation.Setup.Lanlenor.Engine.Prop;
using PropertyList = Siemens.Automation.Setup.Lanlenor.Engine.Prop.PropertyList;
using Property = Siemens.Automation.Setup.Lanlenor.Engine.Prop.Property;

namespace Siemens.Automation.Setup.Lanlenor.Engine.Exec
{
    /// <summary>
    /// This class provides the possibility to execute the differene actions which are required for the installation/deinstallation.
    /// </summary>
    /// <remarks>
    /// Example of use:
    /// <code lang="C#">
    /// ProductEnvironment prodEnvironment = ...;
    /// // prodEnvironment initialization
    /// ExecutionEngine engine = new ExecutionEngine();
    /// // Some property intialization ...
    /// engine.Initialize( prodEnvironment );
    /// engine.Start(); // Execute the installation.
    /// </code>
    /// </remarks>
    public class ExecutionEngine : MessageSender
    {
        #region Events
        /// <summary>
        /// This event is been raised when execution step finishes.
        /// </summary>
        public event EventHandler<LanlenorEventArgs<ExecutionStep>> ExecutionAfterStep;
        /// <summary>
        /// This event is been raised before execution step is going to start.
        /// </summary>
        public event EventHandler<LanlenorEventArgs<ExecutionStep>> ExecutionBeforeStep;
        /// <summary>
        /// This event is been raised when executing a step is started.
        /// </summary>
        public event EventHandler ExecutionStarted;
        /// <summary>
        /// This event is been raised when execution is paused on behalf of user interaction activity.
        /// </summary>
        public event EventHandler ExecutionPaused;
        /// <summary>
        /// This event is been raised when user interaction is required.
        /// </summary>
        /// <remarks>
        /// This event's handler should answers the user with some of the possible answers. It means that handler should set up
        /// Answer property of UserInteractionEventArgs object. The first answer from the range of possible will be used as
        /// default and should preferably define locale-specific and safe. In case there are no possible answers handler just
        /// could assign the value of StateObject parameter to the Info property of UserInteractionEventArgs object.
        /// This parameter's data type defined by individual event.
        /// </remarks>
        public event EventHandler<UserInteractionEventArgs> ExecutionNeedUserInteraction;
        /// <summary>
        /// This event is been raised when progress of execution was changed.
        /// </summary>
        public event EventHandler<OperationProgressEventArgs> ExecutionProgress;
        /// <summary>
        /// This event is been raised when execution is completed.
        /// </summary>
        public event EventHandler<OperationCompletedEventArgs<InstallerResult>> ExecutionCompleted;
        #endregion

        #region Public properties
        /// <summary>
        /// The execution script. Queue of the execution steps.
        /// </summary>
        public ExecutionStep[] ExecutionScript { get { return m_ExecutionQueue.ToArray(); } }
        /// <summary>
        /// Represents the properties which are used by ICustomActionWorker objects during the execution.
        /// This property is assigned inside Initialize() call and may throw an exception in case of unexpected cases.
        /// </summary>
        /// <seealso cref="ICustomActionWorker"/>
        public PropertyList Properties { get { return m_Properties; } }

        /// <summary>
        /// Detailed result of execution steps.
        /// </summary>
        public InstallResultClass DetailedResults { get { return m_DetailedResults; } }
        /// <summary>
        /// Result of the execution.
        /// </summary>
        public InstallerResult ExecutionResult { get { return m_ExecutionResult; } }
        /// <summary>
        /// Progress percentage of execution.
        /// </summary>
        public int ProgressPercentage { get { return m_ProgressPercentage; } }
        /// <summary>
        /// Confidential string.
        /// </summary>
        public const string s_LicenseTransferSilentProperty = "LicenseTransferSilent";
        /// <summary>
        /// Confidential string.
        /// </summary>
        public const string s_LicenseTransferSourceProperty = "LicenseTransferSource";
        #endregion

        #region Public methods

        /// <summary>
        /// Strips spaces outside double-quoted sections and also drops the quote characters.
        /// Splitting on the quote puts outside text at even indexes and quoted text at odd ones.
        /// Example: a b "c d" e splits into "a b ", "c d", " e", becomes "ab", "c d", "e", and
        /// joins to abc de. The result is appended to KeyPath to build the start-application
        /// dictionary keys, so parameters that differ only in spacing map to the same entry.
        /// </summary>
        public static string RemoveSpaceWithoutQuotes(string str)
        {
            string[] tmp = str.Split('\"');
            // Only even-index segments are touched, because with an even number of quotes every
            // odd-index segment lies between a pair of quotes.
            for (int i = 0; i < tmp.Length; i = i + 2)
                tmp[i] = tmp[i].Replace(" ", "");

            // Joins with an empty separator, so the quotes removed by Split are not put back.
            return String.Join("", tmp);
        }
        /// <summary>
        /// This method calculates the script of the execution needed to install products and bundle on the PC.
        /// </summary>
        /// <param name="prodEnviron">Product environment wich containt list of products and bundles.</param>
        /// <returns>A InstallerResult object which containt the result of initialization.</returns>
        public InstallerResult Initialize(ProductEnvironment prodEnviron)
        {
            // The result starts out as a failure and is attached to the installer's child results
            // before any check runs. An exception or early return therefore still leaves a failure
            // entry. Each call adds another child result.
            m_ExecutionResult = new InstallerResult(InstallerAction.Execution, InstallerError.InstallFailure, "Unexpected Error");
            Installer.Result.ChildResults.Add(m_ExecutionResult);
            if (prodEnviron == null)
                throw new ArgumentNullException("prodEnviron");
            // A running engine keeps its queue. The call only reports InstallAlreadyRunning, and
            // the queue is neither cleared nor rebuilt.
            if (IsBusy)
            {
                m_ExecutionResult.SetInstallerResult(InstallerError.InstallAlreadyRunning);
                return m_ExecutionResult;
            }
            SetContext("Initialize()");
            Installer.PrintOutStatusLog();
            Installer.InitializeSummaryLog();
            // Clearing the environment makes IsInitialized false until the queue is completely
            // rebuilt and the environment is assigned again near the end of this method.
            m_ProdEnvironment = null;
            m_ExecutionQueue.Clear();

            m_Properties = new PropertyList(Installer.GlobalProperties);

            List<SetupUnit> changedUnits = prodEnviron.GetChangedUnits();

            // The notifier is given the changed units now and receives the finished queue as its
            // Data just before it is disposed at the end of this method.
            AddOnNotifier notifier = new AddOnNotifier(InstallerAction.ExecutionInit, m_ExecutionResult, changedUnits);

            // The start-application dictionaries compare keys case-insensitively. Entries whose
            // KeyPath plus normalized parameter differ only in letter case therefore collapse into
            // one.
            m_StartApplAfter = new Dictionary<string, List<AdsWorkerArgumentsExe>>(StringComparer.OrdinalIgnoreCase);
            m_StartApplBefore = new Dictionary<string, AdsWorkerArgumentsExe>(StringComparer.OrdinalIgnoreCase);

            // These sorted dictionaries map an order key to a key of m_StartApplBefore or
            // m_StartApplAfter. The StartAppl steps are enqueued by walking their values, so queue
            // order follows the order key, not discovery order.
            m_StartApplAfterSort = new SortedDictionary<string,string>(StringComparer.OrdinalIgnoreCase);
            m_StartApplBeforeSort = new SortedDictionary<string,string>(StringComparer.OrdinalIgnoreCase);
            

            // The leading steps always run in this order: running-process check, inventory, then
            // the first Citamis step. The security feature query comes next, except in ARP mode.
            m_ExecutionQueue.Enqueue(new ExecutionStep(StepArt.RunningProcesses));
            m_ExecutionQueue.Enqueue(new ExecutionStep(StepArt.InventoryBefore, "A"));
            m_ExecutionQueue.Enqueue(new ExecutionStep(StepArt.Citamis, "Before"));
            if (!Installer.CommandLine.ARPMode)
            {
                // under ARP mode, there is no need to call
                m_ExecutionQueue.Enqueue(new ExecutionStep(StepArt.SecurityControlFeature, "ReturnFeatures"));
            }
            // it makes sense  to reenter "already installed" (src data) entries (which were installed 
            // before the interruption) to the startappl pool in case we repair/modify the setup
            foreach (string setupunit in Installer.InterruptedInstallation.SetupUnitsAlreadyRun.Keys)
            {
                // attention: the action which was performed before is used here (not the current action)!!!
                SelectionAction suAction = Installer.InterruptedInstallation.SetupUnitsAlreadyRun[setupunit];
                // SelectionAction.Null marks a unit that ran without an action, so it contributes
                // no start-application entries.
                if (suAction != SelectionAction.Null)
                {
                    // only src data entries from already executed installations 
                    // are of interest, since these entries should not be executed again (done already)
                    if ( Installer.ProductEnvironment.SetupUnits[setupunit] is SetupUnit )
                    {
                        // Passing the earlier action plus bAlreadyRun collects only the
                        // after-entries of units finished before an interruption. Their
                        // before-entries are not collected, because those ran in the earlier
                        // session.
                        SearchForStartApplEntries((SetupUnit)Installer.ProductEnvironment.SetupUnits[setupunit], suAction, true);
                    }
                }
            }
           
            // Units changed in this session are scanned with their current action. Keys already
            // added from interrupted units are extended, not duplicated.
            foreach (SetupUnit su in changedUnits)
                SearchForStartApplEntries(su);

            // Values come out in order-key order, so before-steps run sorted by their Index and
            // then by discovery order.
            foreach (string suline in m_StartApplBeforeSort.Values)
            {
                m_ExecutionQueue.Enqueue(new ExecutionStep(StepArt.StartApplBefore, suline));
            }
            
            m_ExecutionQueue.Enqueue(new ExecutionStep(StepArt.ClassicCompPrepare));
            m_ExecutionQueue.Enqueue(new ExecutionStep(StepArt.ProductRegistration, "Before"));

            bool needPendingDataWrite = false;
            bool isRemovePosible = false;
            SetupUnit previousEnabledUnit = null;
            RaiseLogMessage(LogMessageSeverity.Startup, "ADD SetupUnits to Execution Queue;");
            foreach (SetupUnit currentUnit in changedUnits)
            {
                // When resuming an interrupted installation, units recorded as already run get no
                // step. They also do not update previousEnabledUnit, so the transition and
                // checkpoint logic below ignores them.
                if (Installer.InterruptedInstallation.InterruptedInstallationDetected && Installer.InterruptedInstallation.SetupUnitsAlreadyRun.ContainsKey(currentUnit.Name))
                {
                    RaiseLogMessage(LogMessageSeverity.Info, "Skip SetupUnit already run (InterruptedInstallation mode):" + currentUnit.GetSelectionStateString());
                    continue;
                }

                // ClassicCompAfterUninstall is inserted where removals give way to installs. It is
                // also inserted before the first install when no unit came before it. Example:
                // Remove A, Remove B, AddLocal C queues the step between B and C; a lone AddLocal
                // C queues it before C.
                if (currentUnit.Action == SelectionAction.AddLocal)
                {
                    if (previousEnabledUnit == null || previousEnabledUnit.Action == SelectionAction.Remove)
                        m_ExecutionQueue.Enqueue(new ExecutionStep(StepArt.ClassicCompAfterUninstall));
                }

                ExecutionStepSetupUnit addedStep = new ExecutionStepSetupUnit(currentUnit);
                SetupUnitFromBundle suBundle = currentUnit as SetupUnitFromBundle;
                if (suBundle != null)
                {
                    // Looks for a checkpoint between the previous queued unit and this bundle unit
                    // in the install order. The checkpoint step is queued ahead of the unit, and
                    // the first bundle unit of the loop gets none.
                    ExecutionStep step = SearchForCheckpointsBetween(prodEnviron, previousEnabledUnit, suBundle);
                    if (step != null)
                        m_ExecutionQueue.Enqueue(step);
                    // Any bundle unit with an MsiSetup that is not being removed turns on the
                    // later HspInstall and MspInstall steps.
                    if (suBundle.MsiSetup != null && suBundle.Action != SelectionAction.Remove)
                        needPendingDataWrite = true;
                    // Units that need security-control activity are wrapped by two Secon steps,
                    // phase 0 before and phase 1 after. Both are queued even when the unit's own
                    // step is left out because its action is Null.
                    if (suBundle.SeconProduct.NeedsSeconActivity)
                        m_ExecutionQueue.Enqueue(new ExecutionStepSecon(addedStep, 0));
                    if (suBundle.Action != SelectionAction.Null)
                        m_ExecutionQueue.Enqueue( addedStep );
                    if (suBundle.SeconProduct.NeedsSeconActivity)
                        m_ExecutionQueue.Enqueue(new ExecutionStepSecon(addedStep, 1));
                }
                else
                    m_ExecutionQueue.Enqueue(addedStep);
                
                // Every unit that was not skipped becomes the reference for the next iteration,
                // whatever its action.
                previousEnabledUnit = currentUnit;
            }
            RaiseLogMessage(LogMessageSeverity.Complete, "END ADD SetupUnits to Execution Queue;");
            // If the last unit is a removal, ClassicCompAfterUninstall goes after all units.
            // isRemovePosible then suppresses the license-transfer step further down.
            if (previousEnabledUnit != null && previousEnabledUnit.Action == SelectionAction.Remove)
            {
                isRemovePosible = true;
                m_ExecutionQueue.Enqueue(new ExecutionStep(StepArt.ClassicCompAfterUninstall));
            }
            m_ExecutionQueue.Enqueue(new ExecutionStep(StepArt.ClassicCompAfterInstall));
            m_ExecutionQueue.Enqueue(new ExecutionStep(StepArt.ClassicCompRollback));
            if (needPendingDataWrite)
            {
                m_ExecutionQueue.Enqueue(new ExecutionStep(StepArt.HspInstall));
                m_ExecutionQueue.Enqueue(new ExecutionStep(StepArt.MspInstall));
            }
            foreach (string suline in m_StartApplAfterSort.Values)
            {
                m_ExecutionQueue.Enqueue(new ExecutionStep(StepArt.StartApplAfter, suline));
            }
            m_ExecutionQueue.Enqueue(new ExecutionStep(StepArt.ProductRegistration, "After"));
            m_ExecutionQueue.Enqueue(new ExecutionStep(StepArt.SetupIsComplete));
            m_ExecutionQueue.Enqueue(new ExecutionStep(StepArt.InventoryAfter, "Z"));
            // The license-transfer step is queued only when the last unit is not a removal. Its
            // StepInfo is the text "True" or "False" from bool.ToString.
            if (!isRemovePosible)
            {
                bool licenseTransferEnabled = Installer.Parameterization.LiceseTransferEnabled();
                m_ExecutionQueue.Enqueue(new ExecutionStep(StepArt.LicenseTransfer, licenseTransferEnabled.ToString()));
            }
            m_ExecutionQueue.Enqueue(new ExecutionStep(StepArt.Citamis, "After"));
            m_ExecutionQueue.Enqueue(new ExecutionStep(StepArt.SetupSummary));
            // The report step is the last queued step and is left out when the command line asks
            // for no report.
            if (!Installer.CommandLine.NoReport)
                m_ExecutionQueue.Enqueue(new ExecutionStep(StepArt.SetupReport));

            // The environment is assigned only after the queue is complete, so IsInitialized turns
            // true only on a successful build.
            m_ProdEnvironment = prodEnviron;
            RaiseLogMessage(LogMessageSeverity.Startup, "Execution Queue created; print out:");
            foreach (ExecutionStep current in m_ExecutionQueue)
            {
                RaiseLogMessage(current.ToString());
            }
            RaiseLogMessage(LogMessageSeverity.Complete, "END of Execution Queue; print out");
            m_ExecutionResult.SetInstallerResult(InstallerError.Success);
            // Progress resumes from the percentage stored by an interrupted installation, or from
            // whatever value that record holds for a fresh run.
            m_ProgressPercentage = Installer.InterruptedInstallation.ProgressPercentage;

            // A new progress calculator is created on every Initialize. Its progress events go
            // through m_ProgressCalculator_ExecutionProgress, which clamps the value and notifies
            // add-ons.
            m_ProgressCalculator = new ExecutionTime();
            m_ProgressCalculator.Initialize(this);
            m_ProgressCalculator.ExecutionProgress += new EventHandler<OperationProgressEventArgs>(m_ProgressCalculator_ExecutionProgress);

            notifier.Data = m_ExecutionQueue;
            notifier.Dispose();
            RestoreContext();
            return m_ExecutionResult;
        }

        
        /// <summary>
        /// Scans the install order from startUnit's name up to endUnit's name. It returns a step
        /// for the last name starting with CHECKPOINT whose mode letters fit the current
        /// installation mode, because each match overwrites the previous one. It returns null if
        /// either unit is null, if no such name exists, or if startUnit is never found.
        /// </summary>
        private ExecutionStep SearchForCheckpointsBetween(ProductEnvironment prodEnviron, SetupUnit startUnit, SetupUnit endUnit)
        {
            ExecutionStep foundCheckpoint = null;
            if (startUnit != null && endUnit != null)
            {
                bool startIsFound = false;
                foreach (string suName in prodEnviron.InstallOrder)
                {
                    if (String.Compare(suName, startUnit.Name, StringComparison.OrdinalIgnoreCase) == 0)
                        startIsFound = true;
                    // IndexOf equal to 0 means the name begins with CHECKPOINT, ignoring case.
                    // Names that merely contain it elsewhere do not count.
                    if (startIsFound && suName.IndexOf("CHECKPOINT", StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        // checkpoint name schema: Checkpoint_<step mode>_<message>
                        // or Checkpoint_<step mode>             
                        string stepMode = "IRMU";
                        // Without a message token the checkpoint step carries RE as its StepInfo,
                        // which CheckpointWorker receives.
                        string message = "RE";
                        // Splitting into at most four tokens leaves any further underscores inside
                        // the fourth token. Checkpoint_IR_Msg gives three tokens: mode IR and the
                        // default message. Checkpoint_IR_Msg_Rest gives mode IR and message Msg.
                        // Checkpoint_U gives two tokens and keeps the defaults IRMU and RE, so it
                        // matches every mode.
                        string[] checkpointNameTokens = suName.Split(new string[] { "_" }, 4, StringSplitOptions.None);
                        if (checkpointNameTokens.Length == 3)
                        {
                            // schema: Checkpoint_<step mode>_<message>
                            stepMode = checkpointNameTokens[1];
                        }
                        else if (checkpointNameTokens.Length == 4)
                        {
                            // schema: Checkpoint_<step mode>_<message>_<message>
                            stepMode = checkpointNameTokens[1];
                            message = checkpointNameTokens[2];
                        }
                        else
                        {
                            // schema: Checkpoint_<step mode>   fallback: run always
                        }
                        // Upper-casing makes the mode letters case-insensitive. I, R, M and U
                        // stand for install, repair, modify/upgrade and remove, as the switch
                        // below shows.
                        stepMode = stepMode.ToUpper();
                        // The mode comes from Installer.ProductEnvironment, not from the
                        // prodEnviron argument used for the install order.
                        switch (Installer.ProductEnvironment.InstallationMode)
                        {
                            case ProductEnvironment.InstallMode.Install:
                                if (stepMode.Contains("I"))
                                {
                                    foundCheckpoint = new ExecutionStep(StepArt.Checkpoint, message);
                                }
                                break;
                            case ProductEnvironment.InstallMode.Repair:
                                if (stepMode.Contains("R"))
                                {
                                    foundCheckpoint = new ExecutionStep(StepArt.Checkpoint, message);
                                }
                                break;
                            // Modify and Upgrade share the M letter.
                            case ProductEnvironment.InstallMode.Modify:
                            case ProductEnvironment.InstallMode.Upgrade:
                                if (stepMode.Contains("M"))
                                {
                                    foundCheckpoint = new ExecutionStep(StepArt.Checkpoint, message);
                                }
                                break;
                            case ProductEnvironment.InstallMode.Remove:
                                // in this case the checkpoint has to be configured using the uninstall string
                                if (stepMode.Contains("U"))
                                {
                                    foundCheckpoint = new ExecutionStep(StepArt.Checkpoint, message);
                                }
                                break;
                            default:
                                // should never happen
                                break;
                        }
                    }
                    // The end check comes after the checkpoint check and stops the scan at
                    // endUnit. If endUnit's name is not in the install order, the scan runs to the
                    // end of the list.
                    if (String.Compare(suName, endUnit.Name, StringComparison.OrdinalIgnoreCase) == 0)
                        break;
                }
            }
            return foundCheckpoint;

        }

        /// <summary>
        /// Values above 100 are capped before add-ons and subscribers see them. The same event args
        /// object is passed on, so both see the capped value.
        /// </summary>
        void m_ProgressCalculator_ExecutionProgress(object sender, OperationProgressEventArgs e)
        {
            if (e.Progress > 100)
                e.Progress = 100;

            AddOnCollector.NotifyAddOns(InstallerAction.ExecutionStep, AddOnNotificationContext.Progress, e);
            if (this.ExecutionProgress != null)
                this.ExecutionProgress(sender, e);
        }

        /// <summary>
        /// Collects start-application entries for units whose MsiSetup is an MsiSetupPlus. An entry
        /// is taken when its StartAt flags include the combined set: Bundle plus Install, Repair or
        /// Uninstall, depending on the action. Other actions add no flag, leaving only Bundle.
        /// </summary>
        private void SearchForStartApplEntries(SetupUnit su, SelectionAction suAction = SelectionAction.Null, bool bAlreadyRun = false)
        {
            SetupUnitFromBundle suBundle = su as SetupUnitFromBundle;
            SetupUnitFromMsiCache suMsi = su as SetupUnitFromMsiCache;

            MsiSetupPlus msiPlus = null;
            if (suBundle != null)
                msiPlus = suBundle.MsiSetup as MsiSetupPlus;
            else if (suMsi != null)
                msiPlus = suMsi.MsiSetup as MsiSetupPlus;

            if (msiPlus != null)
            {
                AttributesManager<StartApplication.StartAtFlag> startAt = new AttributesManager<StartApplication.StartAtFlag>(StartApplication.StartAtFlag.Bundle);
                // An explicit suAction, the action from an interrupted session, takes precedence
                // over the unit's current action.
                SelectionAction suToCheck = (suAction != SelectionAction.Null) ? suAction : su.Action;
                switch (suToCheck)
                {
                    case SelectionAction.AddLocal:
                        startAt.Set(StartApplication.StartAtFlag.Install);
                        break;
                    case SelectionAction.Reinstall:
                        startAt.Set(StartApplication.StartAtFlag.Repair);
                        break;
                    case SelectionAction.Remove:
                        startAt.Set(StartApplication.StartAtFlag.Uninstall);
                        break;
                }
                // Each unit gets its own copy of the bundle properties, which becomes the
                // PropertyResolver of every start-application argument created for this unit
                // below.
                PropertyList properties = new PropertyList(Installer.BundleProperties);

                // Builds an install-directory property read from the registry value Path under the
                // unit's edition key plus \Global, with the architecture argument chosen by
                // Is64Bit. It is given the same property list that resolves the arguments.
                int targetArchitecture = (msiPlus.Is64Bit) ? 12 : 2;
                RegistryProperty ip = new RegistryProperty(WellKnownProductProperty.InstallDir.FriendlyName, targetArchitecture, msiPlus.GetEditionKey() + @"\Global", "Path", properties);
                ip.IsFolderPath = true;

                // Before-entries are skipped for units from an interrupted session, since their
                // before-applications ran in that session.
                if (!bAlreadyRun)
                {
                    // search for StartApplBefore entries
                    foreach (StartApplication startAppl in msiPlus.StartApplBefore)
                    {
                        string tmpParam = RemoveSpaceWithoutQuotes(startAppl.Parameter);

                        // For before-entries the first unit to supply a key wins. Later units with
                        // the same KeyPath and normalized parameter are ignored.
                        if (startAppl.StartAt.IsSet(startAt.Value) && !m_StartApplBefore.ContainsKey(startAppl.KeyPath + tmpParam))
                        {
                            RaiseLogMessage(LogMessageSeverity.Info, string.Format("Adding StartApplBefore entry from {0} to the execution queue: {1}", su.Name, startAppl));
                            // The argument records the unit's current action and the unit itself,
                            // which the worker uses when it runs.
                            AdsWorkerArgumentsExe argument = new AdsWorkerArgumentsExe(startAppl, su.Action, su);
                            argument.PropertyResolver = properties;
                            m_StartApplBefore.Add(startAppl.KeyPath + tmpParam, argument);

                            // Order key is the entry's Index padded to three digits plus the count
                            // of entries so far. Example: Index 5 with two earlier entries gives
                            // 005_002. Sorting is by Index first, and the counter suffix keeps
                            // keys unique when Indexes repeat.
                            m_StartApplBeforeSort.Add(String.Format("{0}_{1}", startAppl.Index.ToString("000"), m_StartApplBeforeSort.Count.ToString("000")), (startAppl.KeyPath + tmpParam));
                        }
                    }
                }
                // search for StartApplAfter xml entries
                foreach (StartApplication startAppl in msiPlus.StartApplAfter)
                {
                    string tmpParam = RemoveSpaceWithoutQuotes(startAppl.Parameter);
                    if (startAppl.StartAt.IsSet(startAt.Value))
                    {
                        // The first unit to supply an after-entry creates its list and its single
                        // sorted queue slot.
                        if (!m_StartApplAfter.ContainsKey(startAppl.KeyPath + tmpParam))
                        {
                            RaiseLogMessage(LogMessageSeverity.Info, string.Format("Adding StartApplAfter entry from {0} to the execution queue: {1}", su.Name, startAppl));
                            AdsWorkerArgumentsExe argument = new AdsWorkerArgumentsExe(startAppl, su.Action, su);
                            argument.PropertyResolver = properties;
                            m_StartApplAfter.Add(startAppl.KeyPath + tmpParam, new List<AdsWorkerArgumentsExe> { argument });
                            m_StartApplAfterSort.Add(String.Format("{0}_{1}", startAppl.Index.ToString("000"), m_StartApplAfterSort.Count.ToString("000")), (startAppl.KeyPath + tmpParam));
                        }
                        else
                        {
                            // Later units with the same key only add their argument to the
                            // existing list. At run time StartNextStepAsync picks the first
                            // argument whose parent unit installed successfully, so one
                            // application runs at most once.
                            RaiseLogMessage(LogMessageSeverity.Info, string.Format("Adding for already existing StartApplAfter entry from {0} to the execution queue: {1}", su.Name, startAppl));
                            AdsWorkerArgumentsExe argument = new AdsWorkerArgumentsExe(startAppl, su.Action, su);
                            argument.PropertyResolver = properties;
                            m_StartApplAfter[startAppl.KeyPath + tmpParam].Add(argument);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Gets if the object is busy, has been started, however, the execution is not completed.
        /// </summary>
        public bool IsBusy { get { return m_IsBusy; } }

        /// <summary>
        /// Gets a value that indicates whether Engine is initialized.
        /// </summary>
        public bool IsInitialized { get { return m_ProdEnvironment != null; } }

        ///<summary>
        /// This method starts the execution of the actions which are required for the installation/deinstallation.
        /// </summary>
        /// <returns>Result of the executions.</returns>
        /// <remarks>
        /// The method is synchronous it means the function returns when the execution is finished.
        /// </remarks>
        public InstallerResult Start()
        {
            // The manual-reset handle is created only if none exists. NotifyComplete sets it,
            // which lets the wait below return.
            if (m_Signal == null)
            {
                m_Signal = new EventWaitHandle(false, EventResetMode.ManualReset);
            }
            InstallerResult result = StartAsync();

            // The call waits only when the first step actually started. Early failures such as low
            // disk space call NotifyComplete and return a failure, so waiting would be pointless.
            // A pause keeps Start waiting until Resume drives the queue to completion.
            if ( result.Result == InstallerError.Success ) 
            {
                m_Signal.WaitOne();
            }
            // Clearing the handle stops later completions from setting a handle that no caller is
            // waiting on.
            m_Signal = null;
            // Returns the overall result, which the summary computes, not the result of starting
            // the first step.
            return this.ExecutionResult;
        }

        /// <summary>
        /// This method resumes execution engine in case it has been paused due to user's interaction.
        /// </summary>
        /// <param name="answer">User's answer in response to UserInteractionEvent event.</param>
        /// <remarks>This method should be called in asynchronous way and thus does not block execution thread.</remarks>
        public void Resume(UserInteractionAnswer answer)
        {
            // Resume is accepted only while the engine is paused (not busy) and steps remain
            // queued. Otherwise the call is logged and ignored.
            SetContext("Resume()");
            int targetQueueCount = 0;
            if (m_ExecutionQueue != null)
                targetQueueCount = m_ExecutionQueue.Count;
            if (m_IsBusy || targetQueueCount == 0)
            {
                RaiseLogMessage(LogMessageSeverity.Verbose, string.Format("Attempt to resume execution will be ignored. Busy: {0}; Steps count: {1}", m_IsBusy, targetQueueCount)); 
                return;
            }
            RaiseLogMessage(LogMessageSeverity.Verbose, "Resuming execution enginge from the pause state. User's answer: " + answer.ToString());
            // Busy is set before the next step starts, so a second Resume arriving meanwhile is
            // ignored.
            m_IsBusy = true;

            if (answer == UserInteractionAnswer.Cancel)
            {
                // Cancel drains the queue down to the finishing steps and then continues with
                // them. The call passes false, so StartNextStepAsync first records the paused step
                // if it has a result.
                QueueCancellation(false);
                StartNextStepAsync(false);
            }
            else if (answer == UserInteractionAnswer.Retry)
            {
                // Retry runs the paused step again without dequeuing.
                StartNextStepAsync(true); // retry
            }
            else if (answer == UserInteractionAnswer.Skip)
            {
                // Skip moves to the next queued step.
                StartNextStepAsync(false); // not retry
            }
            RestoreContext();
        }

        /// <summary>
        /// This method cancel the execution of the actions which are required for the installation/deinstallation.
        /// </summary>
        /// <remarks>
        /// The method is asynchronous, since PP-MSI produces some loop/blocking issue.
        /// </remarks>
        public void CancelAsync()
        {
            // Cancellation is a flag, not an interruption. A running worker finishes, and the flag
            // is acted on when StartNextStepAsync next runs.
            SetContext("CancelAsync()");
            RaiseLogMessage(LogMessageSeverity.Verbose, "Setting pending cancellation...");
            m_CancellationPending = true;
            // When nothing is running, for example while paused, StartNextStepAsync is called at
            // once so the cancellation takes effect.
            if (!this.IsBusy)
                StartNextStepAsync(false);
            RestoreContext();
        }

        ///<summary>
        /// This method initiates the execution of the actions which are required for the installation/deinstallation.
        /// </summary>
        public InstallerResult StartAsync()
        {
            return StartAsync(false);
        }

        /// <summary>
        /// This method initiates the execution of the actions which are required for the installation/deinstallation.
        /// </summary>
        /// <param name="retry">Specifies whether current step is executed again (subsequent to previous try)</param>
        public InstallerResult StartAsync(bool retry)
        {
            // Refuses to start while a step is running or before Initialize has built the queue,
            // and reports this through the shared execution result.
            if (IsBusy)
            {
                RaiseLogMessage(LogMessageSeverity.Verbose, "Execution IsBusy! Return with InstallAlreadyRunning from StartAsync()!");
                m_ExecutionResult.SetInstallerResult(InstallerError.InstallAlreadyRunning);
                return m_ExecutionResult;
            }
            if (!IsInitialized)
            {
                RaiseLogMessage(LogMessageSeverity.Verbose, "Execution is not initialized! Return with InstallServiceFailure from StartAsync()!");
                m_ExecutionResult.SetInstallerResult(InstallerError.InstallServiceFailure);
                return m_ExecutionResult;
            }
            // check Disk Cost
            if (m_StepResults == null && !Installer.IsDiskCostSufficient(false))
                {
                    SetContext("StartAsync()");
                    RaiseLogMessage(LogMessageSeverity.Error, "OUT OF DISK SPACE");
                    m_ExecutionResult.SetInstallerResult(InstallerError.DiskFull, "Out of disk space");
                    // Even though no step ran, the summary and completion are still produced: exit
                    // code, log section end, ExecutionCompleted and the Start wait handle. With no
                    // completed steps the summary leaves the DiskFull result in place.
                    PrintOutLogSummary();
                    NotifyComplete();
                    RestoreContext();
                    return m_ExecutionResult;
                }
            if (m_StepResults == null)
            {
                // first execution case, check compatibilities.
                CompatibilityResult compatibilityResult = CompatibilityWorker.CheckCompatibility(m_ProdEnvironment, 1031);
                if (compatibilityResult.IsError)
                {
                    SetContext("StartAsync()");
                    RaiseLogMessage(LogMessageSeverity.Error, "INCOMPATIBLE product selection");
                    m_ExecutionResult.SetInstallerResult(InstallerError.ProductIncompatibility, "INCOMPATIBLE product selection");
                    PrintOutLogSummary();
                    NotifyComplete();
                    RestoreContext();
                    return m_ExecutionResult;
                }
            }
            // Busy is set before ExecutionStarted is raised, so a handler that calls StartAsync
            // again gets InstallAlreadyRunning.
            m_IsBusy = true;
            if (this.ExecutionStarted != null)
                this.ExecutionStarted(this, new EventArgs());
            if (m_StepResults == null)
            {
                // First-start work: mark the system as changed, open the execution log section,
                // persist installation information (unless continuing an interrupted one), log
                // product properties, and seed the per-step result map.
                Installer.SystemHasBeenChanged = true;

                LogFile logFile = LogFile.GetInstance();
                logFile.InstallationStarts();
                logFile.WriteStartSection("Execution");
                
                
                if (!Installer.InterruptedInstallation.InterruptedInstallationDetected)
                    SaveInstallationInformation();
                LogProductProperties();
                // first execution case.
                m_StepResults = new Dictionary<ExecutionStep, OperationCompletedEventArgs<int>>();
                foreach (ExecutionStep step in m_ExecutionQueue)
                {
                    // Every queued step gets a placeholder completion with return value -1 until
                    // its worker reports.
                    m_StepResults.Add(step, new OperationCompletedEventArgs<int>(-1, null, false));
                }
                // The overall result stays a failure until PrintOutLogSummary computes the real
                // outcome from the completed steps.
                m_ExecutionResult.SetInstallerResult(InstallerError.InstallFailure);
                m_StepsCount = m_ExecutionQueue.Count;
                m_StepProgress = 0;
                m_ProgressCalculator.StartExecution();
            }
            else
            {
                // A start after a pause only resumes the progress timing. The queue and completed
                // steps are kept.
                m_ProgressCalculator.ResumeExecution();
            }

            // The remaining work continues asynchronously through worker completion callbacks.
            return StartNextStepAsync(retry);
        }

        private void LogProductProperties()
        {
            // write properties of the product used in the executions.
            foreach (Product p in m_ProdEnvironment.Products)
            {
                RaiseLogMessage(LogMessageSeverity.Startup, "PRODUCT PROPERTIES for : " + p);
                foreach (Property property in p.Properties)
                {
                    RaiseLogMessage(property.ToString());
                }
                RaiseLogMessage(LogMessageSeverity.Complete, "END PRODUCT PROPERTIES list");
            }
        }

        /// <summary>
        /// Rewrites the persisted record of the running installation. The already-run units and
        /// progress percentage are read first because Remove and ClearFields discard them. They are
        /// put back before Serialize, so resume data survives the rewrite.
        /// </summary>
        private void SaveInstallationInformation()
        {
            SetContext("SaveInstallationInformation()");
            // delete information stored by an already started but interupted installation.
            // LANLENOR can only be run once at the same time.
            InterruptedInstallation installationInformation = Installer.InterruptedInstallation;
            Dictionary<string, SelectionAction> ReadyRunSetupUnits = null;
            if (installationInformation.SetupUnitsAlreadyRun != null)
            {
                ReadyRunSetupUnits = installationInformation.SetupUnitsAlreadyRun;
            }
            int ProgressPercentage = installationInformation.ProgressPercentage;
            
            installationInformation.Remove();

            // clear installed data from the installation information object.
            installationInformation.ClearFields();
            // prepare saving new installation information.
            
            installationInformation.LanlenorSessionID = Installer.GlobalProperties[WellKnownProperty.LanlenorSessionID.FriendlyName].Value;
            installationInformation.InstallDir = Installer.InstallDir;
            installationInformation.ProductLanguages = new List<int>();
            installationInformation.SetupLanguage = Installer.SetupLanguageId;
            installationInformation.SetupUnits = new Dictionary<string, SelectionAction>();
            installationInformation.TimeStamp = DateTime.Now.ToString("yyyy.MM.dd HH:mm:ss");
            // Silent and unattended are taken from the command-line UI level, and at most one of
            // them can be true.
            installationInformation.IsSilent = ((LogFile.UniInstallLevel)Installer.CommandLine.UiLevel == LogFile.UniInstallLevel.Silent);
            installationInformation.IsUnattended = ((LogFile.UniInstallLevel)Installer.CommandLine.UiLevel == LogFile.UniInstallLevel.Unattended);
            // The desktop-icon flag is stored as "true" only for the exact value YES. Any other
            // value stores "false". A missing property or null value leaves the field as
            // ClearFields left it.
            if (Installer.BundleProperties.Contains(WellKnownBundleProperty.CreateDesktopIcon.FriendlyName) &&
                Installer.BundleProperties[WellKnownBundleProperty.CreateDesktopIcon.FriendlyName].Value != null)
            {
                if (Installer.BundleProperties[WellKnownBundleProperty.CreateDesktopIcon.FriendlyName].Value == "YES")
                {
                    installationInformation.CreateDesktopIcon = "true";
                }
                else
                {
                    installationInformation.CreateDesktopIcon = "false";
                }
            }
            // bundle title
            if (Installer.Parameterization.LanlenorIniInstance != null)
            {
                installationInformation.BundleTitle = Installer.Parameterization.BundleTitle;
                installationInformation.BundleReleaseString = Installer.Parameterization.General_KMVersion;
            }
            else
            {
                installationInformation.BundleTitle = Installer.GlobalProperties["EditionKey"].Value;
                installationInformation.BundleReleaseString = installationInformation.BundleTitle;
            }

            // save selection state (src data) about bundle.
            foreach (ProductLanguage productLanguage in Installer.ProductLanguages)
            {
                // Only languages marked to be installed are recorded.
                if (productLanguage.IntendsToBeInstalled())
                {
                    installationInformation.ProductLanguages.Add(productLanguage.Id);
                }
            }
            // save selection state (src data) about products.
            foreach (Product product in m_ProdEnvironment.Products)
            {
                foreach (ProductFeature feature in product.Features)
                {
                    // Feature requests are keyed as product name, colon, feature name.
                    installationInformation.Features.Add(product.Name + ":" + feature.Name, feature.Request);
                }
            }
            // save selection state (src data) about setup units.
            foreach (Siemens.Automation.Setup.Lanlenor.Engine.Prod.SetupUnit suSetupUnit in m_ProdEnvironment.SetupUnits)
            {
                installationInformation.SetupUnits.Add(suSetupUnit.Name, suSetupUnit.Request);
            }

            // save the command line (initial keys without product model prefix).
            int count = 0; // Use this counter to ensure correct order later
            // Command-line keys and property equations share one counter, so keys run CLPARAM_1,
            // CLPARAM_2 and so on across both loops. A value already stored is skipped without
            // consuming a number. Example: /silent, /x and A=1 give CLPARAM_1 to CLPARAM_3.
            foreach (string key in Installer.CommandLine.ToArray())
            {
                if (!installationInformation.CommandLine.ContainsValue(key))
                {
                    count++; installationInformation.CommandLine.Add("CLPARAM_" + count, key);
                }
            }
            // save the property list from the command line
            foreach (string key in Installer.CommandLine.Properties.Keys)
            {
                string equation = key + "=" + Installer.CommandLine.Properties[key];
                if (!installationInformation.CommandLine.ContainsValue(equation))
                {
                    count++; installationInformation.CommandLine.Add("CLPARAM_" + count, equation);
                }
            }

            if (ReadyRunSetupUnits != null)
            {
                installationInformation.SetupUnitsAlreadyRun = ReadyRunSetupUnits;
            }
            installationInformation.ProgressPercentage = ProgressPercentage;
            // Serialize runs only after every field, including the restored resume data, has been
            // set.
            installationInformation.Serialize();
            RaiseLogMessage(LogMessageSeverity.Startup, "START storing execution information");
            foreach (string line in installationInformation.GetStringRepresentation())
            {
                RaiseLogMessage(line);
            }
            RaiseLogMessage(LogMessageSeverity.Complete, "END storing execution information");

            RestoreContext();
        }

        /// <summary>
        /// Moves the run forward by one step. It first records the previous step, applies a pending
        /// cancellation, then either starts the next step's worker or completes the run. Steps that
        /// cannot start are counted and the method calls itself for the following step, so a run of
        /// skipped steps nests these calls.
        /// </summary>
        private InstallerResult StartNextStepAsync(bool retry)
        {
            SetContext("StartNextStepAsync()");
            RaiseLogMessage(" ");
            InstallerResult result = new InstallerResult(InstallerAction.ExecutionStep, InstallerError.FunctionFailed, "Unexpected Error");
            // The previous step is recorded unless it is being retried or has no result. Steps
            // whose result requested an immediate or prepared reboot were already recorded in
            // worker_Completed before the queue was drained, so they are excluded here to avoid a
            // second summary line.
            if (m_CurrentStep != null && !retry && m_CurrentStep.Result != null)
            {
                if (m_CurrentStep.Result.RebootRequest != RebootFlag.Initiated &&
                  m_CurrentStep.Result.RebootRequest != RebootFlag.PrepReqReboot &&
                  m_CurrentStep.Result.RebootRequest != RebootFlag.PrepReqRebootNoReg)
                {
                    CompleteStep(m_CurrentStep);
                }
            }
            // A pending cancellation is consumed once and drains the queue. The kept finishing
            // steps then run as usual below, and the returned result becomes UserExit.
            if (m_CancellationPending)
            {
                m_CancellationPending = false;
                if (m_CurrentStep != null && m_CurrentStep.Step == StepArt.RunningProcesses)
                {
                    RaiseLogMessage(LogMessageSeverity.Error, "Installation cancelled due to some prohibited process(es) running on the machine");
                }
                else
                {
                    RaiseLogMessage(LogMessageSeverity.Error, "Execution has been cancelled. Probably because of some process(es) running on the machine");
                }
                result = new InstallerResult(InstallerAction.ExecutionStep, InstallerError.UserExit);
                QueueCancellation(false);
            }
            // Continues while steps remain, or while a current step is to be retried even if the
            // queue is empty.
            if ((m_ExecutionQueue != null && m_ExecutionQueue.Count > 0) || (m_CurrentStep != null && retry))
                {
                if (!retry || m_CurrentStep == null)
                {
                    m_CurrentStep = m_ExecutionQueue.Dequeue();
                    RaiseLogMessage(string.Concat("Getting next step of execution: ", m_CurrentStep.ToString()));
                }
                else
                {
                    // worker_Completed already counted the failed attempt, so the counter is
                    // stepped back before the same step runs again.
                    m_StepProgress--; // Correction of progress, since we retry the same step (or can not run nect step so it is restart of the current one).
                    RaiseLogMessage(string.Concat("Retrying current step of execution: ", m_CurrentStep.ToString()));
                }
                // An after-application runs only on behalf of a unit that installed successfully.
                // The first argument whose parent unit succeeded replaces the list, because
                // CreateWorkerForStep always uses the list's first entry.
                if (m_CurrentStep.Step == StepArt.StartApplAfter)
				{
					if(m_StartApplAfter.ContainsKey(m_CurrentStep.StepInfo))
					{
						bool isParentSetupUnitSuccessfullyInstalled = false;
						foreach(AdsWorkerArgumentsExe argument in m_StartApplAfter[m_CurrentStep.StepInfo])
						{
							isParentSetupUnitSuccessfullyInstalled = IsSetupUnitSuccessfullyInstalled(argument.SetupUnitParent);
							if(isParentSetupUnitSuccessfullyInstalled)
							{
								m_StartApplAfter.Remove(m_CurrentStep.StepInfo);
                                m_StartApplAfter[m_CurrentStep.StepInfo] = new List<AdsWorkerArgumentsExe> { argument };
								break;
							}
						}
						// With no successful parent, the step gets a success result in Skip state
						// so that the next call records it as SKIP!. The method then continues
						// with the next step and returns the unchanged initial result.
						if(!isParentSetupUnitSuccessfullyInstalled)
						{
							m_CurrentStep.State = StepState.Skip;
							RaiseLogMessage(LogMessageSeverity.Warning, string.Format("Skip executing step {0} due corresponding parent step was not or not successfully executed", m_CurrentStep.ToString()));
							m_CurrentStep.Result = new InstallResultClass(m_CurrentStep.ToString(), ResultCodeType.Success, ResultActionType.Other, "Execution step was skipped.");
							m_StepProgress++;
							StartNextStepAsync(false);
							RestoreContext();
							return result; // PERFORM signal (wStatus), that the step was skipped (due wrong order)
						}
					}
				}
                // BeforeStep handlers may set the step's State to Cancel, Skip or Pause, and the
                // branches below act on it.
                if (this.ExecutionBeforeStep != null)
                    this.ExecutionBeforeStep(this, new LanlenorEventArgs<ExecutionStep>( m_CurrentStep ));

                // Cancel from a handler drains the queue. The non-success result then makes the
                // check at the end move on to the kept steps.
                if (m_CurrentStep.State == StepState.Cancel)
                {
                    RaiseLogMessage(LogMessageSeverity.Warning, "Execution has been cancelled during BeforeStep event handling");
                    result = new InstallerResult(InstallerAction.ExecutionStep, InstallerError.UserExit);
                    QueueCancellation(false);
                }
                else if (m_CurrentStep.State == StepState.Skip)
                {
                    RaiseLogMessage(LogMessageSeverity.Warning, "Execution has been skipped during BeforeStep event handling");
                    result = new InstallerResult(InstallerAction.ExecutionStep, InstallerError.UserExit);
                }
                else if (m_CurrentStep.State == StepState.Pause)
                {
                    // The state goes back to BeforeStart and busy is cleared. This lets Resume
                    // accept the pause, and the end check does not advance. A Success result keeps
                    // Start waiting.
                    m_CurrentStep.State = StepState.BeforeStart;
                    RaiseLogMessage(LogMessageSeverity.Verbose, "Engine have been set into pause state on behalf of user interaction...");
                    m_IsBusy = false;
                    m_ProgressCalculator.PauseExecution();
                    if (this.ExecutionPaused != null)
                        this.ExecutionPaused(this, new EventArgs());
                    result = new InstallerResult(InstallerAction.ExecutionStep, InstallerError.Success);
                }
                else
                {
                    // The loop repeats worker creation only when the user answers Retry to a
                    // process-running prompt.
                    bool checkAgain = true;
                    while (checkAgain)
                    {
                        checkAgain = false;
                        RaiseLogMessage("Creating execution worker for the step...");
                        OperationResult<IInstallWorker> may_be_worker = CreateWorkerForStep(m_CurrentStep);
                        IInstallWorker worker = may_be_worker.Result;
                        m_CurrentStep.Worker = worker;
                        // A failed add-on notification is handled like a missing worker, so the
                        // step is skipped.
                        InstallerResult notifierResult = AddOnCollector.NotifyAddOns(InstallerAction.ExecutionStep, AddOnNotificationContext.Start, m_CurrentStep);
                        if (worker != null && !notifierResult.Failed)
                        {
                            // The summary is printed just before the SetupSummary worker starts.
                            // It covers only the steps completed up to this point.
                            if (m_CurrentStep.Step == StepArt.SetupSummary)
                            {
                                PrintOutLogSummary();
                            }
                            // The Citamis worker gets the failed steps so far. If an immediate
                            // reboot result reports reboot required or not complete, the Citamis
                            // parameter object is marked for an install reboot.
                            if (m_CurrentStep.Step == StepArt.Citamis)
                            {
                                ((CitamisWorker)worker).FailedSteps = GetListOfFailedSteps();
                                InstallerResult immediateRebootResult = Installer.Result.FindResult(InstallerAction.ImmediateReboot);
                                if (immediateRebootResult != null)
                                {
                                    if (immediateRebootResult.Result == InstallerError.NotCompleteRebootRequired ||
                                        immediateRebootResult.Result == InstallerError.NotCompleteReboot)
                                    {
                                        Siemens.Automation.Setup.Core.Param.Citamis citamis = Siemens.Automation.Setup.Core.Param.Citamis.GetInstance();
                                        if (citamis != null)
                                        {
                                            citamis.InstallReboot = true;
                                        }
                                    }
                                }
                            }
                            m_CurrentStep.State = StepState.Executing;
                            // Handlers are attached before StartAsync, so the completion event
                            // continues the chain in worker_Completed.
                            worker.Completed += new EventHandler<OperationCompletedEventArgs<int>>(worker_Completed);
                            worker.Progress += new EventHandler<OperationProgressEventArgs<OperationProgressEventType>>(worker_Progress);
                            RaiseLogMessage(LogMessageSeverity.Startup, "START executing step " + m_CurrentStep.ToString());
                            m_ProgressCalculator.OnStepStart(m_CurrentStep);
                            worker.StartAsync();
                            result = new InstallerResult(InstallerAction.ExecutionStep, InstallerError.Success);
                        }
                        else
                        {
                            string skipStepCause = "Creation of the execution worker didn't return any worker";
                            if (!string.IsNullOrEmpty(may_be_worker.ErrorMessage))
                            {
                                ExecutionStep prepStep = new ExecutionStep(StepArt.RunningProcesses, may_be_worker.ErrorMessage);
                                prepStep.State = StepState.Retry;
                                if (this.ExecutionNeedUserInteraction != null)
                                {
                                    RaiseLogMessage("User interaction is necessary...");
                                    UserInteractionEventArgs needInteractionArgs = new UserInteractionEventArgs(prepStep);
                                    needInteractionArgs.StateObject = may_be_worker.ErrorMessage;
                                    this.ExecutionNeedUserInteraction(this, needInteractionArgs);
                                    UserInteractionAnswer answ = needInteractionArgs.Answer;
                                    RaiseLogMessage("User interaction returned: " + answ.ToString());
                                    if (answ == UserInteractionAnswer.Cancel)
                                    {
                                        skipStepCause = "Creation of the execution worker cancelled by user";
                                    }
                                    else if (answ == UserInteractionAnswer.Retry)
                                    {
                                        checkAgain = true;
                                        skipStepCause = null;
                                    }
                                    else if (answ == UserInteractionAnswer.Pause)
                                    {
                                        // The pause clears busy and leaves skipStepCause null, so
                                        // the step is neither skipped nor advanced until Resume.
                                        RaiseLogMessage(LogMessageSeverity.Verbose, "Engine have been set into pause state on behalf of user interaction...");
                                        skipStepCause = null;
                                        m_IsBusy = false;
                                        m_ProgressCalculator.PauseExecution();
                                        if (this.ExecutionPaused != null)
                                            this.ExecutionPaused(this, new EventArgs());
                                    }
                                }
                            }
                            if (!string.IsNullOrEmpty(skipStepCause))
                            {
                                // A skipped step gets a success result in Skip state, replacing
                                // any error result set during preparation, so the summary records
                                // SKIP! rather than FAIL!.
                                m_CurrentStep.State = StepState.Skip;
                                m_CurrentStep.Result = new InstallResultClass(m_CurrentStep.ToString(), ResultCodeType.Success, ResultActionType.Other, "Execution step was skipped.");
                                // Each skip following a process-running preparation failure is
                                // counted. PrintOutLogSummary forces the exit code to
                                // InstallFailure when the count is above zero.
                                if (m_BlockedRunningProcessIdentified)
                                {
                                    // if Running check Processes are indentified which are running
                                    // the setup is not going to allow to user and no execution is happen
                                    RaiseLogMessage(LogMessageSeverity.Error, "The blocked Process is running in the machine");
                                    m_BlockedRunningProcessCount++;
                                    m_BlockedRunningProcessIdentified = false;
                                }
                                RaiseLogMessage(LogMessageSeverity.Warning, skipStepCause);
                                result = new InstallerResult(InstallerAction.ExecutionStep, InstallerError.UserExit);
                            }

                        }
                    }
                }
                // A step that did not start while the engine is still busy is counted as done, and
                // the next step is taken at once. A paused engine is not busy, so it stays put.
                if (m_IsBusy && result.Result != InstallerError.Success)
                {
                    RaiseLogMessage(LogMessageSeverity.Warning, string.Format("Execution step {0} won't be executed. Starting to get the next execution step", m_CurrentStep));
                    m_StepProgress++;
                    StartNextStepAsync(false);
                }
            }
            else
            {
                // An empty queue with nothing to retry ends the run: busy is cleared,
                // ExecutionCompleted is raised and the Start wait is released.
                NotifyComplete();
            }
            RestoreContext();
            return result;
        }

        /// <summary>
        /// Empties the queue, keeping only SetupSummary, Citamis and, when there is no reboot,
        /// SetupIsComplete, in their original order. Every other step is marked skipped and
        /// recorded at once. For a reboot an ImmediateReboot step is placed first. Because &amp;
        /// binds tighter than ||, the withReboot test applies only to SetupIsComplete.
        /// </summary>
        private void QueueCancellation(bool withReboot)
        {
            List<ExecutionStep> stepsToKeep = new List<ExecutionStep>();
            if (withReboot) stepsToKeep.Add(new ExecutionStep(StepArt.ImmediateReboot));
            while (m_ExecutionQueue.Count > 0)
            {
                ExecutionStep step = m_ExecutionQueue.Dequeue();

                if (step.Step == StepArt.SetupIsComplete & !withReboot ||
                    step.Step == StepArt.SetupSummary ||
                    step.Step == StepArt.Citamis)
                {
                    stepsToKeep.Add(step);
                }
                else
                {
                    step.State = StepState.Skip;
                    step.Result = new InstallResultClass(step.ToString(), ResultCodeType.Skipped);
                    CompleteStep(step);
                }
            }
            foreach (ExecutionStep step in stepsToKeep)
            {
                m_ExecutionQueue.Enqueue(step);
            }
        }

        /// <summary>
        /// Writes one summary-file line for a finished step and appends it to m_CompletedSteps, the
        /// list that the summary and every query method read. No result gives NULL. A failed
        /// license transfer counts as SKIP!, a failed immediate reboot as OK, and a successful step
        /// in Skip state as SKIP!. Any reboot flag name is appended, for example OKPending.
        /// </summary>
        private void CompleteStep(ExecutionStep s)
        {
            if (s == null) return;
            Installer.WriteErrorsIntoSummaryFile();
            IInstallResult result = s.Result;
            string resultString = "NULL  ";
            if (result != null)
            {
                resultString = "OK";
                if (!result.SetupSucceeded)
                {
                    if (result.SPFCode == StepArt.LicenseTransfer.ToString())
                    {
                        resultString = "SKIP!";
                    }
                    else if (result.SPFCode == StepArt.ImmediateReboot.ToString())
                    {
                        resultString = "OK";
                    }
                    else
                    {
                        resultString = "FAIL!";
                    }
                }
                else if (s.State == StepState.Skip)
                {
                    resultString = "SKIP!";
                }
                if (result.RebootRequest != RebootFlag.None)
                {
                    resultString += result.RebootRequest.ToString();
                }
            }
            string stepState = s.State.ToString();
            ExecutionStepSetupUnit esSU = s as ExecutionStepSetupUnit;
            if (esSU != null)
            {
                // Setup-unit steps add the unit's setup class and action as padded columns after
                // the state.
                stepState = string.Format("{0,-10}{1,-10}{2,-10}", stepState, esSU.SetupUnit.SetupClass.ToString(), esSU.SetupUnit.Action.ToString());
            }
            Installer.WriteIntoSummaryFile(string.Format("{0} | {1,-26}{2,-27}({3,-27}{4}",
                DateTime.Now.ToString(LogFile.s_TimeStampFormat),
                resultString,
                s.Step,
                s.StepInfo + ")",
                stepState
                ));
            // Recording order is completion order. IsSetupUnitSuccessfullyInstalled and
            // IsInstallStepSucceeded take the first matching entry.
            m_CompletedSteps.Add(s);
        }

        private void NotifyComplete()
        {
            // Busy is cleared first, so calls made from completion handlers are not refused as
            // already running.
            m_IsBusy = false;
            m_ProgressCalculator.StopExecution();
            
            Installer.WriteIntoSummaryFile( 
                string.Format("{0} | END. Execution completed.",
                    DateTime.Now.ToString(LogFile.s_TimeStampFormat)
                )
            );
            Installer.WriteIntoSummaryFile(String.Empty);
            // Environment.ExitCode holds the value PrintOutLogSummary set, or the earlier value if
            // no summary was printed in this run.
            Installer.WriteExitCodeIntoSummaryLog("Intermediate ExitCode after execution queue", Environment.ExitCode);
            Installer.WriteIntoSummaryFile(
                string.Format("Errors: {0}", 
                    LogFile.GetInstance().Errors
                )
            );
            Installer.WriteIntoSummaryFile(
                string.Format("Warnings: {0}",
                    LogFile.GetInstance().Warnings
                )
            );
            Installer.WriteIntoSummaryFile(string.Empty);

            AddOnCollector.NotifyAddOns(InstallerAction.Execution, AddOnNotificationContext.Finish, this);
            if (this.ExecutionCompleted != null)
                this.ExecutionCompleted(this, new OperationCompletedEventArgs<InstallerResult>(m_ExecutionResult, null, false));
            // The handle is set last, so Start returns only after the add-ons and
            // ExecutionCompleted handlers have run.
            if (m_Signal != null)
            {
                m_Signal.Set();
            }
        }

        /// <summary>
        /// Copies each completed step's result into DetailedResults, creating a Skipped or Error
        /// entry when a step has none. From these it sets the overall result: InstallFailure if any
        /// step failed, apart from license transfer and immediate reboot, otherwise Success or
        /// SuccessRebootRequired. It then logs the result table, sets the process exit code and
        /// closes the log section.
        /// </summary>
        private void PrintOutLogSummary()
        {
            SetContext("PrintOutLogSummary()");
            // With no completed steps the overall result is left as it was, which keeps early
            // results such as DiskFull.
            if (m_CompletedSteps != null && m_CompletedSteps.Count > 0)
            {
                bool anyError = false;
                bool anyReboot = false;
                foreach (ExecutionStep s in m_CompletedSteps)
                {
                    if (s.Result != null)
                    {
                        m_DetailedResults.ChildResults.Add(s.Result);
                        if (!s.Result.SetupSucceeded && s.Step != StepArt.LicenseTransfer && s.Step != StepArt.ImmediateReboot)
                            anyError = true;
                        if (s.Result.RebootRequest != RebootFlag.None)
                        {
                            anyReboot = true;
                        }
                    }
                    else
                    {
                        // Special cases or Error
                        if (s.State == StepState.Skip || s.State == StepState.BeforeStart)
                        { // We skipped the step or it was paused before start (non-busy got before WorkerComplete)
                            m_DetailedResults.ChildResults.Add(new InstallResultClass(s.ToString(), ResultCodeType.Skipped, ResultActionType.Other, "Execution step didn't return any result and have state Skipped or BeforeStart. Assuming skipped step"));
                        }
                        else
                        { // Possible for example if user cancelled after a paused state before even a result was created
                            // Or in case of exception in the worker:
                            anyError = true;
                            m_DetailedResults.ChildResults.Add(new InstallResultClass(s.ToString(), ResultCodeType.Error, ResultActionType.Other, "Execution step didn't return any result. Assuming unknown error"));
                        }
                    }
                }
                if (anyError)
                {
                    m_ExecutionResult.SetInstallerResult(InstallerError.InstallFailure);
                }
                else
                {
                    m_ExecutionResult.SetInstallerResult(InstallerError.Success);
                    if (anyReboot)
                    {
                        m_ExecutionResult.SetInstallerResult(InstallerError.SuccessRebootRequired);
                    }
                }
            }
            LogFile.GetInstance().WriteEndSection();
            RaiseLogMessage(LogMessageSeverity.Warning, "Processing of the execution queue has been completed");
            RaiseLogMessage(LogMessageSeverity.Warning, "Summarized result of the execution: " + m_ExecutionResult.ToString());
            
            RaiseLogMessage(LogMessageSeverity.Startup, "START listing detailed result information about single executed steps");
            foreach ( IInstallResult result in DetailedResults.ChildResults )
            {
                string outputStr = "OK";                
                string errorDetail = "";
                if (!result.SetupSucceeded)
                {
                    if (result.SPFCode == StepArt.LicenseTransfer.ToString())
                    {
                        outputStr = "SKIP!";
                    }
                    else if(result.SPFCode == StepArt.ImmediateReboot.ToString())
                    {
                        outputStr = "OK";
                    }
                    else
                    {
                        outputStr = "FAIL!";
                    }
                    errorDetail = result.Details;
                }
                string rebootStr = "";
                if (result.RebootRequest != RebootFlag.None)
                {
                    rebootStr = result.RebootRequest.ToString();
                }
                // Columns are status, reboot flag, step title, and error details, which are shown
                // only for failed results.
                outputStr = string.Format("{0,-7}{1,-24}{2,-30}{3}", outputStr, rebootStr, result.Title, errorDetail);

                RaiseLogMessage(outputStr);
            }
            RaiseLogMessage(LogMessageSeverity.Complete, "END listing executed steps");

            RaiseLogMessage(LogMessageSeverity.Startup, "START Session SUMMARY");
            Installer.Result.PrintOutSummary();
            RaiseLogMessage(LogMessageSeverity.Complete, "END Session SUMMARY");
            
            int installerExitValue = InstallerResult.GetExitCode(Installer.Result);
            // Blocked running processes override the computed exit code with InstallFailure.
            if (m_BlockedRunningProcessCount > 0)
            {
                // If Blocked running process count is greater than 0 
                // Installer Service should be treated as installation fail!
                RaiseLogMessage(LogMessageSeverity.Warning, "Blocked processes has been identified, hence result is assigned to Install-Failure");
                Environment.ExitCode = (int)InstallerError.InstallFailure;
            }
            else
            {
                Environment.ExitCode = installerExitValue;
            }
            RaiseLogMessage(LogMessageSeverity.Verbose, string.Format("Intermediate ExitCode from execution queue: {0} - {1}", Environment.ExitCode, installerExitValue));
            LogFile.GetInstance().InstallationFinished();
            RestoreContext();
        }

        private void worker_Progress(object sender, OperationProgressEventArgs<OperationProgressEventType> e)
        {
        }

        /// <summary>
        /// Turns a worker's completion into the step's result and state, decides whether to cancel,
        /// retry or pause, handles reboot requests and progress, and then starts the next step
        /// unless the engine is paused. It runs on whatever thread the worker raises Completed
        /// from.
        /// </summary>
        private void worker_Completed(object sender, OperationCompletedEventArgs<int> e)
        {
            SetContext("WorkerCompleted()");
            // The completion is stored under the current step, and the retry test below reads its
            // return value back.
            m_StepResults[m_CurrentStep] = e;
            bool informCaller = false;
            bool checkAgain = false;
            // Setup workers supply their own InstallResult. Only their failures with a
            // source-resolution error or an install-already-running error are retried.
            if (sender is AdsWorkerTemplate)
            {
                AdsWorkerTemplate sndr = sender as AdsWorkerTemplate;
                m_CurrentStep.Result = sndr.InstallResult;
                if (m_CurrentStep.Result.SetupSucceeded)
                {
                    m_CurrentStep.State = StepState.Complete;
                }
                else if (m_StepResults[m_CurrentStep].ReturnValue == (int)InstallerError.SourceResolutionFailure ||
                    m_StepResults[m_CurrentStep].ReturnValue == (int)InstallerError.InstallAlreadyRunning)
                { // 1618 == ERROR_INSTALL_ALREADY_RUNNING (installer_service.exe is running twice)
                    // We try to repeat installation that means to send a try-again message.
                    if (m_RetryCount > 0)
                    {
                        m_RetryCount--;
                        m_CurrentStep.State = StepState.Retry;
                        RaiseLogMessage(LogMessageSeverity.Verbose, string.Format("LANLENOR will repeat this Step {0} (Count left: {1}): ", m_CurrentStep.ToString(), m_RetryCount));
                        System.Threading.Thread.Sleep(15000); // Wait for 15 seconds to give an installer_service running a second time a chance to terminates (before retrying)
                    }
                    else
                    {
                        RaiseLogMessage(LogMessageSeverity.Info, string.Format("Stop repeating the error for Step {0} (Count left: {1}): ", m_CurrentStep.ToString(), m_RetryCount));
                        RaiseLogMessage(LogMessageSeverity.Error, string.Concat("Installer Error occured: ", e.ReturnValue.ToString()));
                        m_CurrentStep.State = StepState.Failed;
                    }
                }
                else
                {
                    m_CurrentStep.State = StepState.Failed;
                }
            }
            else
            {
                // Other workers report only a return value, error or cancel flag, and the step's
                // result is built here from them.
                string stepDescription = m_CurrentStep.Step.ToString();
                string addonStepDescription = stepDescription;
                if (!string.IsNullOrEmpty(m_CurrentStep.StepInfo))
                {
                    addonStepDescription = string.Format("{0} ({1})", stepDescription, m_CurrentStep.StepInfo);
                }
                InstallerError installerResult = InstallerError.Success;
                RebootFlag rebootRequested = RebootFlag.None;
                StepState newStepState = StepState.Complete;
                ResultCodeType resultCode = ResultCodeType.Success;
                string exceptionComment = string.Empty;
                if (e.Error != null)
                {
                    // Case of unexpected .NET exception.
                    exceptionComment = " --- Exception returned: " + e.Error.ToString();
                    RaiseLogMessage(LogMessageSeverity.Warning, "Exception returned: " + e.Error.ToString());
                    resultCode = ResultCodeType.Error;
                    newStepState = StepState.Failed;
                }
                else if (e.Cancelled)
                {
                // Case when user or My_Caller Cancelled.
                    resultCode = ResultCodeType.Cancel;
                    newStepState = StepState.Cancel; 
                }
                else if (Enum.IsDefined(typeof(InstallerError), e.ReturnValue))
                {
                    // Case when operation complete without any exception. But return value can be smth. more the just success - like reboot
                    installerResult = (InstallerError)e.ReturnValue;
                    if (installerResult == InstallerError.SuccessRebootInitiated)
                    {
                        rebootRequested = RebootFlag.Initiated;
                    }
                    else if (installerResult == InstallerError.SuccessRebootRequired)
                    {
                        rebootRequested = RebootFlag.Pending;
                    }
                    else if (installerResult != InstallerError.Success)
                    {
                        resultCode = ResultCodeType.Error;
                        newStepState = StepState.Failed; // perphaps still not needed this setting here, since can ignore the state in "informCaller=true" case
                    }
                }
                
                m_CurrentStep.State = newStepState; 

                ResultActionType actionType = ResultActionType.Other;
                switch (m_CurrentStep.Step)
                {
                    case StepArt.LicenseTransfer:
                        LicenseTransferWorker ltWorker = sender as LicenseTransferWorker;
                        if (ltWorker != null)
                        {
                            if (installerResult == InstallerError.Success &&
                                ltWorker.LicResult == LicenseTransferWorker.LicensingResult.NotStarted)
                            {
                                // License transfer worker couldn't for some reasons start License tool (it can be already launched)
                                // so ignoring this result and set state to ready for execution to give a chance tom installation
                                // complete successfully.
                                m_CurrentStep.State = StepState.BeforeStart;
                            }
                        }
                        break;
                    case StepArt.StartApplBefore:
                    case StepArt.StartApplAfter:
                        actionType = ResultActionType.StartAppl;
                        // A failed start-application step sets a pending cancellation further
                        // down.
                        informCaller = true;
                        break;
                    case StepArt.SetupUnit:
                        ExecutionStepSetupUnit essu = m_CurrentStep as ExecutionStepSetupUnit;
                        // informCaller is set only on this path, which setup units reach when
                        // their worker is not a setup worker.
                        informCaller = true;
                        switch (essu.SetupUnit.Action)
                        {
                            case SelectionAction.AddLocal:
                                actionType = ResultActionType.Install;
                                break;
                            case SelectionAction.Reinstall:
                                actionType = ResultActionType.Repair;
                                break;
                            case SelectionAction.Remove:
                                actionType = ResultActionType.Uninstall;
                                break;
                        }
                        break;
                    case StepArt.ClassicCompRollback:
                        actionType = ResultActionType.Uninstall;
                        break;
                    // A checkpoint that found errors fails the step and cancels the run. One that
                    // needs a reboot marks the result as Initiated, which drains the queue behind
                    // an ImmediateReboot step.
                    case StepArt.Checkpoint:
                        CheckpointWorker chWorker = sender as CheckpointWorker;
                        if (chWorker.ErrorsFound)
                        {
                            informCaller = true;
                            resultCode = ResultCodeType.Error;
                        }
                        if (chWorker.RebootNecessary)
                        {
                            rebootRequested = RebootFlag.Initiated;
                        }
                        break;
                }
                m_CurrentStep.Result = new InstallResultClass(stepDescription, resultCode, actionType,
                    "Return Value = " + e.ReturnValue.ToString() + "; Recogrinzed as: " + installerResult.ToString() + exceptionComment, addonStepDescription);
                m_CurrentStep.Result.RebootRequest = rebootRequested;
            }

            if (this.ExecutionAfterStep != null)
                this.ExecutionAfterStep(this, new LanlenorEventArgs<ExecutionStep>(m_CurrentStep));
            // Every completion advances the step counter, including failed attempts, and
            // StartNextStepAsync steps it back on a retry.
            m_StepProgress++;
            RaiseLogMessage("Result of step execution: " + m_CurrentStep.Result.ToString());
            RaiseLogMessage(LogMessageSeverity.Complete, "END executing step " + m_CurrentStep.ToString());
            bool retry = checkAgain;
            bool waitForResume = false;
            if (!m_CurrentStep.Result.SetupSucceeded )
            {
                // Failures flagged as informCaller set a pending cancellation instead of asking
                // the user. StartNextStepAsync drains the queue at its next call.
                if (informCaller)
                {
                    m_CancellationPending = true;
                }
                else
                {
                    // Only failed license-transfer and running-process steps ask the user. For
                    // running processes the worker's process list is passed as StateObject. Cancel
                    // sets a cancellation, Retry reruns the step, and Pause stops the engine until
                    // Resume.
                    if (m_CurrentStep.Step == StepArt.LicenseTransfer || m_CurrentStep.Step == StepArt.RunningProcesses)
                    {
                        if (this.ExecutionNeedUserInteraction != null)
                        {
                            RaiseLogMessage(LogMessageSeverity.Verbose, "User interaction is necessary...");
                            UserInteractionEventArgs needInteractionArgs = new UserInteractionEventArgs(m_CurrentStep);
                            if (m_CurrentStep.Step == StepArt.RunningProcesses)
                            {
                                CheckProcessesWorker checkProcessesWorker = sender as CheckProcessesWorker;
                                needInteractionArgs.StateObject = checkProcessesWorker.RunningProcesses;
                            }
                            this.ExecutionNeedUserInteraction(this, needInteractionArgs);
                            UserInteractionAnswer answ = needInteractionArgs.Answer;
                            RaiseLogMessage("User interaction returned: " + answ.ToString());
                            if (answ == UserInteractionAnswer.Cancel)
                            {
                                if (m_CurrentStep.Step == StepArt.RunningProcesses)
                                {
                                    RaiseLogMessage(LogMessageSeverity.Error, "Installation cancelled due to some prohibited process(es) running on the machine");
                                }
                                m_CancellationPending = true;
                            }
                            else if (answ == UserInteractionAnswer.Retry)
                            {
                                retry = true;
                            }
                            else if (answ == UserInteractionAnswer.Pause)
                            {
                                RaiseLogMessage(LogMessageSeverity.Verbose, "Engine have been set into pause state on behalf of user interaction...");
                                waitForResume = true;
                                m_IsBusy = false;
                                m_ProgressCalculator.PauseExecution();
                                if (this.ExecutionPaused != null)
                                    this.ExecutionPaused(this, new EventArgs());
                            }
                        }
                        else // Special case if caller hasn't added any event factory -> Behavior:
                            if (m_CurrentStep.Step != StepArt.LicenseTransfer)
                            { // No interaction is needed and no factory registered. => Stop execution
                                m_CancellationPending = true;
                            }
                    }
                    // The Retry state set by the setup-worker retry path turns into a retry of the
                    // same step.
                    if (m_CurrentStep.State == StepState.Retry)
                    {
                        retry = true;
                    }
                }
            }
            
            // if reboot is requested, a pending file operation must be created
            if (m_CurrentStep.Result.RebootRequest != RebootFlag.None)
            {
                // Any reboot flag, even a later one, creates a pending file operation.
                Installer.CreatePendingFileOperation();
            }
            // Immediate or prepared reboots record the step now and drain the queue behind an
            // ImmediateReboot step. StartNextStepAsync then sees the reboot flag and does not
            // record the step again.
            if (m_CurrentStep.Result.RebootRequest == RebootFlag.Initiated ||
                m_CurrentStep.Result.RebootRequest == RebootFlag.PrepReqReboot ||
                m_CurrentStep.Result.RebootRequest == RebootFlag.PrepReqRebootNoReg)
            {
                CompleteStep(m_CurrentStep);
                QueueCancellation(true);
            }
            // A setup-unit step that is not being retried is stored as already run, whatever its
            // result, unless its reboot flag is Later. A resumed installation then skips it.
            if (!retry && m_CurrentStep.Step == StepArt.SetupUnit && m_CurrentStep.Result.RebootRequest != RebootFlag.Later)
            {
                if (null != Installer.InterruptedInstallation)
                {
                    ExecutionStepSetupUnit esu = (ExecutionStepSetupUnit)m_CurrentStep;
                    SetupUnit readyRunSetupUnit = esu.SetupUnit;
                    Installer.InterruptedInstallation.AddReadyRunSetupUnit(readyRunSetupUnit);
                }
            }
            InstallerResult notifierResult = AddOnCollector.NotifyAddOns(InstallerAction.ExecutionStep, AddOnNotificationContext.Finish, m_CurrentStep);
            m_ProgressCalculator.OnStepCompleted(m_CurrentStep);
            if (null != Installer.InterruptedInstallation)
            {
                // The calculator's progress is persisted with the interrupted-installation record
                // after every step.
                m_ProgressPercentage = m_ProgressCalculator.Progress;
                Installer.InterruptedInstallation.AddAlreadyProgressPercentage(m_ProgressPercentage);
            }
            
            // After a pause the chain stops here. Resume restarts it with the user's answer.
            if (!waitForResume)
            {
                StartNextStepAsync(retry);
            }
            RestoreContext();
        }

        /// <summary>
        /// The start function for a asynchrone worker.
        /// </summary>
        /// <remarks>
        /// This function contains the switch which decodes type of requested workes to known.
        /// </remarks>
        private OperationResult<IInstallWorker> CreateWorkerForStep(ExecutionStep step)
        {
            IInstallWorker worker = null; OperationResult<IInstallWorker> errorMessageHolder = null;
            AdsWorkerTemplate adsWorker = null; AdsWorkerArguments argument = null;
            switch (step.Step)
            {
                case StepArt.ClassicCompPrepare:
                case StepArt.ClassicCompAfterUninstall:
                case StepArt.ClassicCompAfterInstall:                
                case StepArt.ClassicCompRollback:
                    worker = new ClassicCompMgmtWorker(m_ProdEnvironment, step.Step);
                                     break;
                case StepArt.SecurityControl:
                    worker = new SeconWorker(step as ExecutionStepSecon);
                    break;

                case StepArt.SecurityControlFeature:
                    worker = new SeconFeatureWorker(step.StepInfo);
                    break;

                case StepArt.StartApplBefore:
                    adsWorker = new AdsWorkerForeignExe();
                    // A before-application whose preparation fails yields no worker, so its step
                    // is skipped.
                    if (adsWorker.PrepareWorker(m_StartApplBefore[step.StepInfo]).Result == WorkerPrepareResult.Success)
                    {
                        worker = adsWorker;
                    }
                    break;

                case StepArt.SetupUnit:
                    // Launch ads_worker DoInstall
                    ExecutionStepSetupUnit str = step as ExecutionStepSetupUnit;
                    SetupUnit su = str.SetupUnit;                   
                    SetupUnitFromBundle suBundle = str.SetupUnitFromBundle;
                    SetupUnitFromMsiCache suMsi = su as SetupUnitFromMsiCache;

                    UnitType setupType = UnitType.Undefined;
                    if (suBundle != null)
                        setupType = suBundle.SetupClass;
                    else if (suMsi != null)
                        setupType = suMsi.MsiSetup.SetupType;

                    // Each test requires every listed flag bit, and the first matching branch
                    // wins: product MSI, then component MSI, patch, setup package, executable. A
                    // unit matching none gets no worker and is skipped.
                    if (((int)setupType & (int)(UnitType.Product | UnitType.Msi)) == (int)(UnitType.Product | UnitType.Msi))
                    {
                        adsWorker = new AdsWorkerClassicProduct();
                        argument = new AdsWorkerArgumentsExe(su, su.Action);
                    }
                    else if (((int)setupType & (int)(UnitType.GeneralComponent | UnitType.Msi)) == (int)(UnitType.GeneralComponent | UnitType.Msi))
                    {
                        adsWorker = new AdsWorkerClassicComponent();
                        argument = new AdsWorkerArgumentsExe(su, su.Action);
                    }
                    else if (((int)setupType & (int)(UnitType.Patch)) == (int)(UnitType.Patch))
                    {
                        adsWorker = new AdsWorkerPatch();
                        argument = new AdsWorkerArguments(su, su.Action);
                    }
                    else if (((int)setupType & (int)(UnitType.SetupPackage)) == (int)(UnitType.SetupPackage))
                    {
                        adsWorker = new AdsWorkerSetupPackage();
                        argument = new AdsWorkerArguments(su, su.Action);
                    }
                    else if (((int)setupType & (int)(UnitType.Executable)) == (int)(UnitType.Executable))
                    {
                        adsWorker = new AdsWorkerForeignExe();
                        argument = new AdsWorkerArgumentsExe(su, su.Action);
                    }
                    if (adsWorker != null)
                    {
                        OperationResult<WorkerPrepareResult> prepareResult = adsWorker.PrepareWorker(argument);
                        if (prepareResult.Result == WorkerPrepareResult.Success)
                        {
                            worker = adsWorker;
                        }
                        else if (prepareResult.Result == WorkerPrepareResult.ProcessRunning)
                        {
                            // The flag makes StartNextStepAsync count a blocked process if this
                            // step ends up skipped. The error result recorded here is replaced
                            // when the step is skipped.
                            m_BlockedRunningProcessIdentified = true;
                            errorMessageHolder = new OperationResult<IInstallWorker>(null, prepareResult.ErrorMessage);
                            step.Result = new InstallResultClass(step.StepInfo, ResultCodeType.Error);
                        }
                    }
                    break;
                case StepArt.ProductRegistration:
                    worker = new ProductRegWorker(m_ProdEnvironment, Installer.Parameterization, step.StepInfo);
                    break;
                case StepArt.Citamis:
                    worker = new CitamisWorker(m_ProdEnvironment, Installer.Parameterization, step.StepInfo);
                    break;
                case StepArt.StartApplAfter:
                    // The list's first argument is the one StartNextStepAsync chose for a parent
                    // unit that installed successfully.
                    if (m_StartApplAfter[step.StepInfo].Count > 0)
                    {
                        adsWorker = new AdsWorkerForeignExe();
                        if (adsWorker.PrepareWorker(m_StartApplAfter[step.StepInfo][0]).Result == WorkerPrepareResult.Success)
                        {
                            worker = adsWorker;
                        }
                    }
                    break;
                case StepArt.LicenseTransfer:
                    worker = new LicenseTransferWorker(m_ProdEnvironment, this, step.StepInfo);
                    break;
                case StepArt.SetupReport:
                    worker = new SetupReportWorker(m_ProdEnvironment, this, Installer.Parameterization, Installer.BundleProperties);
                    break;
                case StepArt.HspInstall:
                    worker = new HspInstallWorker(m_ProdEnvironment);
                    break;
                case StepArt.MspInstall:
                    worker = new MspInstallWorker(m_ProdEnvironment);
                    break;
                case StepArt.RunningProcesses:
                    worker = new CheckProcessesWorker(m_ProdEnvironment);
                    break;
                case StepArt.WUS:
                    worker = new WUSWorker(step.StepInfo);
                    break;
                case StepArt.ImmediateReboot:
                    // These workers receive the live completed-step list, so they see every step
                    // recorded up to the moment they run.
                    worker = new ImmediateRebootWorker(m_CompletedSteps);
                    break;
                case StepArt.SetupIsComplete:
                    worker = new SetupIsCompleteWorker(this);
                    break;
                case StepArt.InventoryBefore:
                case StepArt.InventoryAfter:
                    worker = new InventoryWorker(step.StepInfo);
                    break;
                case StepArt.Checkpoint:
                    worker = new CheckpointWorker(m_CompletedSteps, step.StepInfo);
                    break;
                default:
                    worker = new InstallWorkerMock();
                    break;
            }

            if (errorMessageHolder != null)
            {
                // Return specially generated OperationResult<IInstallWorker> if something went wrong in preparation of the corresponding worker
                return errorMessageHolder;
            }
            else
            {
                // Return standard OperationResult<IInstallWorker>
                return new OperationResult<IInstallWorker>(worker);
            }
        }

        /// <summary>
        /// Fallback worker for step kinds with no dedicated worker. It only waits for a random time
        /// under one second and returns the whole seconds of that wait.
        /// </summary>
        class InstallWorkerMock : InstallWorkerTemplate
        {
            protected override object[] GetStartArguments()
            {
                return null;
            }

            protected override object DoWorkInternal(object[] args)
            {
                SetContext("DoWorkInternal()");
                Random r = new Random();
                TimeSpan t = TimeSpan.FromSeconds(r.NextDouble());
                RaiseLogMessage("InstallWorkerMock waits few seconds");
                Thread.Sleep(t);
                RestoreContext();
                return t.Seconds;
            }
        }

        /// <summary>
        /// True as soon as any completed step's result carries a reboot flag. Steps without a
        /// result are ignored.
        /// </summary>
        public bool IsRebootRequested()
        {
            SetContext("IsRebootRequested()");
            bool reboot = false;
            foreach (ExecutionStep s in m_CompletedSteps)
            {
                if (s.Result != null && s.Result.RebootRequest != RebootFlag.None)
                {
                    reboot = true;
                    break;
                }
            }
            RestoreContext();
            return reboot;
        }

        /// <summary>
        /// Finds the first completed setup-unit step whose unit equals su. It is true only if that
        /// step's result succeeded and the step was not skipped. A unit with no completed step
        /// yields false, which is why after-applications of units still queued or skipped do not
        /// run.
        /// </summary>
        public bool IsSetupUnitSuccessfullyInstalled(SetupUnit su)
        {
            bool ret = false;
            foreach (ExecutionStep s in m_CompletedSteps)
            {
                ExecutionStepSetupUnit setupUnitStep = s as ExecutionStepSetupUnit;
                if (setupUnitStep != null && setupUnitStep.SetupUnit == su)
                {
                    ret = (setupUnitStep.Result.SetupSucceeded && setupUnitStep.State != StepState.Skip);
                    break;

                }
            }
            return ret;
        }

        /// <summary>
        /// Reports on the first completed step of the given kind. A step without a result reports
        /// not found. A successful step in Skip state counts as succeeded. A successful step in
        /// BeforeStart state, such as a license transfer that could not start, reports neither
        /// found nor succeeded.
        /// </summary>
        public void IsInstallStepSucceeded(StepArt stepArt, out bool stepFound, out bool stepSucceeded)
        {
            stepFound = false;
            stepSucceeded = false;
            foreach (ExecutionStep s in m_CompletedSteps)
            {
                if (s.Step == stepArt)
                {
                    if(s.Result == null)
                    {
                        break;
                    }
                    stepFound = true;
                    if (s.Result.SetupSucceeded && s.State == StepState.Skip)
                    {
                        stepSucceeded = true;
                    }
                    else if (s.Result.SetupSucceeded && s.State == StepState.BeforeStart)
                    {
                        //Step skipped in Execution so a "SUCCESS" is set so that install doesn't fail.
                        stepSucceeded = false;
                        stepFound = false;
                    }
                    else if (s.Result.SetupSucceeded)
                    {
                        stepSucceeded = true;
                    }
                    else
                    {
                        stepSucceeded = false;
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Lists the kinds of completed steps whose results failed, leaving out license transfer,
        /// immediate reboot and running-process checks. The Citamis worker receives this list.
        /// </summary>
        public List<StepArt> GetListOfFailedSteps()
        {
            List<StepArt> failedSteps = new List<StepArt>();
            foreach (ExecutionStep s in m_CompletedSteps)
            {
                if (s.Step != StepArt.LicenseTransfer && s.Step != StepArt.ImmediateReboot && s.Step != StepArt.RunningProcesses)
                {
                    if (!s.Result.SetupSucceeded)
                    {
                        failedSteps.Add(s.Step);
                    }
                }
            }
            return failedSteps;
        }

        /// <summary>
        /// Returns the edition keys of main-product units that were removed successfully, in
        /// completion order.
        /// </summary>
        public List<string> GetUninstalledEditionMain()
        {
            List<string> editionkeys = new List<string>();
            foreach (ExecutionStep s in m_CompletedSteps)
            {
                if (s.Step == StepArt.SetupUnit)
                {
                    ExecutionStepSetupUnit esSU = (ExecutionStepSetupUnit)s;
                    SetupUnit su = esSU.SetupUnit;
                    if (su != null && su.Action == SelectionAction.Remove &&
                        su.MsiSetup != null && su.MsiSetup.SetupType == UnitType.MainProduct && IsSetupUnitSuccessfullyInstalled(su))
                    {
                        editionkeys.Add(((MsiSetupPlus)su.MsiSetup).EditionKey);
                    }
                }
            }
            return editionkeys;
        }
        #endregion

        /// <summary>
        /// Steps still to run. The current step is dequeued before its worker starts, so it is no
        /// longer in the queue.
        /// </summary>
        private Queue<ExecutionStep> m_ExecutionQueue = new Queue<ExecutionStep>();
        /// <summary>
        /// Recorded steps in completion order, the source for the summary, the query methods and
        /// the ImmediateReboot and Checkpoint workers.
        /// </summary>
        private List<ExecutionStep> m_CompletedSteps = new List<ExecutionStep>();
        /// <summary>
        /// True while a worker runs or a step is being started. False before the start, while
        /// paused, and after completion.
        /// </summary>
        private bool m_IsBusy = false;
        /// <summary>
        /// Exists only while Start is waiting. NotifyComplete sets it when present.
        /// </summary>
        private EventWaitHandle m_Signal = null;
        private ProductEnvironment m_ProdEnvironment;
        private ExecutionStep m_CurrentStep;

        private int m_RetryCount = 1;

        /// <summary>
        /// Before-application arguments keyed by KeyPath plus normalized parameter, one argument
        /// per key.
        /// </summary>
        private Dictionary<string, AdsWorkerArgumentsExe> m_StartApplBefore;
        private SortedDictionary<string, string> m_StartApplBeforeSort;

        /// <summary>
        /// After-application arguments per key, one for each contributing unit until a step narrows
        /// its list to the chosen one.
        /// </summary>
        private Dictionary<string, List<AdsWorkerArgumentsExe>> m_StartApplAfter;
        private SortedDictionary<string, string> m_StartApplAfterSort;

        private InstallResultClass m_DetailedResults = new InstallResultClass("DetailedResults");
        private int m_StepsCount;

        private int m_StepProgress;
        /// <summary>
        /// Set by CancelAsync or by failed steps, and consumed by the next StartNextStepAsync call.
        /// </summary>
        private bool m_CancellationPending = false;
        private bool m_BlockedRunningProcessIdentified = false;
        /// <summary>
        /// The number of steps skipped because of blocked processes. Any value above zero forces
        /// the InstallFailure exit code.
        /// </summary>
        private int m_BlockedRunningProcessCount = 0;

        private PropertyList m_Properties;
        private ExecutionTime m_ProgressCalculator;
        private int m_ProgressPercentage;
        private InstallerResult m_ExecutionResult;
        /// <summary>
        /// Null until the first StartAsync, which creates it. Its existence marks later starts as
        /// resumes.
        /// </summary>
        private Dictionary<ExecutionStep, OperationCompletedEventArgs<int>> m_StepResults;
    }
}
