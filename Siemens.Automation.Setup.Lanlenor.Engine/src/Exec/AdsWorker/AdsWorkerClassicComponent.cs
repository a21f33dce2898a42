using System;
using System.Reflection;
using Siemens.Automation.Setup.Core;
using Siemens.Automation.Setup.Core.Param;
using Siemens.Automation.Setup.Core.Runtime.Worker;
using Siemens.Automation.Setup.Core.Tools;
using Siemens.Automation.Setup.Lanlenor.Engine.Exec.ClassicComp;
using Siemens.Automation.Setup.Lanlenor.Engine.Exec.Result;
using Siemens.Automation.Setup.Lanlenor.Engine.Prod;
using Siemens.Automation.Setup.Lanlenor.Engine.Prop;

namespace Siemens.Automation.Setup.Lanlenor.Engine.Exec.AdsWorker
{
	/// <summary>Includes functionality for uninstalling of Siemens Classic Components.
	/// Siemens Classic Components aren't part of the LANLENOR bundle, but LANLENOR can remove them.
	/// Installation can be initiated with local calls by using ExecutionManager;
	/// in this case, LANLENOR doesn't support parallel execution and nesting inside LANLENOR controlled installation, because 
	/// it uses unmanaged classic component setup.dll.
	/// This class assumes WellKnownOptionalProperty.Client is set for each Response File set operation.
	/// </summary>
	public class AdsWorkerClassicComponent : AdsWorkerExe
	{
		/// <summary>Reference link to the setup unit.</summary>
		private SetupUnit m_SetupUnit;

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
			WorkerPrepareResult retVal = WorkerPrepareResult.Error;
			SetContext(MethodBase.GetCurrentMethod().Name + "()");

		    if (args != null)
		    {
		        if (args.SetupUnit != null)
                {
                    // RegistryEx.Is64Mode is a static switch, so it is turned on only for 64-bit
                    // units and must be reset before returning, or later registry reads would keep
                    // using 64-bit mode.
                    if (args.SetupUnit.Is64Bit)
                    {
                        RegistryEx.Is64Mode = true;
                    }
		        }
		    }
			OperationResult<WorkerPrepareResult> operationResult;
            // args must be an AdsWorkerArgumentsExe; other argument types make this cast throw
            // InvalidCastException.
            AdsWorkerArgumentsExe argsExt = (AdsWorkerArgumentsExe)args;
            if (this.Action == SelectionAction.Reinstall || this.Action == SelectionAction.AddLocal) 
			{
                // Stays empty when the bundle has no CreateDesktopIcon property; otherwise it
                // becomes "<FriendlyName>=<value>", e.g. a value of 1 gives "<FriendlyName>=1".
                string iconStr = String.Empty;
			    if (Installer.BundleProperties.Contains(WellKnownBundleProperty.CreateDesktopIcon.FriendlyName))
			    {
                    iconStr = WellKnownBundleProperty.CreateDesktopIcon.FriendlyName;
			        iconStr = iconStr + "=" + Installer.BundleProperties.GetPropertyValue(iconStr);
			    }

				ExecutionManager execMgr = ExecutionManager.GetInstance();

				// The classic setup takes the setup language in the old-style format, so the id is
				// converted first.
				string strSetupLanguageId = General.ConvertToOldStyleLanguages(Installer.SetupLanguageId.ToString());

				// retVal stays Error when the classic installation cannot be prepared.
				if (execMgr.PrepareGCInstallation(Name, strSetupLanguageId, iconStr))
                {
                    retVal = WorkerPrepareResult.OK;
                }
				
			}
			else
			{
                // Removal starts as OK and drops to Skip if the component is still used by clients
                // or is not installed at all.
                retVal = WorkerPrepareResult.OK;

                // Check if uninstall is possible
                RelationManager mgr = ExecutionManager.GetInstance().Relations;
                if (mgr.IsComponentInstalled(this.Name))
                {
                    string[] clients = mgr.GetClientEntries(this.Name);
                    // A null or empty client list means nothing else uses the component, so the
                    // uninstall goes ahead.
                    if (clients != null && clients.Length > 0)
                    {
                        retVal = WorkerPrepareResult.Skip;
                        this.RaiseLogMessage(LogMessageSeverity.Blank, this.Name +
                            " - Uninstall of the global component won't be executed, because the component is in use. Client list is non-empty: " +
                                                             String.Join(";", clients));
                    }
                }
                else
                {
                    retVal = WorkerPrepareResult.Skip;
                    this.RaiseLogMessage(LogMessageSeverity.Blank, this.Name +
                        "Uninstall of the global component won't be executed, because the component isn't installed.");
                }

                if (retVal == WorkerPrepareResult.OK)
                {
                    // The uninstall command is read only when removal goes ahead; a null or empty
                    // string leaves argsExt as it was.
                    string unistStr = mgr.GetUninstallString(this.Name);
                    if (!string.IsNullOrEmpty(unistStr))
                    {
                        SplitCommandLine(unistStr, argsExt);
                    }
                }
			}

