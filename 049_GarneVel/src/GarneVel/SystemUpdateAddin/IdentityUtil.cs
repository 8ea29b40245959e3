using System;
using System.Security.Principal;

namespace GarneVel.SystemUpdateAddin
{
    /// <summary>
    /// The account the add-in runs under.
    /// </summary>
    public static class IdentityUtil
    {
        public static string GetCurrentUserName()
        {
            try
            {
                return WindowsIdentity.GetCurrent().Name;
            }
            catch (Exception)
            {
                return Environment.UserName;
            }
        }
    }
}
