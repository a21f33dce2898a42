/*
 * Runs as an install worker step that brings product, feature and hotfix registrations in line
 * with what the installation selected, then keeps one shared ARP uninstall entry per edition key
 * under the Windows Uninstall registry key. DoWorkInternal walks every product, removes or updates
 * its registration (repeating each call in 64-bit registry mode for 64-bit products), and collects
 * the distinct edition keys. UpdateLanlenorInstallation then handles each edition key: it picks a
 * main product and writes the entry plus icon and picture resources, or it deletes the entry and
 * its resource folder when no products remain under the edition. Several steps flip the shared
 * RegistryEx.Is64Mode flag and then set it back, so every registry read or write depends on the
 * mode in force at that moment. The public CopyAllFiles, DeleteAllFiles and TryToDeleteDirectory
 * manage an installed copy of the starter executables and their resource files.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Siemens.Automation.Setup.Core;
using Siemens.Automation.Setup.Core.Runtime.Worker;
using Siemens.Automation.Setup.Core.Tools;
using Siemens.Automation.Setup.Lanlenor.Engine.AddOn;
using Siemens.Automation.Setup.Lanlenor.Engine.Environ;
using Siemens.Automation.Setup.Lanlenor.Engine.Param;
using Siemens.Automation.Setup.Lanlenor.Engine.Prod;

namespace Siemens.Automation.Setup.Lanlenor.Engine.Exec.CustomWorker
{
    /// <summary>
    /// Worker whose start arguments are the three constructor values. The template passes them back
    /// to DoWorkInternal as an object array.
    /// </summary>
    public class ProductRegWorker : InstallWorkerTemplate
    {
        /// <summary>
        /// Product environment. Read through args in DoWorkInternal, and read directly in
        /// UpdateLanlenorInstallation and AddRegistryValuesAndCopyResources to enumerate products.
        /// </summary>
        private ProductEnvironment m_Environ;
        /// <summary>
        /// Phase marker compared with "Before" in DoWorkInternal; any other value, including null,
        /// triggers the full registration pass.
        /// </summary>
        private string m_Context;
        /// <summary>
        /// Runtime configuration that supplies the ini instance and the environment directories
        /// (ArpDir, ResourcesDir, ExecutableDir, BundleDir).
        /// </summary>
        private RuntimeConfig m_Config;

        /// <summary>
        /// Only stores the values. No registry or file work happens until the template runs
        /// DoWorkInternal.
        /// </summary>
        public ProductRegWorker(ProductEnvironment env, RuntimeConfig config, string context)
        {
            m_Config = config;
            m_Environ = env;
            m_Context = context;
        }

        /// <summary>
        /// The array order (environment, context, config) must match the indexes DoWorkInternal
        /// reads: args[0], args[1] and args[2].
        /// </summary>
        protected override object[] GetStartArguments()
        {

            return new object[] { m_Environ, m_Context, m_Config };
        }

        /// <summary>
        /// Returns 0 for the "Before" phase. Otherwise it returns the InstallerError from
        /// UpdateLanlenorInstallation cast to int. Logging context is set on entry and restored
        /// before returning.
        /// </summary>
        protected override object DoWorkInternal(object[] args)
        {
            SetContext("UpdateRegistration()");
            int res = 0;

            // The as casts yield null on a type mismatch. A null env would make the env.Products
            // loop below throw.
            ProductEnvironment env = args[0] as ProductEnvironment;
            RuntimeConfig config = args[2] as RuntimeConfig;
            string context = args[1] as string;
            // Collects each product's EditionKeyRegKey in upper case, so keys that differ only in
            // case are processed once by UpdateLanlenorInstallation.
            List<string> editionKeysToCheck = new List<string>();

            // The comparison ignores case, so "before" or "BEFORE" also skip all registry work.
            if (string.Compare(context, "Before", StringComparison.OrdinalIgnoreCase) == 0)
            {
                res = 0;
            }
            else
            {
                // Every product is visited in both modes, and its edition key is recorded at the
                // end of the loop body whatever branch ran.
                foreach (Product product in env.Products)
                {
                    // In ARP mode only removal is possible. The registration stays unless no
                    // feature of the product is still meant to be installed.
                    if (Installer.CommandLine.ARPMode)
                    {
                        bool removeARP = true;
                        // One installable feature is enough to keep the registration. The loop
                        // does not break early, so later features are still evaluated.
                        foreach (ProductFeature feature in product.Features)
                        {
                            if (ActionLogic.IntendsToBeInstalled(feature))
                                removeARP = false;
                        }
                        // A product with no features also leaves removeARP true and so loses its
                        // registration.
                        if (removeARP)
                        {
                            product.RemoveProductRegistration();
                            // For a 64-bit product, when the registry is not already in 64-bit
                            // mode, the same call is repeated with Is64Mode set to true and then
                            // reset to false. This pattern recurs below for each registration
                            // call.
                            if (product.Is64Bit && !RegistryEx.Is64Mode)
                            {
                                RegistryEx.Is64Mode = true;
                                product.RemoveProductRegistration();
                                RegistryEx.Is64Mode = false;
                            }
                        }
                    }
                    else
                    {
                        // Outside ARP mode the product's installed state picks the path: installed
                        // products update their product or feature registration, and others have
                        // their registration removed.
                        if (product.IsProductInstalled(false))
                        {
                            bool completeUpdate = false;
                            // A detected interrupted installation forces the complete product
                            // registration update and skips the per-feature analysis.
                            if (Installer.InterruptedInstallation.InterruptedInstallationDetected)
                                completeUpdate = true;
                            else
                            {
                                // A feature counts when it contains edition parts and has a
                                // non-Null selection action. Every feature's verdict is logged,
                                // and one YES is enough for a complete update.
                                foreach (ProductFeature feature in product.Features)
                                {
                                    if (feature.ContainsEditionParts() && feature.Action != SelectionAction.Null)
                                    {
                                        RaiseLogMessage("Analysis for complete update YES: " + feature.ToString());
                                        completeUpdate = true;
                                    }
                                    else
                                    {
                                        RaiseLogMessage("Analysis for complete update NO: " + feature.ToString());
                                    }
                                }
                            }
                            // A complete update calls UpdateProductRegistration; otherwise only
                            // UpdateFeaturesRegistration runs. The second call in each 64-bit
                            // block passes true instead of false.
                            if (completeUpdate)
                            {
                                product.UpdateProductRegistration(false);
                                if (product.Is64Bit && !RegistryEx.Is64Mode)
                                {
                                    RegistryEx.Is64Mode = true;
                                    product.UpdateProductRegistration(true);
                                    RegistryEx.Is64Mode = false;
                                }
                            }
                            else
                            {
                                // Feature-level update used when no edition-part feature changed
                                // and no interrupted installation was found.
                                product.UpdateFeaturesRegistration(false);
                                if (product.Is64Bit && !RegistryEx.Is64Mode)
                                {
                                    RegistryEx.Is64Mode = true;
                                    product.UpdateFeaturesRegistration(true);
                                    RegistryEx.Is64Mode = false;
                                }
                            }
                        }
                        else
                        {
                            // Not installed according to IsProductInstalled(false), so any
                            // existing registration is removed, in both registry views for 64-bit
                            // products.
                            product.RemoveProductRegistration();
                            if (product.Is64Bit && !RegistryEx.Is64Mode)
                            {
                                RegistryEx.Is64Mode = true;
                                product.RemoveProductRegistration();
                                RegistryEx.Is64Mode = false;
                            }
                        }
                        // Hotfix registration is refreshed for every product outside ARP mode,
                        // whether it was updated or removed above.
                        product.UpdateHotfixRegistration();
                        if (product.Is64Bit && !RegistryEx.Is64Mode)
                        {
                            RegistryEx.Is64Mode = true;
                            product.UpdateHotfixRegistration();
                            RegistryEx.Is64Mode = false;
                        }
                    }
                    // ToUpperInvariant is applied before the Contains check, so "Key\A" and
                    // "KEY\a" collapse to one entry.
                    if (!editionKeysToCheck.Contains(product.EditionKeyRegKey.ToUpperInvariant()))
                        editionKeysToCheck.Add(product.EditionKeyRegKey.ToUpperInvariant());
                }
                // Runs once after all products are processed, with the de-duplicated edition keys.
                res = (int)UpdateLanlenorInstallation(editionKeysToCheck, config);
            }
            RestoreContext();
            return res;
        }

        /// <summary>
        /// For each edition key, checks whether any product codes remain under its Products subkey.
        /// If none remain, it removes the ARP entry and resources; if some remain, it refreshes the
        /// entry (outside ARP mode) and the EstimatedSize value. The result is the last value
        /// returned by Add, which always returns Success.
        /// </summary>
        private InstallerError UpdateLanlenorInstallation(List<string> editionKeysToCheck, RuntimeConfig config)
        {
            InstallerError res = InstallerError.Success;
            SetContext("UpdateLanlenorInstallation()");
            foreach (string editionRegKey in editionKeysToCheck)
            {
                //We need to update the LANLENOR data disk folder too!
                string productRegKey = General.CombinePath(editionRegKey, "Products");
                // The subkey names under the edition's Products key are the product codes still
                // registered for this edition. A null or empty list leads to the uninstall branch.
                List<string> products = RegistryEx.GetSubKeyNames(productRegKey);
                // ArpDir is used as the directory holding the per-edition resource folders and the
                // starter executable referenced by UninstallString.
                string lanlenorInstallDir = config.LanlenorEnvironment.ArpDir; //We do not know the installation dir of the edition, assuming it is the same as LANLENOR installation dir.
                string editionMainName = Path.GetFileName(editionRegKey);
                // Install directory of the edition main part. It can be null when the value is
                // missing, which later makes AddARPSizeRegistryValue throw and log inside its
                // catch.
                string editionMainInstallDirectory = RegistryEx.GetValue(General.CombinePath(editionRegKey, "EditionMain\\Path"), (string)null);
                // A missing Release value defaults to "0", so the release comparison below matches
                // only a package whose release parses the same way.
                string bundleRelStr = RegistryEx.GetValue(General.CombinePath(editionRegKey, "EditionMain\\Release"), "0");

                CVersion bundleRelease = new CVersion(bundleRelStr);
                // If this edition has no registered products left, control goes to the else
                // branch, which deletes the entry.
                if (products != null && products.Count > 0)
                {
                    // In ARP mode the entry is not rewritten, and only its size value is
                    // refreshed.
                    if (Installer.CommandLine.ARPMode == false)
                    {
                        RaiseLogMessage(LogMessageSeverity.Debug, "Update LANLENOR temporary folder and ARP for: " + editionMainName);
                        Product mainProduct = null;
                        RaiseLogMessage("Looking for the product, which can define the ARP entry for the Edition: " + editionMainName);
                        // Picks the first product that belongs to the edition and has an
                        // EditionMainPackage that is not only in the MSI cache and whose release
                        // matches. Failing that, the patch test below runs for the current product
                        // before the loop moves to the next one.
                        foreach (Product product in m_Environ.Products)
                        {
                            // Membership is a case-insensitive match of the product code against
                            // the registered subkey names.
                            if (products.Exists(p => string.Equals(p, product.ProductCode, StringComparison.OrdinalIgnoreCase))) // Mono keeps registry key names in lower case
                            {
                                //Looking for installed version, because the bundle contains the new version
                                if (product.EditionMainPackage != null && !product.EditionMainPackage.IsFromMsiCache)
                                {
                                    // An exact release match selects the product. Otherwise
                                    // VerifyConditionforARPRegistryEntry decides, and it is passed
                                    // the package release first and the registry release second.
                                    if (product.EditionMainPackage.Release == bundleRelease || VerifyConditionforARPRegistryEntry(product.EditionMainPackage.Release, bundleRelease, editionRegKey) == true)
                                    {
                                        RaiseLogMessage(product.Name + " - selecting this product as main product for the Edition: " + editionMainName + " " + bundleRelease.ToString());

                                        mainProduct = product;
                                        break;
                                    }
                                    else
                                        RaiseLogMessage(product.Name + " EditionMain package ignored due wrong installed state. Local: " + bundleRelease + " Bundle: " + product.EditionMainPackage.Release);
                                }
                                else
                                    RaiseLogMessage(product.Name + " does not contain EditionMain package. Seem to be an OPTIONAL product OR location is only in msi cache");
                            }
                            else
                                RaiseLogMessage(product.Name + " does not belong to the Edition " + editionMainName);
                            // The patch fallback runs for every product visited while no main
                            // product has been found, including products whose code was not in the
                            // registered list.
                            if (mainProduct == null)
                            {
                                foreach (SetupUnit unit in product.SetupUnits)
                                {
                                    if (unit.MsiSetup != null)
                                    {
                                        MsiSetupPlus localMSI = unit.MsiSetup as MsiSetupPlus;
                                        // A product qualifies through a patch unit that is meant
                                        // to be installed, whose MsiSetupPlus has the same edition
                                        // key as the product's EditionMain and a Main setup type,
                                        // and whose product belongs to the edition key being
                                        // processed.
                                        if (unit.SetupClass == UnitType.Patch && ActionLogic.IntendsToBeInstalled(unit) && localMSI != null &&
                                            String.Compare(product.EditionMain, localMSI.EditionKey, StringComparison.OrdinalIgnoreCase) == 0 &&
                                            String.Compare(product.EditionKeyRegKey, editionRegKey, StringComparison.OrdinalIgnoreCase) == 0 &&
                                            localMSI.SetupType == UnitType.Main)
                                        {
                                            RaiseLogMessage(product.Name + " - selecting this product as main product for the Edition (based on Patch) " + editionMainName);

                                            mainProduct = product;
                                            break;
                                        }
                                    }
                                }
                                if (mainProduct != null)
                                    break;
                            }
                        }
                        // Without a main product the entry is not rewritten, but the size value
                        // below is still updated.
                        if (mainProduct != null)
                        {
                            RaiseLogMessage(LogMessageSeverity.Debug, "It is a MainEdition installtion, override ARP entries for  " + editionMainName);
                            res = Add(config, editionRegKey, lanlenorInstallDir, mainProduct);
                        }
                        // Reached whether or not Add ran, so an existing entry's EstimatedSize is
                        // refreshed from the current size of the edition directory.
                        AddARPSizeRegistryValue(editionMainName, editionMainInstallDirectory);
                    }
                    else
                        AddARPSizeRegistryValue(editionMainName, editionMainInstallDirectory);
                }
                else
                {
                    // No products remain registered under this edition key, so the entry and its
                    // resource folder are removed.
                    RaiseLogMessage(LogMessageSeverity.Debug, "LANLENOR UNINSTALL: LANLENOR removes resources and ARP entries for " + editionMainName);
                    Remove(editionRegKey, lanlenorInstallDir);
                }
            }
            RestoreContext();
            return res;
        }

        /// <summary>
        /// Reads DisplayName and DisplayVersion of the edition's existing ARP entry in the 32-bit
        /// registry view. If both are non-empty it returns false at once. Otherwise it returns true
        /// only when the two releases compare unequal and CVersion.CompareTechnVersion accepts the
        /// parts before the first underscore of each release string.
        /// </summary>
        private Boolean VerifyConditionforARPRegistryEntry(CVersion bundleRelease, CVersion installedRelease, string editionKey)
        {
            Boolean status = false;
            RaiseLogMessage("Executing VerifyConditionforARPRegistryEntry()");
            // Saves the caller's registry mode so it can be restored right after the two reads.
            Boolean Is64Mode = RegistryEx.Is64Mode;

            string editionMainName = Path.GetFileName(editionKey);
            string sDisplayName = String.Empty;
            string sDisplayVersion = String.Empty;
            // The entry is read with Is64Mode false, the same view that
            // AddRegistryValuesAndCopyResources writes to.
            RegistryEx.Is64Mode = false;
            sDisplayName = RegistryEx.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\Siemens Installer Assistant - " + editionMainName + "\\" + "DisplayName", string.Empty);
            sDisplayVersion = RegistryEx.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\Siemens Installer Assistant - " + editionMainName + "\\" + "DisplayVersion", string.Empty);

            // Restores the caller's mode before any return, including the early return false
            // below.
            if (Is64Mode != RegistryEx.Is64Mode)
                RegistryEx.Is64Mode = Is64Mode;

            // An existing entry with both a name and a version ends the check with false. A
            // missing name or version falls through to the version comparison.
            if (!String.IsNullOrEmpty(sDisplayName))
            {
                RaiseLogMessage(LogMessageSeverity.Debug, @"ARP registry value HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\Siemens Installer Assistant - " + editionMainName + "\\DisplayName : " + sDisplayName);
                if (!String.IsNullOrEmpty(sDisplayVersion))
                {
                    RaiseLogMessage(LogMessageSeverity.Debug, @"ARP registry value HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\Siemens Installer Assistant - " + editionMainName + "\\DisplayVersion : " + sDisplayVersion);
                    return false;
                }
                else RaiseLogMessage(LogMessageSeverity.Debug, @"ARP registry value HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\Siemens Installer Assistant - " + editionMainName + "\\DisplayVersion is empty\null");


            }
            else
                RaiseLogMessage(LogMessageSeverity.Debug, @"ARP registry value HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\Siemens Installer Assistant - " + editionMainName + "\\DisplayName is empty\null");

            // Only a non-zero comparison result leads to the base-version check. Equal releases
            // leave status false.
            int compResult = CVersion.Compare(bundleRelease, installedRelease, true);
            //vs1 comparison not showing correct results, so added code to compare base 12.01 version of running product & base 12.01 version of bundle
            if (compResult != 0)
            {
                // Split('_') keeps the part before the first underscore, for example "12.01_03"
                // yields "12.01", and only element [0] of each array is compared.
                string[] strTechInstalled = bundleRelease.ToString().Split('_');
                string[] strTechBundle = installedRelease.ToString().Split('_');
                // status becomes true only when CompareTechnVersion returns true for the two base
                // parts.
                if (CVersion.CompareTechnVersion(strTechInstalled[0], strTechBundle[0]))
                {
                    status = true;
                }
            }
            RaiseLogMessage("VerifyConditionforARPRegistryEntry() returns: " + status.ToString());

            return status;
        }

        /// <summary>
        /// Wraps AddRegistryValuesAndCopyResources in its own logging context. That method catches
        /// its own exceptions, so the result here stays Success.
        /// </summary>
        private InstallerError Add(RuntimeConfig config, string editionRegKey, string lanlenorInstallDir, Product mainProduct)
        {
            InstallerError res = InstallerError.Success;
            SetContext("Add()");
            AddRegistryValuesAndCopyResources(config, editionRegKey, lanlenorInstallDir, mainProduct);
            RestoreContext();
            return res;
        }


        /// <summary>
        /// The install directory argument is not used. Removal works only from the edition key
        /// through the registry entry's LANLENORResources value.
        /// </summary>
        private void Remove(string editionRegKey, string lanlenorInstallDir)
        {
            SetContext("Remove()");
            RemoveRegistryValuesAndDeleteResources(editionRegKey);
            RestoreContext();
        }

        /// <summary>
        /// Deletes the top-level files of dirPath and then the directory itself, which is not
        /// deleted recursively. Files or a directory that cannot be removed are either queued with
        /// LanlenorCleanup or only logged, depending on useCleanupManagerToo. A missing directory
        /// is a no-op apart from the context switch.
        /// </summary>
        public void TryToDeleteDirectory(string dirPath, bool useCleanupManagerToo)
        {
            SetContext("TryToDeleteDirectory()");
            if (Directory.Exists(dirPath))
            {
                // GetFiles returns full paths and does not include subdirectories. Any
                // subdirectory left in place makes the non-recursive Directory.Delete below fail.
                string[] files = Directory.GetFiles(dirPath);
                foreach (string file in files)
                {
                    try
                    {
                        FileInfo fileInfo = new FileInfo(file);
                        // The read-only flag is cleared first, because File.Delete fails on
                        // read-only files.
                        if (fileInfo.IsReadOnly)
                        {
                            RaiseLogMessage(LogMessageSeverity.Debug, "File is ReadOnly. Trying to unset flag: " + file);
                            fileInfo.IsReadOnly = false;
                        }
                        // file is already a full path, so Path.Combine returns it unchanged.
                        File.Delete(Path.Combine(dirPath, file));
                        RaiseLogMessage(LogMessageSeverity.Debug, "File deleted: " + file);
                    }
                    catch (Exception ex)
                    {
                        // With the cleanup manager enabled, a locked file is queued as a File
                        // entry. Otherwise the failure is only logged and the loop continues with
                        // the next file.
                        if (useCleanupManagerToo)
                        {
                            RaiseLogMessage(LogMessageSeverity.Debug, "File cannot be deleted at the moment. Add to the Cleanup Manager: " + file + ". Details: " + ex.Message);
                            LanlenorCleanup.GetInstance().Entries.Add(new CleanupEntry(CleanupEntry.EntryArt.File, file));
                        }
                        else
                            RaiseLogMessage(LogMessageSeverity.Debug, "Error while file deleting: " + file + ". Details: " + ex.Message);
                    }
                }
                // The directory's read-only attribute is cleared for the same reason before the
                // delete attempts.
                DirectoryInfo dirInfo = new DirectoryInfo(dirPath);
                if ((dirInfo.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                {
                    RaiseLogMessage(LogMessageSeverity.Debug, "Directory is ReadOnly. Trying to unset flag: " + dirPath);
                    dirInfo.Attributes &= ~FileAttributes.ReadOnly;
                }

                // Allows up to 10 delete attempts. The loop also ends as soon as the directory no
                // longer exists.
                int maxTryNumber = 10;
                while (Directory.Exists(dirPath) && maxTryNumber > 0)
                {
                    try
                    {
                        RaiseLogMessage(LogMessageSeverity.Debug, "Try to delete Directory. Timer: " + maxTryNumber);
                        // Directory.Delete without the recursive flag succeeds only when the
                        // directory is empty.
                        Directory.Delete(dirPath);
                        // Sleep(0) only yields the remaining time slice between attempts. It adds
                        // no fixed delay.
                        Thread.Sleep(0);
                    }
                    catch (Exception ex)
                    {
                        // With the cleanup manager enabled, the first failure queues a
                        // DirectoryIfEmpty entry and stops retrying. Without it, each failure is
                        // logged and the attempt counter drops.
                        if (useCleanupManagerToo)
                        {
                            RaiseLogMessage(LogMessageSeverity.Debug, "Directory cannot be deleted at the moment. Add to the Cleanup Manager: " + dirPath + ". Details: " + ex.Message);
                            LanlenorCleanup.GetInstance().Entries.Add(new CleanupEntry(CleanupEntry.EntryArt.DirectoryIfEmpty, dirPath));
                            break;
                        }
                        else
                            RaiseLogMessage(LogMessageSeverity.Debug, "Error while directory deleting: " + dirPath + ". Details: " + ex.Message);
                    }
                    maxTryNumber--;
                }
                // The final check only logs the outcome. The caller gets no result value.
                if (Directory.Exists(dirPath))
                {
                    RaiseLogMessage(LogMessageSeverity.Debug, "Directory NOT REALLY deleted! " + dirPath);
                }
                else
                {
                    RaiseLogMessage(LogMessageSeverity.Debug, "Directory really deleted! " + dirPath);
                }
            }
            RestoreContext();
        }

        /// <summary>
        /// Removes the Resources subfolder and then the install directory. It then walks up to
        /// three parent folders and deletes each one whose name ends with the expected segment if
        /// it is empty, stopping at the first one that still holds content.
        /// </summary>
        public void DeleteAllFiles(string lanlenorInstallDir, bool useCleanupManagerToo)
        {
            if (Directory.Exists(lanlenorInstallDir))
            {
                // Resources goes first because TryToDeleteDirectory does not recurse, and the
                // install directory can only be deleted once it has no subfolders.
                TryToDeleteDirectory(Path.Combine(lanlenorInstallDir, "Resources"), useCleanupManagerToo);
                TryToDeleteDirectory(lanlenorInstallDir, useCleanupManagerToo);

                // Expected parent folder names from the outermost to the innermost. They are
                // matched in reverse while climbing upward.
                string[] requiredFolderNames = new string[] { "Siemens", "Automation", "Siemens Installer Assistant" };
                // For i = 2, 1, 0 the path moves one level up each time, so the parent is compared
                // with the last name, the grandparent with the middle name and the
                // great-grandparent with the first name. A parent that does not match is skipped
                // without stopping the climb.
                for (int i = requiredFolderNames.Length - 1; i >= 0; i--)
                {
                    // Trimming backslashes first makes GetDirectoryName return the real parent
                    // even when the path ends with a separator.
                    lanlenorInstallDir = Path.GetDirectoryName(lanlenorInstallDir.Trim('\\'));
                    if (lanlenorInstallDir.EndsWith(requiredFolderNames[i], StringComparison.OrdinalIgnoreCase))
                    {
                        RaiseLogMessage(LogMessageSeverity.Debug, "Trying to clean up " + lanlenorInstallDir);
                        if (Directory.Exists(lanlenorInstallDir))
                        {
                            // Only an empty folder is deleted, so folders still shared with other
                            // content are kept.
                            if (Directory.GetFiles(lanlenorInstallDir).Length == 0 && Directory.GetDirectories(lanlenorInstallDir).Length == 0)
                            {
                                RaiseLogMessage(LogMessageSeverity.Debug, "Directory is empty. Deleting... ");
                                TryToDeleteDirectory(lanlenorInstallDir, useCleanupManagerToo);
                            }
                            else
                            {
                                RaiseLogMessage(LogMessageSeverity.Debug, "Directory is NOT empty and won't be deleted:");
                                RaiseLogMessage(LogMessageSeverity.Debug, " Directory has subdirectories:" + Directory.GetDirectories(lanlenorInstallDir).Length);
                                foreach (string dir in Directory.GetDirectories(lanlenorInstallDir))
                                {
                                    RaiseLogMessage(LogMessageSeverity.Debug, " Subdirectory present:" + dir);
                                }
                                RaiseLogMessage(LogMessageSeverity.Debug, " Directory has files: " + Directory.GetFiles(lanlenorInstallDir).Length);
                                foreach (string file in Directory.GetFiles(lanlenorInstallDir))
                                {
                                    RaiseLogMessage(LogMessageSeverity.Debug, " file present:" + file);
                                }

                                // A non-empty ancestor stops the climb, since every folder above
                                // it contains it and so cannot be empty.
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes the edition's ARP uninstall entry in the 32-bit registry view and copies the
        /// icon, picture and add-on data into a per-edition folder under lanlenorInstallDir. File
        /// copy errors are logged as warnings and do not stop the registry writes. Other exceptions
        /// are logged as errors by the outer catch.
        /// </summary>
        private void AddRegistryValuesAndCopyResources(RuntimeConfig config, string editionRegKey, string lanlenorInstallDir, Product mainProduct)
        {
            SetContext("AddRegistryValues()");
            try
            {
                string registryRootLanlenorArp = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";

                #region LANLENOR ARP REGISTRATION

                // Set 64-bit mode if needed.
                Boolean Is64Mode = RegistryEx.Is64Mode;
                // The edition's Global\Path value is read in the view matching the product's
                // bitness, and the previous mode is restored right after the read.
                if (mainProduct.Is64Bit && !RegistryEx.Is64Mode)
                {
                    RegistryEx.Is64Mode = true;
                }

                // The install location shown in the entry. An empty or missing value falls back to
                // Installer.InstallDir.
                string location = RegistryEx.GetValue<string>(General.CombinePath(editionRegKey, "Global\\Path"), string.Empty);
                // Reset state to what they were prior to calling this function. 
                if (Is64Mode != RegistryEx.Is64Mode)
                    RegistryEx.Is64Mode = Is64Mode;
                // Covers both a missing value and the empty default passed to GetValue.
                if (string.IsNullOrEmpty(location))
                    location = Installer.InstallDir;

                // Stays null unless the patch fallback below finds the edition main MSI.
                // ReadStringFromProductXmlOrLanlenorIni then looks it up itself when needed.
                MsiSetupPlus editionMain = null;
                // The main package is registered with the MSI environment so its properties can
                // later be retrieved by path.
                if (mainProduct.EditionMainPackage != null)
                {
                    Installer.MsiEnvironment.AddProduct(mainProduct.EditionMainPackage.LocalPackage, true);
                }
                else
                {
                    // Same patch criteria as the selection in UpdateLanlenorInstallation, minus
                    // the edition-key check. The first match is registered and kept as
                    // editionMain.
                    foreach (SetupUnit unit in mainProduct.SetupUnits)
                    {
                        if (unit.MsiSetup != null)
                        {
                            MsiSetupPlus localMSI = unit.MsiSetup as MsiSetupPlus;
                            if (unit.SetupClass == UnitType.Patch && ActionLogic.IntendsToBeInstalled(unit) && localMSI != null &&
                                String.Compare(mainProduct.EditionMain, localMSI.EditionKey, StringComparison.OrdinalIgnoreCase) == 0 &&
                                localMSI.SetupType == UnitType.Main)
                            {
                                Installer.MsiEnvironment.AddProduct(localMSI.LocalPackage, true);
                                editionMain = Installer.MsiEnvironment.GetByPath(localMSI.LocalPackage) as MsiSetupPlus;
                                break;
                            }
                        }
                    }
                }
                // Each displayed value is read in priority order: an MSI property, then a product
                // property, then the ini file.
                string displayName = ReadStringFromProductXmlOrLanlenorIni(LanlenorIni.Definition.Uninstall.DisplayName, mainProduct, editionMain, config);
                // Name of the starter executable, which defaults to "Start.exe". It becomes the
                // command of UninstallString.
                string uninstallLocation = config.LanlenorIniInstance.ReadSectionValue<string>(LanlenorIni.Definition.Starter.LANLENORStarter, "Start.exe");
                // Key name is the fixed prefix followed by the last segment of the edition key
                // path, the same name that RemoveRegistryValuesAndDeleteResources and
                // AddARPSizeRegistryValue build.
                registryRootLanlenorArp = General.CombinePath(registryRootLanlenorArp, "Siemens Installer Assistant - " + Path.GetFileName(editionRegKey));
                string uninstallPath = Path.Combine(lanlenorInstallDir, uninstallLocation);

                // The folder and icon names use the sanitized EditionMain name, for example
                // "Edition A" becomes "Edition_A".
                string editionMainName = GetEditionName(mainProduct);

                // Per-edition resource folder. Its path is stored as LANLENORResources so removal
                // can find and delete it.
                string cacheFolder = Path.Combine(lanlenorInstallDir, editionMainName);
                string iconDetination = Path.Combine(Path.Combine(lanlenorInstallDir, editionMainName), String.Format("{0}.ico", editionMainName));
                string iconSource = Path.Combine(config.LanlenorEnvironment.ResourcesDir, String.Format("{0}.ico", editionMainName));

                // Falls back to the generic ARP.ico when no edition-specific icon exists in the
                // resources directory.
                if (!File.Exists(iconSource))
                {
                    RaiseLogMessage("Edition-specific ICO file not found: " + iconSource);
                    iconSource = Path.Combine(config.LanlenorEnvironment.ResourcesDir, "ARP.ico");
                }
                try
                {
                    //ARP icon should not depend on .ini file!
                    if (!Directory.Exists(cacheFolder))
                        Directory.CreateDirectory(cacheFolder);
                    // Overwrites any previous copy. An exception here or in a later copy skips the
                    // remaining copies and the add-on save, but the registry writes still follow.
                    File.Copy(iconSource, iconDetination, true);

                    RaiseLogMessage(LogMessageSeverity.Debug, string.Format(" ARP resource file copied to the LANLENOR's installation directory: {0} -> {1}", iconSource, iconDetination));

                    // Fixed set of picture files copied into the cache folder. A missing source
                    // throws and ends this copy block.
                    string[] resFiles = new string[] { "PictureTop.png", "PictureBottom.png", "PictureLeft.png", "PictureBackground.png", "PictureSplash.png" };
                    foreach (string resFile in resFiles)
                    {
                        string resSource = Path.Combine(config.LanlenorEnvironment.ResourcesDir, resFile);
                        string resDest = Path.Combine(cacheFolder, resFile);
                        File.Copy(resSource, resDest, true);
                        RaiseLogMessage(LogMessageSeverity.Debug, string.Format(" ARP resource file copied to the LANLENOR's installation directory: {0} -> {1}", resSource, resDest));
                    }
                    // Collects the product codes of every product whose edition key matches,
                    // case-insensitively, and stores the add-on data for those products in the
                    // cache folder.
                    List<string> productsOfAEdition = new List<string>();
                    foreach (Product prod in m_Environ.Products)
                    {
                        if (String.Compare(prod.EditionKeyRegKey, editionRegKey, StringComparison.OrdinalIgnoreCase) == 0)
                            productsOfAEdition.Add(prod.ProductCode);
                    }
                    AddOnCollector.SaveAddOnsInLocalCache(cacheFolder, productsOfAEdition);
                }
                catch (Exception ex)
                {
                    RaiseLogMessage(LogMessageSeverity.Warning, string.Format("Error copying one of ARP resource files in the LANLENOR's installation directory: {0} Exception: {1}", cacheFolder, ex.Message));
                }

                // Sanity check. If visual representation of uninstall action is not present
                // (bot he generic one and localized to the caller process) do not inject link to it 
                // in the ARP entry. Instand inject link to LANLENOR.exe.
                if (!File.Exists(iconDetination))
                {
                    // If the icon copy failed, DisplayIcon points to the main executable named in
                    // the ini (default "LANLENOR2.exe") instead.
                    string lanlenorExeLocation = config.LanlenorIniInstance.ReadSectionValue<string>(LanlenorIni.Definition.Starter.Lanlenor, "LANLENOR2.exe");
                    iconDetination = Path.Combine(lanlenorInstallDir, lanlenorExeLocation);
                    RaiseLogMessage("ARP.ico file is not found in the ARP directory. Set DisplayIcon registry value to LANLENOR.exe path: " + iconDetination);
                }

                // We need to access ARP without virtualization. 
                Is64Mode = RegistryEx.Is64Mode;
                // The entry is always written with Is64Mode false, whatever the product's bitness,
                // and the previous mode is restored after the writes.
                if (RegistryEx.Is64Mode)
                    RegistryEx.Is64Mode = false;
                // The uninstall string built below runs the starter with /arpmode and /afterreboot
                // and passes the edition key in quotes.
                RegistryEx.WriteValue(registryRootLanlenorArp, "DisplayName", displayName);
                RegistryEx.WriteValue(registryRootLanlenorArp, "DisplayVersion", ReadStringFromProductXmlOrLanlenorIni(LanlenorIni.Definition.Uninstall.DisplayVersion, mainProduct, editionMain, config));
                RegistryEx.WriteValue(registryRootLanlenorArp, "Publisher", ReadStringFromProductXmlOrLanlenorIni(LanlenorIni.Definition.Uninstall.Publisher, mainProduct, editionMain, config));
                RegistryEx.WriteValue(registryRootLanlenorArp, "Readme", ReadStringFromProductXmlOrLanlenorIni(LanlenorIni.Definition.Uninstall.Readme, mainProduct, editionMain, config));
                RegistryEx.WriteValue(registryRootLanlenorArp, "URLInfoAbout", ReadStringFromProductXmlOrLanlenorIni(LanlenorIni.Definition.Uninstall.URLInfoAbout, mainProduct, editionMain, config));
                RegistryEx.WriteValue(registryRootLanlenorArp, "URLUpdateInfo", ReadStringFromProductXmlOrLanlenorIni(LanlenorIni.Definition.Uninstall.URLUpdateInfo, mainProduct, editionMain, config));
                // No blacket required for command line
                RegistryEx.WriteValue(registryRootLanlenorArp, "UninstallString", uninstallPath + " /arpmode /afterreboot EditionKey=\"" + editionRegKey + "\"");
                RegistryEx.WriteValue(registryRootLanlenorArp, "InstallLocation", location);
                RegistryEx.WriteValue(registryRootLanlenorArp, "DisplayIcon", iconDetination);
                RegistryEx.WriteValue(registryRootLanlenorArp, "LANLENORResources", cacheFolder);
                // NoModify and NoRepair are DWORD 1 values that leave only the uninstall action
                // available for the entry.
                RegistryEx.WriteValue(registryRootLanlenorArp, "NoModify", 1);
                RegistryEx.WriteValue(registryRootLanlenorArp, "NoRepair", 1);
                RegistryEx.WriteValue(registryRootLanlenorArp, "HelpLink", ReadStringFromProductXmlOrLanlenorIni(LanlenorIni.Definition.Uninstall.HelpLink, mainProduct, editionMain, config));
                RegistryEx.WriteValue(registryRootLanlenorArp, "HelpTelephone", ReadStringFromProductXmlOrLanlenorIni(LanlenorIni.Definition.Uninstall.HelpTelephone, mainProduct, editionMain, config));
                // InstallDate is written only in Install mode, using the yyyyMMdd format, so other
                // modes keep the earlier value.
                if (Installer.ProductEnvironment.InstallationMode == ProductEnvironment.InstallMode.Install)
                {
                    RegistryEx.WriteValue(registryRootLanlenorArp, "InstallDate", DateTime.Now.ToString("yyyyMMdd"));
                }
                if (Is64Mode != RegistryEx.Is64Mode)
                    RegistryEx.Is64Mode = Is64Mode;
                #endregion
            }
            catch (Exception ex)
            {
                RaiseLogMessage(LogMessageSeverity.Error, "Exception while writing ARP uninstall registry keys occured: " + ex.Message);
            }
            RestoreContext();
        }


        /// <summary>
        /// Logs any existing EstimatedSize and sEstimatedSize2 values. It then writes EstimatedSize
        /// in KiB from the current size of the edition install directory, but only when that size
        /// is positive. All exceptions are caught and logged.
        /// </summary>
        private void AddARPSizeRegistryValue(string editionMainName, string editionMainInstallDirectory)
        {
            SetContext("AddARPSizeRegistryValue()");
            try
            {
                string registryRootLanlenorArp = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";

                #region LANLENOR ARP REGISTRATION

                // editionMainName is already a last path segment, so GetFileName leaves it as it
                // is and the key matches the one written by AddRegistryValuesAndCopyResources.
                registryRootLanlenorArp = General.CombinePath(registryRootLanlenorArp, "Siemens Installer Assistant - " + Path.GetFileName(editionMainName));

                // We need to access ARP without virtualization. 
                Boolean Is64Mode = RegistryEx.Is64Mode;
                if (RegistryEx.Is64Mode)
                    RegistryEx.Is64Mode = false;

                // The old values are read only for the log and do not affect the new value.
                if (RegistryEx.ValueExists((Path.Combine(registryRootLanlenorArp, "EstimatedSize"))))
                {

                    Int64 oldARPSize = RegistryEx.GetValue<Int32>((Path.Combine(registryRootLanlenorArp, "EstimatedSize")), 0);
                    RaiseLogMessage(LogMessageSeverity.Debug, "Old ARP estimated size (KiB): " + oldARPSize);
                }

                // sEstimatedSize2 is only logged and is never written here.
                if (RegistryEx.ValueExists((Path.Combine(registryRootLanlenorArp, "sEstimatedSize2"))))
                {
                    Int64 oldARPSize = RegistryEx.GetValue<Int32>((Path.Combine(registryRootLanlenorArp, "sEstimatedSize2")), 0);
                    RaiseLogMessage(LogMessageSeverity.Debug, "Old sEstimatedSize2 detected...changed by windows10 storage server? (KiB): " + oldARPSize);
                }
                // A null path makes the DirectoryInfo constructor throw, and the catch logs it.
                DirectoryInfo editionDir = new DirectoryInfo(editionMainInstallDirectory);
                Int64 directorySize = HelperFunctions.DirectorySize(editionDir);
                RaiseLogMessage(LogMessageSeverity.Debug, "Calculated new ARP estimated size (bytes): " + directorySize);
                // A size of zero, or a directory helper returning a non-positive value, leaves any
                // existing EstimatedSize untouched.
                if (directorySize > 0)
                {
                    // Integer division by 1024 converts bytes to KiB, for example 5,242,880 bytes
                    // become 5120. Remainders below 1024 bytes are dropped.
                    Int64 ARPSize = directorySize / 1024;
                    RaiseLogMessage(LogMessageSeverity.Debug, "Write ARP estimated size (KiB): " + ARPSize);
                    RegistryEx.WriteValue(registryRootLanlenorArp, "EstimatedSize", (int)ARPSize);
                }

                // Reset state to what they were prior to calling this function. 
                if (Is64Mode != RegistryEx.Is64Mode)
                    RegistryEx.Is64Mode = Is64Mode;
                #endregion
            }
            catch (Exception ex)
            {
                RaiseLogMessage(LogMessageSeverity.Error, "Exception while updating ARP uninstall registry keys occured: " + ex.Message);
            }
            RestoreContext();
        }

        /// <summary>
        /// Replaces spaces and every character that Path.GetInvalidFileNameChars reports with
        /// underscores, so the result can serve as a folder and file name. For example "Edition
        /// A/B" becomes "Edition_A_B".
        /// </summary>
        private static string GetEditionName(Product mainProduct)
        {
            string editionMainName = null;
            List<char> invalidChars = new List<char>();
            invalidChars.Add(' ');
            // The invalid-character set comes from the runtime and can differ between platforms.
            invalidChars.AddRange(Path.GetInvalidFileNameChars());
            editionMainName = mainProduct.EditionMain;
            // Each character is replaced in turn, so several invalid characters each become their
            // own underscore.
            foreach (char invCh in invalidChars)
                editionMainName = editionMainName.Replace(invCh, '_');
            return editionMainName;
        }

        /// <summary>
        /// Returns the ARP value for key. An MSI property "LANLENOR_ARP_" + FriendlyName on
        /// editionMain comes first, then the product property "Arp" + FriendlyName, then the ini
        /// value, with an empty string as the default.
        /// </summary>
        private string ReadStringFromProductXmlOrLanlenorIni(LanlenorIni.Definition.Uninstall key, Product product, MsiSetupPlus editionMain, RuntimeConfig config)
        {
            string ret = String.Empty;

            // When no editionMain is given, the main package is looked up by its local path only
            // if it defines LANLENOR_ARP_ENABLED. Otherwise the MSI level is skipped.
            if (editionMain == null && product.EditionMainPackage != null && product.EditionMainPackage.Properties.Contains("LANLENOR_ARP_ENABLED"))
                editionMain = Installer.MsiEnvironment.GetByPath(product.EditionMainPackage.LocalPackage) as MsiSetupPlus;

            // An empty MSI property value is treated as absent, and the next sources are tried.
            if (editionMain != null && editionMain.Properties.Contains("LANLENOR_ARP_" + key.FriendlyName))
                ret = editionMain.Properties["LANLENOR_ARP_" + key.FriendlyName].Value;
            // Reached when there is no MSI, no matching property, or an empty value.
            if (String.IsNullOrEmpty(ret))
            {
                // If the product defines the property, its value is used even when empty, and the
                // ini file is not consulted.
                if (product.Properties.Contains("Arp" + key.FriendlyName))
                    ret = product.Properties["Arp" + key.FriendlyName].Value;
                else
                    ret = config.LanlenorIniInstance.ReadSectionValue<string>(key, string.Empty);
            }
            return ret;
        }

        /// <summary>
        /// Ensures lanlenorInstallDir exists. It then reinstalls all files when the main executable
        /// is missing there or its file version is not newer than the bundled one.
        /// </summary>
        public InstallerError CopyAllFiles(RuntimeConfig config, string lanlenorInstallDir)
        {
            InstallerError res = InstallerError.Success;
            if (!Directory.Exists(lanlenorInstallDir))
                Directory.CreateDirectory(lanlenorInstallDir);

            string localLanlenorExe = config.LanlenorIniInstance.ReadSectionValue<string>(LanlenorIni.Definition.Starter.Lanlenor, "LANLENOR2.exe");
            // The directory is cleared without the cleanup manager before copying, so locked files
            // are only logged.
            if (!File.Exists(Path.Combine(lanlenorInstallDir, localLanlenorExe)))
            {
                DeleteAllFiles(lanlenorInstallDir, false);
                res = CopyFiles(config, lanlenorInstallDir);
            }
            else
            {
                // Both version infos are read from the executable with the same name in the
                // install directory and in ExecutableDir.
                FileVersionInfo localLanlenorFileVersion = FileVersionInfo.GetVersionInfo(Path.Combine(lanlenorInstallDir, localLanlenorExe));
                FileVersionInfo newLanlenorFileVersion = FileVersionInfo.GetVersionInfo(Path.Combine(config.LanlenorEnvironment.ExecutableDir, localLanlenorExe));
                CVersion localVersion = new CVersion(localLanlenorFileVersion.FileVersion);
                CVersion bundleVersion = new CVersion(newLanlenorFileVersion.FileVersion);
                // Equal versions also pass the <= test, so running with the same bundle version
                // recopies every file.
                if (localVersion <= bundleVersion)
                {
                    RaiseLogMessage("Older version of LANLENOR detected: " + localLanlenorFileVersion.FileVersion + ". Starting upgrade to the version: " + newLanlenorFileVersion.FileVersion);
                    DeleteAllFiles(lanlenorInstallDir, false);
                    res = CopyFiles(config, lanlenorInstallDir);
                }
            }
            return res;
        }

        /// <summary>
        /// Copies the ini-listed files from ExecutableDir, the resource files from ResourcesDir and
        /// the optional resource directories, and the starter executable into lanlenorInstallDir,
        /// flattening them by file name. A missing listed file sets InstallFailure but copying
        /// continues.
        /// </summary>
        private InstallerError CopyFiles(RuntimeConfig config, string lanlenorInstallDir)
        {
            InstallerError res = InstallerError.Success;
            SetContext("CopyFiles()");

            // CopyFile holds a semicolon-separated list of paths relative to ExecutableDir. Empty
            // entries are dropped by the split below.
            string filesToCopy = config.LanlenorIniInstance.ReadSectionValue<string>(LanlenorIni.Definition.Starter.CopyFile, string.Empty);
            string mainLanlenorDir = config.LanlenorEnvironment.ExecutableDir;
            if (!Directory.Exists(lanlenorInstallDir))
            {
                RaiseLogMessage(LogMessageSeverity.Debug, "Try to create dir: " + lanlenorInstallDir);
                Directory.CreateDirectory(lanlenorInstallDir);
            }
            // Copy content of the IndividualApplication folder  and other exe-s, not localized!
            if (!string.IsNullOrEmpty(filesToCopy))
            {
                // "a.exe;;b.dll" yields two entries, a.exe and b.dll.
                string[] files = filesToCopy.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string file in files)
                {
                    string source = Path.Combine(mainLanlenorDir, file);
                    // The relative path is kept on the destination side, so a listed entry with a
                    // subfolder needs that subfolder under lanlenorInstallDir.
                    if (File.Exists(source))
                    {
                        File.Copy(Path.Combine(mainLanlenorDir, file), Path.Combine(lanlenorInstallDir, file), true);
                        File.SetAttributes(Path.Combine(lanlenorInstallDir, file), FileAttributes.Normal);
                        RaiseLogMessage(LogMessageSeverity.Debug, "File copied: " + source);
                    }
                    else
                    {
                        // Only this case sets a failure result. Exceptions from the copy calls are
                        // not caught and propagate to the caller.
                        res = InstallerError.InstallFailure;
                        RaiseLogMessage(LogMessageSeverity.Fatal, "Error installing LANLENOR. File not found: " + source);
                    }
                }
            }

            // Gathers full source paths. Each is copied under its file name alone, so a later file
            // with the same name overwrites an earlier one.
            List<string> filesList = new List<string>();

            // Copy resourcess
            filesList.AddRange(Directory.GetFiles(config.LanlenorEnvironment.ResourcesDir, @"LANLENOR2*.ulf"));
            filesList.AddRange(Directory.GetFiles(config.LanlenorEnvironment.ResourcesDir, @"*.png"));
            filesList.AddRange(Directory.GetFiles(config.LanlenorEnvironment.ResourcesDir, @"*.ico"));
            // The optional directories use the pattern with an underscore after the prefix, which
            // is narrower than the one used for the main resources directory.
            foreach (string resDir in config.LanlenorEnvironment.ResourcesDirOptional)
            {
                filesList.AddRange(Directory.GetFiles(resDir, @"LANLENOR2_*.ulf"));
                filesList.AddRange(Directory.GetFiles(resDir, @"*.png"));
                filesList.AddRange(Directory.GetFiles(resDir, @"*.ico"));
            }
            // Copy program start EXE.
            string lanlenorStarterInstallDir = config.LanlenorEnvironment.BundleDir;
            // The starter lies above the InstData folder, so that part is cut off the path.
            int indexToRemove = lanlenorStarterInstallDir.LastIndexOf("\\InstData");
            // For example "D:\Setup\InstData" becomes "D:\Setup". The cut uses the last
            // occurrence, and a match at index 0 is left untouched.
            if (indexToRemove > 0)
                lanlenorStarterInstallDir = lanlenorStarterInstallDir.Remove(indexToRemove);
            string starterExeName = config.LanlenorIniInstance.ReadSectionValue<string>(LanlenorIni.Definition.Starter.LANLENORStarter, "Start.exe");

            // GetFiles with the starter name as pattern returns no entries when the file is
            // absent, so nothing is copied for it and no error is raised.
            filesList.AddRange(Directory.GetFiles(lanlenorStarterInstallDir, starterExeName));

            // Copies overwrite existing files, and attributes are reset to Normal so that a later
            // delete is not blocked by read-only flags.
            foreach (string file in filesList)
            {
                string destination = Path.GetFileName(file);
                destination = Path.Combine(lanlenorInstallDir, destination);
                File.Copy(file, destination, true);
                File.SetAttributes(destination, FileAttributes.Normal);
                RaiseLogMessage(LogMessageSeverity.Debug, "File copied: " + destination);
            }

            RestoreContext();
            return res;
        }

        /// <summary>
        /// Deletes, recursively, the resource folder recorded in the edition entry's
        /// LANLENORResources value, then deletes the entry key itself. A failure to delete the
        /// folder is logged as a warning and does not stop the key deletion.
        /// </summary>
        private void RemoveRegistryValuesAndDeleteResources(string editionRegKey)
        {
            SetContext("RemoveRegistryValues()");
            string registryRootLanlenorArp = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";


            #region LANLENOR ARP REGISTRATION

            registryRootLanlenorArp = General.CombinePath(registryRootLanlenorArp, "Siemens Installer Assistant - " + Path.GetFileName(editionRegKey));
            try
            {
                // The value holds the cache folder path that AddRegistryValuesAndCopyResources
                // wrote. An empty or missing value skips the folder deletion.
                string ARPResourceDir = General.CombinePath(registryRootLanlenorArp, "LANLENORResources");
                ARPResourceDir = RegistryEx.GetValue<string>(ARPResourceDir, string.Empty);
                if (!string.IsNullOrEmpty(ARPResourceDir))
                {
                    RaiseLogMessage(LogMessageSeverity.Debug, " Deleting ARP resources folder: " + ARPResourceDir);
                    // A recursive delete removes the icon, the pictures and the saved add-on data
                    // together.
                    Directory.Delete(ARPResourceDir, true);
                }
            }
            catch (Exception ex)
            {
                RaiseLogMessage(LogMessageSeverity.Warning, string.Format("Eception while deleting ARP resources folder: {0}", ex.Message));
            }
            // Runs whether or not the folder deletion succeeded.
            RegistryEx.DeleteKey(registryRootLanlenorArp);

            #endregion
            RestoreContext();
        }
    }
}
