using System;
using System.Reflection;
using Siemens.Automation.Setup.Core;
using Siemens.Automation.Setup.Core.Param;
using Siemens.Automation.Setup.Core.Runtime.Worker;
using Siemens.Automation.Setup.Core.Tools;
using Siemens.Automation.Setup.Lanlenor.Engine.Exec.Result;
using Siemens.Automation.Setup.Lanlenor.Engine.Prod;

namespace Siemens.Automation.Setup.Lanlenor.Engine.Exec.AdsWorker
{
	/// <summary>Includes functionality for installation of MSI <see cref="MsiSetup.MsiType"/> type packages.
	/// Classic products are 'old' style products, e.g. Automation License Manager.
	/// Installation can be initiated either using internal call to msiexec.exe or with external call to Windows Installer API.
	/// Currently, LANLENOR uses external functionality.
	/// This class assumes WellKnownOptionalProperty.Client is set for each Response File set operation.
	/// </summary>
	public class AdsWorkerClassicProduct : AdsWorkerExe
	{
		/// <summary>The complete path (FullName) of the op file if one is created. Null otherwise.</summary>
		private string m_OpFullPath;

		/// <summary>Reference link to the setup unit.</summary>
		private SetupUnit m_SetupUnit;

		/// <summary>The complete file name (FullName) of the op file. Null if none was created.</summary>
		protected string OpFullPath
		{
			get { return m_OpFullPath; }
		}

		/// <summary>Method that is called from worker-thread before start of the worker-thread
		/// to inform concrete implementation (exemplars) that they should prepare all resources (=variables) which de/installation process to be started 
		/// will need to be fully operable. Also, worker should decide here whether to be really started or just skip its execution. Subscription to the worker-thread events is also usually done here.
		/// </summary>
		/// <param name="baseWorker">Class instance implementing <see cref="IInstallWorker"/> interface that is 
		/// worker-thread manager.</param>
		/// <param name="args">Integral arguments passed into the worker and describing the setup unit that the started worker instance
		/// shall process.</param>
		/// <returns>Decision whether have all prerequisites contributing to execution been met and whether thus worker-thread
		/// should be really started.</returns>
		/// <seealso cref="IInstallWorker.IsCompleted"/>
		protected override OperationResult<WorkerPrepareResult> OnWorkerPrepare(IInstallWorker baseWorker,
																		        AdsWorkerArguments args)
		{
			// Starts as Error; it is replaced either by Skip or by the result of base preparation.
			OperationResult<WorkerPrepareResult> opResultOverall = 
                new OperationResult<WorkerPrepareResult>(WorkerPrepareResult.Error);
			SetContext(MethodBase.GetCurrentMethod().Name + "()");

            AdsWorkerArgumentsExe argsExt = (AdsWorkerArgumentsExe) args;

            // Classic products are removed only when the unit is a language pack; every other
            // Remove is skipped.
            if (Action == SelectionAction.Remove)
            {
                bool bLanguagePack = false;
                if (argsExt != null)
                {
                    if (argsExt.SetupUnit != null)
                    {
                        // It is not a real MsiSetup (only language pack)
                        var msi = argsExt.SetupUnit.MsiSetup as MsiSetup;
                        if (msi != null)
                        {
                            if (msi.IsLanguagePack)
                            {
                                bLanguagePack = true;
                            }
                        }
                    }
                }
                if (bLanguagePack)
                {
                    this.RaiseLogMessage(LogMessageSeverity.Debug, "Uninstall of the classic product language pack is allowed.");
                }
                else
                {
                    opResultOverall = new OperationResult<WorkerPrepareResult>(WorkerPrepareResult.Skip);
                    this.RaiseLogMessage(LogMessageSeverity.Debug, "Uninstall of the classic product won't be executed, because the LANLENOR don't uninstall classic products in general.");
                }
            }
            else if (Action == SelectionAction.Reinstall)
            {
                if (argsExt != null)
                {
                    if (argsExt.SetupUnit != null)
                    {
                        // Downgrade guard: Reinstall is skipped when a higher version is already
                        // installed. This check only applies to SetupUnitFromBundle units.
                        SetupUnitFromBundle suBundle = argsExt.SetupUnit as SetupUnitFromBundle;
                        if (suBundle != null)
                        {
                            if (suBundle.InstallState == InstallState.HigherVersionFound)
                            {
                                opResultOverall = new OperationResult<WorkerPrepareResult>(WorkerPrepareResult.Skip);
                                this.RaiseLogMessage(LogMessageSeverity.Debug, "Reinstall of the classic product won't be executed, because the LANLENOR don't downgrade newer classic products with older versions.");
                            }
                        }
                    }
                }
            }


            // For anything not skipped, both branches below overwrite the Error default with the
            // base preparation result.
            if (opResultOverall.Result != WorkerPrepareResult.Skip)
            {
                if (Action == SelectionAction.Remove)
                {
                    string comPath = string.Empty;

                    // Structure ad hoc:
                    if (argsExt != null)
                    {
                        if (argsExt.SetupUnit != null)
                        {
                            if (argsExt.SetupUnit.MsiSetup != null)
                            {
                                string key = RegistryEx.GetKnownSiemensKey(RegistryEx.KnownSiemensKeys.UninstallRoot);

                                // The key has the form HKEY_LOCAL_MACHINE\<uninstall
                                // root>\<MsiSetup.Name>\UninstallString; an MsiSetup named "X"
                                // reads ...\X\UninstallString.
                                key = @"HKEY_LOCAL_MACHINE\" + key + @"\" + argsExt.SetupUnit.MsiSetup.Name + @"\UninstallString";


                                if (!string.IsNullOrEmpty(key))
                                {
                                    comPath = RegistryEx.GetValue(key, string.Empty);
                                }
                            }
                        }
                    }

                    // A missing or empty uninstall string leaves argsExt unchanged before base
                    // preparation.
                    if (!string.IsNullOrEmpty(comPath))
                    {
                        SplitCommandLine(comPath, argsExt);
                    }
                    // Stored before base preparation because OnWorkerStart and OnWorkerCompleted
                    // read version data from it.
                    m_SetupUnit = argsExt.SetupUnit;

                    opResultOverall = base.OnWorkerPrepare(baseWorker, argsExt);
                }
                else
                {
                    argsExt = (AdsWorkerArgumentsExe) args;
                    // Reset so an op file path from an earlier run is not reused; it stays null
                    // unless a bundle unit reports NeedOPFile.
                    m_OpFullPath = null;
                    if (argsExt != null)
                    {
                        if (argsExt.SetupUnit != null)
                        {
                            m_SetupUnit = argsExt.SetupUnit;
                            SetupUnitFromBundle suFromBundle = argsExt.SetupUnit as SetupUnitFromBundle;
                            if (suFromBundle != null)
                            {
                                SetupUnitInfo info = new SetupUnitInfo(suFromBundle);

                                if (info.NeedOPFile)
                                {
                                    // The created path is handed to InstallResultClassicProduct
                                    // when the worker completes.
                                    m_OpFullPath = info.CreateOpFile();
                                }
                            }
                        }
                    }
                    opResultOverall = base.OnWorkerPrepare(baseWorker, argsExt);
                }
            }

			RestoreContext();
			return opResultOverall;
		}

