using System;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using Evritra.VantageService.Utilities.LogUtil;
using Rendavan.Environment;

namespace GarneVel.SystemUpdateAddin.Utilities
{
    /// <summary>
    /// Creates the add-in's data folders and lets local users read and change their content, so
    /// that the user-side helpers can write their results there.
    /// </summary>
    public static class DirectoryPermission
    {
        public static void SetDirectoryPermission()
        {
            CheckDirectoryPermission(EnvironmentManager.GetAppDataFolder());
        }

        public static void CheckDirectoryPermission(string path)
        {
            try
            {
                var directory = new DirectoryInfo(path);
                if (!directory.Exists)
                {
                    directory.Create();
                }
                var users = new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null);
                DirectorySecurity security = directory.GetAccessControl();
                security.AddAccessRule(new FileSystemAccessRule(users, FileSystemRights.Modify,
                    InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit, PropagationFlags.None, AccessControlType.Allow));
                directory.SetAccessControl(security);
            }
            catch (Exception e)
            {
                LogUtil.Logger.Warn("CheckDirectoryPermission " + path + ": " + e.Message);
            }
        }
    }
}
