using System;
using System.Collections.Generic;
using Siemens.Automation.Setup.Core.Runtime.Worker;
using Siemens.Automation.Setup.Lanlenor.Engine.Environ;
using Siemens.Automation.Setup.Lanlenor.Engine.Exec.ClassicComp;
using Siemens.Automation.Setup.Lanlenor.Engine.Prod;
using Siemens.Automation.Setup.Core.Tools;
using Siemens.Automation.Setup.Core;
using System.IO;
using MessageEventArgs = Siemens.Automation.Setup.Lanlenor.Engine.Exec.ClassicComp.MessageEventArgs;

namespace Siemens.Automation.Setup.Lanlenor.Engine.Exec.CustomWorker
{
    /// <summary>
    /// Class ClassicCompMgmtWorker
    /// </summary>
    public class ClassicCompMgmtWorker : InstallWorkerTemplate
    {
        #region Private members

        /// <summary>
        /// Product environment object
        /// </summary>
        ProductEnvironment m_Environ = null;

        /// <summary>
        /// Default step. The constructor always overwrites it.
        /// </summary>
        StepArt m_Art = StepArt.ClassicCompPrepare;

        #endregion Private members

        #region ctor

        /// <summary>
        /// Initializes a new instance of the <see cref="ClassicCompMgmtWorker" /> class.
        /// </summary>
        /// <param name="environ">The ProductEnvironment oject. Must not be null.</param>
        /// <exception cref="System.ArgumentNullException">environ</exception>
        public ClassicCompMgmtWorker(ProductEnvironment environ, StepArt art)
        {
            if (environ == null)
                throw new ArgumentNullException("environ");

            m_Environ = environ;
            m_Art = art;
        }

        #endregion ctor

        #region GetStartArguments

        /// <summary>
        /// Returns array with startup parameters
        /// </summary>
        /// <returns>array containing arguments for Worker.Run(object[]) method</returns>
        protected override object[] GetStartArguments()
        {
            // The order must match the indices read in DoWorkInternal: environment first, then
            // StepArt.
            return new object[2] { m_Environ, m_Art };
        }

        #endregion GetStartArguments

        #region DoWorkInternal

        /// <summary>
        /// performs the classic component management work of the given step
        /// </summary>
        /// <param name="args">The args.</param>
        /// <returns>
        /// result of the executed step
        /// </returns>
        protected override object DoWorkInternal(params object[] args)
        {
            // handle work params
            ProductEnvironment loc_Environ = args[0] as ProductEnvironment;
            // args[1] must be a boxed StepArt, or the unboxing cast throws.
            StepArt loc_Art = (StepArt)args[1];

            // Classic Component management singleton class instance
            ExecutionManager loc_cmMgmt = ExecutionManager.GetInstance();

            // Step kinds not handled here do no work and return 0.
            switch (loc_Art)
            {
                case StepArt.ClassicCompPrepare:

                    #region ClassicCompPrepare

                    // 1. Step: Prepare ClassicComponent management,
                    // fill relations

                    object preparationResult = Prepare(loc_Environ, loc_cmMgmt);

                    // detect uninstall execution list
                    loc_cmMgmt.BeforeUninstall();


                    #endregion ClassicCompPrepare

                    // Prepare has filled the relations before BeforeUninstall reads them.
                    return preparationResult;

                case StepArt.ClassicCompAfterUninstall:

                    #region ClassicCompAfterUninstall

                    // Assumption (see ClassicPackageType.FinishProcessing(...) switch statement):
                    // ClassicCompPrepare <- Uni Stage 1 [AI, DI] -> ClassicCompAfterUninstall
                    // ClassicCompPrepare <- Repair Stage 1 [AI] -> ClassicCompRepair

                    // finish uninstall sequence / start repair sequence
                    // (detect execution lists for repair operation)

                    // Uni Stage 1 => AI / Repair switch in the future
                    // this variation calls all methods in order to generate AfterInstallation() and FinishProcessing() from a
                    // valid relation map
                    loc_cmMgmt.AfterUninstall(null);
                    // Together with ClassicCompAfterInstall, this keeps the manager's phase order:
                    // uninstall, repair, installation, then FinishProcessing.
                    loc_cmMgmt.BeforeRepair();
                    loc_cmMgmt.AfterRepair(null);
                    loc_cmMgmt.BeforeInstallation();

                    #endregion ClassicCompAfterUninstall

                    break;

                case StepArt.ClassicCompAfterInstall:

                    #region ClassicCompAfterInstall

                    // detect rollback execution list
                    loc_cmMgmt.AfterInstallation(null);
                    loc_cmMgmt.FinishProcessing(null);

                    #endregion ClassicCompAfterInstall

                    break;

                case StepArt.ClassicCompRollback:
                    
                    #region Rollback

                    // Rollback does no classic component work and always returns 0.
                    return 0;
                    #endregion Rollback
            }

            return 0;
        }

