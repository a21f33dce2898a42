/*
 * Applies Windows Installer patch (.msp) files found under the bundle directory and under the
 * shared package cache to products that are already installed, and offers static helpers that
 * collect hotfix and patch search paths from the bundle and from each product's path rows.
 * DoWorkInternal builds a set of directories: the bundle's ISP folder, any product-defined patch
 * folders whose condition holds, and an Updates folder. It runs ApplyUpdates on each of them, then
 * runs ApplyUpdates once more on the package cache with REINSTALL=ALL, deleting the applied files
 * there. ApplyUpdates reads each patch's metadata, groups patch GUIDs by target product code,
 * skips products that are not installed and patches that are already applied, and applies the rest
 * in one Windows Installer call per product. The combined InstallerError is returned as an int.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;
using Siemens.Automation.Setup.Core.Runtime.Worker;
using Siemens.Automation.Setup.Core;
using Siemens.Automation.Setup.Core.Msi;
using Siemens.Automation.Setup.Core.Tools;
using Siemens.Automation.Setup.Core.Tools.Setup;
using Siemens.Automation.Setup.Lanlenor.Engine.Prod;
using Siemens.Automation.Setup.Lanlenor.Engine.Environ;
using static Siemens.Automation.Setup.Lanlenor.Engine.Param.ProductDs;
using Siemens.Automation.Setup.Core.Msi.Interop;

namespace Siemens.Automation.Setup.Lanlenor.Engine.Exec.CustomWorker
{
    /// <summary>
    /// Worker that applies patches to installed products; the static search methods can also be
    /// called without an instance.
    /// </summary>
    public class HspInstallWorker: InstallWorkerTemplate
    {
        /// <summary>
        /// Set once by the constructor and handed out through GetStartArguments; DoWorkInternal
        /// reads the environment back from its args rather than from this field.
        /// </summary>
        private ProductEnvironment m_Environ;

        /// <summary>
        /// Hotfix masks used as the default list for the bundle directory in the one-argument
        /// SearchForHsps and for the ISP folder in the two-argument overload.
        /// </summary>
        public static readonly string[] s_HspSearchMasks = new string[] { "*.isp11", "*.isp12", "*.isp13", "*.isp14" };

        /// <summary>
        /// Default mask for the ISP and Updates folders in the patch path map. DoWorkInternal uses
        /// only the map's keys, and ApplyUpdates always searches for *.msp itself.
        /// </summary>
        public static readonly string[] s_MspSearchMasks = new string[] { "*.msp" };

        public HspInstallWorker(ProductEnvironment env)
        {
            m_Environ = env;
        }

        /// <summary>
        /// Puts the environment at index 0, the position DoWorkInternal reads it from.
        /// </summary>
        protected override object[] GetStartArguments()
        {
            return new object[] { m_Environ };
        }

        protected override object DoWorkInternal(object[] args)
        {
            SetContext("DoWork()");
            // ret holds the combined result across all ApplyUpdates calls, and iRet holds the
            // result of the latest call.
            InstallerError ret = InstallerError.Success;
            InstallerError iRet = InstallerError.Success;
            ProductEnvironment env = args[0] as ProductEnvironment;

            // Bundle directory of the running setup; both a missing value and a missing folder
            // lead to the "not set" branch below.
            string BundlePath = Installer.LanlenorEnvironment.BundleDir;
            RaiseLogMessage(LogMessageSeverity.Entry, "START searching for applicable updates. (MSPs)");

            // Check if path exists
            if (!String.IsNullOrEmpty(BundlePath) && !Directory.Exists(BundlePath))
            {
                // Nulling the path lets one IsNullOrEmpty check cover both the unset case and the
                // missing-folder case.
                BundlePath = null;
            }

            if (!String.IsNullOrEmpty(BundlePath))
            {
                // Search in predefined paths listed in product.xml
                Dictionary<string, List<string>> updatePaths = HspInstallWorker.SearchForMspPaths(BundlePath, env);

                // Additionally look in dir "Updates"
                if (!updatePaths.ContainsKey(Path.Combine(BundlePath, "Updates")))
                    updatePaths.Add(Path.Combine(BundlePath, "Updates"), new List<string>(s_MspSearchMasks));

                // Keys come from a case-insensitive dictionary, so an Updates folder that a
                // product also lists appears only once. Each key is scanned recursively by
                // ApplyUpdates.
                foreach (string updateDir in updatePaths.Keys)
                {
                    RaiseLogMessage("Looking for MSP files in the directory: " + updateDir);
                    // A later Success never clears an earlier non-success, but any later
                    // non-success replaces it. For example, SuccessRebootRequired followed by
                    // InstallFailure ends as InstallFailure, while the reverse order ends as
                    // SuccessRebootRequired.
                    if ((iRet = ApplyUpdates(updateDir)) != InstallerError.Success) ret = iRet;
                }
            }
            else
            {
                RaiseLogMessage("Bundle path is not set");
            }

            RaiseLogMessage(LogMessageSeverity.Exit, "END searching for applicable updates. (MSPs)");

            // Note PackageCache
            RaiseLogMessage(LogMessageSeverity.Entry, "START searching for applicable cached updates. (MSPs)");
            // Second phase: patches left in the machine-wide PackageCache folder under the common
            // application data folder.
            string cacheDir = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData);
            cacheDir = Path.Combine(cacheDir, @"Siemens\Automation\PackageCache");
            if (!String.IsNullOrEmpty(cacheDir) && !Directory.Exists(cacheDir))
            {
                cacheDir = null;
            }

          
            if (!String.IsNullOrEmpty(cacheDir))
            {
                // The list holds only the cache directory; the loop form matches the bundle phase
                // above.
                List<string> cachedUpdPaths = new List<string>();
                cachedUpdPaths.Add(cacheDir);
                
                foreach (string updateDir in cachedUpdPaths)
                {
                    RaiseLogMessage("Apply MSP files in the directory: " + updateDir);
                    // REINSTALL=ALL is appended to the patch command line, and true lets
                    // ApplyUpdates delete the cached .msp files and their emptied folders after a
                    // call that did not fail.
                    if ((iRet = ApplyUpdates(updateDir, "REINSTALL=ALL", true)) != InstallerError.Success) ret = iRet;
                }
            }
            else
            {
                RaiseLogMessage("Path to the cache not found: " + cacheDir);
            }

            RaiseLogMessage(LogMessageSeverity.Exit, "END searching for applicable cached updates. (MSPs)");
            RestoreContext();
            // The boxed int is the InstallerError value of the combined result.
            return (int)ret;
        }

        /// <summary>
        /// Searches only bundlePath itself, recursively, once per hotfix mask, and returns every
        /// matching full path. An error for one mask is logged and the remaining masks are still
        /// tried.
        /// </summary>
        public static List<string> SearchForHsps(string bundlePath)
        {
            MessageSender LogSender = new MessageSender("HspInstallWorker");
            LogSender.SetContext("SearchForHsps()");

            List<string> foundHspDatas = new List<string>();
            // Holds a single entry, so the loop below runs once, for bundlePath.
            Dictionary<string, List<string>> searchPaths = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
            searchPaths.Add(bundlePath, new List<string>(s_HspSearchMasks));

            foreach (string searchPath in searchPaths.Keys)
            {
                string dir = searchPath;
                LogSender.RaiseLogMessage(LogMessageSeverity.Entry, "START searching for HSP files in directory: " + searchPath);
                if (!String.IsNullOrEmpty(dir))
                {
                    if (Directory.Exists(dir))
                    {
                        foreach (string mask in searchPaths[searchPath])
                        {
                            try
                            {
                                LogSender.RaiseLogMessage(LogMessageSeverity.Verbose, "Starting search for files: " + mask);
                                // AllDirectories includes every subfolder. The masks differ only
                                // by extension, so no file is matched by two of them.
                                string[] foundFileNames = Directory.GetFiles(dir, mask, SearchOption.AllDirectories);
                                foundHspDatas.AddRange(foundFileNames);
                            }
                            catch(Exception ex)
                            {
                                LogSender.RaiseLogMessage(ex);
                            }
                        }

                        // Lists every file found so far, not only those from this directory.
                        if (foundHspDatas.Count > 0)
                        {
                            foreach (string fn in foundHspDatas)
                            {
                                LogSender.RaiseLogMessage("Found HSP file: " + fn);
                            }
                        }
                    }
                    else
                    {
                        // Clearing dir sends a missing directory into the same warning as an empty
                        // path.
                        dir = null;
                    }
                }

                if (String.IsNullOrEmpty(dir))
                {
                    LogSender.RaiseLogMessage(LogMessageSeverity.Warning, "ISP directory is not set or doesn't exist.");
                }
            }

            LogSender.RestoreContext();
            return foundHspDatas;
        }

        /// <summary>
        /// Builds a map from full directory path to the patch masks defined for it. It starts with
        /// the bundle's ISP folder and adds each product path row whose mask ends in .msp and whose
        /// condition is empty or true for that product. Rows with other masks are left to the
        /// two-argument SearchForHsps.
        /// </summary>
        public static Dictionary<string, List<string>> SearchForMspPaths(string bundlePath, ProductEnvironment env)
        {
            MessageSender LogSender = new MessageSender("HspInstallWorker");
            LogSender.SetContext("SearchForHsps()");

            Dictionary<string, List<string>> searchPaths = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
            // The ISP folder is always included, even if it does not exist. ApplyUpdates later
            // logs a warning and skips it.
            searchPaths.Add(Path.Combine(bundlePath, "ISP"), new List<string>(s_MspSearchMasks));

            LogSender.RaiseLogMessage(LogMessageSeverity.Entry, "START looking for optional MSP paths int the product.xml files");
            foreach (Product prod in env.Products)
            {
                LogSender.RaiseLogMessage("Product: " + prod.ProductCode);
                // Each product contributes the rows of its own IspPath table, so the same folder
                // may be listed by several products.
                foreach (IspPathRow row in prod.ProductDataSet.IspPath)
                {
                    LogSender.RaiseLogMessage(String.Format("Path defined: {0}; Mask: {1}; Condition: {2}", row.Path, row.Mask, row.Condition));
                    // The suffix test ignores case, so both "*.msp" and "*.MSP" count as patch
                    // rows.
                    if (row.Mask.EndsWith(".msp", StringComparison.OrdinalIgnoreCase))
                    {
                        // An empty condition counts as fulfilled; otherwise the product evaluates
                        // the condition itself.
                        if (String.IsNullOrEmpty(row.Condition) || prod.EvaluateCondition(row.Condition))
                        {
                            LogSender.RaiseLogMessage("Condition is either empty or fulfilled. Adding Path to the list of search paths...");
                            // row.Path is relative to the bundle and is normalised. For example,
                            // bundle C:\B with row path "X\..\Patches" gives C:\B\Patches. An
                            // absolute row path replaces the bundle path entirely in Path.Combine.
                            string mspPath = Path.GetFullPath(Path.Combine(bundlePath, row.Path));
                            // Catch duplicates
                            List<string> masks;
                            // Key lookup ignores case, so rows naming the same folder in different
                            // casing share one mask list.
                            if (searchPaths.ContainsKey(mspPath))
                            {
                                masks = searchPaths[mspPath];
                            }
                            else
                            {
                                masks = new List<string>();
                                searchPaths.Add(mspPath, masks);
                            }

                            // Catch duplicates
                            if (!masks.Contains(row.Mask))
                            {
                                // The mask test is case-sensitive, so "*.msp" and "*.MSP" for the
                                // same folder are both kept.
                                masks.Add(row.Mask);
                            }
                        }
                        else
                        {
                            LogSender.RaiseLogMessage(LogMessageSeverity.Warning, "Condition is not fulfilled. Entry will be ignored");
                        }
                    }
                    else
                    {
                        LogSender.RaiseLogMessage("ISP folder detected. Skip for detecting MSPs");
                    }
                }
            }
            LogSender.RaiseLogMessage(LogMessageSeverity.Exit, "END looking for optional MSP paths int the product.xml files");
            LogSender.RestoreContext();
            // The caller receives the live dictionary and may add more folders to it, as
            // DoWorkInternal does with Updates.
            return searchPaths;
        }

        /// <summary>
        /// Search in paths found in products.xml
        /// </summary>
        /// <returns>List of fileNames</returns>
        public static List<string> SearchForHsps(string bundlePath, ProductEnvironment env)
        {
            // Works in two phases: first it collects the folders and masks from the ISP folder and
            // the non-.msp product rows, then it searches each folder recursively and returns all
            // matching file paths.
            MessageSender LogSender = new MessageSender("HspInstallWorker");
            LogSender.SetContext("SearchForHsps()");

            List<string> foundHspDatas = new List<string>();
            Dictionary<string, List<string>> searchPaths = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
            // The bundle's ISP folder is always searched with every hotfix mask.
            searchPaths.Add(Path.Combine(bundlePath, "ISP"), new List<string>(s_HspSearchMasks));

            LogSender.RaiseLogMessage(LogMessageSeverity.Entry, "START looking for optional ISP paths int the product.xml files");
            foreach (Product prod in env.Products)
            {
                LogSender.RaiseLogMessage("Product: " + prod.ProductCode);
                foreach (IspPathRow row in prod.ProductDataSet.IspPath)
                {
                    LogSender.RaiseLogMessage(String.Format("Path defined: {0}; Mask: {1}; Condition: {2}", row.Path, row.Mask, row.Condition));
                    // The inverse filter of SearchForMspPaths: only rows whose mask does not end
                    // in .msp are used here.
                    if (!row.Mask.EndsWith(".msp", StringComparison.OrdinalIgnoreCase))
                    {
                        if (String.IsNullOrEmpty(row.Condition) || prod.EvaluateCondition(row.Condition))
                        {
                            LogSender.RaiseLogMessage("Condition is either empty or fulfilled. Adding Path to the list of search paths...");
                            // Same normalisation as in SearchForMspPaths, so a row pointing at the
                            // ISP folder merges with the default entry when bundlePath is already
                            // a full path.
                            string ispPath = Path.GetFullPath(Path.Combine(bundlePath, row.Path));
                            // Catch duplicates
                            List<string> masks;
                            if (searchPaths.ContainsKey(ispPath))
                            {
                                masks = searchPaths[ispPath];
                            }
                            else
                            {
                                masks = new List<string>();
                                searchPaths.Add(ispPath, masks);
                            }

                            // Catch duplicates
                            if (!masks.Contains(row.Mask))
                            {
                                masks.Add(row.Mask);
                            }
                        }
                        else
                        {
                            LogSender.RaiseLogMessage(LogMessageSeverity.Warning, "Condition is not fulfilled. Entry will be ignored");
                        }
                    }
                    else
                    {
                        LogSender.RaiseLogMessage("MSP folder detected. Skip for detecting ISPs");
                    }
                }
            }
            LogSender.RaiseLogMessage(LogMessageSeverity.Exit, "END looking for optional ISP paths int the product.xml files");

            // Search phase, identical to the one-argument overload but run over every collected
            // folder. If one folder contains another, files in the inner folder are returned
            // twice.
            foreach (string searchPath in searchPaths.Keys)
            {
                string dir = searchPath;
                LogSender.RaiseLogMessage(LogMessageSeverity.Entry, "START searching for HSP files in directory: " + searchPath);
                if (!String.IsNullOrEmpty(dir))
                {
                    if (Directory.Exists(dir))
                    {
                        foreach (string mask in searchPaths[searchPath])
                        {
                            try
                            {
                                LogSender.RaiseLogMessage(LogMessageSeverity.Verbose, "Starting search for files: " + mask);
                                string[] foundFileNames = Directory.GetFiles(dir, mask, SearchOption.AllDirectories);
                                foundHspDatas.AddRange(foundFileNames);
                            }
                            catch (Exception ex)
                            {
                                LogSender.RaiseLogMessage(ex);
                            }
                        }

                        // foundHspDatas accumulates across folders, so earlier folders' files are
                        // logged again for each later folder.
                        if (foundHspDatas.Count > 0)
                        {
                            foreach (string fn in foundHspDatas)
                            {
                                LogSender.RaiseLogMessage("Found HSP file: " + fn);
                            }
                        }
                    }
                    else
                    {
                        dir = null;
                    }
                }

                if (String.IsNullOrEmpty(dir))
                {
                    LogSender.RaiseLogMessage(LogMessageSeverity.Warning, "ISP directory is not set or doesn't exist.");
                }
            }

            LogSender.RestoreContext();
            return foundHspDatas;
        }

        public static OperationResult<string> ExtractHsps(List<string> compressedFiles, string extractToPath, bool allFiles)
        {
            return new OperationResult<string>(null);
        }


        #region Internal methods of helper worker class

        /// <summary>
        /// Writes fileContent to filePath, replacing any existing file. If the old file cannot be
        /// deleted, the failure is only logged and nothing is written, because the second existence
        /// check then fails.
        /// </summary>
        private static void StreamOutFile(string filePath, byte[] fileContent)
        {
            MessageSender LogSender = new MessageSender("HspInstallWorker");
            LogSender.SetContext("StreamOutFile()");
            string fileName = Path.GetFileName(filePath);

            LogSender.RaiseLogMessage(LogMessageSeverity.Verbose, "Streamin out file into path: " + filePath);
            if (File.Exists(filePath))
            {
                LogSender.RaiseLogMessage(LogMessageSeverity.Warning, "File is already present. Tryning to cleanup...");
                try
                {
                    File.Delete(filePath);
                }
                catch (Exception ex)
                {
                    LogSender.RaiseLogMessage(LogMessageSeverity.Critical, "Existing file could not be deleted: " + ex.Message);
                }
            }

            if (!File.Exists(filePath))
            {
                using (FileStream fs = new FileStream(filePath, FileMode.Create))
                {
                    // Writes in chunks of at most 2048 bytes. For a 5000-byte array, the writes
                    // are 2048, 2048 and then 904 bytes, with the last chunk trimmed to the
                    // remaining length. An empty array creates an empty file.
                    int bufSize = 2048;
                    int bytesWritten = 0;
                    while (bytesWritten < fileContent.Length)
                    {
                        if (bufSize > (fileContent.Length - bytesWritten))
                        {
                            bufSize = fileContent.Length - bytesWritten;
                        }

                        fs.Write(fileContent, bytesWritten, bufSize);
                        bytesWritten += bufSize;
                    }
                }
            }

            LogSender.RestoreContext();
        }

        #endregion // Internal methods

        #region helper
        /// <summary>
        /// Finds every .msp below updatesDirectory and applies the applicable ones per installed
        /// product. It returns Success, SuccessRebootRequired, SuccessRebootInitiated or
        /// InstallFailure. Within one call, InstallFailure is never downgraded by a later reboot
        /// result.
        /// </summary>
        private InstallerError ApplyUpdates(string updatesDirectory, string propertiesList = null, bool bDeleteAppliedFiles = false)
        {
            SetContext("ApplyUpdates()");
            InstallerError ret = InstallerError.Success;

            RaiseLogMessage(LogMessageSeverity.Entry, "START applying Updates");

            // A missing or empty directory is only a warning and returns Success, so the caller's
            // combined result is unaffected.
            if (!string.IsNullOrEmpty(updatesDirectory) && Directory.Exists(updatesDirectory))
            {
                RaiseLogMessage(LogMessageSeverity.Verbose, "Looking for MSP files...");
                // The mask is fixed to *.msp here; any masks the caller gathered for this folder
                // are not applied.
                string[] foundMspFiles = Directory.GetFiles(updatesDirectory, "*.msp", SearchOption.AllDirectories);
                RaiseLogMessage(LogMessageSeverity.Verbose, "Search has been finished. Found files: " + foundMspFiles.Length);
                if (foundMspFiles.Length > 0)
                {
                    // Group MSPs per TargetProductCode
                    Dictionary<string, List<string>> product2MspMapping = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
                    // Aggregate mapping PatchGuid->MspPath
                    Dictionary<string, string> patchGuid2PathMapping = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

                    RaiseLogMessage(LogMessageSeverity.Entry, "START Analyzing an grouping MSPs");
                    foreach (string mspPath in foundMspFiles)
                    {
                        RaiseLogMessage(LogMessageSeverity.Verbose, "Opening MSP file: " + mspPath);
                        // A patch whose metadata cannot be read is logged as an error and skipped
                        // without changing the return value.
                        OperationResult<MsiPatchInfo> result = MsiPatchInfo.GetInfo(mspPath);

                        if (!result.Failed)
                        {
                            MsiPatch mspData = result.Result.MspXmlData;

                            string patchGuid = mspData.PatchGUID;
                            // Duplicate patch GUIDs keep the first path in the order returned by
                            // GetFiles, so the same patch copied into two subfolders is applied
                            // only once.
                            if (patchGuid2PathMapping.ContainsKey(patchGuid))
                            {
                                RaiseLogMessage(LogMessageSeverity.Warning, String.Format("PatchCode '{0}' is already in the list!", patchGuid));
                                continue;
                            }

                            patchGuid2PathMapping.Add(patchGuid, mspPath);

                            // A patch targeting several products is listed under each of them, so
                            // its file may be passed to several apply calls.
                            foreach (string productCode in mspData.TargetProductCode)
                            {
                                RaiseLogMessage(LogMessageSeverity.Verbose, String.Format("PatchCode: {0}; ProductCode: {1}", patchGuid, productCode));
                                if (!product2MspMapping.ContainsKey(productCode))
                                {
                                    product2MspMapping.Add(productCode, new List<string>());
                                }
                                product2MspMapping[productCode].Add(patchGuid);
                            }
                        }
                        else
                        {
                            RaiseLogMessage(LogMessageSeverity.Error, "Patch info could not be extracted: " + result.ErrorMessage);
                        }
                    }
                    RaiseLogMessage(LogMessageSeverity.Exit, "END Analyzing an grouping MSPs");

                    // Apply patches for each product (code)
                    RaiseLogMessage(LogMessageSeverity.Entry, "START applying MSPs");
                    // Products are processed one at a time, and ret carries over from one product
                    // to the next.
                    foreach (string productCode in product2MspMapping.Keys)
                    {
                        RaiseLogMessage(LogMessageSeverity.Entry, "START ProductCode " + productCode);

                        RaiseLogMessage("Getting install state of product...");
                        string value;
                        // Any return other than success, such as an unknown product, is treated as
                        // "not installed" and the product is skipped.
                        MSIERROR iState = MsiH.GetProductInfo(productCode, INSTALLPROPERTY.INSTALLPROPERTY_INSTALLSTATE, out value);

                        if (iState == MSIERROR.MSIERROR_SUCCESS)
                        {
                            List<string> patchesToApply = new List<string>();
                            RaiseLogMessage("Product is installed: " + value);

                            RaiseLogMessage("Getting list of already installed patches...");
                            // A null list is handled the same as an empty one, both when logging
                            // and in the filter below.
                            List<string> alreadyApplied = MsiH.GetInstalledPatches(productCode);

                            if ((alreadyApplied == null) || (alreadyApplied.Count == 0))
                            {
                                RaiseLogMessage("No patches installed");
                            }
                            else
                            {
                                RaiseLogMessage("Already installed: " + string.Join(", ", alreadyApplied.ToArray()));
                            }

                            foreach (string patchGuid in product2MspMapping[productCode])
                            {
                                // Filtering is by patch GUID, which is why the GUID-to-path map is
                                // needed to recover the file to apply.
                                if ((alreadyApplied == null) || !alreadyApplied.Contains(patchGuid))
                                {
                                    patchesToApply.Add(patchGuid2PathMapping[patchGuid]);
                                    RaiseLogMessage(String.Format("Patch will be applied: {0}; {1}", patchGuid, patchGuid2PathMapping[patchGuid]));
                                }
                                else
                                {
                                    RaiseLogMessage(LogMessageSeverity.Warning, String.Format("Patch is already installed: {0}; {1}", patchGuid, patchGuid2PathMapping[patchGuid]));
                                }
                            }

                            if (patchesToApply.Count > 0)
                            {
                                // Windows Installer expects the patch package list as one
                                // semicolon-separated string.
                                string patchFiles = string.Join(";", patchesToApply.ToArray());
                                string commandLine = "ADS_LANLENOR=1";
                                // For the package cache call, the result is "ADS_LANLENOR=1
                                // REINSTALL=ALL"; for bundle folders, only the first property is
                                // passed.
                                if (!String.IsNullOrEmpty(propertiesList)) commandLine += " " + propertiesList;

                                // Log current memory usage
                                string val;
                                // Memory figures are only logged, to help diagnose failures during
                                // large patch runs.
                                General.MemoryStatusEx memState = General.GetPhysicalMemoryAmountApi();
                                val = String.Format(new FileSizeFormatProvider(), "{0:fs2}", memState.AvailPhys);
                                RaiseLogMessage("Current RAM API Available: " + val);

                                val = String.Format(new FileSizeFormatProvider(), "{0:fs2}", System.Environment.WorkingSet);
                                RaiseLogMessage("Current WorkingSet: " + val);

                                LogFile setupLog = LogFile.GetInstance();
                                MsiGuid guidHelper = new MsiGuid(productCode);
                                IntPtr hWnd = IntPtr.Zero;

                                RaiseLogMessage("Setting UI Level to NONE...");
                                // The UI level is set before each product's call so that patching
                                // runs without installer dialogs.
                                MsiH.MsiSetInternalUI(INSTALLUILEVEL.INSTALLUILEVEL_NONE, ref hWnd);

                                // Each product gets its own log next to the setup log, named after
                                // the digits of its product code.
                                string logfile = Path.Combine(Path.GetDirectoryName(setupLog.FullPath), "Update_" + guidHelper.OnlyDigits + ".log");
                                RaiseLogMessage("Setting logfile path to: " + logfile);

                                // The result of enabling the log is only logged; patching
                                // continues even if logging could not be set.
                                MSIERROR res = MsiH.MsiEnableLog(setupLog.GetMsiLogAttributes(), logfile, 0);
                                // Check for return code
                                RaiseLogMessage("Setting logfile returned: " + res);

                                try
                                {
                                    RaiseLogMessage(LogMessageSeverity.Information, "Applying patches: " + patchFiles + "; with Properties: " + commandLine);
                                    // One call applies every pending patch for this product, using
                                    // the semicolon list and the property string built above.
                                    res = (MSIERROR)MsiH.MsiApplyMultiplePatches(patchFiles, productCode, commandLine);

                                    if (res == MSIERROR.MSIERROR_SUCCESS)
                                        RaiseLogMessage(LogMessageSeverity.Information, "Patches have been successfully applied.");

                                    else if (res == MSIERROR.MSIERROR_PATCH_SUCCEDED_REBOOT_REQUIRED)
                                    {
                                        RaiseLogMessage(LogMessageSeverity.Information, "Patches have been successfully applied. " + res);
                                        // A reboot result does not hide an earlier failure in this
                                        // call. For example, a first product failing and a second
                                        // needing a reboot still gives InstallFailure.
                                        if (ret != InstallerError.InstallFailure) ret = InstallerError.SuccessRebootRequired;
                                    }
                                    else if (res == MSIERROR.MSIERROR_PATCH_SUCCEDED_REBOOT_INIATED)
                                    {
                                        RaiseLogMessage(LogMessageSeverity.Information, "Patches have been successfully applied. " + res);
                                        if (ret != InstallerError.InstallFailure) ret = InstallerError.SuccessRebootInitiated;
                                    }
                                    else
                                    {
                                        RaiseLogMessage(LogMessageSeverity.Error, "Applying patches failed with return code: " + res);
                                        // A failure overwrites any earlier reboot result and also
                                        // blocks the file deletion below for this product and
                                        // every later one in the call.
                                        ret = InstallerError.InstallFailure;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    RaiseLogMessage(LogMessageSeverity.Error, "Applying MSPs failed: " + ex.Message);
                                    ret = InstallerError.InstallFailure;
                                }
                                finally
                                {
                                    RaiseLogMessage("Setting logfile path to: null");
                                    // Logging is switched off in every case, so later installer
                                    // calls do not write into this product's log.
                                    res = MsiH.MsiEnableLog(INSTALLOGMODE.NONE, null, 0);
                                    RaiseLogMessage("Setting logfile returned: " + res);
                                }

                                // Because ret accumulates, a failure for an earlier product keeps
                                // the files of later, successful products as well.
                                if ((bDeleteAppliedFiles) && (ret != InstallerError.InstallFailure))
                                {
                                    foreach (string mspFile in patchesToApply)
                                    {
                                        try
                                        {
                                            RaiseLogMessage(LogMessageSeverity.Verbose, "Try to delete file: " + mspFile);
                                            File.Delete(mspFile);
                                            // Try to delete empty directories of cached packages.
                                            string outerDir = Path.GetDirectoryName(mspFile);
                                            // Only the immediate parent folder is removed, and
                                            // only once it has no files or subfolders left. Higher
                                            // cache folders stay.
                                            if ((Directory.GetFiles(outerDir).Length == 0) && (Directory.GetDirectories(outerDir).Length == 0))
                                            {
                                                RaiseLogMessage(LogMessageSeverity.Verbose, "Try to delete dir: " + outerDir);
                                                Directory.Delete(outerDir);
                                            }
                                        }
                                        catch (Exception delex)
                                        {
                                            // A file or folder that cannot be deleted is only a
                                            // warning and does not change the return value.
                                            RaiseLogMessage(LogMessageSeverity.Warning, "Exception while deleting file: " + mspFile + " : " + delex.Message);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                RaiseLogMessage(LogMessageSeverity.Warning, "No patches to apply!");
                            }
                        }
                        else
                            RaiseLogMessage(LogMessageSeverity.Information, "Product is not installed on this machine. Patch applying will be skipped for this product. " + iState);

                        RaiseLogMessage(LogMessageSeverity.Exit, "END ProductCode");
                    }
                    RaiseLogMessage(LogMessageSeverity.Exit, "END applying MSPs");
                }
                else
                {
                    RaiseLogMessage(LogMessageSeverity.Warning, "Nothing to apply - no MSP files found in the directory.");
                }
            }
            else
            {
                RaiseLogMessage(LogMessageSeverity.Warning, "Nothing to apply - Updates dir is empty or doesn't exist.");
            }

            RaiseLogMessage(LogMessageSeverity.Exit, "END Applying Updates. Return value: " + ret);
            RestoreContext();
            return ret;
        }

        #endregion // helper methods
    }
}