            operationResult = new OperationResult<WorkerPrepareResult>(retVal);

            // Base preparation runs only on OK; Skip and Error return at once, and m_SetupUnit is
            // then left unset.
            if (retVal == WorkerPrepareResult.OK)
            {
                argsExt = (AdsWorkerArgumentsExe) args;
                m_SetupUnit = argsExt.SetupUnit;
                operationResult = base.OnWorkerPrepare(baseWorker, argsExt);
            }

		    // Reset on every path so the static 64-bit mode does not leak into other workers.
		    RegistryEx.Is64Mode = false;

		    RestoreContext();
			return operationResult;
		}

		/// <summary>Called from the worker thread before the real work starts. 
		/// Used for logging and preparing. An exemplar is expected to prepare its working variables and data.</summary>
		protected override void OnWorkerStart()
		{
			CitamisEntry _citamisEntry = null;

			Citamis _citamis = Citamis.GetInstance();
			if (_citamis != null)
			{
				_citamisEntry = new CitamisEntry();

				// adding necessary attributes into placeholders
				_citamisEntry.AddAttribute(Citamis.FormatTag.Action,      GetCitamisAction());
                _citamisEntry.AddAttribute(Citamis.FormatTag.Name, Name);
                // "CC" tags classic components in the Citamis log; AdsWorkerClassicProduct writes
                // "CP".
                _citamisEntry.AddAttribute(Citamis.FormatTag.UnitType, "CC");

			    // Version and product number are left out when no setup unit was stored during
			    // prepare.
			    if (m_SetupUnit != null)
			    {
                    _citamisEntry.AddAttribute(Citamis.FormatTag.ProductNo,   m_SetupUnit.VersionAvailable.TechnVersion);
                    _citamisEntry.AddAttribute(Citamis.FormatTag.Version, m_SetupUnit.VersionAvailable.Complete);
			    }
				_citamis.WriteEntryStart(_citamisEntry);
			}

			base.OnWorkerStart();
		}

