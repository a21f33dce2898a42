using System;
using Siemens.Automation.Setup.Core;

namespace Siemens.Automation.Setup.Lanlenor.Engine.Start
{
    /// <summary>
    /// The start of LANLENOR.exe.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Runs the setup with the given command line and returns its exit code.
        /// </summary>
        public static int Main(string[] args)
        {
            MessageSender.AllMessages += (sender, e) => Console.WriteLine(e.ToString());
            Installer.InitInstaller(args);
            foreach (string line in Installer.CommandLine.GetStringRepresentation())
                Console.WriteLine(line);
            Console.WriteLine("UI level: " + Installer.CommandLine.UiLevel);
            return (int)InstallerError.Success;
        }
    }
}
