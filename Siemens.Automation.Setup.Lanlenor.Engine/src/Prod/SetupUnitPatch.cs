/*
 * Drives a setup unit built from a patch file. InitializeMsi must run first: it keeps the MSI
 * environment, sets the name and version, and reads the patch GUID and target product codes from
 * the file. RefreshInstallState then looks up each target product code in that environment and
 * collects the matches in KnownTargetProducts. It marks the version as installed when any target
 * product already lists the patch GUID. KnownTargetProducts then decides locking, the MSI setup
 * returned (its first entry) and the 64-bit flag.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.IO;

using Siemens.Automation.Setup.Core;
using Siemens.Automation.Setup.Core.Param;
using Siemens.Automation.Setup.Core.Msi;
using Siemens.Automation.Setup.Core.Msi.Interop;

using Siemens.Automation.Setup.Lanlenor.Engine.Environ;
using Siemens.Automation.Setup.Lanlenor.Engine.Param;
using Siemens.Automation.Setup.Lanlenor.Engine.Prod;

using Microsoft.Win32;

namespace Siemens.Automation.Setup.Lanlenor.Engine.Prod
{
	public class SetupUnitPatch : SetupUnitFromBundle
	{

		public string PatchGUID { get; private set; }

		public string[] TargetProducts { get; private set; }

		public List<IMsiSetup> KnownTargetProducts
		{
			get; private set;
		}

		/// <summary>
		/// Set in InitializeMsi and used by RefreshInstallState to resolve product codes, so
		/// refreshing with target products present requires initialization first.
		/// </summary>
		private MsiEnvironment m_MsiEnvironment;

		protected override UnitType GetSetupClass()
		{
			return UnitType.Patch;
		}

		/// <summary>
		/// Record mode never locks. Otherwise a patch with no target product found is locked, and
		/// the base class decides once at least one is known.
		/// </summary>
		protected override bool GetIsLockedInternal()
		{
			SetContext("GetIsLockedInternal()");

            if (Installer.CommandLine.RecordMode)
            {
                RaiseLogMessage(LogMessageSeverity.Debug,
                    "",
                    "Locking of the patch setup unit skipped due RECORD mode");

                return false;
            }

			if ((KnownTargetProducts == null) || (KnownTargetProducts.Count == 0))
				return true;
			else
				return base.GetIsLockedInternal();
		}



		public override bool InitializeMsi(MsiEnvironment msiEnviron)
		{
			bool bRet = false; ;

			SetContext("InitializeMsi()");

			m_MsiEnvironment = msiEnviron;

			// Reset before reading, so a missing file or a failed read leaves an empty GUID, no
			// targets and a false return rather than values from an earlier call.
			KnownTargetProducts = new List<IMsiSetup>();
			PatchGUID = String.Empty;
			TargetProducts = new string[0];

			RaiseLogMessage(LogMessageSeverity.Debug, "Initializing SetupUnitPatch: " + MsiFilePath);
			if (String.IsNullOrEmpty(MsiFilePath) == false && File.Exists(MsiFilePath) == true)
			{
				SetName(SpfFileInstance.ReadSectionValue<string>(SpfFile.Definition.General.SpfCode, null));
				RaiseLogMessage("Name: " + Name);

				if (VersionIniInstance != null)
				{
					string strRelease = VersionIniInstance.ReadSectionValue<string>(VersionIni.Definition.Identification.Release, null);

					if (CVersion.IsValidVersionString(strRelease) == true)
					{
                        SetVersionAvailable(new CVersion(strRelease));
					}
				}

				// Falls back to version "1" when there is no version ini or its release string is
				// not a valid version.
				if (VersionAvailable == null)
				{
                    SetVersionAvailable(new CVersion("1"));
				}

				try
				{
					RaiseLogMessage("Version: " + VersionAvailable.Release);

					RaiseLogMessage("Getting patch info...");

					// Anything thrown while reading the patch info or following its result is
					// caught below and logged; bRet then stays false.
					OperationResult<MsiPatchInfo> infRes = MsiPatchInfo.GetInfo(MsiFilePath); 


					PatchGUID = infRes.Result.MspXmlData.PatchGUID;
					TargetProducts = infRes.Result.MspXmlData.TargetProductCode;

					RaiseLogMessage("Patch GUID: " + PatchGUID);
					RaiseLogMessage("Target products: " + String.Join(",", TargetProducts));
					bRet = true; // the patch is known: the unit can be used
				}
				catch (Exception ex)
				{
					RaiseLogMessage(LogMessageSeverity.Error, "Exception while getting Patch-info from the MSP file:" + ex.Message); 					
				}

			}
			
			RaiseLogMessage(LogMessageSeverity.Debug, "SetupUnitPatch initialized");

			// Pairs with SetContext at the start; it is reached on every path because the catch
			// does not rethrow.
			RestoreContext();

			return bRet;
		}

		protected override bool GetIs64Bit()
		{
			bool bRet = base.GetIs64Bit();

			// Uses the first known target product's flag when there is one, and keeps the base
			// value when GetMsiSetup returns null.
			bRet = GetMsiSetup()?.Is64Bit ?? bRet;

			return bRet;
		}

		protected override IMsiSetup GetMsiSetup()
		{

			IMsiSetup retSetup = null;

			if (KnownTargetProducts != null)
			{
				if (KnownTargetProducts.Count > 0)
				{
					retSetup = KnownTargetProducts[0];
				}
			}

			return retSetup;
		}

		public override void RefreshInstallState()
		{
			SetContext("RefreshInstallState()");

			int iFoundInstalledProductWithPatch = 0;
			// Rebuilt on every refresh, so products no longer found drop out. TargetProducts is
			// null before InitializeMsi, so the loop is then skipped.
			KnownTargetProducts = new List<IMsiSetup>();

            RaiseLogMessage(LogMessageSeverity.Debug, "START check possible target products for patch " + PatchGUID);

			if (TargetProducts != null)
			{
				foreach (string strProduct in TargetProducts)
				{
					RaiseLogMessage("Checking product code: " + strProduct);

					List<IMsiSetup> msiSetups = m_MsiEnvironment.GetByProductCode(new MsiGuid(strProduct));
						
					if (msiSetups == null || msiSetups.Count == 0)
					{
						RaiseLogMessage("No applicable products have been found on this machine or on the setup bundle");
					}
					else
					{
                        foreach (IMsiSetup msims in msiSetups)
                        {
                            // A setup returned for several product codes is added only once.
                            if (KnownTargetProducts.Contains(msims) == false)
                            {
                                RaiseLogMessage("Product is registered by MSI environment: " + msims.ToString());
                                KnownTargetProducts.Add(msims);
                            }
                        }

					}

					List<string> patches = MsiH.GetInstalledPatches(strProduct);

					if (patches == null || patches.Count == 0)
					{
						RaiseLogMessage("No patches applied");
					}
					else
					{
						RaiseLogMessage("List of patches applied to this product: " + string.Join(",", patches.ToArray()));
					}

					if (patches != null && patches.Contains(PatchGUID))
					{
						RaiseLogMessage("Patch is already applied!");
						iFoundInstalledProductWithPatch++;
					}
				}
			}

			// Marks the patch installed if at least one target product lists its GUID. Otherwise
			// the installed version is left as it was, not cleared.
			if (iFoundInstalledProductWithPatch > 0)
			{
                SetVersionInstalled(VersionAvailable);
			}

			RaiseLogMessage(LogMessageSeverity.Debug, "END check possible target products: " + ToString());

			RestoreContext();
		}
	}
}
