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
            int exitCode = Installer.Run(args);
            // An exception from Run skips both lines.
            Console.WriteLine("Log file: " + LogFile.GetInstance().FullPath);
            Console.WriteLine("Exit code: " + exitCode);
            // Main's return value becomes the process exit code of LANLENOR.exe.
            return exitCode;
        }
    }
}
