using System;
using System.Runtime.InteropServices;
using System.Security.Principal;
using SecurityCenter.Utilities;

namespace SecurityCenter.Services
{
    /// <summary>
    /// Tells whether the signed-in user's account has a password, by trying a logon with a blank
    /// one. The user is the one of the active console session, or the process's own user when no
    /// session token can be had.
    /// </summary>
    static class LogonPasswordDetector
    {
        private const int TokenUser = 1;
        private const int LOGON32_LOGON_NETWORK = 3;
        private const int LOGON32_PROVIDER_DEFAULT = 0;
        private const int ERROR_ACCOUNT_RESTRICTION = 1327;

        /// <summary>
        /// False when a blank password logs on, or is refused only because blank passwords are
        /// restricted; true for any other refusal.
        /// </summary>
        public static bool IsCurrentUserLogonPasswordSet()
        {
            string account = new SecurityIdentifier(GetCurrentUserSid(), 0).Translate(typeof(NTAccount)).Value;
            int slash = account.IndexOf('\\');
            string domain = slash > 0 ? account.Substring(0, slash) : ".";
            string user = account.Substring(slash + 1);

            if (LogonUser(user, domain, string.Empty, LOGON32_LOGON_NETWORK, LOGON32_PROVIDER_DEFAULT, out IntPtr token))
            {
                CloseHandle(token);
                return false;
            }
            return Marshal.GetLastWin32Error() != ERROR_ACCOUNT_RESTRICTION;
        }

        /// <summary>
        /// The binary SID of the signed-in user, read from the user token's TOKEN_USER.
        /// </summary>
        public static byte[] GetCurrentUserSid()
        {
            IntPtr token = IntPtr.Zero;
            bool ownToken = WTSQueryUserToken(WTSGetActiveConsoleSessionId(), out token);
            if (!ownToken)
            {
                token = WindowsIdentity.GetCurrent().Token;
            }

            IntPtr buffer = IntPtr.Zero;
            try
            {
                GetTokenInformation(token, TokenUser, IntPtr.Zero, 0, out int length);
                buffer = Marshal.AllocHGlobal(length);
                if (!GetTokenInformation(token, TokenUser, buffer, length, out length))
                {
                    throw new InvalidOperationException("GetTokenInformation failed with error " + Marshal.GetLastWin32Error());
                }
                TOKEN_USER tokenUser = (TOKEN_USER)Marshal.PtrToStructure(buffer, typeof(TOKEN_USER));
                byte[] sid = new byte[GetLengthSid(tokenUser.User.Sid)];
                Marshal.Copy(tokenUser.User.Sid, sid, 0, sid.Length);
                return sid;
            }
            finally
            {
                if (buffer != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(buffer);
                }
                if (ownToken)
                {
                    CloseHandle(token);
                }
            }
        }

        [DllImport("kernel32.dll")]
        private static extern uint WTSGetActiveConsoleSessionId();

        [DllImport("wtsapi32.dll", SetLastError = true)]
        private static extern bool WTSQueryUserToken(uint sessionId, out IntPtr token);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool GetTokenInformation(IntPtr token, int tokenInformationClass, IntPtr tokenInformation, int tokenInformationLength, out int returnLength);

        [DllImport("advapi32.dll")]
        private static extern int GetLengthSid(IntPtr sid);

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool LogonUser(string userName, string domain, string password, int logonType, int logonProvider, out IntPtr token);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr handle);
    }
}
