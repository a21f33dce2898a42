/*
 * Collects license XML strings for setup units that installed successfully and passes them to an
 * external interface DLL through LicenseDll calls. DoWorkInternal takes the environment and engine
 * from its start arguments, or keeps the constructor's values if those arguments are null. It then
 * hands the list built by CreateLicenseXMLs to StartLicenseManager. The licensing outcome is
 * stored in m_LicResult and exposed through LicResult. The worker itself returns either 0 or
 * FatalError_LicenseTransferError. StartLicenseManager also creates a companion log beside the
 * main log, lets the DLL write into it, then echoes its lines and deletes it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.IO;
using System.Security.Permissions;

using Siemens.Automation.Setup.Core;
using Siemens.Automation.Setup.Core.Param;
using Siemens.Automation.Setup.Core.Runtime.Worker;
using Siemens.Automation.Setup.Core.Runtime;
using Siemens.Automation.Setup.Lanlenor.Engine.Exec;
using Siemens.Automation.Setup.Lanlenor.Engine.Environ;
using Siemens.Automation.Setup.Lanlenor.Engine.Prod;
using static Siemens.Automation.Setup.Lanlenor.Engine.Param.SpfFile.Definition;
using Siemens.Automation.Setup.Lanlenor.Engine.Exec.Result;
using Siemens.Automation.Setup.Lanlenor.Engine.Prop;
using Siemens.Automation.Setup.Lanlenor.Engine.Exec.PlugIn;

namespace Siemens.Automation.Setup.Lanlenor.Engine.Exec.CustomWorker
{
	public class LicenseTransferWorker : InstallWorkerTemplate
	{
		public enum LicensingResult
		{
			NotStarted = -1,

			Success = 0,
			InitializationError = 1,
			SomeLicensesTransferred=2,

			NoLicensesTransferred=3,
			
			Skipped=100
		}

		private LicensingResult m_LicResult;
		public LicensingResult LicResult
		{
			get { return m_LicResult; }
			set { m_LicResult = value; }
		}
		private ProductEnvironment m_Environ;
		private ExecutionEngine m_Engine;

		/// <summary>
		/// Unless the constructor's context parses as a boolean, the value stays true.
		/// </summary>
		private bool m_LicEnabled=true;	// parsed from the worker context
		
		public LicenseTransferWorker(ProductEnvironment env, ExecutionEngine engine, string context)
		{
			m_Environ = env;
			m_Engine = engine;
			m_LicResult = LicensingResult.NotStarted;
			try
			{
				// bool.Parse accepts only "true" or "false", in any letter case and with
				// surrounding spaces. Null, empty, "1" or "yes" throw, and the catch then leaves
				// transfer enabled.
				m_LicEnabled = bool.Parse(context);
			}
			catch 
			{
				m_LicEnabled = true;
			}
		}

		/// <summary>
		/// DoWorkInternal reads args[0] as the environment and args[1] as the engine, so this order
		/// must stay the same.
		/// </summary>
		protected override object[] GetStartArguments()
		{
			return new object[] { m_Environ, m_Engine };
		}

		protected override object DoWorkInternal(object[] args)
		{
			int retVal=0;
			m_LicResult = LicensingResult.NotStarted;
			List<string> xmlLicenseList=new List<string>();
         
			SetContext("DoWork()");
			RaiseLogMessage(LogMessageSeverity.Debug, "START Licensing transfer");
			ProductEnvironment env = args[0] as ProductEnvironment;
			ExecutionEngine eng = args[1] as ExecutionEngine;
         // An argument that is null or of another type leaves the constructor's value in place.
         if (env != null)
            m_Environ = env;
         if (eng != null)
            m_Engine = eng;
		
			if (m_Environ == null || m_Engine == null)
			{
				m_LicResult = LicensingResult.InitializationError;
				retVal= (int)ResultInfos.FatalError_LicenseTransferError;
				return retVal;
			}
			
			// determine license xmls in setup units [LICENSE] sections and add the ones requested by OPFiles
			xmlLicenseList = CreateLicenseXMLs();

			// call DLL
			m_LicResult = StartLicenseManager(xmlLicenseList);
			// For example, if the DLL returns 2 (SomeLicensesTransferred), the worker reports the
			// fatal license error. An empty license list leaves NotStarted, so the result stays 0.
			if (m_LicResult != LicensingResult.NotStarted && m_LicResult != LicensingResult.Skipped
				&& m_LicResult != LicensingResult.Success)
			{
            retVal = (int)ResultInfos.FatalError_LicenseTransferError;
			}
         
			RaiseLogMessage(LogMessageSeverity.Verbose, "END Licensing transfer");
         
			RestoreContext();
			return retVal;
		}


		/// <summary>
		/// parse setup units for [LICENSE] sections
		/// </summary>
		private List<string> CreateLicenseXMLs()
		{
			SetContext("CreateLicenseXMLs()");
			List<string> licenses=new List<string>();
         
			// per OPFile license key
			Dictionary<string, string> opFileLicenses=new Dictionary<string, string>();
			RaiseLogMessage(LogMessageSeverity.Debug, "START analyzing setup units for licensing necessity");

			// This first pass maps each classic product's SPFCode to its OPFile license key.
			// Dictionary.Add throws ArgumentException if two results share an SPFCode. The map is
			// later looked up by setup unit Name, so a key only takes effect where the two strings
			// are equal.
			foreach (IInstallResult r in m_Engine.DetailedResults.ChildResults)
			{
				InstallResultClassicProduct ipr = r as InstallResultClassicProduct;
				if (ipr != null)
				{
					if (!string.IsNullOrEmpty(ipr.LicenseKey))
					{
						RaiseLogMessage(ipr.SPFCode + " - classic product requests licensing throug OPFile: " + ipr.LicenseKey);
						opFileLicenses.Add(ipr.SPFCode, ipr.LicenseKey);
					}
				}
			}
         
         
			//DLL wants to know what SetupUnit failed and what succeeded...
			//because it shall not try to create licenses for failed products or with failed transfer

			foreach (SetupUnit su in m_Environ.GetChangedUnits())
				{
					SetupUnitFromBundle sufb = su as SetupUnitFromBundle;
					// The else branch is reached both for units that are not SetupUnitFromBundle
					// and for bundle units whose action is Remove.
					if (sufb != null && !(sufb.Action == SelectionAction.Remove))
					{
                  
						// Units that did not install successfully are skipped without a log entry,
						// and neither their SPF license nor their OPFile key is used.
						if (m_Engine.IsSetupUnitSuccessfullyInstalled(sufb))
						{
							// read [LICENSE] section and create licensing XML form it
							if (sufb.SpfFileInstance != null && sufb.SpfFileInstance.ContainsSection(License.Empty.SectionName))
							{
								// read [LICENSE] section lines
								IIniSection iniSec = sufb.SpfFileInstance[(License.Empty.SectionName)];

								// create license XML by concatenation of numbered values
								int _currentIndex = 1;
								StringBuilder _currentLicense = new StringBuilder();
								// Values under the keys "1", "2", "3" and so on are joined with no
								// separator, stopping at the first missing number. With keys 1, 2
								// and 4, only 1 and 2 are used.
								while (iniSec.ContainsKey(_currentIndex.ToString()))
								{
									_currentLicense.Append(iniSec.GetValue(_currentIndex.ToString(), string.Empty));
									_currentIndex++;
								}
								string setupUnitLicense = _currentLicense.ToString();

								// simple check for XML stream and save that XML in the list
								if (setupUnitLicense.StartsWith("<license", StringComparison.OrdinalIgnoreCase))
								{
									RaiseLogMessage(sufb.Name + " - license XML found: " + setupUnitLicense);
									
									licenses.Add(setupUnitLicense);
								}
								else
								{
									RaiseLogMessage(LogMessageSeverity.Notice, sufb.Name + " - license XML seem to be not a valid XML string and so will be ignored: " + setupUnitLicense);
								}

								// additional XML from OPFile (via setup unit's license key attribute)
								if (opFileLicenses.ContainsKey(sufb.Name))
								{
									// The OPFile key is used only when the joined SPF text is
									// empty. A non-empty string that failed the prefix test still
									// blocks the OPFile key, even though it was not added itself.
									// Units without a [LICENSE] section never reach this lookup.
									if (string.IsNullOrEmpty(setupUnitLicense))
									{
										RaiseLogMessage(sufb.Name + " - using license XML string from result OPFile: " + opFileLicenses[sufb.Name]);
										licenses.Add(opFileLicenses[sufb.Name]);
									}
									else
									{
										RaiseLogMessage(LogMessageSeverity.Info, sufb.Name + " - license XML requested from OPFile will be ignored, because of parameterization in SPF file");
									}
								}
							}
							else
							{
								RaiseLogMessage(LogMessageSeverity.Error, sufb.Name + " doesn't contain [LICENSE] section.");
							}
						}
					}
					else
                  {
							RaiseLogMessage(LogMessageSeverity.Error, su.Name + " doesn't reference any SPF file.");
					}
			}

			RaiseLogMessage(LogMessageSeverity.Verbose, "END analyzing setup units for licensing necessity. FOUND: " + licenses.Count + " items");
			RestoreContext();
			return licenses;
		}

		private LicensingResult StartLicenseManager(List<string> xmlLicenseList)
		{
			// this function will call the interface DLL for license handling

			SetContext("StartLicenseManager()");

			LicensingResult retVal=LicensingResult.NotStarted;
			// An empty list returns NotStarted, so the repository update and the licensing call
			// are both skipped.
			if (xmlLicenseList.Count == 0)
			{
				RaiseLogMessage(LogMessageSeverity.Warning, "List of licenses is empty. There are no succeeded SetupUnits with license checks. Licensing functions won't be called by LANLENOR");
				return retVal;
			}

			// The licenses are placed, separated by newlines, as the element content ({6}) of the
			// Setup document built below.
			string LicenseXmlString = string.Join(Environment.NewLine, xmlLicenseList.ToArray());
         
			// check dll for existence
			string dllPath = Installer.GlobalProperties.ResolvePlaceholders("[COMMONDIR]\\sws\\almesxapix.dll");
			// If the DLL file is missing, the method returns NotStarted, which DoWorkInternal does
			// not treat as a failure.
			if (!File.Exists(dllPath))
			{
				RaiseLogMessage(LogMessageSeverity.Warning, "Couldn't find the interface DLL for SETUP <-> ALM communication. ALM probably not installed. Licensing functions won't be called by LANLENOR");
				return retVal;
			}

			// start dll
			try
			{
				RaiseLogMessage(LogMessageSeverity.Info, "Interface DLL found: "+ dllPath);
				
				RaiseLogMessage(LogMessageSeverity.Info, "Calling function for ALM's Repository update");
				// The repository update runs before the enabled check, so it happens even when
				// transfer is disabled. Its result is only logged.
				int n = LicenseDll.DoSetupUpdateRepository(dllPath);
            
				RaiseLogMessage(LogMessageSeverity.Info, "Repository update returned: 0x" + n.ToString("x2"));
			}

			catch (ApplicationException ex)
			{
				RaiseLogMessage(LogMessageSeverity.Warning, ex);
			}


			// check if transfer is enabled (bundle level INI entry)
			if (!m_LicEnabled)
			{
				RaiseLogMessage(LogMessageSeverity.Warning, "Some licenses to transfer but transfer is disabled on bundle level in LANLENOR2.ini. DoSetupLicensing function won't be called by LANLENOR");
				retVal=LicensingResult.Skipped;
				return retVal;
			}
         
			// build the dll function string  (apply the setup environment)
			string doSilent = "1";
			if (m_Engine.Properties.Contains("LicenseTransferSilent"))
				doSilent = m_Engine.Properties["LicenseTransferSilent"].Value;

			string doSource=@"A:\";
			if (m_Engine.Properties.Contains("LicenseTransferSource"))
				doSource = m_Engine.Properties["LicenseTransferSource"].Value;


			// Target is the root of windir; for example, "C:\Windows" gives "C:\". If windir is
			// unset, the root of the temp path is used instead.
			string dllCall = String.Format(
				"<?xml version=\"1.0\" encoding=\"ISO-8859-1\" ?>" +
				"<Setup Name=\"{0}\" LanguageId=\"{1}\" Source=\"{2}\" Banner=\"{3}\" Target=\"{4}\" SilentMode=\"{5}\">" +
				"{6}" +
				"</Setup>",
				
				Installer.BundleProperties[WellKnownBundleProperty.BundleTitleShort.FriendlyName].Value,	// 0
				Installer.SetupLanguageId,	// 1
				doSource,	// 2
				string.Empty,	// banner message		//3
				Path.GetPathRoot(Environment.GetEnvironmentVariable("windir") ?? Path.GetTempPath()),	// 4 (the system drive; no system directory on Mono)
				doSilent,	// 5
				LicenseXmlString							//6
				);

			RaiseLogMessage("Calling ALM DLL: " + dllPath);
			RaiseLogMessage("XML String: " + dllCall);


			string logAlm = LogFile.GetInstance().FullPath;
			// "_ALM" is inserted before the extension, so "setup.log" becomes "setup_ALM.log". A
			// name with no extension gets "_ALM" at the end.
			logAlm = logAlm.Insert(logAlm.Length - Path.GetExtension(logAlm).Length, "_ALM");
			RaiseLogMessage(LogMessageSeverity.Warning, "ALM LOG file: " + logAlm);
			try
			{
				// Any earlier file is replaced by a new one holding a timestamp line. If this
				// fails, the failure is only logged, and the DLL still receives the same path.
				if (File.Exists(logAlm))
					File.Delete(logAlm);
				using (StreamWriter writer = File.CreateText(logAlm))
				{
					writer.WriteLine("LANLENOR created ALM log: " + DateTime.Now.ToString("yyyy.MM.dd HH:mm:ss"));
				}

			}
			catch (Exception ex)
			{
				RaiseLogMessage(LogMessageSeverity.Error, "Creating of the ALM LOG file failed. Details: " + ex.Message + "; FilePath: " + logAlm);
			}


			try
			{
				RaiseLogMessage("Calling ALM interface...");
            
				// If an ApplicationException is thrown here, retVal stays NotStarted, so
				// DoWorkInternal reports no failure.
				retVal=(LicensingResult)LicenseDll.DoSetupLicensing(dllPath, dllCall, logAlm, 0);
				RaiseLogMessage(LogMessageSeverity.Info, "License transfer function returned: " + retVal.ToString());
				
			}

			catch (ApplicationException ex)
			{
				RaiseLogMessage(LogMessageSeverity.Warning, ex);
			}


			// The file is read up to twice, with a one-second wait after the first IOException.
			// Every line is logged at Warning level.
			if (File.Exists(logAlm))
			{
				SetContext("ReadALMLog()");

				int tries = 0;
				while (tries < 2)
				{
					try
					{
						RaiseLogMessage("Trying to read ALM log: " + logAlm);
						using (StreamReader sr = new StreamReader(logAlm))
						{
							while (!sr.EndOfStream)
								RaiseLogMessage(LogMessageSeverity.Warning, sr.ReadLine());
							// This break leaves the retry loop once the whole file has been read.
							break;
						}
					}
					catch (IOException)
					{
						string msg = "ALM log file is in use... ";
						tries++;
						if (tries < 2)
						{
							msg += "retry after some waiting...";
							System.Threading.Thread.Sleep(1000);
						}
						else
						{
							msg += "giving up.";
						}

						RaiseLogMessage(msg);
						
					}
				}

				try
				{
					// The file is deleted even when reading gave up after two attempts. A failed
					// delete is only logged.
					File.Delete(logAlm);
				}
				catch (Exception ex)
				{
					RaiseLogMessage("Cannot delete ALM log: " + ex.Message);
				}
				finally
				{
					RestoreContext(); // because of  SetContext("ReadALMLog()"); above
				}


			}


			RestoreContext();
			return retVal;

		}

	}
}
