using System;
using System.Collections.Generic;
using Microsoft.Win32;

namespace Siemens.Automation.Setup.Lanlenor.Engine.Inventory
{
    /// <summary>
    /// Reads the 32-bit and the 64-bit registry views (for instances of classic products) through Microsoft.Win32.
    /// </summary>
    public class RegistryAdapter : IRegistryAdapter
    {
        #region RegSAM

        /// <summary>
        /// Registry access rights (REGSAM); the WOW64 flags select the registry view.
        /// </summary>
        [Flags]
        public enum RegSAM
        {
            /// <summary>KEY_QUERY_VALUE</summary>
            QueryValue = 0x0001,
            /// <summary>KEY_ENUMERATE_SUB_KEYS</summary>
            EnumerateSubKeys = 0x0008,
            /// <summary>KEY_WOW64_64KEY: the 64-bit view</summary>
            WOW64_64Key = 0x0100,
            /// <summary>KEY_WOW64_32KEY: the 32-bit view</summary>
            WOW64_32Key = 0x0200,
            /// <summary>KEY_READ</summary>
            Read = 0x20019,
        }

        #endregion

        #region hive handles

        /// <summary>Predefined handle of HKEY_CLASSES_ROOT.</summary>
        public static readonly UIntPtr HKEY_CLASSES_ROOT = new UIntPtr(0x80000000u);
        /// <summary>Predefined handle of HKEY_CURRENT_USER.</summary>
        public static readonly UIntPtr HKEY_CURRENT_USER = new UIntPtr(0x80000001u);
        /// <summary>Predefined handle of HKEY_LOCAL_MACHINE.</summary>
        public static readonly UIntPtr HKEY_LOCAL_MACHINE = new UIntPtr(0x80000002u);
        /// <summary>Predefined handle of HKEY_USERS.</summary>
        public static readonly UIntPtr HKEY_USERS = new UIntPtr(0x80000003u);

        #endregion

        #region IRegistryAdapter

        /// <summary>
        /// Names of the subkeys of <paramref name="inKeyName"/> in the view given by <paramref name="in32or64key"/>.
        /// </summary>
        public List<string> Get64BitRegSubKeys(UIntPtr inHive, string inKeyName, RegSAM in32or64key)
        {
            using (RegistryKey key = OpenKey(inHive, inKeyName, GetView(in32or64key)))
            {
                return key == null ? new List<string>() : new List<string>(key.GetSubKeyNames());
            }
        }

        /// <summary>
        /// Names of the subkeys of a full path (e.g. HKEY_LOCAL_MACHINE\Software\...) in the 32-bit view.
        /// </summary>
        public List<string> Get32BitRegSubKeys(string regPath)
        {
            string subKey;
            UIntPtr hive = SplitPath(regPath, out subKey);
            return Get64BitRegSubKeys(hive, subKey, RegSAM.WOW64_32Key);
        }

        /// <summary>
        /// A value of a full registry path in the 32-bit view, or null.
        /// </summary>
        public string GetRegKey32(string regPath, string propertyName)
        {
            string subKey;
            UIntPtr hive = SplitPath(regPath, out subKey);
            return GetValue(hive, subKey, propertyName, RegistryView.Registry32);
        }

        /// <summary>
        /// A value in the 64-bit view, or null.
        /// </summary>
        public string GetRegKey64(UIntPtr inHive, string inKeyName, string inPropertyName)
        {
            return GetValue(inHive, inKeyName, inPropertyName, RegistryView.Registry64);
        }

        #endregion

        #region private methods

        private static RegistryView GetView(RegSAM sam)
        {
            if ((sam & RegSAM.WOW64_64Key) == RegSAM.WOW64_64Key)
            {
                return RegistryView.Registry64;
            }
            if ((sam & RegSAM.WOW64_32Key) == RegSAM.WOW64_32Key)
            {
                return RegistryView.Registry32;
            }
            return RegistryView.Default;
        }

        private static RegistryHive GetHive(UIntPtr hive)
        {
            switch (hive.ToUInt64())
            {
                case 0x80000000u: return RegistryHive.ClassesRoot;
                case 0x80000001u: return RegistryHive.CurrentUser;
                case 0x80000003u: return RegistryHive.Users;
                default: return RegistryHive.LocalMachine;
            }
        }

        private static UIntPtr SplitPath(string regPath, out string subKey)
        {
            string path = (regPath ?? string.Empty).Trim('\\');
            int pos = path.IndexOf('\\');
            string root = pos < 0 ? path : path.Substring(0, pos);
            subKey = pos < 0 ? string.Empty : path.Substring(pos + 1);
            switch (root.ToUpperInvariant())
            {
                case "HKEY_CLASSES_ROOT":
                case "HKCR":
                    return HKEY_CLASSES_ROOT;
                case "HKEY_CURRENT_USER":
                case "HKCU":
                    return HKEY_CURRENT_USER;
                case "HKEY_USERS":
                case "HKU":
                    return HKEY_USERS;
                case "HKEY_LOCAL_MACHINE":
                case "HKLM":
                    return HKEY_LOCAL_MACHINE;
                default:
                    subKey = path;
                    return HKEY_LOCAL_MACHINE;
            }
        }

        private static RegistryKey OpenKey(UIntPtr hive, string keyName, RegistryView view)
        {
            using (RegistryKey baseKey = RegistryKey.OpenBaseKey(GetHive(hive), view))
            {
                return string.IsNullOrEmpty(keyName) ? RegistryKey.OpenBaseKey(GetHive(hive), view) : baseKey.OpenSubKey(keyName, false);
            }
        }

        private static string GetValue(UIntPtr hive, string keyName, string valueName, RegistryView view)
        {
            using (RegistryKey key = OpenKey(hive, keyName, view))
            {
                object value = key == null ? null : key.GetValue(valueName);
                return value == null ? null : value.ToString();
            }
        }

        #endregion
    }
}
