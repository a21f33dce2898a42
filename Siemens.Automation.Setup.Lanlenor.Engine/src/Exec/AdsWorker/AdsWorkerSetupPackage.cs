/*
 * Prepares and finishes a Windows Installer run for one setup unit on top of an MsiWorker.
 * OnWorkerPrepare takes the package from the arguments and, based on Action, goes to
 * PrepareInstall or PrepareUninstall. Both of those call InitInstaller, which stores the unit and
 * the log and result file paths in fields and sets the package and MSI log on the worker; they
 * then add MSI properties to the worker. After the run, OnWorkerCompleted reads the result file
 * through AnalyseResultFile, adjusts the reboot flag and the log severity, and deletes the result
 * file when nothing in it needs keeping. The fields carry state from the prepare phase to the
 * completion phase, so completion relies on InitInstaller having run with a non-null unit.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Microsoft.Win32;

using Siemens.Automation.Setup.Core;
using Siemens.Automation.Setup.Core.Msi;
using Siemens.Automation.Setup.Core.Msi.Interop;
using Siemens.Automation.Setup.Core.Param;
using Siemens.Automation.Setup.Core.Runtime.Worker;
using Siemens.Automation.Setup.Core.Tools;
using Siemens.Automation.Setup.Lanlenor.Engine;
using Siemens.Automation.Setup.Lanlenor.Engine.Exec.Result;
using Siemens.Automation.Setup.Lanlenor.Engine.Param;
using Siemens.Automation.Setup.Lanlenor.Engine.Prod;
using Siemens.Automation.Setup.Lanlenor.Engine.Prop;


namespace Siemens.Automation.Setup.Lanlenor.Engine.Exec.AdsWorker
{
	/// <summary>
	/// Represents the ExecuteWorker for a MSI.
	/// </summary>
	public class AdsWorkerSetupPackage : AdsWorkerTemplate
	{
        /// <summary>
        /// Kind of operation recorded in the install result. PrepareInstall sets Install and may
        /// change it to Modify, Repair or Upgrade; PrepareUninstall sets Uninstall;
        /// AnalyseResultFile reads it.
        /// </summary>
        ResultActionType m_ActionType;
        /// <summary>
        /// Global log level copied in InitInstaller. Above 2 adds LOGGINGLEVEL, above 4 adds
        /// DEBUG_MESSAGES, and at 5 or more the result file is kept after a successful run.
        /// </summary>
        int m_LogLevel = 0;
        /// <summary>
        /// Result file handed to the package as ADS_SIARESULT_FILE. It is built in InitInstaller in
        /// the directory of the global log file and read back after the run.
        /// </summary>
        string m_ResultFilePath;
        /// <summary>
        /// MSI log path from GetLogfileName. After the run it is added to the result's relevant
        /// logs when it is not empty.
        /// </summary>
        private string m_LogFile;
        /// <summary>
        /// Unit being prepared, set by InitInstaller. OnWorkerCompleted and AnalyseResultFile
        /// dereference it without a null check.
        /// </summary>
        private SetupUnit m_SetupUnit = null;


        #region Construction

        /// <summary>
		/// Initializes a new instance of the <see cref="AdsWorkerSetupPackage"/> class.
		/// </summary>
		/// <param name="baseWorker">Represents the <see cref="MsiWorker"/> to which the <see cref="AdsWorkerSetupPackage"/> is connected.</param>
		public AdsWorkerSetupPackage(IInstallWorker baseWorker)
			: base(baseWorker)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="AdsWorkerSetupPackage"/> class.
		/// </summary>
		/// <remarks>Uses a new instance of <see cref="MsiWorker"/>.</remarks>
		public AdsWorkerSetupPackage()
			: base(new MsiWorker())
		{
		}

        #endregion

        #region Processing

        /// <summary>
        /// Finds the MsiSetupPlus of the unit in args, preferring the bundle variant's MsiSetup,
        /// then dispatches on Action. Reinstall prepares an install with a complete repair, Remove
        /// prepares an uninstall, and any other action prepares a plain install. Returns Error
        /// without preparing anything when args is null, the unit carries no MsiSetupPlus, or
        /// baseWorker is not an MsiWorker.
        /// </summary>
        protected override OperationResult<WorkerPrepareResult> OnWorkerPrepare(IInstallWorker baseWorker, AdsWorkerArguments args)
        {
            SetupUnitFromBundle sub = null;
            SetupUnit su = null;
            MsiSetupPlus msiProduct = null;
            // Every return below is preceded by RestoreContext, so the logging context pushed here
            // is popped on each path.
            SetContext("OnWorkerPrepare()");

            if (args != null)
            {
                su = args.SetupUnit;
                // For a unit that is not a SetupUnitFromBundle this is null. The uninstall path
                // still gets su, but the install paths receive null, and PrepareInstall then
                // returns Error from its exception handler.
                sub = args.SetupUnit as SetupUnitFromBundle;
                if (sub != null)
                {
                    msiProduct = sub.MsiSetup as MsiSetupPlus;
                }
                else if (su != null)
                {
                    msiProduct = su.MsiSetup as MsiSetupPlus;
                }
            }

            if (msiProduct == null)
            {
                RaiseLogMessage(LogMessageSeverity.FatalError, "Prepare SetupPackage worker failed due to missing MsiProductPlus");
                RestoreContext();
                return new OperationResult<WorkerPrepareResult>(WorkerPrepareResult.Error);
            }


            // Error is the default that the input checks below return.
            OperationResult<WorkerPrepareResult> result = new OperationResult<WorkerPrepareResult>(WorkerPrepareResult.Error);
            MsiWorker msiWorker = baseWorker as MsiWorker;
            #region Check input values: si, _msiProduct, msiWorker

            if (msiProduct == null)
            {
                RaiseLogMessage(LogMessageSeverity.Error, "'msiProduct' is null");
                RestoreContext();
                return result;
            }

            if (msiWorker == null)
            {
                RaiseLogMessage(LogMessageSeverity.Error, "'baseWorker' parameter is either null or not of type MsiWorker");
                RestoreContext();
                return result;
            }
            #endregion

            // Only Remove leads to the uninstall path, and only Reinstall requests the complete
            // repair mode.
            switch (Action)
            {
                case SelectionAction.Reinstall:
                    result = PrepareInstall(msiWorker, true, sub);
                    break;

                case SelectionAction.Remove:
                    result = PrepareUninstall(msiWorker, su);
                    break;

                default:
                    result = PrepareInstall(msiWorker, false, sub);
                    break;
            }
            RestoreContext();
            return result;
        }



        /// <summary>
        /// Builds the final InstallResult once the MSI process has ended. On a normal end it parses
        /// the result file and raises the reboot flag from the exit code. On cancellation or error
        /// it builds a plain error result. It then attaches the MSI log, logs the details with a
        /// severity that fits the outcome, removes an uninteresting result file and hands on to the
        /// base handler.
        /// </summary>
        protected override void OnWorkerCompleted(object sender, OperationCompletedEventArgs<int> e)
        {
            bool bLogErrors = true;
            // An InstallServiceFailure exit code turns off error logging while the result file is
            // parsed and keeps the detail message at Error instead of FatalError.
            if (e.ReturnValue == (int)InstallerError.InstallServiceFailure)
            {
                bLogErrors = false;
            }
            if (!e.Cancelled && e.Error == null)
            {
                #region AnalyseResultFile

                AnalyseResultFile(m_ResultFilePath, e.ReturnValue, bLogErrors);

                // The exit code only sets the reboot flag when the result file reported none. With
                // RebootFlag.None, exit code 3010 becomes RebootRequest and 1641 becomes
                // Immediate; any other code leaves None.
                if (InstallResult != null && InstallResult.RebootRequest == RebootFlag.None)
                {
                    if (e.ReturnValue == (int)MSIERROR.ERROR_SUCCESS_REBOOT_REQUIRED)
                    {
                        InstallResult.RebootRequest = RebootFlag.RebootRequest;
                        RaiseLogMessage(LogMessageSeverity.Error, "MSI has returned ERROR_SUCCESS_REBOOT_REQUIRED = 3010 but no reboot in result file found: assume misconfiguration and add reboot");
                    }
                    else if (e.ReturnValue == (int)MSIERROR.ERROR_SUCCESS_REBOOT_INITIATED)
                    {
                        InstallResult.RebootRequest = RebootFlag.Immediate;
                        RaiseLogMessage(LogMessageSeverity.Error, "MSI has returned ERROR_SUCCESS_REBOOT_INITIATED = 1641 but no reboot in result file found: assume misconfiguration and add reboot");
                    }
                }

                #endregion
            }
            else
            {
                #region Error handling

                // Cast only to log the exit code by its enum name.
                MSIERROR returnCode = (MSIERROR)e.ReturnValue;
                RaiseLogMessage(LogMessageSeverity.Error, "MSI installation failed. Return value: " + returnCode.ToString());

                // The result file is parsed here only for the log output. InstallResult is then
                // replaced by a plain error result that carries the exit code.
                InstallResultSetupPackage resultLocal = new InstallResultSetupPackage(m_ResultFilePath, m_SetupUnit.Name, m_SetupUnit.Name, GetResultActionType(), e.ReturnValue, bLogErrors);

                RaiseLogMessage(LogMessageSeverity.Error, "RESULT FILE: " + resultLocal.ToString());
                if (!string.IsNullOrEmpty(resultLocal.Details))
                {
                    RaiseLogMessage(LogMessageSeverity.Error, "RESULT FILE DETAILS: " + resultLocal.Details);
                }

                InstallResult = new InstallResultClass(m_SetupUnit.Name, ResultCodeType.Error, GetResultActionType(), "MSI installation failed. Return Code: " + returnCode.ToString());

                #endregion
            }
            // Both branches above assign InstallResult, so it is set here. An empty log path from
            // GetLogfileName is not attached.
            if (!string.IsNullOrEmpty(m_LogFile))
            {
                InstallResult.RelevantLogs.Add(m_LogFile);
            }

            // Detail severity: Error when error logging is off, FatalError for a failed setup,
            // Warning for a warning result, and Error in every other case.
            if (!string.IsNullOrEmpty(InstallResult.Details))
            {
                LogMessageSeverity severity = LogMessageSeverity.Error;
                if (!bLogErrors)
                {
                    severity = LogMessageSeverity.Error;
                }
                else if (!InstallResult.SetupSucceeded)
                {
                    severity = LogMessageSeverity.FatalError;
                }
                else if (InstallResult.ResultCode == ResultCodeType.Warning)
                {
                    severity = LogMessageSeverity.Warning;
                }
                RaiseLogMessage(severity, "SetupPackage setup result: " + InstallResult.Details);
            }
            else if (!InstallResult.SetupSucceeded)
            {
                RaiseLogMessage(LogMessageSeverity.FatalError, "SetupPackage setup failed due to unknown error");
            }

            // The result file stays on disk at log level 5 or more, after a failed setup, or
            // whenever details were reported. A failed delete is swallowed and does not change the
            // result.
            if (File.Exists(m_ResultFilePath)
                && m_LogLevel < 5
                && InstallResult.SetupSucceeded
                && string.IsNullOrEmpty(InstallResult.Details)
                )
            {
                try
                {
                    File.Delete(m_ResultFilePath);
                }
                catch
                {
                }
            }

            // Called only after InstallResult has its final value.
            base.OnWorkerCompleted(sender, e);
        }

        /// <summary>
        /// Stores the unit and, when it has an MsiSetup, sets the worker's package and MSI log file
        /// and passes the result file path as ADS_SIARESULT_FILE. A bundle unit installs from its
        /// bundle MSI file; any other unit uses the locally cached package. Without an MsiSetup
        /// only m_SetupUnit changes, and the paths keep their earlier values.
        /// </summary>
        protected void InitInstaller(MsiWorker baseWorker, SetupUnit su)
        {
            SetContext("InitInstaller()");
            m_SetupUnit = su;

            if (su != null && su.MsiSetup != null)
            {
                SetupUnitFromBundle sub = su as SetupUnitFromBundle; //only used for logfile name

                // Logs the chosen MSI log path so it can be matched with the result file derived
                // from it.
                m_LogFile = GetLogfileName(su);
                RaiseLogMessage("MSI-LogFileName: " + m_LogFile);

                if (sub != null)
                {
                    baseWorker.MsiFile = sub.MsiFilePath;
                }
                else
                {
                    baseWorker.MsiFile = su.MsiSetup.LocalPackage;
                }
                baseWorker.MsiLogFile = m_LogFile;


                LogFile logFile = LogFile.GetInstance();
                m_LogLevel = logFile.LogLevel;
                // Example: for an MSI log named Unit.log the result file is Unit_RESULT.log. It is
                // placed in the directory of the global log file, not in the directory of the MSI
                // log.
                string resultFileName = Path.GetFileNameWithoutExtension(m_LogFile);
                resultFileName += "_RESULT.log";
                m_ResultFilePath = Path.Combine(Path.GetDirectoryName(logFile.FullPath), resultFileName);
                // The package writes its result to this path, and AnalyseResultFile reads it back
                // after the run.
                baseWorker.AddProperty("ADS_SIARESULT_FILE", m_ResultFilePath);

                // Removes a leftover result file from an earlier run so that only output from this
                // run is parsed. Delete failures are ignored.
                if (File.Exists(m_ResultFilePath))
                {
                    try { File.Delete(m_ResultFilePath); }
                    catch { }
                }
            }

            RestoreContext();
        }

        /// <summary>
        /// Configures an install-type MSI run and returns what CheckForRunningProcesses reports;
        /// ADDLOCAL and REMOVE are added only when that result is Running. Returns Error when the
        /// installed release is newer than the bundle's release, or when any step throws.
        /// executeCompleteRepair only matters for a repair with unchanged features, where it
        /// selects the stronger reinstall mode.
        /// </summary>
        private OperationResult<WorkerPrepareResult> PrepareInstall(MsiWorker baseWorker, bool executeCompleteRepair, SetupUnitFromBundle sub)
        {
            OperationResult<WorkerPrepareResult> result = new OperationResult<WorkerPrepareResult>(WorkerPrepareResult.Skip);
            bool bDoInstall = true;

            SetContext("PrepareInstall()");
            RaiseLogMessage(LogMessageSeverity.Action, (sub != null ? sub.Name : string.Empty) + ": START prepairing INSTALL");
            try
            {
                InitInstaller(baseWorker, sub);
                MsiSetup msiProduct = sub.MsiSetup as MsiSetup;

                m_ActionType = ResultActionType.Install;

                // Example: with 2.0 installed and 1.5 in the bundle, the install is skipped and
                // the else branch below returns Error.
                if (msiProduct.InstalledRelease != null && msiProduct.Release < msiProduct.InstalledRelease)
                {
                    RaiseLogMessage(LogMessageSeverity.Error, "INSTALL won't be executed, because this SetupPackage is already installed and has newer version than the source version of this bundle.");
                    bDoInstall = false;
                }

                if (bDoInstall)
                {
                    SetInstLang(baseWorker);

                    // INSTALLDIR is passed only on a first install of a product or language pack
                    // that has its own install directory. On a repair or upgrade the existing
                    // location is left to the installer.
                    if (msiProduct.SetupType == RT.SETUPUNIT__PRODUCT
                        ||msiProduct.SetupType == RT.SETUPUNIT__LANGUAGE_PACK)
                    {
                        if (msiProduct.InstalledRelease == null
                            && !string.IsNullOrEmpty(sub.InstallDir))
                        {
                            baseWorker.AddProperty("INSTALLDIR", sub.InstallDir);
                        }
                    }

                    // Log levels 3 and 4 add LOGGINGLEVEL only; level 5 and above also add
                    // DEBUG_MESSAGES.
                    if (m_LogLevel > 2)
                    {
                        baseWorker.AddProperty("LOGGINGLEVEL", "30");
                    }

                    if (m_LogLevel > 4)
                    {
                        baseWorker.AddProperty("DEBUG_MESSAGES", "1");
                    }



                    // Same product means an installed release with the identical product code. An
                    // installed product with a different code leads to the upgrade branch below.
                    bool sameProduct = msiProduct.InstalledRelease != null && msiProduct.InstalledProductCode == msiProduct.ProductCode;
                    SetupPackageChanges changes = new SetupPackageChanges(sub, sameProduct);
                    RaiseLogMessage(changes.ToString());


                    #region Ändern, wenn Produkt bereits installiert ist

                    // Branches: same code with changed features becomes Modify, reinstalling the
                    // local features. Same code with unchanged features becomes Repair of ALL. A
                    // different code becomes Upgrade with no REINSTALL. Nothing installed is a
                    // first install.
                    if (msiProduct.InstalledRelease != null)
                    {

                        if (sameProduct)
                        {
                            if (changes.IsFeatureChanged)
                            {
                                m_ActionType = ResultActionType.Modify;
                                string strFeatures = string.Join(",", changes.FeaturesLocal.ToArray());
                                RaiseLogMessage(LogMessageSeverity.Error, "REPAIR with MODIFY. Product with same ProductCode is already installed.");

                                baseWorker.AddProperty("REINSTALL", strFeatures);
                                // In Windows Installer's reinstall mode, v runs from source and
                                // re-caches the package, o replaces missing or older files, m
                                // rewrites machine registry data and s reinstalls shortcuts.
                                baseWorker.AddProperty("REINSTALLMODE", "voms");
                            }
                            else
                            {
                                m_ActionType = ResultActionType.Repair;
                                RaiseLogMessage(LogMessageSeverity.Error, "REPAIR. Product with same ProductCode is already installed. Features are NOT CHANGED");
                                baseWorker.AddProperty("REINSTALL", "ALL");

                                if (executeCompleteRepair)
                                {
                                    // Adding e also replaces files of equal version, and u also
                                    // rewrites per-user registry data, giving a fuller repair than
                                    // voms.
                                    baseWorker.AddProperty("REINSTALLMODE", "vemus");
                                }
                                else
                                {
                                    baseWorker.AddProperty("REINSTALLMODE", "voms");
                                }
                            }
                        }
                        else
                        {
                            m_ActionType = ResultActionType.Upgrade;
                            RaiseLogMessage(LogMessageSeverity.Error, "UPGRADE. An older version of the product is already installed. Major Upgrade don't need any REINSTALLMODE flags");
                        }
                    }
                    else
                    {
                        RaiseLogMessage(LogMessageSeverity.Error, "FIRST INSTALL. Product (or previous versions of the product) isn't installed yet.");
                    }

                    #endregion

                    // Each case above, including repair and upgrade, runs with ACTION set to
                    // INSTALL.
                    baseWorker.AddProperty("ACTION", "INSTALL");


                    // Runs after REINSTALL may have been set, because CheckForFurtherProperties
                    // skips PATCH entries from component properties when REINSTALL is present.
                    CheckForFurtherProperties(baseWorker, sub);

                    //To identify the LANLENOR call of WindowsInstaller
                    baseWorker.AddProperty("ADS_LANLENOR", "1");

                    // Replaces the initial Skip. Whatever the process check returns becomes the
                    // prepare result.
                    result = CheckForRunningProcesses(sub);
                    if (result.Result == WorkerPrepareResult.Running)
                    {
                        // Feature names are joined with commas, the list format that the ADDLOCAL
                        // and REMOVE properties take.
                        if (changes.FeaturesAdd.Count > 0)
                        {
                            baseWorker.AddProperty("ADDLOCAL", string.Join(",", changes.FeaturesAdd.ToArray()));
                        }
                        if (changes.FeaturesRemove.Count > 0)
                        {
                            baseWorker.AddProperty("REMOVE", string.Join(",", changes.FeaturesRemove.ToArray()));
                        }
                    }

                    // Only when the global OS major version property equals "10" (ordinal,
                    // case-insensitive) is LANLENOR_VERSION_NT set to 1000.
                    if (Installer.GlobalProperties.Contains(WellKnownProperty.OsVersionMajor.FriendlyName))
                    {
                        if (string.Compare(Installer.GlobalProperties[WellKnownProperty.OsVersionMajor.FriendlyName].Value, "10", StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            baseWorker.AddProperty("LANLENOR_VERSION_NT", "1000"); // due to WP-Server (some components create assert)
                        }
                    }
                }
                else
                {
                    // Reached only when a newer release is already installed.
                    RaiseLogMessage(LogMessageSeverity.Error, "MSI Session - couldn't be initialized");
                    result = new OperationResult<WorkerPrepareResult>(WorkerPrepareResult.Error);
                }
            }
            catch (Exception ex)
            {
                // Any exception, for example from a null bundle unit, turns the prepare result
                // into Error.
                RaiseLogMessage(ex);
                result = new OperationResult<WorkerPrepareResult>(WorkerPrepareResult.Error);
            }
            RaiseLogMessage(LogMessageSeverity.ActionEnd, (sub != null ? sub.Name : string.Empty) + ": END prepairing INSTALL");

            RestoreContext();
            return result;
        }

        /// <summary>
        /// Sets REMOVE=ALL on the worker and clears this unit's client registrations of the setup
        /// package from the registry, in both registry views for 64-bit packages. The uninstall
        /// proceeds only when no clients remain; otherwise the result is Skip. Any exception yields
        /// Error.
        /// </summary>
        private OperationResult<WorkerPrepareResult> PrepareUninstall(MsiWorker baseWorker, SetupUnit su)
        {

            OperationResult<WorkerPrepareResult> result = new OperationResult<WorkerPrepareResult>(WorkerPrepareResult.Error);

            SetContext("PrepareUninstall()");
            try
            {

                MsiSetupPlus msi = su.MsiSetup as MsiSetupPlus;

                m_ActionType = ResultActionType.Uninstall;

                // Among installed products sharing the upgrade code, the last one that comes from
                // the MSI cache replaces msi, so later steps work on that cached installation.
                if (msi != null && msi.UpgradeCode != null)
                {
                    List<IMsiSetup> msis = Installer.MsiEnvironment.GetByUpgradeCode(msi.UpgradeCode);
                    foreach (IMsiSetup item in msis)
                    {
                        if (item.IsFromMsiCache)
                        {
                            msi = item as MsiSetupPlus;
                        }
                    }
                }




                InitInstaller(baseWorker, su);

                // When the cached product has a different product code from the unit's own MSI,
                // the package set by InitInstaller is replaced by that product's local package.
                if (msi != null && su.MsiSetup != null
                    && msi.ProductCode != su.MsiSetup.ProductCode)
                {
                    baseWorker.MsiFile = msi.LocalPackage;
                }

                baseWorker.AddProperty("REMOVE", "ALL");
                //to identify the LANLENOR call of WindowsInstaller
                baseWorker.AddProperty("ADS_LANLENOR", "1");


                // Collects the distinct product codes reachable from the unit through files,
                // components and features. These are the client entries removed below.
                List<string> sePaCodes = new List<string>();

                foreach (ProductFile pf in su.Containers)
                {
                    foreach (ProductComponent pc in pf.Containers)
                    {
                        foreach (ProductFeature pft in pc.Containers)
                        {
                            if (!sePaCodes.Contains(pft.Product.ProductCode))
                            {
                                sePaCodes.Add(pft.Product.ProductCode);
                            }

                        }
                    }
                }

                // For a cached language pack the registered client list replaces the collected
                // codes entirely.
                if (msi.IsFromMsiCache && msi.IsLanguagePack)
                {
                    sePaCodes = msi.GetClientsList();
                }

                RaiseLogMessage("Cleaning up product registration");
                // Client registrations live as values under the package's edition key, in the
                // Clients subkey of its short registry name.
                string clientsroot = General.CombinePath(msi.GetEditionKey(), msi.RegKeyShortName + @"\Clients");
                foreach (string sepaCode in sePaCodes)
                {
                    string key = General.CombinePath(clientsroot, sepaCode);
                    if (RegistryEx.ValueExists(key))
                    {
                        RaiseLogMessage(string.Format("Deleting product reg value (x32 mode: {1}): {0}", key, RegistryEx.Is64Mode == false));
                        RegistryEx.DeleteValue(key);
                    }
                    // For a 64-bit package read from the 32-bit view, the value is also deleted in
                    // the 64-bit view. Is64Mode is reset to false afterwards so that later calls
                    // use the 32-bit view again.
                    if (msi.Is64Bit && RegistryEx.Is64Mode == false)
                    {
                        RegistryEx.Is64Mode = true;
                        if (RegistryEx.ValueExists(key))
                        {
                            RaiseLogMessage(string.Format("Deleting product reg value (x64 mode: {1}): {0}", key, RegistryEx.Is64Mode));
                            RegistryEx.DeleteValue(key);
                        }
                        RegistryEx.Is64Mode = false;
                    }
                }
                string clients = msi.GetClientsListString();
                // The Clients key is deleted only when the package reports no clients left and the
                // key exists. For 64-bit packages the same check runs again in the 64-bit view.
                if (string.IsNullOrEmpty(clients) && RegistryEx.KeyExists(clientsroot))
                {
                    RaiseLogMessage(string.Format("Deleting empty Clients key (x32 mode: {1}): {0}", clientsroot, RegistryEx.Is64Mode == false));
                    RegistryEx.DeleteKey(clientsroot);
                }
                if (msi.Is64Bit && RegistryEx.Is64Mode == false)
                {
                    RegistryEx.Is64Mode = true;
                    if (string.IsNullOrEmpty(msi.GetClientsListString()) && RegistryEx.KeyExists(clientsroot))
                    {
                        RaiseLogMessage(string.Format("Deleting empty Clients key (x64 mode: {1}): {0}", clientsroot, RegistryEx.Is64Mode));
                        RegistryEx.DeleteKey(clientsroot);
                    }
                    RegistryEx.Is64Mode = false;
                }

                // Read again after the cleanup. Any remaining client leads to Skip instead of an
                // uninstall.
                clients = msi.GetClientsListString();

                RaiseLogMessage("Getting current client list of the SePa: " + clients);
                if (string.IsNullOrEmpty(clients))
                {
                    RaiseLogMessage("Clients list is empty. SetupPackage can be uninstalled");
                    result = CheckForRunningProcesses(su);
                }
                else
                {
                    RaiseLogMessage(LogMessageSeverity.Error, "Clients list is not empty: " + clients + "; SetupPackage uninstall won't be started.");
                    result = new OperationResult<WorkerPrepareResult>(WorkerPrepareResult.Skip);
                }
            }
            catch (Exception ex)
            {
                RaiseLogMessage(ex);
                result = new OperationResult<WorkerPrepareResult>(WorkerPrepareResult.Error);
            }

            RestoreContext();
            return result;
        }


        /// <summary>
        /// Builds InstallResult from the result file, then checks it against what Windows Installer
        /// reports for the product code. A successful Remove whose product still reports a version
        /// becomes an error. A successful AddLocal or Reinstall whose product reports no version
        /// also becomes an error. In both cases a detail text is appended. Needs m_SetupUnit set by
        /// InitInstaller.
        /// </summary>
        private void AnalyseResultFile(string resultFile, int returnValue, bool bLogErrors)
        {
            SetContext("AnalyseResultFile()");

            MsiSetup msi = m_SetupUnit.MsiSetup as MsiSetup;
            string setupUnitName = m_SetupUnit.Name;
            InstallResult = new InstallResultSetupPackage(resultFile, setupUnitName, msi.Name, m_ActionType, returnValue, bLogErrors);

            string curVersionString = null;
            string productCode = msi.ProductCode.Standard;


            // A failed query is only logged at Info level. The checks below take a null or empty
            // version string to mean the product is not installed.
            MSIERROR result = MsiH.GetProductInfo(productCode, INSTALLPROPERTY.VERSIONSTRING, out curVersionString);
			if (result != MSIERROR.ERROR_SUCCESS)
			{
				RaiseLogMessage(LogMessageSeverity.Info, "Attempt to get current version of the ProductCode '" + productCode + "'returned an error. Probably the product is not installed: " + result.ToString());
			}
            // Only results that the result file marked as successful are checked, so a failure
            // reported by the file is never turned into success.
            if (!string.IsNullOrEmpty(productCode) && InstallResult.SetupSucceeded)
            {
                if ((Action == SelectionAction.Remove & !string.IsNullOrEmpty(curVersionString)))
                {
                    InstallResult.Details += "Windows installer can find the product although it should be uninstalled. LANLENOR assumes failed uninstall. Installed version: " + curVersionString;
                    InstallResult.ResultCode = ResultCodeType.Error;
                    RaiseLogMessage(LogMessageSeverity.Error, InstallResult.Details, "Consistency check");
                }

                if ((Action == SelectionAction.AddLocal || Action == SelectionAction.Reinstall))
                {
                    if (string.IsNullOrEmpty(curVersionString))
                    {
                        InstallResult.Details += "Windows installer cannot find the product although it should be in installed state. LANLENOR assumes unknown error while install/repare process.";
                        InstallResult.ResultCode = ResultCodeType.Error;
                        RaiseLogMessage(LogMessageSeverity.Error, InstallResult.Details, "Consistency check");
                    }
                }
            }
            RestoreContext();
        }

        /// <summary>
        /// Adds MSI properties in this order: the plus-products INI section, the SIEMINSTGLOB log
        /// path, the unit's spf Properties section, property strings of the components, paths of
        /// related patch units, and the desktop icon and start menu values. A component property is
        /// added only when its key is not yet present, so values from the earlier steps take
        /// precedence over it.
        /// </summary>
        protected static void CheckForFurtherProperties(MsiWorker baseWorker, SetupUnitFromBundle sub)
        {
            MsiSetup msi = sub.MsiSetup as MsiSetup;
            // Add Plus Part INI
            if (Installer.Parameterization.LanlenorIniInstance != null)
            {
                LanlenorIni ini = Installer.Parameterization.LanlenorIniInstance;
                if (ini.ContainsSection(LanlenorIni.Definition.PlusProducts.Empty.SectionName))
                {
                    AddPropertiesList(baseWorker, ini[LanlenorIni.Definition.PlusProducts.Empty.SectionName]);
                }

                // A log path that starts with the separator and does not already lie under the
                // common application data folder is rebased onto that folder.
                String logPath = Installer.Parameterization.Logfile_Path;
                // handle Windows server releases, because there is no userprofile
                if (logPath.StartsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.OrdinalIgnoreCase)
                    && !logPath.StartsWith(System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), StringComparison.OrdinalIgnoreCase)) // Linux: an absolute path starts with the separator
                {
                    logPath = logPath.Substring(1);
                    logPath = System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + logPath;
                }

                // The global install log always has the file name SiemInstGlob.log under the
                // resulting directory.
                logPath = Path.Combine(logPath, "SiemInstGlob.log");
                baseWorker.AddProperty("SIEMINSTGLOB", logPath);
            }

            // Add Properties of the spf-file
            if (sub != null && sub.SpfFileInstance.ContainsSection(SpfFile.Definition.Properties.Empty.SectionName))
            {
                AddPropertiesList(baseWorker, sub.SpfFileInstance[SpfFile.Definition.Properties.Empty.SectionName]);
            }

            // Only the first component of each file, and the first feature of that component, are
            // used. Each property string has its placeholders resolved and is split at the first
            // '='. Example: FOO="a=b" gives key FOO and, after trimming the quotes, value a=b.
            foreach (ProductFile pf in sub.Containers)
            {
                ProductComponent pc = pf.FirstContainer as ProductComponent;
                ProductFeature pft = pc.FirstContainer as ProductFeature;
                if (pc.Properties != null && pc.Properties.Count > 0)
                {
                    foreach (string prop in pc.Properties)
                    {
                        string strProp = Installer.BundleProperties.ResolvePlaceholders(prop);
                        string[] props = strProp.Split(new char[] { '=' }, 2);
                        bool isPatch = string.Compare(props[0], "PATCH", StringComparison.OrdinalIgnoreCase) == 0;
                        // A PATCH entry is dropped for features flagged IsTbRFeature and whenever
                        // REINSTALL is already set, so repairs and modifies do not get it from
                        // here.
                        if (!isPatch || !pft.IsTbRFeature)
                        {
                            if (!isPatch || !baseWorker.Properties.ContainsKey("REINSTALL"))
                            {
                                if (!baseWorker.Properties.ContainsKey(props[0]))
                                {
                                    baseWorker.Properties.Add(props[0], props[1].Trim(new char[] { '"' }));
                                }
                            }
                        }
                    }
                }
            }


            // Special Patch-Properties für Released-Patches (Processing done in WorkerSetupBundle)
            foreach (SetupUnit su in Installer.ProductEnvironment.SetupUnits)
            {
                // Patches and SetupPackages are only send to master worker if they are added to SetupBundle
                if (su.SetupClass == UnitType.Patch && su != sub && su.MsiSetup == sub.MsiSetup)
                {
                    // Other patch units of the same MSI that are not in Local state are chained
                    // into PATCH, unless their spf file asks for separate installation. Example:
                    // an existing PATCH of a.msp plus a new path p one.msp gives a.msp;"p
                    // one.msp", because paths containing a space are quoted.
                    SetupUnitFromBundle suSpfBundle = su as SetupUnitFromBundle;
                    if (suSpfBundle != null && suSpfBundle.State != SelectionState.Local)
                    {
                        List<string> lstPatch = new List<string>();
                        bool bPatchSeparately = suSpfBundle.SpfFileInstance.ReadSectionValue<bool>(SpfFile.Definition.Msi.InstallPatchSeparately, false);
                        if (!bPatchSeparately)
                        {
                            string p = suSpfBundle.MsiFilePath;
                            if (!string.IsNullOrEmpty(p) && p.Contains(" "))
                            {
                                p = string.Format("\"{0}\"", p);
                            }
                            if (baseWorker.Properties.ContainsKey("PATCH"))
                            {
                                lstPatch.AddRange(baseWorker.Properties["PATCH"].Split(';'));
                                lstPatch.Add(p);
                                baseWorker.Properties["PATCH"] = string.Join(";", lstPatch.ToArray());
                            }
                            else
                            {
                                baseWorker.Properties.Add("PATCH", p);
                            }
                        }
                    }
                }
            }

            #region Update LANLENOR MsiWorker Properties

            // Patch units get no desktop icon or start menu values. Each of the two values is
            // copied only when both the MSI and the bundle define it.
            if (msi != null
                && !(sub is SetupUnitPatch))
            {
                var createDesktopIconFriendlyName = WellKnownBundleProperty.CreateDesktopIcon.FriendlyName;
                // Update CreateDesktopIcon property into MsiWorker properties
                UpdateMsiWorkerProperties(baseWorker, msi, createDesktopIconFriendlyName);

                var createStartMenuFriendlyName = WellKnownBundleProperty.CreateStartMenu.FriendlyName;
                // Update CreateStartMenu property into MsiWorker properties
                UpdateMsiWorkerProperties(baseWorker, msi, createStartMenuFriendlyName);
            }
            #endregion
        }

        /// <summary>
        /// Copies one bundle property into the worker when both the MSI and the bundle define it. A
        /// missing key is added, a key with an empty value is filled, and a non-empty key is left
        /// unchanged. Only a non-empty bundle value is ever written, and each outcome is logged.
        /// </summary>
        private static void UpdateMsiWorkerProperties(MsiWorker baseWorker, MsiSetup msiProduct, string msiProperty)
        {
            if (msiProduct.Properties.Contains(msiProperty)
                && Installer.BundleProperties.Contains(msiProperty))
            {
                if (!baseWorker.Properties.ContainsKey(msiProperty))
                {
                    if (!(string.IsNullOrEmpty(Installer.BundleProperties.GetPropertyValue(msiProperty))))
                    {
                        baseWorker.Properties.Add(msiProperty, Installer.BundleProperties.GetPropertyValue(msiProperty));
                        PrintLogMessage(LogMessageSeverity.Error, string.Format("{0} property added into MsiWorker properties", msiProperty));
                    }
                }
                else if (baseWorker.Properties.ContainsKey(msiProperty)
                    && String.IsNullOrEmpty(baseWorker.Properties[msiProperty]))
                {
                    if (!(string.IsNullOrEmpty(Installer.BundleProperties.GetPropertyValue(msiProperty))))
                    {
                        baseWorker.Properties[msiProperty] = Installer.BundleProperties.GetPropertyValue(msiProperty);
                        PrintLogMessage(LogMessageSeverity.Error, string.Format("Product.xml file {0} value is not valid, So LANLENOR will consider from MsiTable property value", msiProperty));
                    }
                    else
                    {
                        PrintLogMessage(LogMessageSeverity.Error, string.Format("{0} property value is not avilable in MSI file", msiProperty));
                    }
                }
                else
                {
                    PrintLogMessage(LogMessageSeverity.Error, string.Format("{0} property already exist in MsiWorker properties", msiProperty));
                }
            }
            else
            {
                PrintLogMessage(LogMessageSeverity.Error, string.Format("{0} property is not avilable in MSI file", msiProperty));
            }
        }

        /// <summary>
        /// Static callers cannot use the instance's RaiseLogMessage, so a new sender with an empty
        /// context is created for each message.
        /// </summary>
        private static void PrintLogMessage(LogMessageSeverity severity, string message)
        {
            MessageSender sender = new MessageSender("");
            sender.RaiseLogMessage(severity, message);
        }


        /// <summary>
        /// Writes each key of the INI section as an upper-cased MSI property, with placeholders
        /// resolved in its value. ARPSYSTEMCOMPONENT is handled separately: a value that converts
        /// to true sets it to 1, and anything else removes an existing entry. A null or empty
        /// section adds nothing.
        /// </summary>
        private static void AddPropertiesList(MsiWorker baseWorker, IIniSection list)
        {
            if (list != null && list.Keys.Count > 0)
            {
                foreach (string key in list.Keys)
                {
                    string value = list.GetValue<string>(key, string.Empty);
                    value = Installer.BundleProperties.ResolvePlaceholders(value);
                    if (string.Compare(key, "ARPSYSTEMCOMPONENT", StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        // Conversion falls back to false, so an unreadable value removes the
                        // property instead of setting it.
                        bool b = General.ConvertString<bool>(value, false);
                        if (b == true)
                        {
                            baseWorker.AddProperty("ARPSYSTEMCOMPONENT", "1"); //play save here
                        }
                        else if (baseWorker.Properties.ContainsKey("ARPSYSTEMCOMPONENT"))
                        {
                            baseWorker.Properties.Remove("ARPSYSTEMCOMPONENT");
                        }
                    }
                    else
                    {
                        baseWorker.AddProperty(key.ToUpperInvariant(), value);
                    }
                }
            }
        }

        /// <summary>
        /// Wraps the single unit in a list so that the shared process check can run on it.
        /// </summary>
        protected static OperationResult<WorkerPrepareResult> CheckForRunningProcesses(SetupUnit su)
        {
            List<SetupUnit> dependentUnits = new List<SetupUnit>();
            dependentUnits.Add(su);
            return CheckProcesses.CheckForRunningProcesses(dependentUnits);
        }

        /// <summary>
        /// Passes the languages to install as a semicolon-separated LANLENOR_INST_LANG property,
        /// for example de;en. With no languages the property is not set.
        /// </summary>
        protected void SetInstLang(MsiWorker baseWorker)
        {
            List<string> properductLanguages = Installer.ProductLanguagesToInstall();
            if (properductLanguages.Count > 0)
            {
                baseWorker.AddProperty("LANLENOR_INST_LANG", string.Join(";", properductLanguages.ToArray()));
            }
        }

        /// <summary>
        /// Patches and units without an MsiSetup get the default folder and a log named after the
        /// unit. Any other unit takes COMP_NAME and LogFileName from its MSI properties.
        /// </summary>
        private static string GetLogfileName(SetupUnit su)
        {
            MsiSetup msi = su.MsiSetup as MsiSetup;

            if ((su is SetupUnitPatch || msi == null))
            {
                return GetLogfileName(null, null, su.Name);
            }
            else
            {
                string compName = su.MsiSetup.Properties["COMP_NAME"].Value;
                string logFileName = su.MsiSetup.Properties["LogFileName"].Value;
                return GetLogfileName(compName, logFileName, su.Name);
            }
        }



        /// <summary>
        /// Builds the path common application data\compName\Automation\Logfiles\Setup\logFileName
        /// and creates the directory when it is missing. An empty compName falls back to a fixed
        /// folder name, and an empty logFileName becomes spfCode plus .log; for example, spfCode
        /// ABC gives ABC.log. Any exception is logged and returns an empty string.
        /// </summary>
        private static string GetLogfileName(string compName, string logFileName, string spfCode)
        {

            MessageSender messageSender = new MessageSender("SetupUnit");
            messageSender.SetContext("GetLogfileName()");

            string logFile;


            try
            {
                if (string.IsNullOrEmpty(compName))
                {
                    compName = "Siemens";
                }

                if (string.IsNullOrEmpty(logFileName))
                {
                    logFileName = spfCode + ".log";
                }


                // The trailing backslash lets the file name be appended directly below.
                logFile = System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\" + compName + @"\Automation\Logfiles\Setup\" ;
                if (!Directory.Exists(logFile))
                {
                    Directory.CreateDirectory(logFile);
                }
                logFile += logFileName;

            }
            catch (Exception ex)
            {
                messageSender.RaiseLogMessage(ex);
                logFile = string.Empty;
            }
            messageSender.RestoreContext();
            return logFile;
        }
        #endregion

    }

}
