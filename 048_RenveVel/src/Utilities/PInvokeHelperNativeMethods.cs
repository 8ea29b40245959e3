using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

using RenveVel.Utilities;

namespace RenveVel.Utilities {
    public static class PInvokeHelperNativeMethods {
        public const int WM_POWERBROADCAST = 0x0218; // value of WM_POWERBROADCAST Windows message
        public const int PBT_APMPOWERSTATUSCHANGE = 0x000A; // value of PBT_APMPOWERSTATUSCHANGE wParam for WM_POWERBROADCAST
        public const int PBT_APMRESUMEAUTOMATIC = 0x0012; // value of PBT_APMRESUMEAUTOMATIC wParam for WM_POWERBROADCAST
        public const int PBT_APMRESUMESUSPEND = 0x0007; // value of PBT_APMRESUMESUSPEND wParam for WM_POWERBROADCAST
        public const int PBT_APMSUSPEND = 0x0004; // value of PBT_APMSUSPEND wParam for WM_POWERBROADCAST
        public const int PBT_POWERSETTINGCHANGE = 0x8013; // value of PBT_POWERSETTINGCHANGE wParam for WM_POWERBROADCAST

        public const int DEVICE_NOTIFY_CALLBACK = 2; // value of DEVICE_NOTIFY_CALLBACK

        public const uint WLAN_NOTIFICATION_SOURCE_MSM = 0x00000010; // value of WLAN_NOTIFICATION_SOURCE_MSM notification source
        public const uint WLAN_CLIENT_VERSION_XP_SP2 = 1; // value of WLAN_CLIENT_VERSION_XP_SP2 dwClientVersion for WlanOpenHandle
        public const uint WLAN_CLIENT_VERSION_LONGHORN = 2; // value of WLAN_CLIENT_VERSION_LONGHORN dwClientVersion for WlanOpenHandle

        public const int KEY_NOTIFY = (0x0010); // registry change notification
        public const int KEY_WOW64_64KEY = (0x0100); // Indicates that an application on 64-bit Windows should operate on the 64-bit registry view.
        public const int KEY_WOW64_32KEY = (0x0200); // Indicates that an application on 64-bit Windows should operate on the 32-bit registry view.
        public const int REG_OPTION_NON_VOLATILE = (0); // key is preserved when system is rebooted
        public const int ERROR_KEY_DELETED = 1018; // from https://msdn.microsoft.com/en-us/library/windows/desktop/ms681382(v=vs.85).aspx


        /// <summary>
        /// Predefined registry root handles are sign-extended 32-bit values, so the unchecked int
        /// cast makes a 64-bit process see 0xFFFFFFFF80000002 as Windows expects.
        /// </summary>
        public static readonly IntPtr HKEY_LOCAL_MACHINE = new IntPtr(unchecked((int)0x80000002));
        public static readonly IntPtr HKEY_CURRENT_USER = new IntPtr(unchecked((int)0x80000001));

        // receipient for  PowerRegisterSuspendResumeNotification
        public struct DEVICE_NOTIFY_SUBSCRIBE_PARAMETERS {
            public IntPtr Callback; // PDEVICE_NOTIFY_CALLBACK_ROUTINE
            public IntPtr Context; // PVOID
        }


        public enum DOT11_AUTH_ALGORITHM : uint {
            DOT11_AUTH_ALGO_80211_OPEN = 0x00000001,
            DOT11_AUTH_ALGO_80211_SHARED_KEY = 0x00000002,
            DOT11_AUTH_ALGO_WPA = 0x00000003,
            DOT11_AUTH_ALGO_WPA_PSK = 0x00000004,
            DOT11_AUTH_ALGO_WPA_NONE = 0x00000005,
            DOT11_AUTH_ALGO_RSNA = 0x00000006,
            DOT11_AUTH_ALGO_RSNA_PSK = 0x00000007,

