// Stand-in for WinUpdPause.exe (Windows Update pause tool; Windows Update is a host service not found on Linux).
// It keeps the requested state where Windows keeps the automatic update policy: the registry value
// HKLM\SOFTWARE\Policies\Microsoft\Windows\WindowsUpdate\AU NoAutoUpdate (1 = paused, 0 = running).
using System;
using Microsoft.Win32;

namespace WinUpdPause
{
    public static class Program
    {
        private const string s_PolicyKey = @"SOFTWARE\Policies\Microsoft\Windows\WindowsUpdate\AU";

        /// <summary>
        /// Pauses (argument containing "pause" or "stop") or resumes (any other argument) the automatic updates.
        /// </summary>
        public static int Main(string[] args)
        {
            string command = args.Length > 0 ? args[0].ToLowerInvariant() : string.Empty;
            bool pause = command.Contains("pause") || command.Contains("stop");
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(s_PolicyKey))
            {
                key.SetValue("NoAutoUpdate", pause ? 1 : 0, RegistryValueKind.DWord);
            }
            Console.WriteLine("Windows Update " + (pause ? "paused" : "resumed"));
            return 0;
        }
    }
}
