using System;
using System.Collections.Generic;
using Siemens.Automation.Setup.Core;

namespace Siemens.Automation.Setup.Lanlenor.Engine.Exec.Result
{
    #region delegate

    /// <summary>
    /// The handler receives only the event args and no sender.
    /// </summary>
    public delegate void InstallResultEventHandler(IInstallResultEventArgs e);

    #endregion

    #region enums

    /// <summary>
    /// Hint about what Installer did with the item
    /// </summary>
    public enum ResultActionType
    {
        Other       = 0,
        Install     = 1,
        Repair      = 2,
        Upgrade     = 3,
        Modify      = 4,
        Uninstall   = 5,
        StartAppl   = 6
    }

    /// <summary>
    /// Represents some information how the process finished
    /// </summary>
    public enum ResultCodeType
    {
        /// <summary>
        /// Values are explicit, so reordering members does not change their numbers.
        /// </summary>
        Success = 0,
        Warning = 1,
        Skipped = 2,
        Cancel  = 3,
        Abort   = 4,
        Error   = 5
    }

    /// <summary>
    /// Specifics what kind of IInstallResult items you want to get.
    /// </summary>
    [Flags]
    public enum ResultFilter
    {
        /// <summary>
        /// All equals Failed | Succeeded (3), so a bitwise test for either bit also matches All.
        /// </summary>
        Failed      = 1,
        Succeeded   = 2,
        All         = 3
    }
    #endregion

    #region interfaces

    public interface IInstallResult
    {
        string SPFCode{ get; }

        string Title{ get; set; }

        string Details{ get; set; }

        ResultActionType ActionType{ get; set; }

        ResultCodeType ResultCode{ get; set; }

        ResultCodeType ResultCodeCurrent{ get; }

        RebootFlag RebootRequest{ get; set; }

        RebootFlag RebootRequestCurrent{ get; }

        List<IInstallResult> ChildResults{ get; }

        List<String> RelevantLogs{ get; }

        List<Int32> MessageResourceIds{ get; }

        IInstallResult FindItem(String spfCode);

        bool SetupSucceeded { get;}

        String LicenseKey { get; }

        List<String> GetSpfCodes(ResultFilter filter);
        List<String> GetRelevantLogs(ResultFilter filter);
        List<Int32> GetMessageResourceIds();

    }

    /// <summary>
    /// Special item of ChildResults. Describes the result of an external installer with respect to how it specified the result code.
    /// </summary>
    public interface IInstallResultSetupPackage
    {
        void SetRebootRequest(Int32 request);

        /// <summary>
        /// Every class already satisfies this member through object.ToString. Declaring it here
        /// only makes it visible on the interface.
        /// </summary>
        string ToString();
        Int32 ReturnValue { get; }

        List<InstallResultSetupPackage.SetupPackageMessage> Messages{ get; }
    }

    public interface IInstallResultEventArgs
    {
        IInstallResult Result { get; set; }
    }
    #endregion
}