            DOT11_AUTH_ALGO_IHV_START = 0x80000000,
            DOT11_AUTH_ALGO_IHV_END = 0xffffffff
        }
        public enum DOT11_BSS_TYPE {
            Dot11_BSS_type_infrastructure = 1,

            ///<summary> peer to peer </summary>
            Dot11_BSS_type_independent = 2,
            Dot11_BSS_type_any = 3
        }

        public enum DOT11_CIPHER_ALGORITHM : uint {
            DOT11_CIPHER_ALGO_NONE = 0x00,
            DOT11_CIPHER_ALGO_WEP40 = 0x01,
            DOT11_CIPHER_ALGO_TKIP = 0x02,
            DOT11_CIPHER_ALGO_CCMP = 0x04,
            DOT11_CIPHER_ALGO_WEP104 = 0x05,
            DOT11_CIPHER_ALGO_WPA_USE_GROUP = 0x100,
            DOT11_CIPHER_ALGO_RSN_USE_GROUP = 0x100,
            DOT11_CIPHER_ALGO_WEP = 0x101,

            DOT11_CIPHER_ALGO_IHV_START = 0x80000000,
            DOT11_CIPHER_ALGO_IHV_END = 0xffffffff
        }

        // Representing Dot11 (802.11) MAC address as six bytes.
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct DOT11_MAC_ADDRESS {
            /// <summary>
            /// Six single-byte fields with Pack = 1 so the struct is exactly six bytes, matching
            /// the native MAC layout inside the WLAN structs.
            /// </summary>
            public byte One; public byte Two; public byte Three; public byte Four; public byte Five; public byte Six;
        }

        // Physical Type
        public enum DOT11_PHY_TYPE : uint {
            /// <summary>
            ///  value used to indicate that no BSS has been formed
            /// </summary>
            Dot11_phy_type_unknown = 0,
            /// <summary>
            /// Alias of unknown, so both names share the value 0 and a switch cannot list both.
            /// </summary>
            Dot11_phy_type_any = Dot11_phy_type_unknown,

            ///<summary>
            /// obsolete - and unused
            ///</summary>
            Dot11_phy_type_fhss = 1,

            ///<summary>
            /// direct sequence spread spectrum
            ///</summary>
            Dot11_phy_type_dsss = 2,

            ///<summary>
            /// infrared baseband
            ///</summary>
            Dot11_phy_type_irbaseband = 3,

            /// <summary>
            ///  orthogonal frequency division multiplexing
            /// </summary>
            Dot11_phy_type_ofdm = 4,

            /// <summary>
            ///  high rate direct sequence spread spectrum
            /// </summary>
            Dot11_phy_type_hrdsss = 5,

            /// <summary>
            ///  extended rate phy type for 802.11g
            /// </summary>
            Dot11_phy_type_erp = 6,

            /// <summary>
            ///  High Throughput phy type for 802.11n
            /// </summary>
            Dot11_phy_type_ht = 7,


            /// <summary>
            ///  Very High Throughput phy type for 802.11ac : allowing a maximum of eight channels
            /// </summary>
            Dot11_phy_type_vht = 8,

            /// <summary>
            ///  PHY ID reserved for IHVs
            /// </summary>
            Dot11_phy_type_IHV_start = unchecked((uint)0x80000000),

            /// <summary>
            ///  PHY ID reserved for IHVs
            /// </summary>
            Dot11_phy_type_IHV_end = 0xffffffff
        }
        // The SSID structure returned by enum
        public struct DOT11_SSID {
            /// <summary>
            /// Length of SSID
            /// </summary>

            public uint USSIDLength;

            /// <summary>
            /// The native SSID is a fixed 32-byte array; only the first USSIDLength bytes are
            /// meaningful.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public byte[] UcSSID;
        }

        /// <summary>
        /// Signature the power notification code calls back through; the delegate instance must not
        /// be garbage collected while registered.
        /// </summary>
        public delegate uint DeviceNotifyCallbackRoutine(IntPtr context, uint type, IntPtr setting);

