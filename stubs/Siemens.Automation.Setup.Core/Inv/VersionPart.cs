// Stand-in for Siemens.Automation.Setup.Core.VersionPart of the maker's library Siemens.Automation.Setup.Core (not served anywhere).
namespace Siemens.Automation.Setup.Core
{
    /// <summary>
    /// The parts of a version number (index into <see cref="CVersion"/>).
    /// </summary>
    public enum VersionPart
    {
        /// <summary>first part</summary>
        Major = 0,
        /// <summary>second part</summary>
        Minor = 1,
        /// <summary>third part</summary>
        Build = 2,
    }
}
