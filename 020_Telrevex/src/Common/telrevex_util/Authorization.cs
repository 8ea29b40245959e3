using System;
using System.Runtime.InteropServices;


namespace Common.telrevex_util
{
    /// <summary>
    /// P/Invoke wrappers for Terminal Services, used to find the interactive user's session and
    /// name.
    /// </summary>
    public static class Authorization
    {
        public static readonly IntPtr WTS_CURRENT_SERVER_HANDLE = IntPtr.Zero;

        public const int CREATE_UNICODE_ENVIRONMENT = 0x00000400;

        public const int CREATE_NO_WINDOW = 0x08000000;

        public const int CREATE_NEW_CONSOLE = 0x00000010;

        /// <summary>
        /// Sentinel meaning no active session has been found yet.
        /// </summary>
        public const UInt32 INVALID_SESSION_ID = 0xFFFFFFFF;

        public const int TOKEN_ALL_ACCESS = 0xF01FF;

        [StructLayout(LayoutKind.Sequential)]
        public struct WTS_SESSION_INFO
        {
            public readonly UInt32 SessionID;

            [MarshalAs(UnmanagedType.LPStr)] public readonly string pWinStationName;

            public readonly WTS_CONNECTSTATE_CLASS State;
        }

        [DllImport("kernel32.dll")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern UInt32 WTSGetActiveConsoleSessionId();

        [DllImport("wtsapi32.dll", SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern int WTSEnumerateSessions(
            IntPtr hServer,
            [MarshalAs(UnmanagedType.U4)] Int32 Reserved,
            [MarshalAs(UnmanagedType.U4)] Int32 Version,
            ref IntPtr ppSessionInfo,
            [MarshalAs(UnmanagedType.U4)] ref Int32 pCount);

        [DllImport("wtsapi32.dll")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        private static extern void WTSFreeMemory(IntPtr pMemory);

        [DllImport("Wtsapi32.dll")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        private static extern bool WTSQuerySessionInformation(
            System.IntPtr hServer,
            int sessionId,
            WTS_INFO_CLASS wtsInfoClass,
            out System.IntPtr ppBuffer,
            out uint pBytesReturned);

        /// <summary>
        /// Returns the ID of an active session; if several are active, the last one enumerated
        /// wins. Falls back to the console session when enumeration fails or finds none.
        /// </summary>
        public static UInt32 GetLoggedInUserSessionId()
        {
            uint sessionId = INVALID_SESSION_ID;
            IntPtr sessionEnumerationPtr = IntPtr.Zero;
            int sessionsCount = 0;

            // A nonzero return means success; the native array must then be freed with
            // WTSFreeMemory.
            if (WTSEnumerateSessions(WTS_CURRENT_SERVER_HANDLE, 0, 1, ref sessionEnumerationPtr,
                    ref sessionsCount) != 0)
            {
                var oneSessionEnumeratedInfoSize =
                    Marshal.SizeOf(typeof(WTS_SESSION_INFO));
                System.IntPtr currentSessionInfoPtr = sessionEnumerationPtr;

                for (int i = 0; i < sessionsCount; i++)
                {
                    WTS_SESSION_INFO sessionInfo =
                        (WTS_SESSION_INFO)Marshal.PtrToStructure(currentSessionInfoPtr,
                            typeof(WTS_SESSION_INFO));
                    // Moves by the marshalled struct size to reach the next array element.
                    currentSessionInfoPtr += oneSessionEnumeratedInfoSize;

                    if (sessionInfo.State == WTS_CONNECTSTATE_CLASS.WTSActive)
                    {
                        sessionId = sessionInfo.SessionID;
                    }
                }

                WTSFreeMemory(sessionEnumerationPtr);
            }

            if (sessionId == INVALID_SESSION_ID)
            {
                sessionId = WTSGetActiveConsoleSessionId();
            }

            return sessionId;
        }

        /// <summary>
        /// Gets the username of the logged-in user
        /// </summary>
        /// <param name="prependDomain">prepends the domain to the username if true</param>
        /// <returns>the username of the logged-in user</returns>
        public static string GetLoggedInUsernameBySessionId(bool prependDomain = false)
        {
            string username = "SYSTEM";
            uint sessionId = Authorization.GetLoggedInUserSessionId();
            System.IntPtr userPtr;
            uint byteCount;

            // A byteCount of 1 or less is an empty, terminator-only string, so the name stays
            // "SYSTEM". This is also the result when the query fails.
            if (WTSQuerySessionInformation(System.IntPtr.Zero, (int)sessionId,
                    WTS_INFO_CLASS.WTSUserName, out userPtr,
                    out byteCount) && byteCount > 1)
            {
                // The native buffer is freed right after it is copied into a managed string.
                username = Marshal.PtrToStringAnsi(userPtr);
                WTSFreeMemory(userPtr);

                if (prependDomain && WTSQuerySessionInformation(System.IntPtr.Zero, (int)sessionId,
                        Authorization.WTS_INFO_CLASS.WTSDomainName,
                        out userPtr, out byteCount) && byteCount > 1)
                {
                    username = Marshal.PtrToStringAnsi(userPtr) + "\\" + username;
                    WTSFreeMemory(userPtr);
                }
            }

            return username;
        }

        #region Nested type: WTS_CONNECTSTATE_CLASS

        /// <summary>
        /// The member order follows the native enum values, starting at 0.
        /// </summary>
        public enum WTS_CONNECTSTATE_CLASS
        {
            WTSActive,
            WTSConnected,
            WTSConnectQuery,
            WTSShadow,
            WTSDisconnected,
            WTSIdle,
            WTSListen,
            WTSReset,
            WTSDown,
            WTSInit
        }

        #endregion

        #region Nested type: WTS_INFO_CLASS

        /// <summary>
        /// The order must match the native values, since WTSUserName and WTSDomainName are passed
        /// by position.
        /// </summary>
        public enum WTS_INFO_CLASS
        {
            WTSInitialProgram,
            WTSApplicationName,
            WTSWorkingDirectory,
            WTSOEMId,
            WTSSessionId,
            WTSUserName,
            WTSWinStationName,
            WTSDomainName,
            WTSConnectState,
            WTSClientBuildNumber,
            WTSClientName,
            WTSClientDirectory,
            WTSClientProductId,
            WTSClientHardwareId,
            WTSClientAddress,
            WTSClientDisplay,
            WTSClientProtocolType
        }

        #endregion
    }
}