        // Desired Registry Change Notifications mask for use in RegNotifyChangeKeyValue
        [Flags]
        public enum REG_NOTIFY_CHANGE : uint {
            NAME = 0x00000001,
            ATTRIBUTES = 0x00000002,
            LAST_SET = 0x00000004,
            SECURITY = 0x00000008
        }

        public struct WLAN_ASSOCIATION_ATTRIBUTES {
            public DOT11_SSID Dot11Ssid;
            public DOT11_BSS_TYPE Dot11BssType;
            public DOT11_MAC_ADDRESS Dot11Bssid;
            public DOT11_PHY_TYPE Dot11PhyType;
            public uint Dot11PhyIndex;
            public uint WlanSignalQuality;
            public uint RxRate;
            public uint TxRate;
        }
        /// <summary>
        /// Field order and sizes must match the native layout exactly, because the struct is read
        /// straight from the pointer WlanQueryInterface returns.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct WLAN_CONNECTION_ATTRIBUTES {
            public WLAN_INTERFACE_STATE IsState;
            public WlanConnectionMode WlanConnectionMode;

            // The profile name length is not fixed; allow more than long enough room.
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string StrProfileName;

            public WLAN_ASSOCIATION_ATTRIBUTES WlanAssociationAttributes;
            public WLAN_SECURITY_ATTRIBUTES WlanSecurityAttributes;
        }

        public enum WLAN_CONNECTION_MODE {
            Wlan_connection_mode_profile,
            Wlan_connection_mode_temporary_profile,
            Wlan_connection_mode_discovery_secure,
            Wlan_connection_mode_discovery_unsecure,
            Wlan_connection_mode_auto,
            Wlan_connection_mode_invalid

        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct WLAN_INTERFACE_INFO {
            public Guid InterfaceGuid;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string StrInterfaceDescription;
            public WLAN_INTERFACE_STATE IsState;
        }

        // helper class to extract Partial struct wlan_interface_info_list from a pointer supplied in WlanEnumInterfaces
        public struct WLAN_INTERFACE_INFO_LIST_Partial {
            public uint DwNumberOfItems;
            public uint DwIndex;
        }
        /// <summary>
        /// Order must follow the native enumeration, because values are matched by position
        /// starting at 0.
        /// </summary>
        public enum WLAN_INTERFACE_STATE {
            NotRwlan_interface_state_not_readyeady,
            Wlan_interface_state_connected,
            Wlan_interface_state_ad_hoc_network_formed,
            Wlan_interface_state_disconnecting,
            Wlan_interface_state_disconnected,
            Wlan_interface_state_associating,
            Wlan_interface_state_discovering,
            Wlan_interface_state_authenticating

        }

        public enum WLAN_INTF_OPCODE {
            /// <summary>
            /// Values after each explicit start are implicit and must stay in native order;
            /// inserting a member shifts every later opcode.
            /// </summary>
            Wlan_intf_opcode_autoconf_start = 0x000000000,
            Wlan_intf_opcode_autoconf_enabled,
            Wlan_intf_opcode_background_scan_enabled,
            Wlan_intf_opcode_media_streaming_mode,
            Wlan_intf_opcode_radio_state,
            Wlan_intf_opcode_bss_type,
            Wlan_intf_opcode_interface_state,
            Wlan_intf_opcode_current_connection,
            Wlan_intf_opcode_channel_number,
            Wlan_intf_opcode_supported_infrastructure_auth_cipher_pairs,
            Wlan_intf_opcode_supported_adhoc_auth_cipher_pairs,
            Wlan_intf_opcode_supported_country_or_region_string_list,
            Wlan_intf_opcode_current_operation_mode,
            Wlan_intf_opcode_supported_safe_mode,
            Wlan_intf_opcode_certified_safe_mode,
            Wlan_intf_opcode_hosted_network_capable,
            Wlan_intf_opcode_management_frame_protection_capable,
            Wlan_intf_opcode_autoconf_end = 0x0fffffff,

