/*
 * Icon states for a node, covering install status, pending actions, folders and problems.
 */
namespace Siemens.Automation.Setup.Lanlenor.Engine.Prod
{
    public enum NodeIconMode : int
    {
        /// <summary>
        /// Zero, so it is the default of an unset field.
        /// </summary>
        Unknown,
        NotInstalled,
        InstalledOlder,
        Installed,
        InstalledNewer,
        Install,
        Upgrade,
        Repair,
        Uninstall,
        Folder,
        Problem,
    }
}
