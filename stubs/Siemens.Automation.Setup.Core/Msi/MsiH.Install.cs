// Stand-in for the installation functions of msi.dll (MsiInstallProduct, MsiApplyPatch, ...) of the maker's library Siemens.Automation.Setup.Core (not served anywhere).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using Siemens.Automation.Setup.Core.Msi;

namespace Siemens.Automation.Setup.Core.Msi.Interop
{
    public static partial class MsiH
    {
        #region Constants

        private const string s_UninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
        private static readonly string[] s_TransientProperties =
            { "ADDLOCAL", "ADDSOURCE", "ADDDEFAULT", "REMOVE", "REINSTALL", "REINSTALLMODE", "PATCH", "Installed", "ProductState", "UILevel" };

        #endregion

        #region Installation

        /// <summary>
        /// Installs, changes, repairs or removes a product (MsiInstallProduct). The package is a path, or the code of
        /// an installed product (its cached package is used). The command line holds PROPERTY=VALUE pairs: REMOVE=ALL
        /// removes, ADDLOCAL/REMOVE lists change features, REINSTALL repairs, PATCH=file;file applies patches.
        /// The stand-in runs the InstallExecuteSequence's property, error and launch-condition actions, writes the
        /// Registry table values of the installed components and records the product; it copies no files.
        /// </summary>
        public static MSIERROR MsiInstallProduct(string packagePathOrProductCode, string commandLine)
        {
            // A second caller waits on this lock until the running installation returns, whereas
            // Windows Installer rejects an installation started while another one runs with
            // ERROR_INSTALL_ALREADY_RUNNING.
            lock (s_Sync)
            {
                Dictionary<string, string> properties;
                try
                {
                    properties = ParseCommandLine(commandLine);
                }
                catch (FormatException ex)
                {
                    SetLastError(ex.Message);
                    Log(INSTALLOGMODE.ERROR, ex.Message);
                    return MSIERROR.ERROR_INVALID_COMMAND_LINE;
                }
                string package = packagePathOrProductCode;
                string code = MsiProductStore.Normalize(packagePathOrProductCode);
                if (code != null && !File.Exists(Database.NativePath(package)))
                {
                    if (!MsiProductStore.IsInstalled(code))
                        return MSIERROR.ERROR_UNKNOWN_PRODUCT;
                    package = MsiProductStore.GetValue(code, MsiProductStore.LocalPackage);
                }
                if (string.IsNullOrEmpty(package) || !File.Exists(Database.NativePath(package)))
                {
                    SetLastError("Package not found: " + package);
                    Log(INSTALLOGMODE.ERROR, "Package not found: " + package);
                    return MSIERROR.ERROR_INSTALL_PACKAGE_OPEN_FAILED;
                }
                try
                {
                    using (Database database = new Database(package, OpenDatabase.ReadOnly))
                    using (MsiSession session = new MsiSession(database, false, properties))
                        return Install(session, package);
                }
                catch (SetupMsiException ex)
                {
                    Log(INSTALLOGMODE.ERROR, ex.Message);
                    return ex.Error;
                }
                catch (Exception ex)
                {
                    SetLastError(ex.Message);
                    Log(INSTALLOGMODE.ERROR, ex.ToString());
                    return MSIERROR.ERROR_INSTALL_FAILURE;
                }
            }
        }

        /// <summary>
        /// Applies a patch (MsiApplyPatch) to the product of installPackage (a product code or package path), or to every
        /// installed product the patch targets when installPackage is null.
        /// </summary>
        public static MSIERROR MsiApplyPatch(string patchPackage, string installPackage, INSTALLTYPE installType, string commandLine)
        {
            lock (s_Sync)
            {
                try
                {
                    string productCode = MsiProductStore.Normalize(installPackage);
                    if (productCode == null && !string.IsNullOrEmpty(installPackage))
                    {
                        using (Database database = new Database(installPackage, OpenDatabase.ReadOnly))
                        using (MsiSession session = new MsiSession(database, false, null))
                            productCode = session.GetProperty("ProductCode");
                    }
                    // The installType argument is not read, so INSTALLTYPE_NETWORK_IMAGE does not
                    // patch an administrative image as MsiApplyPatch does: the patch is only
                    // recorded for installed products.
                    return ApplyPatches(new[] { patchPackage }, productCode, ParseCommandLine(commandLine));
                }
                catch (FormatException ex)
                {
                    SetLastError(ex.Message);
                    return MSIERROR.ERROR_INVALID_COMMAND_LINE;
                }
                catch (SetupMsiException ex)
                {
                    return ex.Error;
                }
            }
        }

