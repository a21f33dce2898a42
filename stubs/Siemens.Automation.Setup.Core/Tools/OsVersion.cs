// Stand-in for Siemens.Automation.Setup.Core.Tools.OsVersion of the maker's library Siemens.Automation.Setup.Core (not served anywhere).
// Reads the running operating system: version from Environment.OSVersion, on Windows product type, suite mask and
// product info from kernel32 (GetVersionEx, GetProductInfo); elsewhere those are 0 and the name is the platform's.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Siemens.Automation.Setup.Core.Tools
{
    /// <summary>
    /// Version and edition of the operating system.
    /// </summary>
    public class OsVersion
    {
        /// <summary>Reads the running operating system.</summary>
        public OsVersion()
        {
            OperatingSystem os = Environment.OSVersion;
            Version = os.Version;
            Platform = Environment.Is64BitOperatingSystem ? OsPlatform.Windows64 : OsPlatform.Windows32;
            Description = os.VersionString;
            if (os.Platform == PlatformID.Win32NT)
            {
                OsVersionInfoEx info = new OsVersionInfoEx();
                info.dwOSVersionInfoSize = Marshal.SizeOf(typeof(OsVersionInfoEx));
                if (GetVersionEx(ref info))
                {
                    ServicePack = info.wServicePackMajor;
                    Mask = info.wSuiteMask;
                    Product = info.wProductType;
                }
                int productInfo;
                if (Version.Major >= 6 && GetProductInfo(Version.Major, Version.Minor, ServicePack, 0, out productInfo))
                    ProductInfo = productInfo;
                SKU = ProductInfo;
                Name = GetWindowsName(Version, Product);
                Alias = Name.Replace("Win", "Windows");
            }
            else
            {
                Name = os.Platform.ToString();
                Alias = Name;
            }
        }

        #region properties
        /// <summary>Version number of the operating system.</summary>
        public Version Version { get; private set; }

        /// <summary>Short name as LANLENOR.ini's OSAllowed lists it, e.g. "Win10", "Win2016".</summary>
        public string Name { get; private set; }

        /// <summary>Long name, e.g. "Windows10".</summary>
        public string Alias { get; private set; }

        /// <summary>Description of the operating system.</summary>
        public string Description { get; private set; }

        /// <summary>32 or 64 bit.</summary>
        public OsPlatform Platform { get; private set; }

        /// <summary>Major number of the installed service pack.</summary>
        public int ServicePack { get; private set; }

        /// <summary>Stock keeping unit (edition), as GetProductInfo returns it.</summary>
        public int SKU { get; private set; }

        /// <summary>Suite mask (OSVERSIONINFOEX.wSuiteMask).</summary>
        public int Mask { get; private set; }

        /// <summary>Product type (1 workstation, 2 domain controller, 3 server).</summary>
        public int Product { get; private set; }

        /// <summary>Product info (edition) of GetProductInfo.</summary>
        public int ProductInfo { get; private set; }
        #endregion

        /// <summary>Lines describing the operating system for the log.</summary>
        public List<string> GetStringRepresentation()
        {
            return new List<string>
            {
                "Operating system: " + Description,
                string.Format("Name: {0}; Alias: {1}; Version: {2}; Platform: {3}", Name, Alias, Version, Platform),
                string.Format("Service pack: {0}; SKU: {1}; Suite mask: {2}; Product type: {3}; Product info: {4}", ServicePack, SKU, Mask, Product, ProductInfo)
            };
        }

        #region private
        private static string GetWindowsName(Version v, int productType)
        {
            bool server = productType > 1;
            int build = v.Build;
            switch (v.Major * 10 + v.Minor)
            {
                case 51: return "WinXP";
                case 52: return server ? "Win2003" : "WinXP";
                case 60: return server ? "Win2008" : "WinVista";
                case 61: return server ? "Win2008R2" : "Win7";
                case 62: return server ? "Win2012" : "Win8";
                case 63: return server ? "Win2012R2" : "Win81";
                case 100:
                    if (server)
                        return build >= 20348 ? "Win2022" : build >= 17763 ? "Win2019" : "Win2016";
                    return build >= 22000 ? "Win11" : "Win10";
                default: return "Win" + v.Major + v.Minor;
            }
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct OsVersionInfoEx
        {
            public int dwOSVersionInfoSize;
            public int dwMajorVersion;
            public int dwMinorVersion;
            public int dwBuildNumber;
            public int dwPlatformId;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string szCSDVersion;
            public short wServicePackMajor;
            public short wServicePackMinor;
            public short wSuiteMask;
            public byte wProductType;
            public byte wReserved;
        }

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        private static extern bool GetVersionEx(ref OsVersionInfoEx info);

        [DllImport("kernel32.dll")]
        private static extern bool GetProductInfo(int major, int minor, int spMajor, int spMinor, out int productType);
        #endregion
    }
}
