using Siemens.Automation.Setup.Core;
using Siemens.Automation.Setup.Core.Tools;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Siemens.Automation.Setup.Lanlenor.Engine.Environ; 

namespace Siemens.Automation.Setup.Lanlenor.Engine.AddOn
{
    /// <summary>
    /// Static registry of the add-ons found in the resources directory. Initialize fills it once,
    /// and NotifyAddOns and SaveAddOnsInLocalCache read it.
    /// </summary>
    public class AddOnCollector
    {
        private static object s_SyncRoot = new object();
        /// <summary>
        /// Stays null until Initialize runs. Null and empty both make NotifyAddOns and
        /// SaveAddOnsInLocalCache do nothing.
        /// </summary>
        private static List<ILanlenorAddOn> s_LoadedAddOns = null;
        /// <summary>
        /// Maps each assembly to the add-on instance that was activated from it. An entry is added
        /// only after that add-on's InitializeAddOn did not fail.
        /// </summary>
        private static Dictionary<Assembly, ILanlenorAddOn> s_LoadedAssemblies;
        /// <summary>
        /// Passed to every add-on in InitializeAddOn and ProcessNotification.
        /// </summary>
        private static Installer s_Installer;
        
        /// <summary>
        /// Returns the live list itself, not a copy; it is null before Initialize.
        /// </summary>
        public static List<ILanlenorAddOn> LoadedAddOns
        {
            get { return s_LoadedAddOns; }
        }

        public static Dictionary<Assembly, ILanlenorAddOn> LoadedAddOnAssemblies
        {
            get { return s_LoadedAssemblies; }
        }

        /// <summary>
        /// Notifies all registered, aka loaded, addons 
        /// </summary>
        /// <param name="step">Installer step</param>
        /// <param name="context">Context in which the notification is send, before or after the step</param>
        /// <param name="data">some data</param>
        /// <returns></returns>
        public static InstallerResult NotifyAddOns(InstallerAction step, AddOnNotificationContext context, object data)
        {
            // The top-level result is created as Success and only gets children here. Each
            // add-on's answer, or a FunctionFailed entry for an add-on that threw, is a child, so
            // callers must look at ChildResults to see failures.
            MessageSender sender = new MessageSender("AddOnCollector");
            sender.SetContext("NotifyAddOns()");

            InstallerResult result = new InstallerResult(step, InstallerError.Success);
            if (s_LoadedAddOns != null && s_LoadedAddOns.Count > 0)
            {
                // Null data is logged as "null" instead of calling ToString on it.
                string dataString = data != null ? data.ToString() : "null"; 
                string stringRepresentation = string.Format("Step:{0}; Context:{1}; Data:{2}", step.ToString(), context.ToString(), dataString);
                sender.RaiseLogMessage(LogMessageSeverity.Debug, "Send Addons notification: " + stringRepresentation);

                foreach (ILanlenorAddOn addOn in s_LoadedAddOns)
                {
                    // An exception from one add-on becomes a FunctionFailed child result, so the
                    // remaining add-ons are still notified.
                    try
                    {
                        sender.RaiseLogMessage(LogMessageSeverity.Debug, "Addon: " + addOn.GetAddOnName());
                        InstallerResult moduleResult = addOn.ProcessNotification(s_Installer, step, context, data);
                        sender.RaiseLogMessage(LogMessageSeverity.Debug, "Addon has returned: " + moduleResult);
                        result.ChildResults.Add(moduleResult);
                    }
                    catch (Exception e)
                    {
                        string additionalInfo = string.Format("Unhandled exception from AddOn {0} ({1}): {2}", addOn.GetAddOnName(), addOn.GetAddOnVersion(), e.Message);
                        result.ChildResults.Add(new InstallerResult(step, InstallerError.FunctionFailed, additionalInfo));
                        sender.RaiseLogMessage(LogMessageSeverity.Error, additionalInfo);
                    }
                }
            }
            // Pairs with SetContext above and runs also when no add-ons are loaded.
            sender.RestoreContext();
            return result;
        }






