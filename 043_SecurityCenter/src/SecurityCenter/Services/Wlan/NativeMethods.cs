using System;
using System.Runtime.InteropServices;

namespace SecurityCenter.Services.Wlan
{
    /// <summary>
    /// Native Wifi (wlanapi) calls and types with which the add-in opens one shared client handle
    /// and listens for WLAN notifications. ClientHandle and Running are that shared state.
    /// </summary>
    public static class NativeMethods
    {
        public const int ERROR_SUCCESS = 0;

        public static IntPtr ClientHandle = IntPtr.Zero;

        public static bool Running = true;

        [Flags]
        public enum WLAN_NOTIFICATION_SOURCES : uint
        {
            None = 0,
            OneX = 0x00000004,
            ACM = 0x00000008,
            MSM = 0x00000010,
            Security = 0x00000020,
            IHV = 0x00000040,
            HNWK = 0x00000080,
            All = 0x0000FFFF
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct WLAN_NOTIFICATION_DATA
        {
            public WLAN_NOTIFICATION_SOURCES NotificationSource;
            public uint NotificationCode;
            public Guid InterfaceGuid;
            public uint DataSize;
            public IntPtr Data;
        }

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void WLAN_NOTIFICATION_CALLBACK(ref WLAN_NOTIFICATION_DATA notificationData, IntPtr context);

        [DllImport("wlanapi.dll")]
        public static extern int WlanOpenHandle(uint clientVersion, IntPtr reserved, ref uint negotiatedVersion, ref IntPtr clientHandle);

        [DllImport("wlanapi.dll")]
        public static extern int WlanCloseHandle(IntPtr clientHandle, IntPtr reserved);

        [DllImport("wlanapi.dll")]
        public static extern int WlanRegisterNotification(IntPtr clientHandle, WLAN_NOTIFICATION_SOURCES notifSource,
            [MarshalAs(UnmanagedType.Bool)] bool ignoreDuplicate, WLAN_NOTIFICATION_CALLBACK funcCallback,
            IntPtr callbackContext, IntPtr reserved, out uint prevNotifSource);
    }
}
