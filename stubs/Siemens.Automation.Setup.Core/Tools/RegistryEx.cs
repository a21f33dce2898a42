// Stand-in for Siemens.Automation.Setup.Core.Tools.RegistryEx of the maker's library Siemens.Automation.Setup.Core (not served anywhere).
// Registry access by full paths ("HKEY_LOCAL_MACHINE\SOFTWARE\...\ValueName") over Microsoft.Win32.Registry.
// Is64Mode selects the 64-bit registry view (else the 32-bit view); ReadOnlyAccess opens keys read-only and refuses writes.
using System;
using System.Collections.Generic;
using System.Globalization;
using Microsoft.Win32;

namespace Siemens.Automation.Setup.Core.Tools
{
    /// <summary>
    /// Static registry helper working on full registry paths.
    /// </summary>
    public static class RegistryEx
    {
        #region public types
        /// <summary>Registry roots with the numbers of Windows Installer's RegLocator table (a 64-bit root adds 10).</summary>
        public enum MsiRootKey
        {
            ClassesRoot = 0, HKCR = 0,
            CurrentUser = 1, HKCU = 1,
            LocalMachine = 2, HKLM = 2, HkeyLocalMachine = 2, HKey_LocalMachine = 2,
            Users = 3, HKU = 3,
            /// <summary>HKEY_LOCAL_MACHINE in the native (64-bit) view.</summary>
            HklmNative = 12
        }

        /// <summary>Registry keys (below HKEY_LOCAL_MACHINE) that Siemens setups use.</summary>
        public enum KnownSiemensKeys
        {
            Setup,
            SoftwareSiemensSetup,
            AppAccess,
            AsInstalledSw,
            AsProductConfigurationGlobalInstalledSetups,
            Uninstall,
            UninstallRoot,
            SharedPath
        }
        #endregion

        #region private members
        private static readonly string[] s_RootNames = { "HKEY_CLASSES_ROOT", "HKEY_CURRENT_USER", "HKEY_LOCAL_MACHINE", "HKEY_USERS" };
        private static readonly string[] s_RootShortNames = { "HKCR", "HKCU", "HKLM", "HKU" };
        private static readonly RegistryHive[] s_Hives = { RegistryHive.ClassesRoot, RegistryHive.CurrentUser, RegistryHive.LocalMachine, RegistryHive.Users };
        #endregion

        #region properties
        /// <summary>True: keys are opened in the 64-bit registry view, else in the 32-bit view.</summary>
        public static bool Is64Mode { get; set; }

        /// <summary>True: keys are opened read-only and write or delete calls fail.</summary>
        public static bool ReadOnlyAccess { get; set; }
        #endregion

        #region names and paths
        /// <summary>Full name of a root key, e.g. "HKEY_LOCAL_MACHINE".</summary>
        public static string GetRootKeyName(MsiRootKey root)
        {
            return GetRootKeyName((int)root);
        }

        /// <summary>Full name of a root key given by its RegLocator number (0..3, plus 10 for 64-bit).</summary>
        public static string GetRootKeyName(int root)
        {
            return s_RootNames[root % 10];
        }

        /// <summary>Path of a known Siemens key relative to HKEY_LOCAL_MACHINE.</summary>
        public static string GetKnownSiemensKey(KnownSiemensKeys key)
        {
            switch (key)
            {
                case KnownSiemensKeys.Setup:
                case KnownSiemensKeys.SoftwareSiemensSetup:
                    return @"SOFTWARE\Siemens\Setup";
                case KnownSiemensKeys.AppAccess:
                case KnownSiemensKeys.AsInstalledSw:
                    return @"SOFTWARE\Siemens\Automation\_InstalledSW";
                case KnownSiemensKeys.AsProductConfigurationGlobalInstalledSetups:
                    return @"SOFTWARE\Siemens\AS Product Configuration\Global\InstalledSetups";
                case KnownSiemensKeys.SharedPath:
                    return @"SOFTWARE\Siemens\Shared Tools";
                default:
                    return @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
            }
        }

        /// <summary>True if the path starts with a root key name (full or short).</summary>
        public static bool IsRooted(string path)
        {
            return FindRoot(path) >= 0;
        }

        /// <summary>The path without its root key name.</summary>
        public static string GetRelativePath(string path)
        {
            path = Separated(path);
            int root = FindRoot(path);
            if (root < 0)
                return path.TrimStart('\\');
            int slash = path.IndexOf('\\');
            return slash < 0 ? string.Empty : path.Substring(slash + 1).Trim('\\');
        }
        #endregion

        #region keys
        /// <summary>Opens a key (writable unless ReadOnlyAccess); null if it does not exist. The caller disposes it.</summary>
        public static RegistryKey GetKey(string keyPath)
        {
            return OpenKey(keyPath, !ReadOnlyAccess);
        }

        /// <summary>True if the key exists.</summary>
        public static bool KeyExists(string keyPath)
        {
            using (RegistryKey key = OpenKey(keyPath, false))
            {
                return key != null;
            }
        }

        /// <summary>Names of the sub keys (empty if the key does not exist).</summary>
        public static List<string> GetSubKeyNames(string keyPath)
        {
            using (RegistryKey key = OpenKey(keyPath, false))
            {
                return key == null ? new List<string>() : new List<string>(key.GetSubKeyNames());
            }
        }

        /// <summary>Names of the values (empty if the key does not exist).</summary>
        public static List<string> GetValueNames(string keyPath)
        {
            using (RegistryKey key = OpenKey(keyPath, false))
            {
                return key == null ? new List<string>() : new List<string>(key.GetValueNames());
            }
        }