        /// <summary>
        /// Loads, checks and activates the add-ons once per process; later calls return at once,
        /// even with another installer. The outer null test avoids taking the lock after loading,
        /// and the inner one stops a thread that waited on the lock from loading a second time.
        /// </summary>
        public static void Initialize(Installer installer)
        {
            if (s_LoadedAddOns == null)
            {
                lock (s_SyncRoot)
                {
                    // Implemented according to the lock pattern on:
                    // http://msdn.microsoft.com/en-us/library/ms998558.aspx
                    if (s_LoadedAddOns == null)
                    {
                        // Set before any add-on is created, because InitializeAddOn receives
                        // s_Installer.
                        s_Installer = installer;
                        // Assigned at the start, so once this block is entered, later calls skip
                        // loading even if this run ends with an exception.
                        s_LoadedAddOns = new List<ILanlenorAddOn>();
                        s_LoadedAssemblies = new Dictionary<Assembly, ILanlenorAddOn>();

                        #region Get the productsCode uids which are relevant for AddOns (ARPMode only: the all registered Service Packs)
                        // Filled only in ARP mode. Otherwise it stays empty and the product code
                        // check below is not made.
                        List<string> bundleProductCodesWithRespectToArpMode = new List<string>();

                        MessageSender sender = new MessageSender("AddOnCollector");
                        sender.SetContext("Initialize()");
                        sender.RaiseLogMessage(LogMessageSeverity.Report3, "START initializing AddOns");

                        Assembly lanlenorAssembly = Assembly.GetAssembly(typeof(Installer));
                        // initializing with version setup
                        CVersion lanlenorVersion = new CVersion(lanlenorAssembly.GetName().Version.ToString());
                        sender.RaiseLogMessage("LANLENOR version: " + lanlenorVersion.Complete);

                        string resourcesDir = Installer.LanlenorEnvironment.ResourcesDir;

                        if (Installer.CommandLine.ARPMode)
                        {
                            string editionKey = string.Empty;
                            // TryGetValue leaves editionKey null when the property is missing, and
                            // IsNullOrEmpty covers both cases. Property names match
                            // case-insensitively.
                            Installer.CommandLine.Properties.TryGetValue("EditionKey", out editionKey);

                            if (!string.IsNullOrEmpty(editionKey))
                            {
                                string productsKey = System.IO.Path.Combine(editionKey, "Products");
                                // Each subkey name under <EditionKey>\Products is taken as a
                                // bundle product code.
                                foreach (string bundlePck in RegistryEx.GetSubKeyNames(productsKey))
                                {
                                    // Only add, if not already added (this is important for locating 32 bit registrations due to LocalKeyManager change routines!)
                                    if (!bundleProductCodesWithRespectToArpMode.Contains(bundlePck))
                                    {
                                        bundleProductCodesWithRespectToArpMode.Add(bundlePck);
                                    }
                                }

                                // Shift the x64-mode to find also 32/64 bit registered products
                                bool tempMode = RegistryEx.Is64Mode;
                                // Switches the registry view so the same key is read in the other
                                // bitness, adding products registered only there.
                                RegistryEx.Is64Mode = !tempMode;
                                foreach (string bundlePck in RegistryEx.GetSubKeyNames(productsKey))
                                {
                                    if (!bundleProductCodesWithRespectToArpMode.Contains(bundlePck))
                                    {
                                        bundleProductCodesWithRespectToArpMode.Add(bundlePck);
                                    }
                                }
                                // Puts back the previous mode, since Is64Mode is process-wide
                                // state used by other RegistryEx callers.
                                RegistryEx.Is64Mode = tempMode;
                            }
                        }
                        #endregion


                        sender.RaiseLogMessage("AddOns initialization directory: " + resourcesDir);
                        // Empty by default, so a missing directory or a failed search leaves
                        // nothing to load instead of ending initialization.
                        string[] addOnFiles = new string[0];
                        try
                        {
                            if (Directory.Exists(resourcesDir))
                            {
                                // Only files matching Lanlenor.AddOn.*.dll directly in the
                                // resources directory are considered; subdirectories are not
                                // searched.
                                addOnFiles = Directory.GetFiles(resourcesDir, "Lanlenor.AddOn.*.dll");
                            }
                            else
                            {
                                sender.RaiseLogMessage("AddOn directory is not found");
                            }
                        }
                        catch (Exception fileEx)
                        {
                            sender.RaiseLogMessage("Search for AddOns is failed: " + fileEx.Message);
                        }
                        foreach (string physicalFile in addOnFiles)
                        {
                            sender.RaiseLogMessage("Found potential AddOn file: " + physicalFile);

                            try
                            {
                                // Files whose Authenticode check fails are skipped before anything
                                // is loaded from them.
                                if (AuthenticodeTools.IsTrusted(physicalFile))
                                {
                                    sender.RaiseLogMessage(LogMessageSeverity.Report, "AddOn has a valid signature");
                                }
                                else
                                {
                                    sender.RaiseLogMessage(LogMessageSeverity.Report, "AddOn won't be loaded due invalid files's signature");
                                    continue;
                                }
                                string pathToLoad = physicalFile;

                                // Do not load in ArpMode, to allow the removal of the essential assembly
                                if (!Installer.CommandLine.ARPMode)
                                {
                                    // Outside ARP mode a copy in a new directory is loaded, so
                                    // LoadFile does not lock the file in the resources directory.
                                    // GetTempFileName creates an empty file, which is deleted so
                                    // its unique name can be reused as a directory. The copies are
                                    // not removed here.
                                    string tempPath = Path.GetTempFileName();
                                    File.Delete(tempPath);
                                    Directory.CreateDirectory(tempPath);
                                    string shadowPath = Path.Combine(tempPath, Path.GetFileName(physicalFile));
                                    File.Copy(physicalFile, shadowPath, true);
                                    pathToLoad = shadowPath;
                                }

                                // LoadFile loads this exact path. Outside ARP mode,
                                // assembly.Location therefore points to the temp copy.
                                Assembly assemblyWin = Assembly.LoadFile(pathToLoad);
                                sender.RaiseLogMessage(LogMessageSeverity.Report, string.Format("Assembly loaded: {0} - {1}",assemblyWin.GetName().FullName, assemblyWin.GetName().Version));

                                // GetTypes throws if any type cannot be loaded; the catch below
                                // then ends the whole initialization.
                                Type[] types = assemblyWin.GetTypes();
                                foreach (Type type in types)
                                {
                                    // Every type implementing the interface is created, not only
                                    // the first one. Activator.CreateInstance needs a public
                                    // parameterless constructor.
                                    if (type.GetInterface(typeof(ILanlenorAddOn).FullName) != null)
                                    {
                                        sender.RaiseLogMessage("Interface found. Instantiating...");

                                        ILanlenorAddOn loadedAddOn = (ILanlenorAddOn)Activator.CreateInstance(type);
                                        if (loadedAddOn != null)
                                        {
                                            sender.RaiseLogMessage(LogMessageSeverity.Report, string.Format("AddOn instantiated: {0} - {1} (by {2}), Min. required LANLENOR version: {3} and SEBU: {4}", loadedAddOn.GetAddOnName(), loadedAddOn.GetAddOnVersion(), loadedAddOn.GetAddOnAuthor(), loadedAddOn.GetMinimalRequiredLanlenorVersion(), loadedAddOn.GetBundleProductCode()));

                                            CVersion requiredLanlenorVersion = loadedAddOn.GetMinimalRequiredLanlenorVersion();
                                            // An add-on that gives no minimal version is treated
                                            // as incompatible.
                                            if (requiredLanlenorVersion == null || requiredLanlenorVersion > lanlenorVersion)
                                            {
                                                sender.RaiseLogMessage(LogMessageSeverity.Report, "AddOn won't be loaded due to minimal required LANLENOR version");
                                                continue;
                                            }

                                            #region Check, that the AddOn is suited for the installed bundle (in ArpMode only, to grant the uninstallation use case!)
                                            // An add-on bound to a product code loads in ARP mode
                                            // only if that code was found in the registry. The
                                            // comparison ignores case, and an add-on without a
                                            // product code is accepted.
                                            if (Installer.CommandLine.ARPMode)
                                            {
                                                string loadedProductCode = loadedAddOn.GetBundleProductCode();
                                                if (!string.IsNullOrEmpty(loadedProductCode) && !bundleProductCodesWithRespectToArpMode.Exists(c => string.Equals(c, loadedProductCode, StringComparison.OrdinalIgnoreCase))) // Mono keeps registry key names in lower case
                                                {
                                                    sender.RaiseLogMessage(LogMessageSeverity.Report, "AddOn won't be loaded due to false required bundle product code");
                                                    continue;
                                                }
                                            }
                                            #endregion

                                            sender.RaiseLogMessage(LogMessageSeverity.Report, "AddOn initializing...");
                                            // Only add-ons whose initialization does not fail are
                                            // registered and later notified.
                                            InstallerResult result = loadedAddOn.InitializeAddOn(s_Installer);
                                            if (result.Failed)
                                            {
                                                sender.RaiseLogMessage(LogMessageSeverity.Report, "AddOn activation failed: " + result);
                                            }
                                            else
                                            {
                                                s_LoadedAddOns.Add(loadedAddOn);
                                                s_LoadedAssemblies.Add(assemblyWin, loadedAddOn);
                                                sender.RaiseLogMessage(LogMessageSeverity.Report, "AddOn is activated!");
                                            }
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // Logged and rethrown: a failure for one file stops the remaining
                                // files and reaches the caller. Add-ons activated before it stay
                                // registered.
                                sender.RaiseLogMessage(ex);
                                throw;
                            }
                        }
                        sender.RaiseLogMessage(LogMessageSeverity.Report2, "END initializing AddOns");
                        sender.RestoreContext();
                    }
                }
            }
        }



        // Save Addons that
        // - are signed
        // - available for the products
        public static void SaveAddOnsInLocalCache(string pathToSave, List<string> lstProductCodes)
        {
            // Copies the DLL of each loaded add-on whose product code is in lstProductCodes into
            // pathToSave, overwriting files already there. lstProductCodes must not be null when
            // add-ons are loaded. A failure for one add-on is logged as a warning and the loop
            // goes on.
            MessageSender sender = new MessageSender("AddOnCollector");
            sender.SetContext("SaveAddOnsInLocalCache()");

            if (s_LoadedAddOns != null && s_LoadedAddOns.Count > 0)
            {
                sender.RaiseLogMessage(LogMessageSeverity.Report3, "Check AddOns to persist in LANLENOR cache");
                sender.RaiseLogMessage(LogMessageSeverity.Debug, "Relevant ProductCodes: " + string.Join(", ", lstProductCodes.ToArray()));
                
                foreach (Assembly assembly in s_LoadedAssemblies.Keys)
                {
                    try
                    {
                        ILanlenorAddOn addOn = s_LoadedAssemblies[assembly];

                        string productCode = addOn.GetBundleProductCode();

                        sender.RaiseLogMessage(LogMessageSeverity.Debug, "Addon to check: " + assembly.FullName + ", ProductCode:" + productCode);
                        // An add-on without a product code is never copied. Contains compares
                        // case-sensitively here.
                        if (!string.IsNullOrEmpty(productCode) && lstProductCodes.Contains(productCode))
                        {
                            // copy Addon to local cache
                            string dest = System.IO.Path.Combine(pathToSave, System.IO.Path.GetFileName(assembly.Location));
                            // Copies from the loaded assembly's location, which is the temp copy
                            // outside ARP mode; the file name stays the same.
                            File.Copy(assembly.Location, dest, true);
                            sender.RaiseLogMessage(LogMessageSeverity.Debug, "Addon saved: " + dest);
                        }
                        else
                        {
                            sender.RaiseLogMessage(LogMessageSeverity.Debug, "Addon's product code does not belongs to product codes");
                        }
                    }
                    catch (Exception ex)
                    {
                        sender.RaiseLogMessage(LogMessageSeverity.Warning, ex.Message);
                    }
                }
                sender.RaiseLogMessage(LogMessageSeverity.Report2, "End Check AddOns to persist in LANLENOR cache");
            }
            sender.RestoreContext();
        }



    }
}