        #endregion DoWorkInternal

        #region Prepare

        /// <summary>
        /// Prepares the specified environ.
        /// </summary>
        /// <param name="environ">The environ.</param>
        /// <param name="mgr">The Execution Manager intance.</param>
        /// <returns></returns>
        private object Prepare(ProductEnvironment environ, ExecutionManager mgr)
        {
            // The SharedPath values are created before any relation work.
            CreateSharedPathKey();

            // delegate call to hendler implemented in this class
            mgr.ProcessingMessage += new MessageHandler(mgr_ProcessingMessage);

            // FillRelations sets every status to NoChange. The loops below then overwrite those
            // with the selected actions.
            FillRelations(environ, mgr.Relations);

            #region classiccomp update (sct):

            // propasate selectionaction changes to internal relation map
            // notify manger for spf code pairs that should run Preupdate()! (WriteRegKey() install operation)
            foreach (SetupUnit loc_Unit in environ.SetupUnits)
            {
                // Any action other than AddLocal, Reinstall or Remove maps to NoChange.
                BundleItemStatusChange status = BundleItemStatusChange.NoChange;

                switch (loc_Unit.Action)
                {
                    case SelectionAction.AddLocal:
                        status = BundleItemStatusChange.WillBeInstalled;
                        break;

                    case SelectionAction.Reinstall:
                        status = BundleItemStatusChange.WillBeRepaired;
                        break;

                    case SelectionAction.Remove:
                        status = BundleItemStatusChange.WillBeUninstalled;
                        break;

                    default:
                        break;

                }
                
                // relation list might have changed - maybe there are products missing in current installation
                // (based on uninstall entries in bundle.xml whereas packages are not part of current installation)
                mgr.Relations.SetExpectedStatusChange(loc_Unit.Name, status);

                RaiseLogMessage(
                        LogMessageSeverity.Information,
                        "relation created from SetupUnit List: " + loc_Unit.Name + " ; " + status.ToString());
            }


            // Runs after the current selection, so for the same name the action of an already run
            // unit overrides the selected one.
            if (Installer.InterruptedInstallation.InterruptedInstallationDetected)
            {
                // interrupted installation - please see DI.Preprocessing "InterruptedInstallation" section for details
                foreach (string setupunitpair in Installer.InterruptedInstallation.SetupUnitsAlreadyRun.Keys)
                {
                    // Same mapping as for the current selection: other actions map to NoChange.
                    BundleItemStatusChange status = BundleItemStatusChange.NoChange;

                    switch (Installer.InterruptedInstallation.SetupUnitsAlreadyRun[setupunitpair])
                    {
                        case SelectionAction.AddLocal:
                            status = BundleItemStatusChange.WillBeInstalled;
                            break;

                        case SelectionAction.Reinstall:
                            status = BundleItemStatusChange.WillBeRepaired;
                            break;

                        case SelectionAction.Remove:
                            status = BundleItemStatusChange.WillBeUninstalled;
                            break;

                        default:
                            break;

                    }

                    // relation list might have changed - maybe there are products missing in current installation
                    // (based on uninstall entries in bundle.xml whereas packages are not part of current installation)
                    mgr.Relations.SetExpectedStatusChange(setupunitpair, status);

                    RaiseLogMessage(
                            LogMessageSeverity.Information,
                            "relation created from SetupUnitAlreadyRun List: " + setupunitpair + " ; " + status.ToString());

                }
            }

