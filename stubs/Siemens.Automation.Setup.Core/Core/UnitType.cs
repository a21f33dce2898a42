// Stand-in for Siemens.Automation.Setup.Core.UnitType of the maker's library Siemens.Automation.Setup.Core (not served anywhere).
// Written from the engine's callers. The low 12 bits are category flags that callers test with '&'
// (ExecutionEngine picks the worker by Product|Msi, GeneralComponent|Msi, Patch, SetupPackage, Executable;
// ProductEnvironment tests BundleProductPlus and OtherApplications; InventoryBase tests UnitTypeQuery).
// The higher bits number the kinds that callers only compare with '==' or use as switch labels.
// No [Flags]: a kind prints as its one name (Mono lists every zero-valued alias in a flags enum's ToString).
namespace Siemens.Automation.Setup.Core
{
    /// <summary>
    /// Kind of a setup unit or MSI package: category flags plus a kind number.
    /// </summary>
    public enum UnitType
    {
        #region no kind
        /// <summary>Not determined.</summary>
        Unknown = 0, Undefined = 0, Unspecified = 0, UnitTypeUnknown = 0,
        #endregion

        #region category flags (combined by callers)
        /// <summary>Installed by Windows Installer.</summary>
        Msi = 0x1,
        /// <summary>Installed by an executable.</summary>
        Executable = 0x2,
        /// <summary>A Windows Installer patch.</summary>
        Patch = 0x4, UnitTypePatch = 0x4,
        /// <summary>A setup package installed by the package worker.</summary>
        SetupPackage = 0x8,
        /// <summary>A classic general component.</summary>
        GeneralComponent = 0x10,
        /// <summary>A classic product (MSI based).</summary>
        Product = 0x20 | Msi,
        /// <summary>Part of a bundle's plus product.</summary>
        BundleProductPlus = 0x40,
        /// <summary>Another (non plus) Siemens application.</summary>
        OtherApplications = 0x80,
        /// <summary>Main MSI package of a product (not a feature package).</summary>
        MainProduct = 0x100 | SetupPackage | Msi, Main = MainProduct, MainMsiSetup = MainProduct,
        /// <summary>Query pseudo product (LANLENOR GUI plug-in).</summary>
        UnitTypeQuery = 0x200,
        #endregion

        #region kinds
        /// <summary>Classic component (COMPONENTCLASSIC).</summary>
        Component = GeneralComponent | Msi, SetupClassComponent = Component,
        /// <summary>Foreign product installed by its own executable.</summary>
        Foreign = (1 << 12) | Executable,
        /// <summary>Platform plus / edition main package.</summary>
        BaseSetup = (2 << 12) | SetupPackage | BundleProductPlus,
        /// <summary>Product plus / component plus / edition client package.</summary>
        PlatformSetup = (3 << 12) | SetupPackage | BundleProductPlus,
        /// <summary>Global (product plus global) package.</summary>
        BetaOrGlobal = (4 << 12) | SetupPackage | BundleProductPlus,
        /// <summary>Language pack of a plus product.</summary>
        LanguagePack = (5 << 12) | SetupPackage,
        /// <summary>Security control.</summary>
        SecurityControl = 6 << 12,
        /// <summary>Advanced import.</summary>
        AdvancedImport = 7 << 12,
        /// <summary>Firmware upgrade.</summary>
        FwUpgrade = 8 << 12,
        /// <summary>Feature MSI package.</summary>
        Feature = (9 << 12) | Msi,
        /// <summary>Main package of an edition that holds only the framework.</summary>
        EditionMainOnlyFramework = (11 << 12) | MainProduct,
        /// <summary>Edition application: the main package of an edition (plus MSI of setup type edition).</summary>
        Application = (12 << 12) | MainProduct | BundleProductPlus, EditionMain = Application,
        /// <summary>Siemens shared module (REG_KEY).</summary>
        SharedModule = (13 << 12) | Msi | OtherApplications,
        /// <summary>Automation standard software (RK_AUTSW).</summary>
        AutStandardSW = (14 << 12) | Msi | OtherApplications,
        /// <summary>Toolbox.</summary>
        Toolbox = (15 << 12) | Msi | OtherApplications,
        /// <summary>Tools.</summary>
        Tools = 16 << 12,
        /// <summary>Data set package.</summary>
        DataSet = 17 << 12,
        /// <summary>Unit known from an ini file of the inventory.</summary>
        UnitTypeIni = 18 << 12,
        /// <summary>Setup query pseudo product.</summary>
        UnitTypeSetupQuery = (19 << 12) | UnitTypeQuery,
        /// <summary>Setup support unit.</summary>
        Ssu = 20 << 12,
        /// <summary>LANLENOR's own setup support unit.</summary>
        LanlenorSsu = 21 << 12
        #endregion
    }
}
