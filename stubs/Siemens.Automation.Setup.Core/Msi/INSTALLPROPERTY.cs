// Stand-in for Siemens.Automation.Setup.Core.Msi.Interop.INSTALLPROPERTY of the maker's library Siemens.Automation.Setup.Core (not served anywhere).
namespace Siemens.Automation.Setup.Core.Msi.Interop
{
    /// <summary>
    /// Product and patch properties for MsiH.GetProductInfo / GetPatchInfo (the INSTALLPROPERTY_* strings of msi.h;
    /// MsiH maps each to its msi.h name).
    /// </summary>
    public enum INSTALLPROPERTY
    {
        INSTALLPROPERTY_LOCALPACKAGE = 1,
        LOCALPACKAGE = 1,
        INSTALLPROPERTY_PRODUCTNAME = 2,
        PRODUCTNAME = 2,
        INSTALLPROPERTY_INSTALLEDPRODUCTNAME = 3,
        INSTALLEDPRODUCTNAME = 3,
        INSTALLPROPERTY_VERSIONSTRING = 4,
        VERSIONSTRING = 4,
        INSTALLPROPERTY_LANGUAGE = 5,
        LANGUAGE = 5,
        INSTALLPROPERTY_INSTALLLOCATION = 6,
        INSTALLLOCATION = 6,
        INSTALLPROPERTY_INSTALLDATE = 7,
        INSTALLDATE = 7,
        INSTALLPROPERTY_INSTALLSTATE = 8,
        INSTALLSTATE = 8,
        INSTALLPROPERTY_PATCHSTATE = 9,
        PATCHSTATE = 9,
        INSTALLPROPERTY_DISPLAYNAME = 10,
        DISPLAYNAME = 10,
        INSTALLPROPERTY_TRANSFORMS = 11,
        TRANSFORMS = 11
    }
}
