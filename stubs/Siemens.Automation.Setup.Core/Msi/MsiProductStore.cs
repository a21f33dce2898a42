// Stand-in for the product registration of Windows Installer of the maker's library Siemens.Automation.Setup.Core (not served anywhere).
using System;
using System.Collections.Generic;
using Microsoft.Win32;
using Siemens.Automation.Setup.Core.Msi.Interop;

namespace Siemens.Automation.Setup.Core.Msi
{
    /// <summary>
    /// What the Windows Installer stand-in records about installed products, in the real registry:
    /// HKLM\SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\StandIn\Products\{ProductCode} with values named as the
    /// INSTALLPROPERTY strings of msi.h (LocalPackage, ProductName, VersionString, ...) and UpgradeCode, and the subkeys
    /// Properties (name = value at the end of the installation), Features (name = INSTALLSTATE), Registry (registry values
    /// written, for removal) and Patches\{PatchCode} (DisplayName, State, InstallDate, LocalPackage, Transforms).
    /// </summary>
    internal static class MsiProductStore
    {
        #region Constants

        private const string s_ProductsKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\StandIn\Products";

        internal const string LocalPackage = "LocalPackage";
        internal const string ProductName = "ProductName";
        internal const string InstalledProductName = "InstalledProductName";
        internal const string VersionString = "VersionString";
        internal const string Language = "Language";
        internal const string InstallLocation = "InstallLocation";
        internal const string InstallDate = "InstallDate";
        internal const string State = "State";
        internal const string DisplayName = "DisplayName";
        internal const string Transforms = "Transforms";
        internal const string UpgradeCode = "UpgradeCode";

        #endregion

        #region Products

        /// <summary>A product or patch code as {XXXXXXXX-...} in upper case; null if it is no GUID.</summary>
        public static string Normalize(string code)
        {
            Guid g;
            return !string.IsNullOrEmpty(code) && Guid.TryParse(code.Trim(), out g) ? g.ToString("B").ToUpperInvariant() : null;
        }

        /// <summary>True if the product is recorded as installed.</summary>
        public static bool IsInstalled(string productCode)
        {
            using (RegistryKey key = Open(productCode, null, false))
                return key != null;
        }

