namespace NormeVik.Engine.Utils
{
    using System.Security.Principal;
    using NormeVik.Engine.Interfaces;

    /// <summary>
    /// Class of the windows identity.
    /// </summary>
    public class WindowsIdentityProvider : IWindowsIdentityProvider
    {
        /// <summary>
        /// Gets the signed user sid.
        /// </summary>
        /// <returns>user sid.</returns>
        public string GetCurrentUserSid()
        {
            // The identity holds an OS token, so it is disposed as soon as the SID string is read.
            using var windowsIdentity = WindowsIdentity.GetCurrent();
            return windowsIdentity.User.Value;
        }
    }
}
