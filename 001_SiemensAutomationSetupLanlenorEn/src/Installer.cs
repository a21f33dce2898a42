using System;
using Siemens.Automation.Setup.Core;

namespace Siemens.Automation.Setup.Lanlenor.Engine
{
    /// <summary>
    /// Coordinates the setup: creates the engine's parts from the command line and sets them going.
    /// </summary>
    public class Installer : MessageSender
    {
        #region private members
        private static Commandline s_CommandLine;
        #endregion

        #region public static properties
        /// <summary>
        /// The parsed command line of this setup run.
        /// </summary>
        public static Commandline CommandLine
        {
            get { return s_CommandLine; }
        }

        /// <summary>
        /// True once <see cref="InitInstaller"/> ran.
        /// </summary>
        public static bool IsInitialized
        {
            get { return s_CommandLine != null; }
        }
        #endregion

        #region public static methods
        /// <summary>
        /// Initializes the installer from the command line.
        /// </summary>
        /// <param name="args">the command line arguments</param>
        public static void InitInstaller(string[] args)
        {
            s_CommandLine = new Commandline(args ?? new string[0]);
        }
        #endregion
    }
}