            #endregion

            // ready for OnCurrentProgress event
            mgr.PrepareProcessing();

            // Always returns 0. The result of PrepareProcessing is not checked.
            return 0;
        }

        #endregion Prepare

        #region /classiccomp installer change/

        /// <summary>
        /// Handles the Processing Message (from ExecutionManager)
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="Siemens.Automation.Setup.Lanlenor.Engine.Exec.ClassicComp.MessageEventArgs"/> instance containing the event data.</param>
        private static void mgr_ProcessingMessage(object sender, MessageEventArgs e)
        {
            // Messages with a null sender or null event data are dropped without logging.
            if (sender == null || e == null)
            {
                return;
            }

            // there sender is expected to be a ClassicCompManager instance
            MessageSender.RaiseLogMessage(string.Format("{0}", sender),
                                          ((e.IsError) ? LogMessageSeverity.Error : LogMessageSeverity.Information),
                                          e.Details,
                                          string.Format("{0} -> {1}", e.SPFCodePP, e.SPFCodeGC),
                                          "ClassicCompMgmt::" + e.ExecutionState.ToString() + "()");
        }

        #endregion /classiccomp installer change/

        /// <summary>
        /// Fill relation data for classic component managment
        /// (parent, child, e.g. Step7 => CPU)
        /// </summary>
        private void FillRelations(ProductEnvironment environ, RelationManager relationMgr)
        {
            this.SetContext("FillRelations()");

            // empty relations list
            if (relationMgr != null)
            {
                // Emptied first so relations from an earlier preparation do not remain.
                relationMgr.ResetRelations();
            }
            else
            {
                // With no relation manager, nothing is filled and later statuses have no rows to
                // update.
                this.RaiseLogMessage(LogMessageSeverity.Error, "Relations between setup items won't be initialized. No relation information available.");
                return;
            }

            // get relation list from bundle.xml <plus package> entries
            List<ProductRelation> relations = ProductRelation.GetRelations(environ);

            // populate Global component a Plus package lists
            BundleDependencies.GlobalComponentRow gcRow = null;
            BundleDependencies.PlusPackageRow ppRow = null;
            BundleDependencies.PackageComponentRelationRow rowRelation = null;
            // AddOrGet keeps one row for each SPF code. A package in several relations keeps the
            // client entry of the last one, and each row is reset to NoChange.
            foreach (ProductRelation relation in relations)
            {
                // spf code and name (short name)
                gcRow = relationMgr.AddOrGetGlobalComponent(relation.ChildSPF, relation.ShortName);
                // Marks the component as part of this bundle. Its real status is set later in
                // Prepare.
                gcRow.IsInBundle = true;
                gcRow.ExpectedStatusChange = BundleItemStatusChange.NoChange;

                ppRow = relationMgr.AddOrGetPlusPackage(relation.ParentSPF);
                ppRow.ExpectedStatusChange = BundleItemStatusChange.NoChange;

                // take care of loadbalancing for instance
                ppRow.ClientEntry = relation.ClientEntry;

                // add relation into bundle element
                rowRelation = relationMgr.AddRelation(relation.ParentSPF, relation.ChildSPF);
                // Critical is stored for each relation, so one component can be critical for one
                // package and not for another.
                rowRelation.Critical = relation.Critical;

                // on uninstall preprocessing: NeedChildAfter <-> NeedParentBefore must be reversed
                rowRelation.NeedGCAfter = relation.NeedChildAfter;
            }

            // some GC's might be relativly independet like TIA Portal (TSI01 - TSI29)
            // PreInstall or PostInstall actions are defined for these packages in bundle.xml
            // they should be added as GC rows in relation map in order to provide the correct
            // operation ("Run" when Uninstall is chosen; "DontRun" when repair>modify is runinng"
            foreach (SetupUnit setupUnit in environ.SetupUnits)
            {
                // SetupClassComponent will handle those sepcial cases as well
                if (setupUnit.SetupClass == UnitType.SetupClassComponent)
                {
                    // These units use their own name as both the SPF code and the short name.
                    gcRow = relationMgr.AddOrGetGlobalComponent(setupUnit.Name, setupUnit.Name);
                    gcRow.IsInBundle = true;

                    // TSI01 [dotnet custom action only] or TSI29 RTOS_KernelRoute IPK (need 64bit architecture)
                    gcRow.Is64Bit = setupUnit.Is64Bit;
                    gcRow.ExpectedStatusChange = BundleItemStatusChange.NoChange;
                }
            }
        }
        
