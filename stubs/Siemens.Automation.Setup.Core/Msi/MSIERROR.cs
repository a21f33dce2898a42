// Stand-in for Siemens.Automation.Setup.Core.Msi.Interop.MSIERROR of the maker's library Siemens.Automation.Setup.Core (not served anywhere).
// Values are those of winerror.h.
namespace Siemens.Automation.Setup.Core.Msi.Interop
{
    /// <summary>Return codes of the Windows Installer functions (winerror.h).</summary>
    public enum MSIERROR
    {
        ERROR_SUCCESS = 0,
        MSIERROR_SUCCESS = 0,
        NOERROR = 0,
        SUCCESS = 0,
        ERROR_FILE_NOT_FOUND = 2,
        ERROR_INVALID_HANDLE = 6,
        ERROR_INVALID_PARAMETER = 87,
        ERROR_OPEN_FAILED = 110,
        ERROR_NO_MORE_ITEMS = 259,
        ERROR_INSTALL_USEREXIT = 1602,
        ERROR_INSTALL_FAILURE = 1603,
        INSTALL_FAILURE = 1603,
        ERROR_UNKNOWN_PRODUCT = 1605,
        ERROR_UNKNOWN_FEATURE = 1606,
        ERROR_UNKNOWN_PROPERTY = 1608,
        ERROR_INVALID_HANDLE_STATE = 1609,
        ERROR_BAD_QUERY_SYNTAX = 1615,
        ERROR_INSTALL_PACKAGE_OPEN_FAILED = 1619,
        ERROR_INSTALL_PACKAGE_INVALID = 1620,
        ERROR_INSTALL_TRANSFORM_FAILURE = 1624,
        ERROR_FUNCTION_FAILED = 1627,
        ERROR_PATCH_PACKAGE_OPEN_FAILED = 1635,
        ERROR_PATCH_PACKAGE_INVALID = 1636,
        ERROR_PRODUCT_VERSION = 1638,
        ERROR_INVALID_COMMAND_LINE = 1639,
        ERROR_SUCCESS_REBOOT_INITIATED = 1641,
        MSIERROR_PATCH_SUCCEDED_REBOOT_INIATED = 1641,
        ERROR_PATCH_TARGET_NOT_FOUND = 1642,
        ERROR_UNKNOWN_PATCH = 1647,
        ERROR_SUCCESS_REBOOT_REQUIRED = 3010,
        MSIERROR_PATCH_SUCCEDED_REBOOT_REQUIRED = 3010
    }
}
