// Stand-in for Vanara.PInvoke.WlanApi (the Native Wifi API of wlanapi.dll, served by the Windows
// WLAN AutoConfig service; Vanara's WlanApi package is not served here). Only the members that
// GarneVelCoreAddin calls. There is no WLAN AutoConfig service on this machine, so opening a
// client session answers ERROR_SERVICE_NOT_ACTIVE, as Windows does when the service is stopped,
// and every call on a session that was not opened answers ERROR_INVALID_HANDLE.
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Vanara.PInvoke
{
    public static class WlanApi
    {
        public delegate void WLAN_NOTIFICATION_CALLBACK(ref WLAN_NOTIFICATION_DATA data, IntPtr context);

        [Flags]
        public enum WLAN_NOTIFICATION_SOURCE : uint { WLAN_NOTIFICATION_SOURCE_NONE = 0, WLAN_NOTIFICATION_SOURCE_ONEX = 4, WLAN_NOTIFICATION_SOURCE_ACM = 8, WLAN_NOTIFICATION_SOURCE_MSM = 0x10, WLAN_NOTIFICATION_SOURCE_ALL = 0xFFFF }

        public enum WLAN_NOTIFICATION_ACM : uint
        {
            wlan_notification_acm_start = 0, wlan_notification_acm_autoconf_enabled, wlan_notification_acm_autoconf_disabled,
            wlan_notification_acm_background_scan_enabled, wlan_notification_acm_background_scan_disabled,
            wlan_notification_acm_bss_type_change, wlan_notification_acm_power_setting_change, wlan_notification_acm_scan_complete,
            wlan_notification_acm_scan_fail, wlan_notification_acm_connection_start, wlan_notification_acm_connection_complete,
            wlan_notification_acm_connection_attempt_fail, wlan_notification_acm_filter_list_change, wlan_notification_acm_interface_arrival,
            wlan_notification_acm_interface_removal, wlan_notification_acm_profile_change, wlan_notification_acm_profile_name_change,
            wlan_notification_acm_profiles_exhausted, wlan_notification_acm_network_not_available, wlan_notification_acm_network_available,
            wlan_notification_acm_disconnecting, wlan_notification_acm_disconnected, wlan_notification_acm_adhoc_network_state_change,
            wlan_notification_acm_profile_unblocked, wlan_notification_acm_screen_power_change, wlan_notification_acm_profile_blocked,
            wlan_notification_acm_scan_list_refresh, wlan_notification_acm_operation_mode_change
        }

        public enum WLAN_INTERFACE_STATE { wlan_interface_state_not_ready, wlan_interface_state_connected, wlan_interface_state_ad_hoc_network_formed, wlan_interface_state_disconnecting, wlan_interface_state_disconnected, wlan_interface_state_associating, wlan_interface_state_discovering, wlan_interface_state_authenticating }
        public enum WLAN_INTF_OPCODE : uint { wlan_intf_opcode_autoconf_enabled = 1, wlan_intf_opcode_current_connection = 7 }
        public enum WLAN_OPCODE_VALUE_TYPE { wlan_opcode_value_type_query_only, wlan_opcode_value_type_set_by_group_policy, wlan_opcode_value_type_set_by_user, wlan_opcode_value_type_invalid }
        public enum DOT11_BSS_TYPE { dot11_BSS_type_infrastructure = 1, dot11_BSS_type_independent = 2, dot11_BSS_type_any = 3 }
        public enum DOT11_PHY_TYPE : uint { dot11_phy_type_unknown = 0, dot11_phy_type_any = 0 }
        public enum DOT11_AUTH_ALGORITHM : uint { DOT11_AUTH_ALGO_80211_OPEN = 1 }
        public enum DOT11_CIPHER_ALGORITHM : uint { DOT11_CIPHER_ALGO_NONE = 0 }
        public enum WLAN_CONNECTION_MODE { wlan_connection_mode_profile }
        [Flags] public enum WLAN_AVAILABLE_NETWORK_FLAGS : uint { None = 0 }

        public struct WLAN_NOTIFICATION_DATA
        {
            public WLAN_NOTIFICATION_SOURCE NotificationSource;
            public uint NotificationCode;
            public Guid InterfaceGuid;
            public uint dwDataSize;
            public IntPtr pData;
        }

        public struct DOT11_SSID
        {
            public uint uSSIDLength;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)] public byte[] ucSSID;
            public override string ToString() => ucSSID == null ? string.Empty : Encoding.ASCII.GetString(ucSSID, 0, (int)Math.Min(uSSIDLength, 32));
        }

        public struct DOT11_MAC_ADDRESS
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)] public byte[] ucDot11MacAddress;
        }

        public struct WLAN_RATE_SET
        {
            public uint uRateSetLength;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 126)] public ushort[] usRateSet;
        }

        public struct WLAN_INTERFACE_INFO
        {
            public Guid InterfaceGuid;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)] public string strInterfaceDescription;
            public WLAN_INTERFACE_STATE isState;
        }

        public class WLAN_INTERFACE_INFO_LIST
        {
            public uint dwNumberOfItems;
            public uint dwIndex;
            public WLAN_INTERFACE_INFO[] InterfaceInfo = new WLAN_INTERFACE_INFO[0];
        }

        public struct WLAN_AVAILABLE_NETWORK
        {
            public string strProfileName;
            public DOT11_SSID dot11Ssid;
            public DOT11_BSS_TYPE dot11BssType;
            public uint uNumberOfBssids;
            public bool bNetworkConnectable;
            public uint wlanNotConnectableReason;
            public uint uNumberOfPhyTypes;
            public DOT11_PHY_TYPE[] dot11PhyTypes;
            public bool bMorePhyTypes;
            public uint wlanSignalQuality;
            public bool bSecurityEnabled;
            public DOT11_AUTH_ALGORITHM dot11DefaultAuthAlgorithm;
            public DOT11_CIPHER_ALGORITHM dot11DefaultCipherAlgorithm;
            public WLAN_AVAILABLE_NETWORK_FLAGS dwFlags;
            public uint dwReserved;
        }

        public class WLAN_AVAILABLE_NETWORK_LIST
        {
            public uint dwNumberOfItems;
            public uint dwIndex;
            public WLAN_AVAILABLE_NETWORK[] Network = new WLAN_AVAILABLE_NETWORK[0];
        }

        public struct WLAN_BSS_ENTRY
        {
            public DOT11_SSID dot11Ssid;
            public uint uPhyId;
            public DOT11_MAC_ADDRESS dot11Bssid;
            public DOT11_BSS_TYPE dot11BssType;
            public DOT11_PHY_TYPE dot11BssPhyType;
            public int lRssi;
            public uint uLinkQuality;
            [MarshalAs(UnmanagedType.U1)] public bool bInRegDomain;
            public ushort usBeaconPeriod;
            public ulong ullTimestamp;
            public ulong ullHostTimestamp;
            public ushort usCapabilityInformation;
            public uint ulChCenterFrequency;
            public WLAN_RATE_SET wlanRateSet;
            public uint ulIeOffset;
            public uint ulIeSize;
        }

        public struct WLAN_BSS_LIST
        {
            public uint dwTotalSize;
            public uint dwNumberOfItems;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)] public WLAN_BSS_ENTRY[] wlanBssEntries;
        }

        public struct WLAN_ASSOCIATION_ATTRIBUTES
        {
            public DOT11_SSID dot11Ssid;
            public DOT11_BSS_TYPE dot11BssType;
            public DOT11_MAC_ADDRESS dot11Bssid;
            public DOT11_PHY_TYPE dot11PhyType;
            public uint uDot11PhyIndex;
            public uint wlanSignalQuality;
            public uint ulRxRate;
            public uint ulTxRate;
        }

        public struct WLAN_SECURITY_ATTRIBUTES
        {
            public bool bSecurityEnabled;
            public bool bOneXEnabled;
            public DOT11_AUTH_ALGORITHM dot11AuthAlgorithm;
            public DOT11_CIPHER_ALGORITHM dot11CipherAlgorithm;
        }

        public struct WLAN_CONNECTION_ATTRIBUTES
        {
            public WLAN_INTERFACE_STATE isState;
            public WLAN_CONNECTION_MODE wlanConnectionMode;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)] public string strProfileName;
            public WLAN_ASSOCIATION_ATTRIBUTES wlanAssociationAttributes;
            public WLAN_SECURITY_ATTRIBUTES wlanSecurityAttributes;
        }

        /// <summary>A WLAN client session handle; none is ever opened here.</summary>
        public class SafeHWLANSESSION : SafeHandle
        {
            public SafeHWLANSESSION() : base(IntPtr.Zero, true) { }
            public override bool IsInvalid => handle == IntPtr.Zero;
            protected override bool ReleaseHandle() => true;
        }

        /// <summary>Memory that the WLAN service hands out; none is ever handed out here.</summary>
        public class SafeHWLANMEM : SafeHandle
        {
            public SafeHWLANMEM() : base(IntPtr.Zero, true) { }
            public override bool IsInvalid => handle == IntPtr.Zero;
            protected override bool ReleaseHandle() => true;
        }

        public static Win32Error WlanOpenHandle(uint dwClientVersion, IntPtr pReserved, out uint pdwNegotiatedVersion, out SafeHWLANSESSION phClientHandle)
        {
            pdwNegotiatedVersion = 0;
            phClientHandle = new SafeHWLANSESSION();
            return Win32Error.ERROR_SERVICE_NOT_ACTIVE;
        }

        public static Win32Error WlanEnumInterfaces(SafeHWLANSESSION hClientHandle, IntPtr pReserved, out WLAN_INTERFACE_INFO_LIST ppInterfaceList)
        {
            ppInterfaceList = null;
            return Invalid(hClientHandle);
        }

        public static Win32Error WlanRegisterNotification(SafeHWLANSESSION hClientHandle, WLAN_NOTIFICATION_SOURCE dwNotifSource, bool bIgnoreDuplicate,
            WLAN_NOTIFICATION_CALLBACK funcCallback, IntPtr pCallbackContext, IntPtr pReserved, out WLAN_NOTIFICATION_SOURCE pdwPrevNotifSource)
        {
            pdwPrevNotifSource = WLAN_NOTIFICATION_SOURCE.WLAN_NOTIFICATION_SOURCE_NONE;
            return Invalid(hClientHandle);
        }

        public static Win32Error WlanGetNetworkBssList(SafeHWLANSESSION hClientHandle, ref Guid pInterfaceGuid, IntPtr pDot11Ssid, DOT11_BSS_TYPE dot11BssType,
            bool bSecurityEnabled, IntPtr pReserved, out SafeHWLANMEM ppWlanBssList)
        {
            ppWlanBssList = new SafeHWLANMEM();
            return Invalid(hClientHandle);
        }

        public static Win32Error WlanGetNetworkBssList(SafeHWLANSESSION hClientHandle, ref Guid pInterfaceGuid, ref DOT11_SSID pDot11Ssid, DOT11_BSS_TYPE dot11BssType,
            bool bSecurityEnabled, IntPtr pReserved, out SafeHWLANMEM ppWlanBssList)
        {
            ppWlanBssList = new SafeHWLANMEM();
            return Invalid(hClientHandle);
        }

        public static Win32Error WlanGetAvailableNetworkList(SafeHWLANSESSION hClientHandle, ref Guid pInterfaceGuid, uint dwFlags, IntPtr pReserved,
            out WLAN_AVAILABLE_NETWORK_LIST ppAvailableNetworkList)
        {
            ppAvailableNetworkList = null;
            return Invalid(hClientHandle);
        }

        public static Win32Error WlanQueryInterface(SafeHWLANSESSION hClientHandle, ref Guid pInterfaceGuid, WLAN_INTF_OPCODE OpCode, IntPtr pReserved,
            out uint pdwDataSize, out SafeHWLANMEM ppData, out WLAN_OPCODE_VALUE_TYPE pWlanOpcodeValueType)
        {
            pdwDataSize = 0;
            ppData = new SafeHWLANMEM();
            pWlanOpcodeValueType = WLAN_OPCODE_VALUE_TYPE.wlan_opcode_value_type_invalid;
            return Invalid(hClientHandle);
        }

        private static Win32Error Invalid(SafeHWLANSESSION handle) => Win32Error.ERROR_INVALID_HANDLE;
    }
}
