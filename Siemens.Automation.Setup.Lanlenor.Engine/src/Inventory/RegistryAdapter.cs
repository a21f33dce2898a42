using System;

namespace Siemens.Automation.Setup.Lanlenor.Engine.Inventory
{
    /// <summary>
    /// Holds the registry access rights that <see cref="IRegistryAdapter"/> names.
    /// </summary>
    public static class RegistryAdapter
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
    }
}