        /// <summary>
        /// Applies the patches (';'-separated paths) to the product, or to every installed product they target when
        /// productCode is null (MsiApplyMultiplePatches).
        /// </summary>
        public static MSIERROR MsiApplyMultiplePatches(string patchPackages, string productCode, string propertiesList)
        {
            lock (s_Sync)
            {
                try
                {
                    return ApplyPatches((patchPackages ?? string.Empty).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries),
                        productCode, ParseCommandLine(propertiesList));
                }
                catch (FormatException ex)
                {
                    SetLastError(ex.Message);
                    return MSIERROR.ERROR_INVALID_COMMAND_LINE;
                }
            }
        }

        #endregion

        #region Implementation

        private static MSIERROR Install(MsiSession session, string package)
        {
            string productCode = MsiProductStore.Normalize(session.GetProperty("ProductCode"));
            string productName = session.GetProperty("ProductName");
            if (productCode == null)
                throw Fail(MSIERROR.ERROR_INSTALL_PACKAGE_INVALID, "The package has no valid ProductCode: " + package);
            bool remove = string.Equals(session.GetProperty("REMOVE"), "ALL", StringComparison.OrdinalIgnoreCase);
            Log(INSTALLOGMODE.INFO, string.Format("=== Logging started: {0:dd.MM.yyyy HH:mm:ss} ===", DateTime.Now));
            Log(INSTALLOGMODE.INFO, "Executing op: ProductInfo(ProductKey=" + productCode + ",ProductName=" + productName + ",PackageName=" + Path.GetFileName(package) + ")");
            if (remove && !session.IsInstalled)
            {
                SetLastError("This action is only valid for products that are currently installed.");
                return MSIERROR.ERROR_UNKNOWN_PRODUCT;
            }
            if (session.Database.TableExists("InstallExecuteSequence"))
            {
                MSIERROR result = session.RunSequence("InstallExecuteSequence");
                if (result != MSIERROR.ERROR_SUCCESS)
                {
                    WriteResultFile(session, "Message=Error;0;" + GetExtendedErrorInfo());
                    Log(INSTALLOGMODE.ERROR, "Product: " + productName + " -- Installation failed.");
                    return result;
                }
            }
            session.Cost();
            if (remove)
            {
                RemoveProduct(productCode);
                Log(INSTALLOGMODE.INFO, "Product: " + productName + " -- Removal completed successfully.");
            }
            else
            {
                // Earlier products are removed here whenever the Upgrade table finds them without
                // the detect-only attribute, whether or not the sequence holds a
                // RemoveExistingProducts action; Windows Installer removes them only through that
                // action and at the point where it is scheduled.
                foreach (string old in FindRelatedProducts(session, productCode))
                {
                    Log(INSTALLOGMODE.INFO, "RemoveExistingProducts: removing the earlier product " + old);
                    RemoveProduct(old);
                }
                WriteRegistryValues(session, productCode);
                bool anyFeature = RegisterProduct(session, productCode, package);
                if (!anyFeature)
                {
                    RemoveProduct(productCode); // the last feature was removed, or a first install installed none: not registered
                    Log(INSTALLOGMODE.INFO, "Product: " + productName + (session.IsInstalled ? " -- Removal completed successfully." : " -- No feature installed, the product is not registered."));
                }
                else
                {
                    Log(INSTALLOGMODE.INFO, "Product: " + productName + " -- Installation completed successfully.");
                }
                string patches = session.GetProperty("PATCH");
                if (patches.Length > 0)
                {
                    MSIERROR result = ApplyPatches(patches.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries), productCode, null);
                    if (result != MSIERROR.ERROR_SUCCESS)
                        return result;
                }
            }
            foreach (KeyValuePair<string, string> p in session.Properties)
                Log(INSTALLOGMODE.PROPERTYDUMP, "Property(S): " + p.Key + " = " + p.Value);
            MSIERROR returned = session.RebootScheduled ? MSIERROR.ERROR_SUCCESS_REBOOT_REQUIRED : MSIERROR.ERROR_SUCCESS;
            Log(INSTALLOGMODE.INFO, "MainEngineThread is returning " + (int)returned);
            return returned;
        }

        /// <summary>
        /// Writes a line into the result file the package was given in ADS_SIARESULT_FILE, as the Siemens custom actions
        /// of a package report there (format read by the engine's InstallResultSetupPackage).
        /// </summary>
        private static void WriteResultFile(MsiSession session, string line)
        {
            string file = session.GetProperty("ADS_SIARESULT_FILE");
            if (file.Length > 0)
                File.AppendAllText(Database.NativePath(file), line + Environment.NewLine);
        }

        /// <summary>Upgrade table: sets the ActionProperty to the related installed products; returns those to remove.</summary>
        private static List<string> FindRelatedProducts(MsiSession session, string productCode)
        {
            List<string> remove = new List<string>();
            // Only the UpgradeCode, version bounds, attributes and action property are read, so
            // the Language column and the language attribute are ignored and a related product of
            // any language matches, unlike the FindRelatedProducts action of Windows Installer.
            foreach (string[] row in session.Select("SELECT `UpgradeCode`, `VersionMin`, `VersionMax`, `Attributes`, `ActionProperty` FROM `Upgrade`"))
            {
                int attributes;
                int.TryParse(row[3], out attributes);
                foreach (string related in GetRelatedProducts(row[0]))
                {
                    if (related == productCode)
                        continue;
                    Version installed = ParseVersion(MsiProductStore.GetValue(related, MsiProductStore.VersionString));
                    Version min = ParseVersion(row[1]), max = ParseVersion(row[2]);
                    if (installed != null && min != null && (installed < min || (installed == min && (attributes & 0x100) == 0)))
                        continue;
                    if (installed != null && max != null && (installed > max || (installed == max && (attributes & 0x200) == 0)))
                        continue;
                    string list = session.GetProperty(row[4]);
                    session.Properties[row[4]] = list.Length == 0 ? related : list + ";" + related;
                    Log(INSTALLOGMODE.INFO, "FindRelatedProducts: Found application: " + related);
                    if ((attributes & 0x2) == 0 && !remove.Contains(related))
                        remove.Add(related);
                }
            }
            return remove;
        }

        /// <summary>Writes the Registry table rows of the components being installed and removes those of the components being removed.</summary>
        private static void WriteRegistryValues(MsiSession session, string productCode)
        {
            List<string> install = session.ComponentsOf(INSTALLSTATE.INSTALLSTATE_LOCAL);
            List<string> uninstall = session.ComponentsOf(INSTALLSTATE.INSTALLSTATE_ABSENT);
            if (session.GetProperty("REINSTALL").Length > 0)
            {
                foreach (KeyValuePair<string, INSTALLSTATE> f in session.InstalledStates)
                {
                    if (f.Value == INSTALLSTATE.INSTALLSTATE_LOCAL && session.ActionStates[f.Key] == INSTALLSTATE.INSTALLSTATE_UNKNOWN)
                        session.ActionStates[f.Key] = INSTALLSTATE.INSTALLSTATE_LOCAL;
                }
                install = session.ComponentsOf(INSTALLSTATE.INSTALLSTATE_LOCAL);
            }
            foreach (string[] c in session.Select("SELECT `Component`, `Condition` FROM `Component`"))
            {
                if (session.EvaluateCondition(c[1]) == 0)
                    install.Remove(c[0]);
            }
            Dictionary<string, string> written = MsiProductStore.GetRegistryEntries(productCode);
            foreach (string[] row in session.Select("SELECT `Registry`, `Root`, `Key`, `Name`, `Value`, `Component_` FROM `Registry`"))
            {
                if (install.Contains(row[5]))
                {
                    int root = int.Parse(row[1]);
                    if (root == -1)
                        root = session.GetProperty("ALLUSERS").Length > 0 ? 2 : 1;
                    string key = session.Format(row[2]);
                    string name = session.Format(row[3]);
                    // All three special names create the key on install, including -, which
                    // Windows Installer does not create; on removal the key is deleted only when
                    // it has no values and no subkeys left, whereas Windows Installer deletes the
                    // whole key with its subkeys for - and * when the component is removed.
                    if (name == "+" || name == "-" || name == "*")
                        name = null;
                    using (RegistryKey k = RootKey(root).CreateSubKey(key))
                    {
                        if (name != null || row[4].Length > 0)
                            SetRegistryValue(k, name ?? string.Empty, session.Format(row[4]));
                    }
                    MsiProductStore.SetRegistryEntry(productCode, row[0], root + "\t" + key + "\t" + name);
                    Log(INSTALLOGMODE.INFO, "WriteRegistryValues: Key: " + key + ", Name: " + name);
                }
                else if (uninstall.Contains(row[5]) && written.ContainsKey(row[0]))
                {
                    DeleteRegistryEntry(written[row[0]]);
                    MsiProductStore.SetRegistryEntry(productCode, row[0], null);
                }
            }
        }

        /// <summary>Records the product (values, properties, feature states, cached package, ARP entry); false if no feature stays installed.</summary>
        private static bool RegisterProduct(MsiSession session, string productCode, string package)
        {
            string cached = MsiProductStore.GetValue(productCode, MsiProductStore.LocalPackage);
            if (!string.IsNullOrEmpty(cached) && package != cached
                && MsiProductStore.GetValue(productCode, MsiProductStore.VersionString) != session.GetProperty("ProductVersion"))
            {
                File.Delete(Database.NativePath(cached)); // a newer package of the same product (minor update) is cached instead
                cached = null;
            }
            if (string.IsNullOrEmpty(cached) || !File.Exists(Database.NativePath(cached)))
                cached = CachePackage(package, ".msi");
            string installDate = MsiProductStore.GetValue(productCode, MsiProductStore.InstallDate) ?? DateTime.Now.ToString("yyyyMMdd");
            string location = session.GetProperty("ARPINSTALLLOCATION");
            if (location.Length == 0)
                location = session.GetProperty("INSTALLDIR");
            if (location.Length == 0)
                location = session.GetProperty("TARGETDIR");
            MsiProductStore.SetValues(productCode, new Dictionary<string, string>
            {
                { MsiProductStore.LocalPackage, cached },
                { MsiProductStore.ProductName, session.GetProperty("ProductName") },
                { MsiProductStore.InstalledProductName, session.GetProperty("ProductName") },
                { MsiProductStore.VersionString, session.GetProperty("ProductVersion") },
                { MsiProductStore.Language, session.GetProperty("ProductLanguage") },
                { MsiProductStore.InstallLocation, location },
                { MsiProductStore.InstallDate, installDate },
                { MsiProductStore.State, ((int)INSTALLSTATE.INSTALLSTATE_DEFAULT).ToString() },
                { MsiProductStore.Transforms, session.GetProperty("TRANSFORMS") },
                { MsiProductStore.UpgradeCode, session.GetProperty("UpgradeCode") },
                { "PackageName", Path.GetFileName(package) },
                { "InstallSource", Path.GetDirectoryName(package) }
            });
            // Windows Installer does not carry a run's property values into later maintenance
            // runs, but here every property except the transient ones is stored with the product
            // record.
            Dictionary<string, string> properties = new Dictionary<string, string>(session.Properties);
            foreach (string p in s_TransientProperties)
                properties.Remove(p);
            MsiProductStore.SetProperties(productCode, properties);
            Dictionary<string, INSTALLSTATE> states = new Dictionary<string, INSTALLSTATE>();
            bool any = false;
            foreach (KeyValuePair<string, INSTALLSTATE> f in session.InstalledStates)
            {
                INSTALLSTATE action = session.ActionStates[f.Key];
                states[f.Key] = action == INSTALLSTATE.INSTALLSTATE_UNKNOWN ? f.Value : action;
                any |= states[f.Key] == INSTALLSTATE.INSTALLSTATE_LOCAL;
            }
            MsiProductStore.SetFeatureStates(productCode, states);
            using (RegistryKey arp = Registry.LocalMachine.CreateSubKey(s_UninstallKey + "\\" + productCode))
            {
                arp.SetValue("DisplayName", session.GetProperty("ProductName"));
                arp.SetValue("DisplayVersion", session.GetProperty("ProductVersion"));
                arp.SetValue("Publisher", session.GetProperty("Manufacturer"));
                arp.SetValue("InstallLocation", location);
                arp.SetValue("InstallDate", installDate);
                arp.SetValue("InstallSource", Path.GetDirectoryName(package));
                arp.SetValue("UninstallString", "MsiExec.exe /X" + productCode);
                arp.SetValue("ModifyPath", "MsiExec.exe /I" + productCode);
                arp.SetValue("WindowsInstaller", 1, RegistryValueKind.DWord);
                if (session.GetProperty("ARPSYSTEMCOMPONENT") == "1")
                    arp.SetValue("SystemComponent", 1, RegistryValueKind.DWord);
            }
            return any;
        }

        /// <summary>Removes a product: its registry values, its ARP entry, its cached packages and its record.</summary>
        private static void RemoveProduct(string productCode)
        {
            foreach (string entry in MsiProductStore.GetRegistryEntries(productCode).Values)
                DeleteRegistryEntry(entry);
            List<string> cached = new List<string> { MsiProductStore.GetValue(productCode, MsiProductStore.LocalPackage) };
            foreach (string patch in MsiProductStore.GetPatches(productCode))
                cached.Add(MsiProductStore.GetPatchValue(productCode, patch, MsiProductStore.LocalPackage));
            foreach (string file in cached)
            {
                if (!string.IsNullOrEmpty(file) && File.Exists(Database.NativePath(file)))
                    File.Delete(Database.NativePath(file));
            }
            using (RegistryKey uninstall = Registry.LocalMachine.OpenSubKey(s_UninstallKey, true))
            {
                if (uninstall != null)
                    uninstall.DeleteSubKeyTree(productCode, false);
            }
            MsiProductStore.Remove(productCode);
        }

        /// <summary>Records patches for the product (or their installed targets); the patch's transforms are not applied.</summary>
        private static MSIERROR ApplyPatches(IEnumerable<string> patchFiles, string productCode, IDictionary<string, string> properties)
        {
            // Patches are recorded one by one in list order, with no patch sequencing; a failure
            // returns at once and leaves the earlier patches of the list recorded, whereas
            // MsiApplyMultiplePatches rolls back the whole set when one of them fails.
            foreach (string file in patchFiles)
            {
                if (!File.Exists(Database.NativePath(file)))
                {
                    SetLastError("Patch not found: " + file);
                    return MSIERROR.ERROR_PATCH_PACKAGE_OPEN_FAILED;
                }
                MsiPatchInfo info;
                try
                {
                    info = MsiPatchInfo.Read(file);
                }
                catch (SetupMsiException ex)
                {
                    Log(INSTALLOGMODE.ERROR, ex.Message);
                    return MSIERROR.ERROR_PATCH_PACKAGE_INVALID;
                }
                bool applied = false;
                foreach (string target in info.TargetProductCodes)
                {
                    string code = MsiProductStore.Normalize(target);
                    if (code == null || !MsiProductStore.IsInstalled(code) || (productCode != null && code != MsiProductStore.Normalize(productCode)))
                        continue;
                    string displayName;
                    if (!info.Metadata.TryGetValue("DisplayName", out displayName))
                        displayName = Path.GetFileNameWithoutExtension(file);
                    MsiProductStore.SetPatch(code, info.PatchCode, new Dictionary<string, string>
                    {
                        { MsiProductStore.DisplayName, displayName },
                        { MsiProductStore.State, "1" },
                        { MsiProductStore.InstallDate, DateTime.Now.ToString("yyyyMMdd") },
                        { MsiProductStore.LocalPackage, CachePackage(file, ".msp") },
                        { MsiProductStore.Transforms, info.Transforms }
                    });
                    if (properties != null && properties.Count > 0)
                    {
                        Dictionary<string, string> recorded = MsiProductStore.GetProperties(code);
                        foreach (KeyValuePair<string, string> p in properties)
                            recorded[p.Key] = p.Value;
                        MsiProductStore.SetProperties(code, recorded);
                    }
                    Log(INSTALLOGMODE.INFO, "Product: " + code + " - Update '" + displayName + "' (" + info.PatchCode + ") installed successfully.");
                    applied = true;
                }
                if (!applied)
                {
                    SetLastError("No installed product is a target of the patch " + file);
                    Log(INSTALLOGMODE.ERROR, "No installed product is a target of the patch " + file);
                    return MSIERROR.ERROR_PATCH_TARGET_NOT_FOUND;
                }
            }
            return MSIERROR.ERROR_SUCCESS;
        }

        /// <summary>PROPERTY=VALUE pairs; a value is quoted and unquoted parts ("" inside quotes is a quote).</summary>
        private static Dictionary<string, string> ParseCommandLine(string commandLine)
        {
            Dictionary<string, string> result = new Dictionary<string, string>(StringComparer.Ordinal);
            if (string.IsNullOrWhiteSpace(commandLine))
                return result;
            int pos = 0;
            Regex pair = new Regex("\\G\\s*([A-Za-z_][A-Za-z0-9_.]*)=((?:\"(?:[^\"]|\"\")*\"|[^\\s\"]+)*)\\s*");
            Regex segment = new Regex("\"((?:[^\"]|\"\")*)\"");
            while (pos < commandLine.Length)
            {
                Match m = pair.Match(commandLine, pos);
                if (!m.Success || m.Length == 0)
                    throw new FormatException("Invalid command line at: " + commandLine.Substring(pos));
                string value = segment.Replace(m.Groups[2].Value, q => q.Groups[1].Value.Replace("\"\"", "\"")); // "a";"b" is a;b
                result[m.Groups[1].Value] = value;
                pos += m.Length;
            }
            return result;
        }

        private static string CachePackage(string file, string extension)
        {
            string dir = Environment.GetEnvironmentVariable("windir");
            dir = Path.Combine(string.IsNullOrEmpty(dir) ? Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) : Database.NativePath(dir), "Installer");
            Directory.CreateDirectory(dir);
            string target = Path.Combine(dir, Guid.NewGuid().ToString("N").Substring(0, 8) + extension);
            File.Copy(Database.NativePath(file), target);
            return target;
        }

        private static Version ParseVersion(string text)
        {
            Version v;
            return Version.TryParse(text, out v) ? v : null;
        }

        private static RegistryKey RootKey(int root)
        {
            switch (root)
            {
                case 0: return Registry.ClassesRoot;
                case 1: return Registry.CurrentUser;
                case 3: return Registry.Users;
                default: return Registry.LocalMachine;
            }
        }

        /// <summary>Sets a value from Registry table notation: #123 DWORD, #x.. binary, #%.. expandable, [~] multi-string, ##.. or text a string.</summary>
        private static void SetRegistryValue(RegistryKey key, string name, string value)
        {
            int number;
            // A multi-string value always replaces the stored value, while Windows Installer
            // appends the new strings to an existing value when the Value begins with [~] and puts
            // them in front of it when the Value ends with [~].
            if (value.StartsWith("##"))
                key.SetValue(name, value.Substring(1));
            else if (value.StartsWith("#x", StringComparison.OrdinalIgnoreCase))
            {
                string hex = value.Substring(2);
                byte[] bytes = new byte[hex.Length / 2];
                for (int i = 0; i < bytes.Length; i++)
                    bytes[i] = byte.Parse(hex.Substring(2 * i, 2), NumberStyles.HexNumber);
                key.SetValue(name, bytes, RegistryValueKind.Binary);
            }
            else if (value.StartsWith("#%"))
                key.SetValue(name, value.Substring(2), RegistryValueKind.ExpandString);
            else if (value.StartsWith("#") && int.TryParse(value.Substring(1), out number))
                key.SetValue(name, number, RegistryValueKind.DWord);
            else if (value.IndexOf('\0') >= 0)
                key.SetValue(name, value.Split(new[] { '\0' }, StringSplitOptions.RemoveEmptyEntries), RegistryValueKind.MultiString);
            else
                key.SetValue(name, value);
        }

        /// <summary>Deletes a recorded registry value ("root\tkey\tname"; a key without name is deleted when empty).</summary>
        private static void DeleteRegistryEntry(string entry)
        {
            string[] parts = entry.Split('\t');
            if (parts.Length < 3)
                return;
            RegistryKey root = RootKey(int.Parse(parts[0]));
            using (RegistryKey key = root.OpenSubKey(parts[1], true))
            {
                if (key != null && parts[2].Length > 0)
                    key.DeleteValue(parts[2], false);
                if (key != null && key.ValueCount == 0 && key.SubKeyCount == 0)
                {
                    key.Close();
                    root.DeleteSubKey(parts[1], false);
                }
            }
        }

        #endregion
    }
}
