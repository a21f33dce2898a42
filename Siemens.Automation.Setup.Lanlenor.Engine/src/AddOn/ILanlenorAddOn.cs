using System;
using Siemens.Automation.Setup.Lanlenor.Engine.Exec;
using Siemens.Automation.Setup.Lanlenor.Engine.Exec.CustomWorker;
using Siemens.Automation.Setup.Core;

namespace Siemens.Automation.Setup.Lanlenor.Engine.AddOn
{
    /// <summary>
    /// base interface for all AddOns, i.e. all assemblies specified in ProductInit.LANLENOR_AddOn.Name
    /// </summary>
    public interface ILanlenorAddOn
    {
        /// <summary>
        /// Name of this AddOn
        /// </summary>
        /// <returns>the value of this method is unused if ProductInit.LANLENOR_AddOn.Name is not Null or Empty</returns>
        String GetAddOnName();
        /// <summary>
        /// Name of the author/company which provides this AddOn, show in statucontrol.exe log
        /// </summary>
        /// <returns>the value of this method is unused if ProductInit.LANLENOR_AddOn.Name is not Null or Empty</returns>
        String GetAddOnAuthor();
        /// <summary>
        /// Version of this AddOn
        /// </summary>
        CVersion GetAddOnVersion();
        /// <summary>
        /// Minimal version of LANLENOR necessary for this AddOn
        /// </summary>
        CVersion GetMinimalRequiredLanlenorVersion();
        /// <summary>
        /// A Guid that uniquely identifies the parent product code of bundle from where the AddOn is located
        /// </summary>
        String GetBundleProductCode();

        /// <summary>
        /// load the AddOn availability assembly and configure the AddOn
        /// </summary>
        InstallerResult InitializeAddOn(Installer installer);
        /// <summary>
        /// The processNotification-Method is called by LANLENOR in processNotifications when the status of installation changed
        /// </summary>
        InstallerResult ProcessNotification(Installer installer, InstallerAction step, AddOnNotificationContext context, object data);
    }
}
