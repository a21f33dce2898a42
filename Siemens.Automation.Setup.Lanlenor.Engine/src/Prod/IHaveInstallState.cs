/*
 * Contract for items exposing available and installed versions, an install state and a refresh
 * method.
 */
using Siemens.Automation.Setup.Core;

namespace Siemens.Automation.Setup.Lanlenor.Engine.Prod
{
    public interface IHaveInstallState
    {
        CVersion VersionAvailable { get; }
        CVersion VersionInstalled { get; }
        InstallState InstallState { get; }
        void RefreshInstallState();
    }
}
