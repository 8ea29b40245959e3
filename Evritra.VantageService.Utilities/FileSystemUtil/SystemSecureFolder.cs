using System;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;

namespace Evritra.VantageService.Utilities.FileSystemUtil
{
    /// <summary>
    /// Folders that only administrators and the system may reach.
    /// </summary>
    public static class SystemSecureFolder
    {
        /// <summary>
        /// Creates the folder if needed and gives full control to Administrators and SYSTEM alone.
        /// Where the file system keeps no such rules the folder is still made; false only when it
        /// can't be.
        /// </summary>
        public static bool CreateFolderWithAdminAccessOnly(string path)
        {
            try
            {
                Directory.CreateDirectory(path);
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error($"CreateFolderWithAdminAccessOnly {path} failed: {ex.Message}");
                return false;
            }
            try
            {
                var security = new DirectorySecurity();
                security.SetAccessRuleProtection(true, false);
                foreach (var sid in new[] { WellKnownSidType.BuiltinAdministratorsSid, WellKnownSidType.LocalSystemSid })
                {
                    security.AddAccessRule(new FileSystemAccessRule(new SecurityIdentifier(sid, null), FileSystemRights.FullControl,
                        InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit, PropagationFlags.None, AccessControlType.Allow));
                }
                Directory.SetAccessControl(path, security);
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Warn($"CreateFolderWithAdminAccessOnly {path}: access rules not set: {ex.Message}");
            }
            return true;
        }
    }
}