        /// <summary>Codes of all installed products.</summary>
        public static List<string> GetProducts()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(s_ProductsKey))
                return Codes(key);
        }

        /// <summary>A recorded value of a product (null if the product or the value is unknown).</summary>
        public static string GetValue(string productCode, string name)
        {
            using (RegistryKey key = Open(productCode, null, false))
                return key == null ? null : key.GetValue(name) as string;
        }

        /// <summary>Records values of a product (creates its entry).</summary>
        public static void SetValues(string productCode, IDictionary<string, string> values)
        {
            using (RegistryKey key = Open(productCode, null, true))
            {
                foreach (KeyValuePair<string, string> v in values)
                    key.SetValue(v.Key, v.Value ?? string.Empty);
            }
        }

        /// <summary>Removes everything recorded about a product.</summary>
        public static void Remove(string productCode)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(s_ProductsKey, true))
            {
                if (key != null && Normalize(productCode) != null)
                    key.DeleteSubKeyTree(Normalize(productCode), false);
            }
        }

        /// <summary>The properties recorded at the end of the last installation.</summary>
        public static Dictionary<string, string> GetProperties(string productCode)
        {
            Dictionary<string, string> result = new Dictionary<string, string>(StringComparer.Ordinal);
            using (RegistryKey key = Open(productCode, "Properties", false))
            {
                if (key != null)
                {
                    foreach (string name in key.GetValueNames())
                        result[name] = key.GetValue(name) as string;
                }
            }
            return result;
        }

        /// <summary>Records the properties (replacing the earlier ones).</summary>
        public static void SetProperties(string productCode, IDictionary<string, string> properties)
        {
            using (RegistryKey product = Open(productCode, null, true))
            {
                product.DeleteSubKeyTree("Properties", false);
                using (RegistryKey key = product.CreateSubKey("Properties"))
                {
                    foreach (KeyValuePair<string, string> p in properties)
                        key.SetValue(p.Key, p.Value ?? string.Empty);
                }
            }
        }

        /// <summary>The recorded installed state of each feature (empty for a product not installed).</summary>
        public static Dictionary<string, INSTALLSTATE> GetFeatureStates(string productCode)
        {
            Dictionary<string, INSTALLSTATE> result = new Dictionary<string, INSTALLSTATE>(StringComparer.Ordinal);
            using (RegistryKey key = Open(productCode, "Features", false))
            {
                if (key != null)
                {
                    foreach (string name in key.GetValueNames())
                        result[name] = (INSTALLSTATE)Convert.ToInt32(key.GetValue(name));
                }
            }
            return result;
        }

        /// <summary>Records the installed state of features.</summary>
        public static void SetFeatureStates(string productCode, IDictionary<string, INSTALLSTATE> states)
        {
            using (RegistryKey key = Open(productCode, "Features", true))
            {
                foreach (KeyValuePair<string, INSTALLSTATE> s in states)
                    key.SetValue(s.Key, (int)s.Value, RegistryValueKind.DWord);
            }
        }

        #endregion

        #region Registry values written by a product

        /// <summary>Registry values written for the product: id = "root\tkey\tname".</summary>
        public static Dictionary<string, string> GetRegistryEntries(string productCode)
        {
            Dictionary<string, string> result = new Dictionary<string, string>(StringComparer.Ordinal);
            using (RegistryKey key = Open(productCode, "Registry", false))
            {
                if (key != null)
                {
                    foreach (string name in key.GetValueNames())
                        result[name] = key.GetValue(name) as string;
                }
            }
            return result;
        }

        /// <summary>Records (value not null) or forgets (null) a registry value written for the product.</summary>
        public static void SetRegistryEntry(string productCode, string id, string entry)
        {
            using (RegistryKey key = Open(productCode, "Registry", true))
            {
                if (entry != null)
                    key.SetValue(id, entry);
                else
                    key.DeleteValue(id, false);
            }
        }

        #endregion

        #region Patches

        /// <summary>Codes of the patches recorded for the product.</summary>
        public static List<string> GetPatches(string productCode)
        {
            using (RegistryKey key = Open(productCode, "Patches", false))
                return Codes(key);
        }

        /// <summary>A recorded value of a patch of the product (null if unknown).</summary>
        public static string GetPatchValue(string productCode, string patchCode, string name)
        {
            if (Normalize(patchCode) == null)
                return null;
            using (RegistryKey key = Open(productCode, "Patches\\" + Normalize(patchCode), false))
                return key == null ? null : key.GetValue(name) as string;
        }

        /// <summary>Records a patch of the product.</summary>
        public static void SetPatch(string productCode, string patchCode, IDictionary<string, string> values)
        {
            using (RegistryKey key = Open(productCode, "Patches\\" + Normalize(patchCode), true))
            {
                foreach (KeyValuePair<string, string> v in values)
                    key.SetValue(v.Key, v.Value ?? string.Empty);
            }
        }

        #endregion

        #region Helpers

        /// <summary>The subkey names as normalized codes (Mono's registry keeps key names in lower case).</summary>
        private static List<string> Codes(RegistryKey key)
        {
            List<string> result = new List<string>();
            foreach (string name in key == null ? new string[0] : key.GetSubKeyNames())
            {
                if (Normalize(name) != null)
                    result.Add(Normalize(name));
            }
            return result;
        }

        private static RegistryKey Open(string productCode, string subKey, bool create)
        {
            string code = Normalize(productCode);
            if (code == null)
            {
                if (create)
                    throw new ArgumentException("Invalid product code: " + productCode);
                return null;
            }
            string path = s_ProductsKey + "\\" + code + (subKey == null ? string.Empty : "\\" + subKey);
            if (create)
                return Registry.LocalMachine.CreateSubKey(path);
            if (subKey != null && !IsInstalled(code))
                return null;
            return Registry.LocalMachine.OpenSubKey(path);
        }

        #endregion
    }
}
