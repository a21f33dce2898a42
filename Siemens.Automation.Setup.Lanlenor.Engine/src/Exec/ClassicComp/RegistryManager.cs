using System.Collections.Generic;
using Siemens.Automation.Setup.Core.Tools;

namespace Siemens.Automation.Setup.Lanlenor.Engine.Exec.ClassicComp
{
    /// <summary>
    /// Registration of the classic global components under HKLM\SOFTWARE\SIEMENS\AUTSW\&lt;RK_AUTSW key&gt;:
    /// the value Release (set while installed), the value UninstallString and the subkey Clients whose
    /// value names are the client entries (the plus packages using the component).
    /// Honors RegistryEx.Is64Mode.
    /// </summary>
    public static class RegistryManager
    {
        #region constants
        private const string s_AutswKey = @"SOFTWARE\SIEMENS\AUTSW";
        private const string s_Clients = "Clients";
        #endregion

        /// <summary>Full registry path of the component key.</summary>
        public static string GetComponentKey(string rkAutswKey)
        {
            // Uses the LocalMachine root name, so the path is HKLM root +
            // "\SOFTWARE\SIEMENS\AUTSW\" + key.
            return RegistryEx.GetRootKeyName(RegistryEx.MsiRootKey.LocalMachine) + @"\" + s_AutswKey + @"\" + rkAutswKey;
        }

        /// <summary>The installed release of the component, null if not installed.</summary>
        public static string GetReleaseOfComponent(string rkAutswKey)
        {
            return RegistryEx.GetValue<string>(General.CombinePath(GetComponentKey(rkAutswKey), "Release"), null);
        }

        /// <summary>True if the component has a release registered.</summary>
        public static bool IsComponentInstalled(string rkAutswKey)
        {
            // An empty Release value counts as not installed, the same as a missing one.
            return !string.IsNullOrEmpty(GetReleaseOfComponent(rkAutswKey));
        }

        /// <summary>The client entries of the component (empty if none).</summary>
        public static string[] GetClientEntries(string rkAutswKey)
        {
            // Only the value names of Clients are read. Their data is ignored.
            string key = General.CombinePath(GetComponentKey(rkAutswKey), s_Clients);
            if (!RegistryEx.KeyExists(key))
                return new string[0];
            List<string> names = RegistryEx.GetValueNames(key);
            // Callers never get null. A missing key or a null name list both give an empty array.
            return names == null ? new string[0] : names.ToArray();
        }

        /// <summary>The uninstall command line of the component, null if none.</summary>
        public static string GetUninstallString(string rkAutswKey)
        {
            return RegistryEx.GetValue<string>(General.CombinePath(GetComponentKey(rkAutswKey), "UninstallString"), null);
        }

        /// <summary>True if the client entry is registered at the component.</summary>
        public static bool ClientEntryExists(string rkAutswKey, string clientEntry)
        {
            return RegistryEx.ValueExists(General.CombinePath(General.CombinePath(GetComponentKey(rkAutswKey), s_Clients), clientEntry));
        }

        /// <summary>Deletes the whole registration of the component; true if it is gone.</summary>
        public static bool RemoveComponentEntry(string rkAutswKey)
        {
            string key = GetComponentKey(rkAutswKey);
            // The result reflects the registry after the attempt, so it is also true when the key
            // never existed.
            if (RegistryEx.KeyExists(key))
                RegistryEx.DeleteKey(key);
            return !RegistryEx.KeyExists(key);
        }

        /// <summary>Deletes the client entry; true if it is gone.</summary>
        public static bool RemoveClientEntry(string rkAutswKey, string clientEntry)
        {
            string value = General.CombinePath(General.CombinePath(GetComponentKey(rkAutswKey), s_Clients), clientEntry);
            if (RegistryEx.ValueExists(value))
                RegistryEx.DeleteValue(value);
            // True also when the entry was not registered in the first place.
            return !RegistryEx.ValueExists(value);
        }

        /// <summary>
        /// Registers the client entry at the component. Without forceKeyCreation the component key must
        /// exist already. True if the entry is registered.
        /// </summary>
        public static bool AddClientEntry(string rkAutswKey, string clientEntry, bool forceKeyCreation)
        {
            // Without forceKeyCreation, adding a client never creates the component key for an
            // unregistered component.
            if (!forceKeyCreation && !RegistryEx.KeyExists(GetComponentKey(rkAutswKey)))
                return false;
            string value = General.CombinePath(General.CombinePath(GetComponentKey(rkAutswKey), s_Clients), clientEntry);
            // The data is an empty string. Only the value name marks the client, which matches
            // GetClientEntries.
            RegistryEx.WriteValue(value, string.Empty);
            return RegistryEx.ValueExists(value);
        }
    }
}
