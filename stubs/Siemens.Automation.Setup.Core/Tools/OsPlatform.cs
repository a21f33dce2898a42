// Stand-in for Siemens.Automation.Setup.Core.Tools.OsPlatform of the maker's library Siemens.Automation.Setup.Core (not served anywhere).
namespace Siemens.Automation.Setup.Core.Tools
{
    /// <summary>
    /// Bitness of the operating system.
    /// </summary>
    public enum OsPlatform
    {
        /// <summary>32-bit operating system.</summary>
        Windows32 = 0,
        /// <summary>64-bit (x64) operating system.</summary>
        Windows64 = 1, X64 = 1, AMD64 = 1
    }
}