		/// <summary>
		/// Method that is called before any real work(de/installation) starts.
		/// </summary>
		protected override void OnWorkerStart()
		{
			CitamisEntry _citamisEntry = null;

			Citamis _citamis = Citamis.GetInstance();
			if (_citamis != null)
			{
				_citamisEntry = new CitamisEntry();

				// adding necessary attributes into placeholders
				_citamisEntry.AddAttribute(Citamis.FormatTag.Action,	 GetCitamisAction());
                _citamisEntry.AddAttribute(Citamis.FormatTag.Name, Name);
                // "CP" tags classic products in the Citamis log, as opposed to "CC" for classic
                // components.
                _citamisEntry.AddAttribute(Citamis.FormatTag.UnitType, "CP");
			    if (m_SetupUnit != null)
			    {
                    _citamisEntry.AddAttribute(Citamis.FormatTag.Version,		m_SetupUnit.VersionAvailable.Complete);
                    _citamisEntry.AddAttribute(Citamis.FormatTag.ProductNo,		m_SetupUnit.VersionAvailable.TechnVersion);
			    }
				_citamis.WriteEntryStart(_citamisEntry);
			}

			base.OnWorkerStart();
		}

        /// <summary>Called on worker thread exit (i.e. if installation worker know its result, e.g. due to success or error occure).</summary>
        /// <param name="sender">The object (<see cref="IInstallWorker"/>) which triggered the event.</param>
        /// <param name="e">Event args.</param>
        /// <seealso cref="AdsWorkerExe.OnValidateResult"/>
        protected override void OnWorkerCompleted(object sender, OperationCompletedEventArgs<int> e)
		{
            bool bOutcome = true;

            // bOutcome is false only for InstallServiceFailure; the logging below then uses Blank
            // severity instead of Error.
            if (e.ReturnValue == (int)InstallerError.InstallServiceFailure)
            {
                bOutcome = false;
            }

            SetContext(MethodBase.GetCurrentMethod().Name + "()");
            // InstallResult is replaced only when the worker finished without cancellation or
            // exception.
            if (!e.Cancelled && e.Error == null)
            {
                RaiseLogMessage("Returned value: " + e.ReturnValue);
                if (Action == SelectionAction.Remove)
                {
                    // Structure ad hoc:
                    string productVersionRegKey = RegistryEx.GetKnownSiemensKey(RegistryEx.KnownSiemensKeys.UninstallRoot);
                    // Removal is judged by TechnVersion under HKEY_LOCAL_MACHINE\<uninstall
                    // root>\<MsiSetup.Name>: an empty or missing value means Success, and any
                    // remaining value gives an Error that includes it.
                    productVersionRegKey = @"HKEY_LOCAL_MACHINE\" + productVersionRegKey + @"\" + m_SetupUnit.MsiSetup.Name + @"\TechnVersion";
                    if (!string.IsNullOrEmpty(productVersionRegKey))
                    {
                        string value = RegistryEx.GetValue(productVersionRegKey, string.Empty);
                        if (string.IsNullOrEmpty(value))
                        {
                            InstallResult = new InstallResultClass(Name, ResultCodeType.Success, ResultActionType.Uninstall);
                        }
                        else
                        {
                            InstallResult = new InstallResultClass(Name, ResultCodeType.Error, ResultActionType.Uninstall);
                            InstallResult.Details = "Unexpected Error. Version Registry Key of the uninstalled Classic Product still be non empty: " + value;
                        }
                    }
                    else
                    {
                        InstallResult = new InstallResultClass(Name, ResultCodeType.Warning, ResultActionType.Uninstall);
                        InstallResult.Details = "WARNING: cannot check if the product has been really uninstalled. VersionRegKey is not set.";
                    }
                }
                else
                {
                    // For Install and Reinstall, the result is built from the op file path (null
                    // if none was created) and the unit name.
                    InstallResult = new InstallResultClassicProduct(m_OpFullPath, Name);
                }
            }

            // Runs before logging and the Citamis entry so both already see Skipped for failures
            // of non-critical units.
            if (InstallResult.SetupSucceeded == false)
            {
                var executionUnit = m_SetupUnit as SetupUnitFromBundle;
                if (executionUnit != null)
                {
                    SetupUnitInfo info = new SetupUnitInfo(executionUnit);
                    if (info.Critical == false)
                    {
                        RaiseLogMessage(LogMessageSeverity.Debug, "Installation has failed, but the failure will be ignored due to NON-CRITICAL flag in the SPF file");
                        InstallResult.ResultCode = ResultCodeType.Skipped;
                    }
                }
            }

            if (!string.IsNullOrEmpty(InstallResult.Details))
            {
                // Severity: Blank for install service failure, Error for any other failed setup,
                // Warning for a warning result, otherwise Blank.
                LogMessageSeverity severity = LogMessageSeverity.Blank;
                if (bOutcome == false)
                {
                    severity = LogMessageSeverity.Blank;
                }
                else if (InstallResult.SetupSucceeded == false)
                {
                    severity = LogMessageSeverity.Error;
                }
                else if (InstallResult.ResultCode == ResultCodeType.Warning)
                {
                    severity = LogMessageSeverity.Warning;
                }
                RaiseLogMessage(severity, "ClassicProduct setup result: " + InstallResult.Details);
            }
            else if (InstallResult.SetupSucceeded == false)
            {
                RaiseLogMessage(LogMessageSeverity.Error, "ClassicProduct setup failed due to unknown error");
            }

			CitamisEntry _citamisEntry = null;
			Citamis _citamis = Citamis.GetInstance();
			if (_citamis != null)
			{
				_citamisEntry = new CitamisEntry();

				// adding necessary attributes into placeholders
				_citamisEntry.AddAttribute(Citamis.FormatTag.Action,	 GetCitamisAction());
                _citamisEntry.AddAttribute(Citamis.FormatTag.Name, Name);
                _citamisEntry.AddAttribute(Citamis.FormatTag.UnitType, "CP");
				_citamisEntry.AddAttribute(Citamis.FormatTag.Version,	 m_SetupUnit.VersionAvailable.Complete);
				_citamisEntry.AddAttribute(Citamis.FormatTag.ProductNo,	 m_SetupUnit.VersionAvailable.TechnVersion);
				if (InstallResult != null)
				{
					_citamisEntry.AddAttribute(Citamis.FormatTag.Result, (InstallResult.SetupSucceeded) ? "0" : "1");
				}
				else
				{
					_citamisEntry.AddAttribute(Citamis.FormatTag.Result, "1"); // setup failed!
				}
				_citamisEntry.AddAttribute(Citamis.FormatTag.InstallException, "No");
				// Classic products always report Warning "0"; only classic components pass on
				// warning text.
				_citamisEntry.AddAttribute(Citamis.FormatTag.Warning, "0");
				_citamis.WriteEntryEnd(_citamisEntry);
			}

			// The context is restored before base completion here, the reverse of the order in
			// AdsWorkerClassicComponent.
			RestoreContext();
			base.OnWorkerCompleted(sender, e);
		}
	}
}
