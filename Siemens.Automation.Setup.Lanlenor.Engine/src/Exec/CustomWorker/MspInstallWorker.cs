/*
 * Copies update patches (MSP files) into a shared package cache when the products they target are
 * not installed on the machine. DoWorkInternal scans the environment's bundle update products,
 * gives each patch unit a key of the form EditionMain::PatchGUID and maps every target product
 * code to the keys that target it. It then asks Windows Installer about each product code and, for
 * those not found, calls CopyMSPtoCache for every patch aimed at them. CopyMSPtoCache prepares the
 * cache folder's permissions and copies the file into a subfolder named after the edition part of
 * the key. The environment given to the constructor reaches DoWorkInternal as its first argument
 * through GetStartArguments.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Principal;
using Siemens.Automation.Setup.Core;
using Siemens.Automation.Setup.Core.Msi.Interop;
using Siemens.Automation.Setup.Core.Param;
using Siemens.Automation.Setup.Core.Runtime.Worker;
using Siemens.Automation.Setup.Lanlenor.Engine.Environ;
using Siemens.Automation.Setup.Lanlenor.Engine.Param;
using Siemens.Automation.Setup.Lanlenor.Engine.Prod;
using Siemens.Automation.Setup.Lanlenor.Engine.Start;


namespace Siemens.Automation.Setup.Lanlenor.Engine.Exec.CustomWorker
{
    public class MspInstallWorker : InstallWorkerTemplate
    {
        #region [PROTECTED] Methods

 

         /// <summary>
         /// Environment stored at construction and returned by GetStartArguments as the first start
         /// argument.
         /// </summary>
         private ProductEnvironment m_Environ;

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="env">Product Environment</param>
        public MspInstallWorker (ProductEnvironment env) 
        {
            m_Environ = env;
        }


        /// <summary>
        /// Copies the patches of update products, whose target products are not installed, into the package cache
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        protected override object DoWorkInternal (object[] args)
        {
            SetContext("DoWork()");
            InstallerError result = InstallerError.Success;

            // A first argument that is not a ProductEnvironment gives null, and the scanning and
            // copying are skipped entirely.
            ProductEnvironment env = args[0] as ProductEnvironment;
            RaiseLogMessage(LogMessageSeverity.Action, "START copying not applicable updates (MSPs)");
            if (env != null)
            {
              // Target product code to the patch keys aimed at it; product codes are compared
              // ignoring case, as are the keys in the next map.
              Dictionary<string, List<string>> dict = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
              Dictionary<string, SetupUnitPatch> pathToPatch = new Dictionary<string, SetupUnitPatch>(StringComparer.OrdinalIgnoreCase);

              foreach (ProductInfo prodInfo in env.ProductInfos)
              {
                // Only products that are both bundle and update products are scanned for patches.
                if (prodInfo.IsBundleProduct && prodInfo.IsUpdateProduct)
                  {
                    RaiseLogMessage(LogMessageSeverity.Warning, string.Format("Update productinfo found: '{0}'", prodInfo.ToString()));
                    foreach (string suGuid in prodInfo.SetupUnitsThisProduct)
                      {
                        InstallableItem item = env.SetupUnits.Get(suGuid);
                        if (item != null)
                          {
                            // Setup units that are not patch units are ignored.
                            SetupUnitPatch unit = item as SetupUnitPatch;
                            if (unit != null)
                              {
                                if (unit.SpfFileInstance != null)
                                  {
                                    string value = unit.SpfFileInstance.ReadSectionValue<string>(SpfFile.Definition.General.CopyToPackageCache, null);
                                        // A patch whose SPF file says CopyToPackageCache=NO is
                                        // never cached; a missing value reads as null and does not
                                        // match.
                                        if (string.Compare(value, "NO", StringComparison.OrdinalIgnoreCase) == 0)
                                      {
                                        continue;
                                      }
                                  }
                                // Keys combine edition and patch GUID, so the same patch listed
                                // under two editions is kept twice, e.g. "E1::{P}" and "E2::{P}".
                                string pathEditMainKeyGuid = prodInfo.EditionMain + "::" + unit.PatchGUID;
                                // A repeated edition and patch pair is logged and skipped, so the
                                // first unit found for a key wins.
                                if (pathToPatch.ContainsKey(pathEditMainKeyGuid))
                                  {
                                    RaiseLogMessage(LogMessageSeverity.Warning, string.Format("PatchCode '{0}' is already in the list!", pathEditMainKeyGuid));
                                    continue;
                                  }
                                pathToPatch.Add(pathEditMainKeyGuid, unit);
                                if (unit.TargetProducts != null)
                                  {
                                    foreach (string productCode in unit.TargetProducts)
                                      {
                                        RaiseLogMessage(LogMessageSeverity.Debug, string.Format("PatchCode: {0}; ProductCode: {1}", pathEditMainKeyGuid, productCode));
                                        if (!dict.ContainsKey(productCode))
                                          {
                                            dict.Add(productCode, new List<string>());
                                          }
                                        // One patch can be listed under several product codes, and
                                        // one product code can collect several patches.
                                        dict[productCode].Add(pathEditMainKeyGuid);
                                      }
                                  }
                                else
                                  {
                                    RaiseLogMessage(LogMessageSeverity.Error, "TargetProducts list is null. Possible reason: missing or wrong msp file.");
                                  }
                              }
                          }
                      }
                  }
              }
                  RaiseLogMessage(LogMessageSeverity.Action, "START caching MSPs");
                  foreach (string key in dict.Keys)
                  {
                    RaiseLogMessage("Getting install state of product..." + key);

                    string installedLocation;
                    // Any result other than NOERROR is treated as "product not installed", and
                    // only then are its patches copied.
                    MSIERROR state = MsiH.GetProductInfo(key, INSTALLPROPERTY.INSTALLEDPRODUCTNAME, out installedLocation);
                    if (state != MSIERROR.NOERROR)
                    {
                      RaiseLogMessage(LogMessageSeverity.Error, "Product is not installed on this machine. " + state.ToString());
                      // A patch targeting several missing products is copied once per product;
                      // later copies overwrite the earlier file.
                      foreach (string pathEditMainKeyGuid in dict[key])
                      {
                        CopyMSPtoCache(pathEditMainKeyGuid, pathToPatch[pathEditMainKeyGuid].MsiFilePath);
                      }
                    }
                  }
                  RaiseLogMessage(LogMessageSeverity.ActionEnd, "END caching MSPs");
                }
            RaiseLogMessage(LogMessageSeverity.ActionEnd, "END copying not applicable updates (MSPs)");
            RestoreContext();
            return (int)result;
        }


        /// <summary>
        /// Returnes EnvironmentProvider for start installation.
        /// </summary>
        /// <returns>Environment Provider</returns>
        protected override object[] GetStartArguments ()
        {
            // Supplies the stored environment as the first argument read by DoWorkInternal.
            return new object[] { m_Environ };
        }


        /// <summary>
        /// Copies Patch form Major/Edition/PatchGUID
        /// </summary>
        /// <param name="pathEditMainKeyGuid">complete path Major/Edition/PatchGUID</param>
        /// <param name="sourcheFile">path to the msp file</param>
        private void CopyMSPtoCache (string pathEditMainKeyGuid, string sourcheFile)
        {
            RaiseLogMessage(LogMessageSeverity.Debug, string.Format("Try to copy patch {0}, file: {1}", pathEditMainKeyGuid, sourcheFile));
            string cacheStorageLocationPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            // Root of the package cache under the machine-wide application data folder; patches go
            // into edition subfolders below it.
            cacheStorageLocationPath = Path.Combine(cacheStorageLocationPath, @"Siemens\Automation\PackageCache");

            string storageLocation = cacheStorageLocationPath;

            if (pathEditMainKeyGuid == null)
            {
                // A null key becomes empty, so the split below yields one part and the file goes
                // into the cache root.
                pathEditMainKeyGuid = "";
            }

            if (string.IsNullOrEmpty(sourcheFile))
            {
                // Without a source file there is nothing to copy, and the folder permissions are
                // left untouched.
                return;
            }
            try
            {

                if (!Directory.Exists(storageLocation))
                {
                    Directory.CreateDirectory(storageLocation);
                }

              // Inherited permissions and the access of the built-in Users and Authenticated Users
              // groups are removed from the cache root; the user named by USERDOMAIN and USERNAME
              // is then given access if both properties exist.
              HelperFunctions.removeInheritedPermissions(storageLocation);
              HelperFunctions.removePermissions(storageLocation, WellKnownSidType.BuiltinUsersSid);
              HelperFunctions.removePermissions(storageLocation, WellKnownSidType.AuthenticatedUserSid);

              if ((Installer.GlobalProperties.Contains("USERNAME")) && (Installer.GlobalProperties.Contains("USERDOMAIN")))
                {
                    HelperFunctions.SetDirectorySecurity(storageLocation, Installer.GlobalProperties["USERDOMAIN"].Value, Installer.GlobalProperties["USERNAME"].Value);
                }


            }
            catch (Exception ex)
            {
                // Failures while creating the folder or changing its permissions are only logged
                // at debug level, and the copy below is still attempted.
                RaiseLogMessage(LogMessageSeverity.Debug, string.Format("Exception occured while modifying storage path {0} : {1}", storageLocation, ex.Message));
            }

            try
            {
                string[] parts = pathEditMainKeyGuid.Split(new string[] { "::" }, StringSplitOptions.None);

                // Only a key with exactly two parts selects an edition subfolder, e.g. "E1::{P}"
                // gives the E1 folder; any other count leaves the file in the cache root.
                if (parts.Length == 2)
                {
                    storageLocation = Path.Combine(cacheStorageLocationPath, parts[0]);
                }

                if (!Directory.Exists(storageLocation))
                {
                    Directory.CreateDirectory(storageLocation);

                }
                storageLocation = Path.Combine(storageLocation, System.IO.Path.GetFileName(sourcheFile));
                RaiseLogMessage(LogMessageSeverity.Debug, string.Format("Copying now file: {0} to file: {1}", sourcheFile, storageLocation));
                // The target keeps the MSP's own file name and is overwritten if it already
                // exists; copy failures are logged at debug level and not passed on.
                System.IO.File.Copy(sourcheFile, storageLocation, true);
            }
            catch (Exception ex)
            {
                RaiseLogMessage(LogMessageSeverity.Debug, string.Format("Exception occured: {0}", ex.Message));

            }
        }

        #endregion
    }
}
