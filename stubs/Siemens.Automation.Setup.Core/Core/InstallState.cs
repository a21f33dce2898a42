// Stand-in for Siemens.Automation.Setup.Core.InstallState of the maker's library Siemens.Automation.Setup.Core (not served anywhere).
// Written from the engine's callers. Values are ordered as the callers compare them:
// Product (Absent < installed < Source), ProductFeature (absent < incomplete/adv < Registered <= uninstallable < obsolete).
// Spellings of one meaning share a value: producers (InstallableItem, ProductInfo, MsiSetup, ProductFeature) and readers
// (TreeLogic, ProductComponent, SetupUnit, ...) use different names. Switch statements need Installed != IsSupersedable,
// IsUpdatable != IsUpgradable and distinct NotInstalled/InstalledOlder/InstalledSame/ProblemState/InstalledNewer.
namespace Siemens.Automation.Setup.Core
{
    /// <summary>
    /// Installation state of an installable item.
    /// </summary>
    public enum InstallState
    {
        /// <summary>State cannot be determined.</summary>
        Unknown = -1, Undefined = -1,
        /// <summary>Not installed (may be installed).</summary>
        Absent = 0, absent = 0, NotInstalled = 0, NotPresent = 0, InstallationPending = 0, AbsentInCache = 0, Install = 0,
        /// <summary>Optional, not installed.</summary>
        Optional = 1,
        /// <summary>Installed, but not all parts are in the required state.</summary>
        NotComplete = 2, incomplete = 2, ProblemState = 2,
        /// <summary>An older version is installed.</summary>
        IsUpdatable = 3, adv = 3, Update = 3, UpdatePending = 3, OlderVersion = 3, InstalledOlder = 3,
        /// <summary>An older version is installed that needs a major upgrade.</summary>
        IsUpgradable = 4,
        /// <summary>Registered as installed.</summary>
        Registered = 5,
        /// <summary>Installed in the available version.</summary>
        Installed = 6, uninstallable = 6, CorrectVersion = 6, InstalledSame = 6, Defined = 6, Reinstalled = 6,
        /// <summary>A newer version is installed.</summary>
        IsSupersedable = 7, obsolete = 7, NewerVersion = 7, InstalledNewer = 7, Greater = 7, HigherVersionFound = 7,
        Error_Downgrade = 7, DowngradePending = 7,
        /// <summary>Installed to run from source.</summary>
        Source = 8
    }
}
