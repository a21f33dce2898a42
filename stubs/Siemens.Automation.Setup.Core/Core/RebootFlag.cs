// Stand-in for Siemens.Automation.Setup.Core.RebootFlag of the maker's library Siemens.Automation.Setup.Core (not served anywhere).
// Written from the engine's callers; spellings of one meaning share a value.
namespace Siemens.Automation.Setup.Core
{
    /// <summary>
    /// Reboot request of an installation step.
    /// </summary>
    public enum RebootFlag
    {
        /// <summary>No reboot.</summary>
        None = 0, NotRequested = 0,
        /// <summary>Reboot needed after all steps.</summary>
        RebootRequired = 1, RebootRequest = 1, Pending = 1, RebootAfterAll = 1,
        /// <summary>Reboot needed; the current unit runs again after it.</summary>
        Later = 2, CallCurrentAfterReboot = 2,
        /// <summary>Reboot needed; the setup goes on with the next unit after it.</summary>
        CallNextAfterReboot = 3,
        /// <summary>The step already initiated a reboot.</summary>
        Initiated = 4,
        /// <summary>A prerequisite needs a reboot now.</summary>
        PrepReqReboot = 5, Immediate = 5,
        /// <summary>A prerequisite needs a reboot now, without registering the setup to go on.</summary>
        PrepReqRebootNoReg = 6
    }
}
