// Stand-in for Siemens.Automation.Setup.Core.Tools.General of the maker's library Siemens.Automation.Setup.Core (not served anywhere).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Management;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace Siemens.Automation.Setup.Core.Tools
{
    /// <summary>
    /// General helpers: registry/file path joining, string conversion, memory and process queries.
    /// </summary>
    public static class General
    {
        #region public types
        /// <summary>Physical memory of the machine in bytes (the fields the callers read of Windows' MEMORYSTATUSEX).</summary>
        public struct MemoryStatusEx
        {
            /// <summary>Total physical memory.</summary>
            public ulong TotalPhys;
            /// <summary>Available physical memory.</summary>
            public ulong AvailPhys;
        }
        #endregion

        #region paths and strings
        /// <summary>Joins path parts with single backslashes (registry and Windows file paths).</summary>
        public static string CombinePath(params string[] parts)
        {
            string result = string.Empty;
            foreach (string part in parts)
            {
                if (string.IsNullOrEmpty(part))
                    continue;
                result = result.Length == 0 ? part : result.TrimEnd('\\') + "\\" + part.TrimStart('\\');
            }
            return result;
        }

        /// <summary>Converts a string to <typeparamref name="T"/>; bool accepts 1/0, true/false, yes/no, on/off. Returns <paramref name="defaultValue"/> if it cannot.</summary>
        public static T ConvertString<T>(string value, T defaultValue)
        {
            if (string.IsNullOrEmpty(value))
                return defaultValue;
            string text = value.Trim();
            if (typeof(T) == typeof(bool))
            {
                switch (text.ToLowerInvariant())
                {
                    case "1": case "true": case "yes": case "on": return (T)(object)true;
                    case "0": case "false": case "no": case "off": return (T)(object)false;
                    default: return defaultValue;
                }
            }
            try
            {
                if (typeof(T).IsEnum)
                    return (T)Enum.Parse(typeof(T), text, true);
                return (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
            }
            catch (FormatException) { return defaultValue; }
            catch (InvalidCastException) { return defaultValue; }
            catch (OverflowException) { return defaultValue; }
            catch (ArgumentException) { return defaultValue; }
        }

        /// <summary>Converts a string to <typeparamref name="T"/>, default(T) if it cannot.</summary>
        public static T ConvertString<T>(string value)
        {
            return ConvertString(value, default(T));
        }

        /// <summary>Converts a list of LCIDs ("1031,1033") to the two-letter language codes of older Siemens setups ("DE,EN"); unknown LCIDs stay as they are.</summary>
        public static string ConvertToOldStyleLanguages(string lcids)
        {
            if (string.IsNullOrEmpty(lcids))
                return lcids;
            List<string> result = new List<string>();
            foreach (string part in lcids.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int lcid;
                string code = part.Trim();
                if (int.TryParse(code, out lcid))
                {
                    try { code = new CultureInfo(lcid).TwoLetterISOLanguageName.ToUpperInvariant(); }
                    catch (ArgumentException) { }
                }
                result.Add(code);
            }
            return string.Join(",", result.ToArray());
        }
        #endregion

        #region system queries
        /// <summary>True if the current user is an administrator (root on Unix).</summary>
        public static bool UserIsAdministrator()
        {
            using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
            {
                return new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator);
            }
        }

        /// <summary>Physical memory from the operating system (GlobalMemoryStatusEx on Windows, /proc/meminfo on Linux).</summary>
        public static MemoryStatusEx GetPhysicalMemoryAmountApi()
        {
            MemoryStatusEx result = new MemoryStatusEx();
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                NativeMemoryStatusEx status = new NativeMemoryStatusEx();
                status.dwLength = (uint)Marshal.SizeOf(typeof(NativeMemoryStatusEx));
                if (GlobalMemoryStatusEx(ref status))
                {
                    result.TotalPhys = status.ullTotalPhys;
                    result.AvailPhys = status.ullAvailPhys;
                }
            }
            else if (File.Exists("/proc/meminfo"))
            {
                foreach (string line in File.ReadAllLines("/proc/meminfo"))
                {
                    string[] fields = line.Split(new[] { ' ', ':' }, StringSplitOptions.RemoveEmptyEntries);
                    ulong kb;
                    if (fields.Length < 2 || !ulong.TryParse(fields[1], out kb))
                        continue;
                    if (fields[0] == "MemTotal")
                        result.TotalPhys = kb * 1024;
                    else if (fields[0] == "MemAvailable")
                        result.AvailPhys = kb * 1024;
                }
            }
            return result;
        }

        /// <summary>Total physical memory from WMI (Win32_ComputerSystem.TotalPhysicalMemory); 0 where WMI is not available.</summary>
        public static ulong GetPhysicalMemoryAmountWmi()
        {
            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT TotalPhysicalMemory FROM Win32_ComputerSystem"))
                {
                    foreach (ManagementBaseObject item in searcher.Get())
                        return Convert.ToUInt64(item["TotalPhysicalMemory"], CultureInfo.InvariantCulture);
                }
            }
            catch (ManagementException)
            {
                // WMI failed: the callers use the API value instead
            }
            catch (NotImplementedException)
            {
                // no WMI in Mono
            }
            return 0;
        }

        /// <summary>File names (e.g. "notepad.exe") of the running processes selected by <paramref name="flags"/>.</summary>
        public static List<string> GetRunningProcessFiles(RunningProcessInfoFlags flags)
        {
            List<string> result = new List<string>();
            RunningProcessList list = new RunningProcessList(flags);
            foreach (RunningProcess process in list)
            {
                if (!result.Contains(process.Name))
                    result.Add(process.Name);
            }
            return result;
        }
        #endregion

        #region native
        [StructLayout(LayoutKind.Sequential)]
        private struct NativeMemoryStatusEx
        {
            public uint dwLength;
            public uint dwMemoryLoad;
            public ulong ullTotalPhys;
            public ulong ullAvailPhys;
            public ulong ullTotalPageFile;
            public ulong ullAvailPageFile;
            public ulong ullTotalVirtual;
            public ulong ullAvailVirtual;
            public ulong ullAvailExtendedVirtual;
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool GlobalMemoryStatusEx(ref NativeMemoryStatusEx buffer);
        #endregion
    }
}