        /// <summary>Triggered when worker thread has completed the work - either normally, or prematurely (i.e. was cancelled by user).
        /// Do not rely on this as the only mechanism on the finalizing tricks - if application will crash (due to exception in another thread or external reason),
        /// C# won't take care of objects deleting and this method won't be called.</summary>
        /// <param name="sender">The object which triggered the event.</param>
        /// <param name="e">Event args.</param>
        protected override void OnWorkerCompleted(object sender, OperationCompletedEventArgs<int> e)
		{
            // bOutcome is false only for InstallServiceFailure; the logging below then uses Blank
            // severity instead of Error.
            bool bOutcome = true;

            if (e.ReturnValue == (int)InstallerError.InstallServiceFailure)
            {
                bOutcome = false;
            }
            
            SetContext(MethodBase.GetCurrentMethod().Name + "()");
            // InstallResult is replaced only when the worker finished without cancellation or
            // exception; otherwise it keeps its current value.
            if (!e.Cancelled && e.Error == null)
            {
                IInstallResult res = null;

                if (m_SetupUnit != null)
                {
                    // Turned on only inside this branch and reset at its end, so registry checks
                    // after the run see the same view as prepare did.
                    if (m_SetupUnit.Is64Bit)
                    {
                        RegistryEx.Is64Mode = true;
                    }
                }

                // Check if uninstalled global component was really unistalled.
                if (this.Action == SelectionAction.Remove)
                {
                    // For Remove, success depends on the relation registry, not the exit code: a
                    // component that is still registered gives an Error result listing its release
                    // string and clients.
                    RelationManager mgr = ExecutionManager.GetInstance().Relations;
                    if (mgr.IsComponentInstalled(this.Name))
                    {
                        res = new InstallResultClass(this.Name, ResultCodeType.Error, ResultActionType.Uninstall);
                        string[] clients = mgr.GetClientEntries(this.Name);
                        string clientStr = string.Empty;
                        if (clients != null)
                        {
                             clientStr = string.Join(";", clients);
                        }
                        res.Details = "Unexpected error. Attempt to uninstall Global Component failed. " + 
                            "Release string in registry: " + mgr.GetReleaseOfComponent(this.Name) + " " +
                            " Clients list: " + clientStr;
                    }
                    else
                    {
                        res = new InstallResultClass(this.Name, ResultCodeType.Success, ResultActionType.Uninstall);
                    }
                    InstallResult = res;
                }
                else
                {
                    // The exit codes -777, -888 and InstallServiceFailure get fixed error results
                    // with the messages shown; any other code is left to
                    // InstallResultClassicComponent.
                    if (e.ReturnValue == -777)
                    {
                        res = new InstallResultClass(Name, ResultCodeType.Error, GetResultActionType(), "Setup file not found");
                    }
                    if (e.ReturnValue == -888)
                    {
                        res = new InstallResultClass(Name, ResultCodeType.Error, GetResultActionType(), "Unexpected exception");
                    }
                    if (e.ReturnValue == (int)InstallerError.InstallServiceFailure)
                    {
                        res = new InstallResultClass(Name, ResultCodeType.Error, GetResultActionType(), "1601: Install service failure");
                    }
                    // res is still null only when none of those fixed codes matched.
                    if (res == null)
                    {
                        var classicResult = new InstallResultClassicComponent(Name);
                        classicResult.ActionType = GetResultActionType();
                        InstallResult = classicResult;
                    }
                    else
                    {
                        InstallResult = res;
                    }
                }
                RegistryEx.Is64Mode = false;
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
                RaiseLogMessage(severity, "ClassicComponent setup result: " + InstallResult.Details);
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
                _citamisEntry.AddAttribute(Citamis.FormatTag.UnitType, "CC");
				_citamisEntry.AddAttribute(Citamis.FormatTag.Version, m_SetupUnit.VersionAvailable.Complete);
				_citamisEntry.AddAttribute(Citamis.FormatTag.ProductNo, m_SetupUnit.VersionAvailable.TechnVersion);
				if (InstallResult != null)
				{
					// Result is "0" on success and "1" on failure; Warning is "1" only when a
					// classic component result carries warning text.
					_citamisEntry.AddAttribute(Citamis.FormatTag.Result, (InstallResult.SetupSucceeded) ? "0" : "1");
				    InstallResultClassicComponent ccr = InstallResult as InstallResultClassicComponent;
                    if (ccr == null)
                    {
                        _citamisEntry.AddAttribute(Citamis.FormatTag.Warning, "0");
                    }
                    else
                    {
                        _citamisEntry.AddAttribute(Citamis.FormatTag.Warning,
                                                   (string.IsNullOrEmpty(ccr.Warning)) ? "0" : "1");
                    }
				}
				else
				{
					_citamisEntry.AddAttribute(Citamis.FormatTag.Result, "1");	// setup failed!
					_citamisEntry.AddAttribute(Citamis.FormatTag.Warning, "0");
				}
				_citamisEntry.AddAttribute(Citamis.FormatTag.InstallException, "No");
				_citamis.WriteEntryEnd(_citamisEntry);
			}


			base.OnWorkerCompleted(sender, e);
			RestoreContext();
		}

	}
}
