using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;

namespace Siemens.Automation.Setup.Lanlenor.Engine.Exec.CustomWorker
{
    /// <summary>
    /// File system helpers of the custom workers: directory size and access rights of directories.
    /// </summary>
    public static class HelperFunctions
    {
        /// <summary>Size in bytes of all files in the directory and its subdirectories; 0 if it does not exist.</summary>
        public static long DirectorySize(DirectoryInfo dir)
        {
            // Visits every subdirectory. A folder that cannot be listed throws out of the whole
            // call instead of being skipped.
            if (dir == null || !dir.Exists)
                return 0;
            long size = 0;
            foreach (FileInfo file in dir.GetFiles())
                size += file.Length;
            foreach (DirectoryInfo sub in dir.GetDirectories())
                size += DirectorySize(sub);
            return size;
        }

        /// <summary>Stops the inheritance of access rules; the inherited rules are kept as explicit ones.</summary>
        public static void removeInheritedPermissions(string path)
        {
            DirectorySecurity security = Directory.GetAccessControl(path);
            // The first true cuts inheritance from the parent. The second copies the inherited
            // rules as explicit ones, so effective access is unchanged right after the call.
            security.SetAccessRuleProtection(true, true);
            Directory.SetAccessControl(path, security);
        }

        /// <summary>Removes all access rules of the well-known account from the directory.</summary>
        public static void removePermissions(string path, WellKnownSidType sidType)
        {
            DirectorySecurity security = Directory.GetAccessControl(path);
            // The SID is built without a domain SID, so only well-known types that need none are
            // accepted.
            security.PurgeAccessRules(new SecurityIdentifier(sidType, null));
            Directory.SetAccessControl(path, security);
        }

        /// <summary>Grants the user domain\user full control of the directory and everything below.</summary>
        public static void SetDirectorySecurity(string path, string domain, string user)
        {
            DirectorySecurity security = Directory.GetAccessControl(path);
            string account = string.IsNullOrEmpty(domain) ? user : domain + "\\" + user;
            security.AddAccessRule(new FileSystemAccessRule(account, FileSystemRights.FullControl,
                InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit, PropagationFlags.None, AccessControlType.Allow));
            Directory.SetAccessControl(path, security);
        }
    }
}