            Wlan_intf_opcode_msm_start = 0x10000100,
            Wlan_intf_opcode_statistics,
            Wlan_intf_opcode_rssi,
            Wlan_intf_opcode_msm_end = 0x1fffffff,

            Wlan_intf_opcode_security_start = 0x20010000,
            Wlan_intf_opcode_security_end = 0x2fffffff,

            Wlan_intf_opcode_ihv_start = 0x30000000,
            Wlan_intf_opcode_ihv_end = 0x3fffffff

        }

        /// <summary>
        /// Layout must match the native MSM notification data, so that the notification payload
        /// pointer can be marshalled to this struct.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct WLAN_MSM_NOTIFICATION_DATA {
            public WLAN_CONNECTION_MODE WlanConnectionMode;

            // The profile name length is not fixed; allow more than long enough room.
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string StrProfileName;
            public DOT11_SSID Dot11Ssid;
            public DOT11_BSS_TYPE Dot11BssType;
            public DOT11_MAC_ADDRESS Dot11MacAddr;
            /// <summary>
            /// Native BOOL is four bytes, so each flag is marshalled as UnmanagedType.Bool to keep
            /// later offsets right.
            /// </summary>
            [MarshalAs(UnmanagedType.Bool)]
            public bool BSecurityEnabled;
            [MarshalAs(UnmanagedType.Bool)]
            public bool BFirstPeer;
            [MarshalAs(UnmanagedType.Bool)]
            public bool BLastPeer;
            [MarshalAs(UnmanagedType.U4)]
            public uint WlanReasonCode;
        }

        /// <summary>
        /// Values are positional, starting at 0, and are compared against the notification code of
        /// MSM-source notifications.
        /// </summary>
        public enum WLAN_NOTIFICATION_MSM {
            Wlan_notification_msm_start = 0,
            Wlan_notification_msm_associating,
            Wlan_notification_msm_associated,
            Wlan_notification_msm_authenticating,
            Wlan_notification_msm_connected,
            Wlan_notification_msm_roaming_start,
            Wlan_notification_msm_roaming_end,
            Wlan_notification_msm_radio_state_change,
            Wlan_notification_msm_signal_quality_change,
            Wlan_notification_msm_disassociating,
            Wlan_notification_msm_disconnected,
            Wlan_notification_msm_peer_join,
            Wlan_notification_msm_peer_leave,
            Wlan_notification_msm_adapter_removal,
            Wlan_notification_msm_adapter_operation_mode_change,
            Wlan_notification_msm_end
        }

        // Essentially, the highest level of state set the call supplying the value is allowed to set.
        public enum WLAN_OPCODE_VALUE_TYPE {
            Wlan_opcode_value_type_query_only = 0,
            Wlan_opcode_value_type_set_by_group_policy,
            Wlan_opcode_value_type_set_by_user,
            Wlan_opcode_value_type_invalid
        }

        public struct WLAN_SECURITY_ATTRIBUTES {
            // Set to TRUE if security is enabled.
            [MarshalAs(UnmanagedType.Bool)]
            public bool BSecurityEnabled;

            [MarshalAs(UnmanagedType.Bool)]
            // Set to TRUE if 802.1X is enabled.
            public bool BOneXEnabled;

            // The authentication algorithm used for connection set up
            public DOT11_AUTH_ALGORITHM Dot11AuthAlgorithm;

            // The cipher algorithm used for the data traffic.
            public DOT11_CIPHER_ALGORITHM Dot11CipherAlgorithm;
        }

        public enum WlanConnectionMode {
            Profile,
            TemporaryProfile,
            DiscoverySecure,
            DiscoveryUnsecure,
            Auto,
            Invalid
        }

