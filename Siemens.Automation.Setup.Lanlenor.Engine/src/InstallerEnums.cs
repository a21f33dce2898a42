/*
 * Declares the installer's action stages, error codes, result classes and reboot settings as enums
 * with explicit values, so the numbers stay fixed if members are reordered.
 */
using System;

namespace Siemens.Automation.Setup.Lanlenor.Engine
{
    #region enums

    /// <summary>
    /// Actions of the installer.
    /// </summary>
    public enum InstallerAction
    {
        /// <summary>
        /// Values run without gaps from 0 to 12.
        /// </summary>
        Unspecified             = 0,
        Global                  = 1,
        InitLogfile             = 2,
        InitInstaller           = 3,
        PrerequisitesAnalyze    = 4,
        EnvironmentAnalyze      = 5,
        Execution               = 6,
        ExecutionStep           = 7,
        ProductInit             = 8,
        ImmediateReboot         = 9,
        ExecutionInit           = 10,
        GuiCommunicationOccured = 11,
        ShowForm                = 12
    }

    /// <summary>
    /// Error codes returned by the installer.
    /// </summary>
    public enum InstallerError
    {
        /// <summary>
        /// Values from 0 through 3010 equal the standard Win32 and Windows Installer error codes of
        /// the same meaning, so they can be compared directly with msiexec exit codes; values from
        /// 5001 up are defined by this enum.
        /// </summary>
        Success                                 = 0,
        AccessDenied                            = 5,
        DiskFull                                = 112,
        InstallServiceFailure                   = 1601,
        UserExit                                = 1602,
        InstallFailure                          = 1603,
        UnknownProduct                          = 1605,
        BadConfiguration                        = 1610,
        SourceResolutionFailure                 = 1612,
        InstallAlreadyRunning                   = 1618,
        InstallLogFailure                       = 1622,
        FunctionFailed                          = 1627,
        InstallPlatformUnsupported              = 1633,
        InvalidCommandline                      = 1639,
        SuccessRebootInitiated                  = 1641,
        SuccessRebootRequired                   = 3010,
        PrerequisitesFailure                    = 5001,
        InvalidIeVersion                        = 5002,
        ResourcesFailed                         = 5003,
        ProductInitFailed                       = 5004,
        ProductInitNewerVersionInstalled        = 5005,
        ProductInitMoreValuableEditionInstalled = 5006,
        ProductInitOptionalWithoutMain          = 5007,
        ProductIncompatibility                  = 5008,
        AutoinstallFileNotFound                 = 5009,
        AutoinstallUnexpedtedContent            = 5010,
        InstallationConditionNotFulfilled       = 5011,
        InvalidCertificate                      = 5012,
        NotCompleteReboot                       = 11641,
        NotCompleteRebootRequired               = 13010
    }

    /// <summary>
    /// Classes of installer results.
    /// </summary>
    [Flags]
    public enum InstallerResultClass
    {
        /// <summary>
        /// Success is 0, so HasFlag(Success) is true for any value; test for success by comparing
        /// with 0. The other classes combine, so Reboot | Warnings is 5.
        /// </summary>
        Success  = 0,
        Reboot   = 1,
        Info     = 2,
        Warnings = 4,
        Errors   = 8
    }

    /// <summary>
    /// What to do about a reboot.
    /// </summary>
    public enum RebootAction
    {
        /// <summary>
        /// Force and Postpone are separate choices, not flags, so only one applies at a time.
        /// </summary>
        None     = 0,
        Force    = 1,
        Postpone = 2
    }

    /// <summary>
    /// How reboots are handled.
    /// </summary>
    public enum RebootBehavior
    {
        /// <summary>
        /// None is 0, which is also the default of an unset field of this type.
        /// </summary>
        None     = 0,
        Suppress = 1,
        Auto     = 2,
        User     = 3
    }
    #endregion
}
