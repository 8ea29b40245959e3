using System.Collections.Generic;

using NormeVik.Core.Constants;

namespace NormeVik.Core.Resources
{
    /// <summary>
    /// Fields are public static and not readonly, so any code can reassign a token at run time.
    /// </summary>
    public static class TranslationToken
    {
        /// <summary>The diagnostic CPU connect power translation token</summary>
        public static string CONNECT_POWER = "CONNECT_POWER";
        /// <summary>The diagnostic CPU translation token</summary>
        public static string CPU = "CPU";
        /// <summary>The diagnostic CPU extended description translation token</summary>
        public static string CPU_EXTENDED_DIAGNOSTIC_DESCRIPTION = "CPU_EXTENDED_DIAGNOSTIC_DESCRIPTION";
        /// <summary>The diagnostic CPU quick description translation token</summary>
        public static string CPU_QUICK_DIAGNOSTIC_DESCRIPTION = "CPU_QUICK_DIAGNOSTIC_DESCRIPTION";
        /// <summary>The diagnostic wireless disable airplane mode translation token</summary>
        public static string DISABLE_AIRPLANE_MODE = "DISABLE_AIRPLANE_MODE";
        /// <summary>The diagnostic CPU do not use translation token</summary>
        public static string DO_NOT_USE_CPU = "DO_NOT_USE_CPU";
        /// <summary>The extended test translation token</summary>
        public static string EXTENDED_TESTS_TOOLTIP = "EXTENDED_TESTS_TOOLTIP";
        /// <summary>The diagnostic translation token for failed results</summary>
        public static string FINAL_RESULT_CODE_FAIL = "FINAL_RESULT_CODE_FAIL";
        /// <summary>The diagnostic translation token for success results</summary>
        public static string FINAL_RESULT_CODE_SUCCESS = "FINAL_RESULT_CODE_SUCCESS";
        /// <summary>The Fail result translation token</summary>
        public static string GROUP_RESULT_FAIL = "GROUP_RESULT_FAIL";
        /// <summary>The Success result translation token</summary>
        public static string GROUP_RESULT_SUCCESS = "GROUP_RESULT_SUCCESS";
        /// <summary>The diagnostic memory translation token</summary>
        public static string MEMORY = "MEMORY";
        /// <summary>The diagnostic memory extended test description translation token</summary>
        public static string MEMORY_EXTENDED_TEST_DESCRIPTION = "MEMORY_EXTENDED_TEST_DESCRIPTION";
        /// <summary>The diagnostic memory quick test description translation token</summary>
        public static string MEMORY_QUICK_TEST_DESCRIPTION = "MEMORY_QUICK_TEST_DESCRIPTION";
        /// <summary>The diagnostic motherboard translation token</summary>
        public static string MOTHERBOARD = "MOTHERBOARD";
        /// <summary>The diagnostic motherboard extended description translation token</summary>
        public static string MOTHERBOARD_EXTENDED_DIAGNOSTIC_DESCRIPTION = "MOTHERBOARD_EXTENDED_DIAGNOSTIC_DESCRIPTION";
        /// <summary>The diagnostic motherboard quick description translation token</summary>
        public static string MOTHERBOARD_QUICK_DIAGNOSTIC_DESCRIPTION = "MOTHERBOARD_QUICK_DIAGNOSTIC_DESCRIPTION";
        /// <summary>The quick test translation token</summary>
        public static string QUICK_TESTS_TOOLTIP = "QUICK_TESTS_TOOLTIP";
        /// <summary>The diagnostic storage translation token</summary>
        public static string STORAGE = "STORAGE";
        /// <summary>The diagnostic storage bad sectors translation token</summary>
        public static string RECOVER_BAD_SECTORS = "RECOVER_BAD_SECTORS";
        /// <summary>The diagnostic bad sectors supported translation token</summary>
        public static string RECOVER_BAD_SECTORS_SUPPORTED = "RBS_SUPPORTED";
        /// <summary>The diagnostic bad sectors not supported translation token</summary>
        public static string RECOVER_BAD_SECTORS_NOT_SUPPORTED = "RBS_NOT_SUPPORTED";
        /// <summary>The cancelled test result translation token</summary>
        public static string TEST_RESULT_CANCELLED = "TEST_RESULT_CANCELLED";
        /// <summary>The N/A test result translation token</summary>
        public static string TEST_RESULT_NA = "TEST_RESULT_NA";
        /// <summary>The diagnostic wireless translation token</summary>
        public static string WIRELESS = "WIRELESS";
        /// <summary>The diagnostic wireless extended description translation token</summary>
        public static string WIRELESS_EXTENDED_DIAGNOSTIC_DESCRIPTION = "WIRELESS_EXTENDED_DIAGNOSTIC_DESCRIPTION";
        /// <summary>The diagnostic wireless quick description translation token</summary>
        public static string WIRELESS_QUICK_DIAGNOSTIC_DESCRIPTION = "WIRELESS_QUICK_DIAGNOSTIC_DESCRIPTION";
        /// <summary>The diagnostic Audio Controller translation token</summary>
        public static string AUDIO_CONTROLLER = "AUDIO_CONTROLLER";
        /// <summary>The diagnostic AudioController extended description translation token</summary>
        public static string AUDIO_CONTROLLER_EXTENDED_DIAGNOSTIC_DESCRIPTION = "AUDIO_CONTROLLER_EXTENDED_DIAGNOSTIC_DESCRIPTION";
        /// <summary>The diagnostic AudioController quick description translation token</summary>
        public static string AUDIO_CONTROLLER_QUICK_DIAGNOSTIC_DESCRIPTION = "AUDIO_CONTROLLER_QUICK_DIAGNOSTIC_DESCRIPTION";
        /// <summary>The diagnostic Battery translation token</summary>
        public static string BATTERY = "BATTERY";
        /// <summary>The diagnostic Battery extended description translation token</summary>
        public static string BATTERY_EXTENDED_DIAGNOSTIC_DESCRIPTION = "BATTERY_EXTENDED_DIAGNOSTIC_DESCRIPTION";
        /// <summary>The diagnostic Battery quick description translation token</summary>
        public static string BATTERY_QUICK_DIAGNOSTIC_DESCRIPTION = "BATTERY_QUICK_DIAGNOSTIC_DESCRIPTION";
        /// <summary>The diagnostic Display translation token</summary>
        public static string DISPLAY = "DISPLAY";
        /// <summary>The diagnostic Display quick description translation token</summary>
        public static string QUICK_DISPLAY_DESCRIPTION = "QUICK_DISPLAY_DESCRIPTION";
        /// <summary>The diagnostic Display extended description translation token</summary>
        public static string EXTENDED_DISPLAY_DESCRIPTION = "EXTENDED_DISPLAY_DESCRIPTION";
        /// <summary>The diagnostic DisplayInterface translation token</summary>
        public static string DISPLAY_INTERFACE = "DISPLAY_INTERFACE";
        /// <summary>The diagnostic DisplayInterface quick description translation token</summary>
        public static string QUICK_DISPLAY_INTERFACE_DESCRIPTION = "QUICK_DISPLAY_INTERFACE_DESCRIPTION";
        /// <summary>The diagnostic DisplayInterface extended description translation token</summary>
        public static string EXTENDED_DISPLAY_INTERFACE_DESCRIPTION = "EXTENDED_DISPLAY_INTERFACE_DESCRIPTION";
        /// <summary>The diagnostic VideoCard translation token</summary>
        public static string VIDEO_CARD = "VIDEO_CARD";
        /// <summary>The diagnostic VideoCard extended description translation token</summary>
        public static string VIDEO_CARD_EXTENDED_DIAGNOSTIC_DESCRIPTION = "VIDEO_CARD_EXTENDED_DIAGNOSTIC_DESCRIPTION";
        /// <summary>The diagnostic VideoCard quick description translation token</summary>
        public static string VIDEO_CARD_QUICK_DIAGNOSTIC_DESCRIPTION = "VIDEO_CARD_QUICK_DIAGNOSTIC_DESCRIPTION";
        /// <summary>The diagnostic Bluetooth translation token</summary>
        public static string BLUETOOTH = "BLUETOOTH";
        /// <summary>The diagnostic Bluetooth quick description translation token</summary>
        public static string BLUETOOTH_QUICK_DIAGNOSTIC_DESCRIPTION = "BLUETOOTH_QUICK_DIAGNOSTIC_DESCRIPTION";
        /// <summary>The diagnostic Bluetooth extended description translation token</summary>
        public static string BLUETOOTH_EXTENDED_DIAGNOSTIC_DESCRIPTION = "BLUETOOTH_EXTENDED_DIAGNOSTIC_DESCRIPTION";
        /// <summary>The diagnostic WiredEthernet translation token</summary>
        public static string WIRED_ETHERNET = "WIRED_ETHERNET";
        /// <summary>The diagnostic WiredEthernet quick description translation token</summary>
        public static string WIRED_QUICK_DIAGNOSTIC_DESCRIPTION = "WIRED_QUICK_DIAGNOSTIC_DESCRIPTION";
        /// <summary>The diagnostic WiredEthernet extended description translation token</summary>
        public static string WIRED_EXTENDED_DIAGNOSTIC_DESCRIPTION = "WIRED_EXTENDED_DIAGNOSTIC_DESCRIPTION";
        /// <summary>The diagnostic Sensors translation token</summary>
        public static string SENSORS = "SENSORS";
        /// <summary>The diagnostic Sensors quick description translation token</summary>
        public static string SENSORS_QUICK_DIAGNOSTIC_DESCRIPTION = "SENSORS_QUICK_DIAGNOSTIC_DESCRIPTION";
        /// <summary>The diagnostic Sensors extended description translation token</summary>
        public static string SENSORS_EXTENDED_DIAGNOSTIC_DESCRIPTION = "SENSORS_EXTENDED_DIAGNOSTIC_DESCRIPTION";
        /// <summary>The diagnostic Raid translation token</summary>
        public static string RAID = "RAID";
        /// <summary>The diagnostic Raid quick description translation token</summary>
        public static string RAID_QUICK_DIAGNOSTIC_DESCRIPTION = "RAID_QUICK_DIAGNOSTIC_DESCRIPTION";
        /// <summary>The diagnostic Raid extended description translation token</summary>
        public static string RAID_EXTENDED_DIAGNOSTIC_DESCRIPTION = "RAID_EXTENDED_DIAGNOSTIC_DESCRIPTION";
        /// <summary>The diagnostic Fan translation token</summary>
        public static string FAN = "FAN";
        /// <summary>The diagnostic Fan quick description translation token</summary>
        public static string FAN_QUICK_DIAGNOSTIC_DESCRIPTION = "FAN_QUICK_DIAGNOSTIC_DESCRIPTION";
        /// <summary>The diagnostic Fan extended description translation token</summary>
        public static string FAN_EXTENDED_DIAGNOSTIC_DESCRIPTION = "FAN_EXTENDED_DIAGNOSTIC_DESCRIPTION";
        /// <summary>The diagnostic SIM Card translation token</summary>
        public static string SIM_CARD = "SIM_CARD";
        /// <summary>The diagnostic SIM Card quick description translation token</summary>
        public static string SIM_CARD_QUICK_DIAGNOSTIC_DESCRIPTION = "SIM_CARD_QUICK_DIAGNOSTIC_DESCRIPTION";
        /// <summary>The diagnostic SIM Card extended description translation token</summary>
        public static string SIM_CARD_EXTENDED_DIAGNOSTIC_DESCRIPTION = "SIM_CARD_EXTENDED_DIAGNOSTIC_DESCRIPTION";

        /// <summary>MAC Address dictionary</summary>
        public static Dictionary<string, string> NETWORK_INTERFACE_DICTIONARY = new Dictionary<string, string>
        {
            { LogConstants.WIRED_MAC_LABEL, "wiredInterface" },
            { LogConstants.WIRELESS_MAC_LABEL, "wirelessInterface" },
        };
    }
}