        /// <summary>
        /// Memory returned through ppInterfaceList belongs to wlanapi and must be released with
        /// WlanFreeMemory.
        /// </summary>
        [DllImport("wlanapi.dll", CallingConvention = CallingConvention.StdCall,
            CharSet = CharSet.Unicode, EntryPoint = "WlanEnumInterfaces")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern int WlanEnumInterfaces
            ([System.Runtime.InteropServices.In] IntPtr clientHandle, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out] IntPtr pReserved,
            out IntPtr ppInterfaceList);

        // WlanQueryInterface returns 0 (ERROR_SUCCESS) if the WLANSVC received the message and dispatched it to
        // the NIC driver.
        // Full reference here:
        // http://msdn.microsoft.com/en-us/library/ms706753(v=vs.85).aspx
        [DllImport("wlanapi.dll", CallingConvention = CallingConvention.StdCall,
            CharSet = CharSet.Unicode, EntryPoint = "WlanQueryInterface")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern int WlanQueryInterface
            ([System.Runtime.InteropServices.In] IntPtr clientHandle,
            [System.Runtime.InteropServices.In] ref Guid interfaceGuid,
            [System.Runtime.InteropServices.In] WLAN_INTF_OPCODE opCode,
            [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out] IntPtr pReserved,
            out int dataSize,
            out IntPtr ppData,
            out WLAN_OPCODE_VALUE_TYPE wlanOpcodeValueType);

        /// <summary>
        /// The returned handle must be closed with WlanCloseHandle once it is no longer needed.
        /// </summary>
        [DllImport("wlanapi.dll", CallingConvention = CallingConvention.StdCall,
            CharSet = CharSet.Unicode, EntryPoint = "WlanOpenHandle")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern int WlanOpenHandle
            ([System.Runtime.InteropServices.In] uint clientVersion, [System.Runtime.InteropServices.In,  System.Runtime.InteropServices.Out] IntPtr pReserved,
            out uint negotiatedVersion, out IntPtr clientHandle);

        [DllImport("wlanapi.dll", CallingConvention = CallingConvention.StdCall,
            CharSet = CharSet.Unicode, EntryPoint = "WlanCloseHandle")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern int WlanCloseHandle
            ([System.Runtime.InteropServices.In] IntPtr clientHandle, [System.Runtime.InteropServices.In, Out] IntPtr pReserved);

        [DllImport("wlanapi.dll", CallingConvention = CallingConvention.StdCall,
            CharSet = CharSet.Unicode, EntryPoint = "WlanFreeMemory")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern void WlanFreeMemory(IntPtr pMemory);

        [DllImport("advapi32.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern int RegNotifyChangeKeyValue(
          IntPtr hKey,
          bool watchSubtree,
          REG_NOTIFY_CHANGE notifyFilter,
          IntPtr hEvent,
          bool asynchronous);

        // Function : RegOpenKeyEx (MSDN : https://msdn.microsoft.com/en-us/library/windows/desktop/ms724897(v=vs.85).aspx)
        [DllImport("advapi32.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern int RegOpenKeyEx(
          IntPtr hKey,
          string lpSubKey,
          uint dwOptions,
          int samDesired,
          out IntPtr phkResult);

        // Function : RegCloseKey (MSDN : https://msdn.microsoft.com/en-us/library/windows/desktop/ms724837(v=vs.85).aspx)
        [DllImport("advapi32.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern int RegCloseKey(
          IntPtr hKey);

        // Function : PowerRegisterSuspendResumeNotification (MSDN : https://msdn.microsoft.com/en-us/library/windows/desktop/aa372700(v=vs.85).aspx )
        [DllImport("powrprof.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern uint PowerRegisterSuspendResumeNotification(
          uint flags,
          ref DEVICE_NOTIFY_SUBSCRIBE_PARAMETERS receipient,
          ref IntPtr registrationHandle);

    }
}