        /// <summary>Deletes a key with its sub keys (a bundle's entry with its Products key, a component with its Clients); false if it does not exist.</summary>
        public static bool DeleteKey(string keyPath)
        {
            return DeleteKey(keyPath, true);
        }

        /// <summary>Deletes a key, with <paramref name="recursive"/> also its sub keys.</summary>
        public static bool DeleteKey(string keyPath, bool recursive)
        {
            string parentPath, name;
            SplitLast(keyPath.TrimEnd('\\'), out parentPath, out name);
            using (RegistryKey parent = ReadOnlyAccess ? null : OpenKey(parentPath, true))
            {
                if (parent == null || string.IsNullOrEmpty(name))
                    return false;
                try
                {
                    if (recursive)
                        parent.DeleteSubKeyTree(name, false);
                    else
                        parent.DeleteSubKey(name, false);
                    return true;
                }
                catch (InvalidOperationException)
                {
                    return false; // has sub keys
                }
            }
        }
        #endregion

        #region values
        /// <summary>True if the value (last part of the path) exists in its key.</summary>
        public static bool ValueExists(string valuePath)
        {
            string keyPath, name;
            SplitLast(valuePath, out keyPath, out name);
            using (RegistryKey key = OpenKey(keyPath, false))
            {
                return key != null && key.GetValue(name) != null;
            }
        }

        /// <summary>Reads a value and converts it to <typeparamref name="T"/>; <paramref name="defaultValue"/> if it does not exist or does not convert.</summary>
        public static T GetValue<T>(string valuePath, T defaultValue)
        {
            string keyPath, name;
            SplitLast(valuePath, out keyPath, out name);
            object raw;
            using (RegistryKey key = OpenKey(keyPath, false))
            {
                raw = key == null ? null : key.GetValue(name);
            }
            return raw == null ? defaultValue : Convert(raw, defaultValue);
        }

        /// <summary>Writes a value; the last part of <paramref name="valuePath"/> is the value name. Creates the key.</summary>
        public static bool WriteValue(string valuePath, object value)
        {
            string keyPath, name;
            SplitLast(valuePath, out keyPath, out name);
            return WriteValue(keyPath, name, value);
        }

        /// <summary>Writes a value into a key (created if missing): string, int, long, byte[] or string[].</summary>
        public static bool WriteValue(string keyPath, string valueName, object value)
        {
            if (ReadOnlyAccess || value == null)
                return false;
            using (RegistryKey key = CreateKey(keyPath))
            {
                if (key == null)
                    return false;
                if (value is long)
                    key.SetValue(valueName, value, RegistryValueKind.QWord);
                else
                    key.SetValue(valueName, value);
                return true;
            }
        }

        /// <summary>Deletes a value; false if it does not exist.</summary>
        public static bool DeleteValue(string valuePath)
        {
            string keyPath, name;
            SplitLast(valuePath, out keyPath, out name);
            using (RegistryKey key = ReadOnlyAccess ? null : OpenKey(keyPath, true))
            {
                if (key == null || key.GetValue(name) == null)
                    return false;
                key.DeleteValue(name, false);
                return true;
            }
        }
        #endregion

        #region private methods
        /// <summary>
        /// Key paths the engine builds with Path.Combine have '\' on Windows but '/' on Linux: both separate keys here.
        /// </summary>
        private static string Separated(string path)
        {
            return path == null ? null : path.Replace('/', '\\');
        }

        private static int FindRoot(string path)
        {
            if (string.IsNullOrEmpty(path))
                return -1;
            string first = Separated(path).TrimStart('\\').Split('\\')[0];
            for (int i = 0; i < s_RootNames.Length; i++)
            {
                if (string.Equals(first, s_RootNames[i], StringComparison.OrdinalIgnoreCase)
                    || string.Equals(first, s_RootShortNames[i], StringComparison.OrdinalIgnoreCase))
                    return i;
            }
            return -1;
        }

        private static RegistryKey OpenBase(string path)
        {
            int root = FindRoot(path);
            return RegistryKey.OpenBaseKey(s_Hives[root < 0 ? 2 : root], Is64Mode ? RegistryView.Registry64 : RegistryView.Registry32);
        }

        private static RegistryKey OpenKey(string keyPath, bool writable)
        {
            if (keyPath == null)
                return null;
            using (RegistryKey root = OpenBase(keyPath))
            {
                string relative = GetRelativePath(keyPath.TrimEnd('\\'));
                return relative.Length == 0 ? root.OpenSubKey(string.Empty, writable) : root.OpenSubKey(relative, writable);
            }
        }

        private static RegistryKey CreateKey(string keyPath)
        {
            using (RegistryKey root = OpenBase(keyPath))
            {
                return root.CreateSubKey(GetRelativePath(keyPath.TrimEnd('\\')));
            }
        }

        private static void SplitLast(string path, out string parent, out string last)
        {
            path = Separated(path);
            int slash = path.LastIndexOf('\\');
            parent = slash < 0 ? string.Empty : path.Substring(0, slash);
            last = slash < 0 ? path : path.Substring(slash + 1);
        }

        private static T Convert<T>(object raw, T defaultValue)
        {
            if (raw is T)
                return (T)raw;
            string text = raw is string[] ? string.Join(";", (string[])raw) : string.Format(CultureInfo.InvariantCulture, "{0}", raw);
            if (typeof(T) == typeof(string))
                return (T)(object)text;
            if (typeof(T) == typeof(CVersion))
                return CVersion.IsValidVersionString(text) ? (T)(object)new CVersion(text) : defaultValue;
            return General.ConvertString(text, defaultValue);
        }
        #endregion
    }
}
