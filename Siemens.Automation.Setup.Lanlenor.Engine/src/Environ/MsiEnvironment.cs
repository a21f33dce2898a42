/*
 * Builds an in-memory catalog of MSI packages (main products and patches), keyed by their
 * normalized full path without regard to case. Initialize takes installed product codes from
 * InventoryBase.ReadProductsFromRegistry and resolves each to its cached local package through
 * MsiH.GetProductInfo. It then opens the package read-only, reads it into an MsiDS and wraps it in
 * an MsiSetup or MsiSetupPlus. Progress runs from 0 to 100 through InitializationProgress, and any
 * handler may cancel. Lookups and the LanguageID setter work only after a non-cancelled
 * Initialize; Initialize and LanguageID take the static lock, while AddProduct and the lookups do
 * not.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Siemens.Automation.Setup.Core;
using Siemens.Automation.Setup.Core.Msi;
using Siemens.Automation.Setup.Core.Msi.Interop;
using Siemens.Automation.Setup.Core.Msi.Schema;
using Siemens.Automation.Setup.Lanlenor.Engine.Inventory;
using Siemens.Automation.Setup.Lanlenor.Engine.Prod;

namespace Siemens.Automation.Setup.Lanlenor.Engine.Environ
{
	/// <summary>
	/// Summary description for MsiEnvironment.
	/// </summary>
	public class MsiEnvironment : MessageSender
	{
		#region Fields

		/// <summary>
		/// Each key is the result of Path.GetFullPath, and OrdinalIgnoreCase makes paths that
		/// differ only in case share one entry.
		/// </summary>
		private Dictionary<string, IMsiSetup> m_KnownProducts =
			new Dictionary<string, IMsiSetup>(StringComparer.OrdinalIgnoreCase);
		/// <summary>
		/// Set to true only at the end of a non-cancelled Initialize and never set back to false,
		/// so once true it stays true.
		/// </summary>
		private bool m_IsInitialized;
		/// <summary>
		/// Stays 0 until the setter runs after initialization; a value of 0 makes Initialize skip
		/// RefreshLangId.
		/// </summary>
		private int m_LangID;
		//for sychronization in 'multi-threaded' scenario
		private static object s_SyncRoot = new object();

		#endregion

		/// <summary>
		/// Raised while the 'Initialize()' function runs so that the progress information is propagated.
		/// The progress value is between 0 and 100 (both inclusive).
		/// Setting 'Cancel' in the event arguments stops the initialization.
		/// </summary>
		public event EventHandler<OperationProgressEventArgs<MsiGuid>> InitializationProgress;

		/// <summary>
		/// Assignments made before initialization are dropped silently, so a later read still
		/// returns the old value.
		/// </summary>
		public int LanguageID
		{
			get
			{
				lock (s_SyncRoot)
				{
					return m_LangID;
				}
			}
			set
			{
				lock (s_SyncRoot)
				{
					//It is not permited to call this function before 'Initialize()' has been called
					if (m_IsInitialized)
					{
						m_LangID = value;
						// Pushes the new language to the products that are already loaded;
						// products added later are not refreshed here.
						RefreshLangId();
					}
				}
			}
		}

		/// <summary>
		/// Only MsiSetupPlus entries take a language, so patch entries (plain MsiSetup) are
		/// skipped. Both callers already hold s_SyncRoot.
		/// </summary>
		private void RefreshLangId()
		{
			foreach (IMsiSetup product in m_KnownProducts.Values)
			{
				if (product is MsiSetupPlus)
				{
					(product as MsiSetupPlus).SetLanguage(m_LangID);
				}
			}
		}

		/// <summary>
		/// Indicates whether the environemnt was initialized by calling the the 'Initialize()' method.
		/// This function is thread-safe.
		/// </summary>
		/// <value></value>
		public bool IsInitialized
		{
			get
			{
				// Reads without the lock first, because a true value can never change; the lock is
				// taken only to confirm a false value.
				bool returnValue = m_IsInitialized;

				if (!returnValue)
				{
					lock (s_SyncRoot)
					{
						returnValue = m_IsInitialized;
					}
				}

				return returnValue;
			}
		}

		/// <summary>
		/// Yields lazily from the live dictionary and skips the initialization check, so an
		/// AddProduct call during enumeration makes the next step throw InvalidOperationException.
		/// </summary>
		public IEnumerable<IMsiSetup> KnownProducts
		{
			get
			{
				foreach (IMsiSetup product in m_KnownProducts.Values)
				{
					yield return product;
				}
			}
		}

		/// <summary>
		/// Matches each setup's LocalPackage, not the dictionary key. The scan is linear and
		/// returns the first match, or null if none matches.
		/// </summary>
		public IMsiSetup GetByPath(string msiFilePath)
		{
			ThrowExceptionIfNotInitialized();
			msiFilePath = Path.GetFullPath(msiFilePath); // uniform as AddProduct stores it

			foreach (IMsiSetup msiSetup in m_KnownProducts.Values)
			{
				if (String.Compare(msiSetup.LocalPackage, msiFilePath, StringComparison.OrdinalIgnoreCase) == 0)
				{
					return msiSetup;
				}
			}

			return null;
		}

		/// <summary>
		/// Compares the GUID string forms without regard to case. A null code yields an empty list
		/// rather than an exception, and several packages at different paths can share one product
		/// code.
		/// </summary>
		public List<IMsiSetup> GetByProductCode(MsiGuid productCode)
		{
			ThrowExceptionIfNotInitialized();

			List<IMsiSetup> resultProducts = new List<IMsiSetup>();

			if (productCode != null)
			{
				foreach (IMsiSetup msiSetup in m_KnownProducts.Values)
				{
					if (String.Compare(msiSetup.ProductCode.ToString(), productCode.ToString(),
					                   StringComparison.OrdinalIgnoreCase) == 0)
					{
						resultProducts.Add(msiSetup);
					}
				}
			}

			return resultProducts;
		}

		/// <summary>
		/// Every package that carries the given upgrade code is returned; a null code gives an
		/// empty list.
		/// </summary>
		public List<IMsiSetup> GetByUpgradeCode(MsiGuid upgradeCode)
		{
			ThrowExceptionIfNotInitialized();

			List<IMsiSetup> resultProducts = new List<IMsiSetup>();

			if (upgradeCode != null)
			{
				foreach (IMsiSetup msiSetup in m_KnownProducts.Values)
				{
					if (String.Compare(msiSetup.UpgradeCode.ToString(), upgradeCode.ToString(),
					                   StringComparison.OrdinalIgnoreCase) == 0)
					{
						resultProducts.Add(msiSetup);
					}
				}
			}

			return resultProducts;
		}

		public MSIERROR AddProduct(string msiFilePath)
		{
			return AddProduct(msiFilePath, false);
		}

		/// <summary>
		/// Returns ERROR_INVALID_PARAMETER for a null or empty path, and ERROR_SUCCESS for a known
		/// path when forceRefresh is false. Inside this method ERROR_FILE_NOT_FOUND means "load it
		/// now", and a load is tried only in that case.
		/// </summary>
		public MSIERROR AddProduct(string msiFilePath, bool forceRefresh)
		{
			SetContext("AddProductByPath()");

			MSIERROR retVal = MSIERROR.ERROR_INVALID_PARAMETER;

			if (!string.IsNullOrEmpty(msiFilePath))
			{
				try
				{
					//Normalize the path
					// http://stackoverflow.com/questions/5953067/is-path-getfullpath-guaranteed-to-give-me-a-uniform-result
					//Path.GetFullPath changes slash and adds the '.' character to the msiFilePath. It means that uniform path is guaranteed
					msiFilePath = Path.GetFullPath(msiFilePath);

					if (m_KnownProducts.ContainsKey(msiFilePath))
					{
						if (forceRefresh)
						{
							// With forceRefresh the old entry is removed before the reload, so if
							// the reload fails the path is no longer known.
							m_KnownProducts.Remove(msiFilePath);
							retVal = MSIERROR.ERROR_FILE_NOT_FOUND;
						}
						else
						{
							retVal = MSIERROR.ERROR_SUCCESS;
						}
					}
					else
					{
						retVal = MSIERROR.ERROR_FILE_NOT_FOUND;
					}
				}
				catch (Exception ex)
				{
					// If GetFullPath throws, retVal stays ERROR_INVALID_PARAMETER and no database
					// is opened.
					RaiseLogMessage(LogMessageSeverity.Error, ex);
				}

				if (retVal == MSIERROR.ERROR_FILE_NOT_FOUND)
				{
					Database msiDb;
					Stopwatch watch = new Stopwatch();
					watch.Start();

					// May return only after up to three open attempts, with 500 ms pauses between
					// them.
					retVal = OpenMsiDatabase(msiFilePath, out msiDb);

					if (retVal == MSIERROR.ERROR_SUCCESS)
					{
						try
						{
							MsiDS msiDS = new MsiDS();
							msiDS.ReadFromDatabase(msiDb, false, this,
							                       new List<string> {"Property", "ADS_LANLENOR_Properties"});
							MsiFileInfo msiFileInfo = new MsiFileInfo(msiDS);

							if (msiFileInfo.Type != UnitType.Feature) //suppress Feature because of massive logging
							{
								RaiseLogMessage(LogMessageSeverity.Verbose,
								                $"OpenDatabase completed. Prod: {msiFileInfo.ProductName}; Elapsed Time: {(watch.ElapsedMilliseconds / 1000.0)} s.");
							}

							MsiSetup msiSetup = null;

							AttributesManager<UnitType> attributes = new AttributesManager<UnitType>(msiFileInfo.Type);

							// Patch is tested first, so a type with both flags is built as a
							// patch. Any other type leaves msiSetup null: nothing is stored, yet
							// retVal stays ERROR_SUCCESS from the open.
							if (attributes.IsSet(UnitType.Patch))
							{
								msiSetup = new MsiSetup(msiDS);
							}
							else if (attributes.IsSet(UnitType.MainProduct))
							{
								msiSetup = new MsiSetupPlus();
							}

							if (msiSetup != null)
							{
								retVal = msiSetup.Initialize(msiDb, msiFileInfo);

								if (retVal == MSIERROR.ERROR_SUCCESS)
								{
									// Packages flagged as coming from the MSI cache skip the
									// status and print-out steps here; Initialize later runs both
									// for every known product.
									if (!msiSetup.IsFromMsiCache)
									{
										msiSetup.InitializeCurrentStatus(this);
										//Print this out only first time the product is initialized:
										PrintOutProductInfo(msiSetup);
									}

									m_KnownProducts.Add(msiFilePath, msiSetup);
								}

								RaiseLogMessage(LogMessageSeverity.Verbose,
								                $"Database Initialized. Prod: {msiFileInfo.ProductName}; Elapsed Time: {(watch.ElapsedMilliseconds / 1000.0)} s.");
							}

							if (msiFileInfo.Type != UnitType.Feature) //suppress Feature because of massive logging
							{
								RaiseLogMessage(LogMessageSeverity.Verbose, "");
							}
						}
						catch (Exception ex)
						{
							RaiseLogMessage(LogMessageSeverity.Error, ex);
							retVal = MSIERROR.ERROR_FUNCTION_FAILED;
						}
						finally
						{
							// Runs on every path once the database is open, so msiDb is valid only
							// within this call.
							if (msiDb != null)
							{
								msiDb.Close();
								msiDb = null;
							}
						}
					}
				}
			}
			else
			{
				RaiseLogMessage(LogMessageSeverity.Error, "The funciton was called with an empty argument");
			}

			if (retVal != MSIERROR.ERROR_SUCCESS)
				{
					RaiseLogMessage(LogMessageSeverity.Debug, "Msi product was not initialized. Return value: " + retVal.ToString());
				}

			RestoreContext();

			return retVal;
		}

		/// <summary>
		/// Brackets the product's PrintOutInfo lines with an Information header and a _Summary
		/// footer, under its own log context.
		/// </summary>
		private void PrintOutProductInfo(IMsiSetup product)
		{
			SetContext("AddProduct()");

			RaiseLogMessage(LogMessageSeverity.Information, "MSI PRODUCT initialized: " + product.Name);

			List<string> printOut = product.PrintOutInfo();

			foreach (string line in printOut)
			{
				RaiseLogMessage(line);
			}

			RaiseLogMessage(LogMessageSeverity._Summary, "END of MSI PRODUCT");

			RestoreContext();
		}

		private MSIERROR OpenMsiDatabase(string path, out Database msiDb)
		{
			return OpenMsiDatabase(path, out msiDb, 0);
		}

		/// <summary>
		/// Retries after any failure, a missing file included. Attempt 0 fails and the count
		/// becomes 1, so it retries; after the next failure it becomes 2 and retries again; at 3 it
		/// gives up. That makes three opens at most.
		/// </summary>
		private MSIERROR OpenMsiDatabase(string path, out Database msiDb, int attemptNumber)
		{
			SetContext("OpenMsiDatabase()");

			MSIERROR retVal = MSIERROR.ERROR_FILE_NOT_FOUND;
			msiDb = null;

			if (File.Exists(path))
			{
				try
				{
					// Patch files (.msp) need the PatchFile flag to open; every other path opens
					// plain read-only.
					if (path.EndsWith(".msp", StringComparison.OrdinalIgnoreCase))
					{
						msiDb = new Database(path, OpenDatabase.ReadOnly | OpenDatabase.PatchFile);
					}
					else
					{
						msiDb = new Database(path, OpenDatabase.ReadOnly);
					}

					if (msiDb != null)
					{
						retVal = MSIERROR.ERROR_SUCCESS;
					}
					else
					{
						retVal = MSIERROR.ERROR_FUNCTION_FAILED;
					}
				}
					//very narrow scope! reference the MSDN for more info
				catch (IOException) //file is locked
				{
					retVal = MSIERROR.ERROR_OPEN_FAILED;
				}
				catch (System.Runtime.InteropServices.ExternalException ex)
				{
					// The ExternalException error code is cast straight to MSIERROR.
					retVal = (MSIERROR) ex.ErrorCode;
				}
				catch (AccessViolationException aEx)
				{
					RaiseLogMessage(LogMessageSeverity.Error, aEx + " Path: " + path);
					retVal = MSIERROR.ERROR_FUNCTION_FAILED;
				}
				catch (OutOfMemoryException oEx)
				{
					RaiseLogMessage(LogMessageSeverity.Error, oEx + " Path: " + path);
					retVal = MSIERROR.ERROR_FUNCTION_FAILED;
				}
				catch (Exception ex)
				{
					RaiseLogMessage(LogMessageSeverity.Error, ex);

					string errorInfo = MsiH.GetExtendedErrorInfo();
					if (String.IsNullOrEmpty(errorInfo))
					{
						errorInfo = "No additional Info.";
					}

					RaiseLogMessage(LogMessageSeverity.Error, errorInfo);

					retVal = MSIERROR.ERROR_FUNCTION_FAILED;
				}
			}
			else
			{
				RaiseLogMessage(LogMessageSeverity.Error, "MSI file doesn't exist: '" + path + "'");
			}

			if (retVal != MSIERROR.ERROR_SUCCESS)
			{
				// A half-opened database is closed so that the retry and the caller never get a
				// handle that failed.
				if (msiDb != null)
				{
					msiDb.Close();
					msiDb = null;
				}

				RaiseLogMessage(
					string.Format("Function returns value: {0}; Attempt to open file: '{1}'", retVal, path));

				attemptNumber++;

				//It appears sometimes that file is exclusivelly ocupied.
				//If enabled this this solves the problem for exclusivelly ocupied files...
				if (attemptNumber < 3)
				{
					RaiseLogMessage("Attempting to open MSI file once more... " + attemptNumber);

					System.Threading.Thread.Sleep(500);
					retVal = OpenMsiDatabase(path, out msiDb, attemptNumber);
				}
				else
				{
					RaiseLogMessage(String.Format("Max count of reopen attempts reached: {0}. Giving up...", attemptNumber));
				}
			}

			RestoreContext();

			return retVal;
		}

		/// <summary>
		/// Resolves the code to its cached local package. Products whose name contains "microsoft"
		/// are skipped, but the lookup result, possibly ERROR_SUCCESS, is still returned; an empty
		/// name is not skipped.
		/// </summary>
		public MSIERROR AddProduct(MsiGuid productCode)
		{
			if (productCode == null)
			{
				RaiseLogMessage(LogMessageSeverity.Error, "The function was called with an empty argument", "ByProductCode",
				                "AddProduct()");
				return MSIERROR.ERROR_UNKNOWN_PRODUCT;
			}

			SetContext("AddProductByCode()");

			string localPackage;
			MSIERROR msiError = MsiH.GetProductInfo(productCode.ToString(), INSTALLPROPERTY.LOCALPACKAGE, out localPackage);

			string productName;
			MsiH.GetProductInfo(productCode.ToString(), INSTALLPROPERTY.PRODUCTNAME, out productName);

			string analysing = "ProductcCode: " + productCode + "; Local package: " + localPackage + "; Name: " + productName;

			//suppress some useless products
			if (String.IsNullOrEmpty(productName) || productName.IndexOf("microsoft", StringComparison.OrdinalIgnoreCase) < 0)
			{
				//info for debug
				RaiseLogMessage(LogMessageSeverity.Verbose, "Analyzing: " + analysing);

				if (msiError == MSIERROR.ERROR_SUCCESS)
				{
					msiError = AddProduct(localPackage);
				}
				else
				{
					RaiseLogMessage(LogMessageSeverity.Error,
					                string.Format("Calling of the GetProductInfo returned: {0}; ProductCode: {1}", msiError, productCode));
				}
			}

			RestoreContext();

			return msiError;
		}

		public void Initialize()
		{
			lock (s_SyncRoot)
			{
				bool isCancelled = false;

				SetContext("Initialize()");
				isCancelled = ReportInitProgress("Started", 0, null);

				if (!isCancelled)
				{
					List<string> installedProducts = new List<string>();

					// In record mode the list stays empty, so no products load but initialization
					// still completes.
					if (!Installer.CommandLine.RecordMode)
					{
						installedProducts = MsiH.GetInstalledProducts();

						installedProducts = InventoryBase.ReadProductsFromRegistry();
					}

					isCancelled = ReportInitProgress("Getting installed products list finished", 10, null);

					if (!isCancelled)
					{
						RaiseLogMessage(LogMessageSeverity.Information, "START analyse of the MSI environment");

						int count = 0;

						foreach (string installedProduct in installedProducts)
						{
							MsiGuid uninstallKey;

							//If error occurs the uninstallKey is null.
							if (string.IsNullOrEmpty(MsiGuid.TryToInitialize(installedProduct, out uninstallKey)))
							{
								AddProduct(uninstallKey);

								count++;

								//Update progress and check for cancelation
								int percentComplete = 10 + (int) (((double) count / (double) installedProducts.
								                                                          	Count) *
								                                  90);
								isCancelled = ReportInitProgress("Product initialized", percentComplete, uninstallKey);
								if (isCancelled)
								{
									break;
								}
							}
						}

						if (!isCancelled)
						{
							// Set even when some products failed to load; only cancellation keeps
							// it false.
							m_IsInitialized = true; //enables to use: 'LanguageID' and the lookup functions

							if (m_KnownProducts.Count == 0)
							{
								RaiseLogMessage(LogMessageSeverity.Warning, "No AD-Frame-products found.");
							}
							else
							{
								if (m_LangID != 0)
								{
									RefreshLangId();
								}

								// The loop casts each value to MsiSetup, which holds because
								// AddProduct stores only MsiSetup or MsiSetupPlus.
								foreach(MsiSetup product in m_KnownProducts.Values)
								{
									product.InitializeCurrentStatus(this);
									PrintOutProductInfo(product);
								}
							}
						}
					}
				}

				// "Finished" at 100 is sent even after a cancellation, and any Cancel set in reply
				// is ignored.
				ReportInitProgress("Finished", 100, null);

				RaiseLogMessage(LogMessageSeverity._Summary,
				                "END analyse of the MSI environment");

				RestoreContext();
			}
		}

		private void ThrowExceptionIfNotInitialized()
		{
			if (!IsInitialized)
			{
				// Used by the lookup methods; it goes through IsInitialized, so the lock is taken
				// only while the environment is still uninitialized.
				throw new SetupException("This funciton is not yet present. MsiEnvironment is not initialized.");
			}
		}

		//Returns true when a handler cancelled the operation.
		private bool ReportInitProgress(string action, int percentComplete, MsiGuid productCode)
		{
			bool isCancelled = false;

			if (InitializationProgress != null)
			{
				OperationProgressEventArgs<MsiGuid> args =
					new OperationProgressEventArgs<MsiGuid>(action, percentComplete, productCode);
				// The sender is passed as null. Every subscribed handler runs before Cancel is
				// read, so the last handler to set it decides the result.
				InitializationProgress(null, args);
				isCancelled = args.Cancel;
			}

			return isCancelled;
		}
	}
}
