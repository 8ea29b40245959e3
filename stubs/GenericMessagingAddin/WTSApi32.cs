// Stand-in for Vanara.PInvoke.WTSApi32 (the Remote Desktop Services session API of wtsapi32.dll;
// Vanara's WTSApi32 package is not served here). Only the members that GenericMessagingAddin's
// FocusAndDNDStateHelper calls. There is no Remote Desktop Services session manager on this
// machine, so a session query fails, as on Windows when the service cannot be reached.
using System;
using System.Runtime.InteropServices;

namespace Vanara.PInvoke
{
    public static class WTSApi32
    {
        public static readonly IntPtr WTS_CURRENT_SERVER_HANDLE = IntPtr.Zero;

        public enum WTS_INFO_CLASS { WTSInitialProgram, WTSApplicationName, WTSWorkingDirectory, WTSOEMId, WTSSessionId, WTSUserName, WTSWinStationName, WTSDomainName, WTSConnectState, WTSClientBuildNumber, WTSClientName, WTSClientDirectory, WTSClientProductId, WTSClientHardwareId, WTSClientAddress, WTSClientDisplay, WTSClientProtocolType, WTSIdleTime, WTSLogonTime, WTSIncomingBytes, WTSOutgoingBytes, WTSIncomingFrames, WTSOutgoingFrames, WTSClientInfo, WTSSessionInfo, WTSSessionInfoEx }

        public enum WTS_SESSIONSTATE : int { WTS_SESSIONSTATE_UNKNOWN = -1, WTS_SESSIONSTATE_LOCK = 0, WTS_SESSIONSTATE_UNLOCK = 1 }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct WTSINFOEX_LEVEL1
        {
            public uint SessionId;
            public int SessionState;
            public WTS_SESSIONSTATE SessionFlags;
        }

        [StructLayout(LayoutKind.Explicit)]
        public struct WTSINFOEX_LEVEL
        {
            [FieldOffset(0)] public WTSINFOEX_LEVEL1 WTSInfoExLevel1;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct WTSINFOEX
        {
            public uint Level;
            public WTSINFOEX_LEVEL Data;
        }

        /// <summary>Memory returned by a session query.</summary>
        public class SafeWTSMemoryHandle : SafeHandle
        {
            public SafeWTSMemoryHandle() : base(IntPtr.Zero, true) { }
            public override bool IsInvalid => handle == IntPtr.Zero;
            protected override bool ReleaseHandle() => true;
        }

        public static bool WTSQuerySessionInformation(IntPtr hServer, uint SessionId, WTS_INFO_CLASS WTSInfoClass, out SafeWTSMemoryHandle ppBuffer, out uint pBytesReturned)
        {
            ppBuffer = new SafeWTSMemoryHandle();
            pBytesReturned = 0;
            return false;
        }
    }
}
