using System.Collections.Generic;
using Siemens.Automation.Setup.Core;
using Siemens.Automation.Setup.Core.Msi;

namespace Siemens.Automation.Setup.Lanlenor.Engine.Prod
{
    /// <summary>
    /// exposes all functions used in lanlenor engine
    /// </summary>
    public interface IMsiSetup : INamedElement
    {
        string DisplayName { get; }

        bool Initialized { get; }

        bool Is64Bit { get; }

        /// <summary>
        /// full file path with name of the package of this msi
        /// </summary>
        string LocalPackage { get; }

        MsiGuid ProductCode { get; }

        MsiGuid UpgradeCode { get; }

        /// <summary>
        /// Product code of the copy found installed; it differs from ProductCode when that copy is
        /// a related product with the same upgrade code.
        /// </summary>
        MsiGuid InstalledProductCode { get; }

        CVersion Release { get; }

        CVersion InstalledRelease { get; }

        /// <summary>
        /// True when LocalPackage lies under the Windows Installer cache folder, which is taken to
        /// mean the product is installed.
        /// </summary>
        bool IsFromMsiCache { get; }

        bool IsLanguagePack { get; }
        InstallState InstallState { get; }

        UnitType SetupType { get; }
        List<IMsiSetup> RelatedProducts { get; }

        /// <summary>
        /// information for setup log file (e.g. summary.txt)
        /// </summary>
        List<string> PrintOutInfo();

        string RegKeyShortName { get; }

        List<MsiPatchInfo> Updates { get; }
        List<string> UpdatesInstalled { get; }
        Environ.AdsLanlenorItems.PropertyList Properties { get; }

    }
}