        /// <summary>
        /// Creates the shared path key.
        /// </summary>
        private void CreateSharedPathKey()
        {
            this.SetContext("CreateSharedPathKey()");

            // The path is the native HKLM root, then the known SharedPath key, then the value name
            // "SharedPath".
            string keySharedPath = RegistryEx.GetKnownSiemensKey(RegistryEx.KnownSiemensKeys.SharedPath);
            keySharedPath = RegistryEx.GetRootKeyName(RegistryEx.MsiRootKey.HklmNative) + @"\" + keySharedPath;
            keySharedPath += @"\" + "SharedPath";

            // path within the file system
            string pathFileSystem = string.Empty;

            // 32 bit SharedPath
            if (!RegistryEx.ValueExists(keySharedPath))
            {
                // add SharedPath
                pathFileSystem = Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles);
                pathFileSystem = Path.Combine(pathFileSystem, @"Siemens");

                this.RaiseLogMessage(string.Format("Creating 32-bit 'SharedPath' RegKey... Registry Path: '{0}'; Filesystem Path: '{1}'", keySharedPath, pathFileSystem));
                // Written only when absent, so an existing SharedPath value is never overwritten.
                RegistryEx.WriteValue(keySharedPath, pathFileSystem);
            }
            else
            {
                // get exisiting value
                pathFileSystem = RegistryEx.GetValue<string>(keySharedPath, string.Empty);
                this.RaiseLogMessage("SharedPath32 found: " + pathFileSystem);
            }
            
            // Create x64 SharedPaths on x64 systems
            if (Installer.OperatingSystem.Version.Platform == OsPlatform.X64)
            {
                // The same path is checked again with Is64Mode set, so the 64-bit value is handled
                // separately from the 32-bit one.
                RegistryEx.Is64Mode = true;

                if (!RegistryEx.ValueExists(keySharedPath))
                {
                    // add SharedPath
                    pathFileSystem = Environment.GetEnvironmentVariable("CommonProgramW6432");
                    // CommonProgramW6432 must be set, since Path.Combine throws on null.
                    pathFileSystem = Path.Combine(pathFileSystem, @"Siemens");

                    this.RaiseLogMessage(string.Format("Creating 64-bit 'SharedPath' RegKey... Registry Path: '{0}'; Filesystem Path: '{1}'", keySharedPath, pathFileSystem));
                    RegistryEx.WriteValue(keySharedPath, pathFileSystem);
                }
                else
                {
                    // get exisiting value
                    pathFileSystem = RegistryEx.GetValue<string>(keySharedPath, string.Empty);
                    this.RaiseLogMessage("SharedPath64 found: " + pathFileSystem);
                }

                // Switched back so later registry calls use the default mode again.
                RegistryEx.Is64Mode = false;
            }
            

            this.RestoreContext();
        }
    }
}
