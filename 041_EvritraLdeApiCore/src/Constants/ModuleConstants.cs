/*
 * Gathers the string constants that describe diagnostic modules: two name prefixes, and two nested
 * classes, Names and Identifiers, that declare the same member names. Names holds each module's
 * lowercase text name, and Identifiers holds a numeric string under the matching member name.
 * ModuleMapper builds its lookup by pairing the two classes member by member. The fields are
 * static readonly rather than const, so code in other assemblies reads the current values at run
 * time instead of copying them in when it is compiled.
 */
using System.Collections.Generic;

namespace Evritra.LdeApi.Core.Constants
{
    public static class ModuleConstants
    {
        /// <summary>
        /// Typed as IReadOnlyCollection, so callers see only enumeration and Count, which is 2
        /// here. The backing object is a string array, and its order is the order written.
        /// </summary>
        public static readonly IReadOnlyCollection<string> Prefixes = new string[] { "lde_module_", "adapter_module_" };
        /// <summary>
        /// Lowercase snake_case module names, one per member. A new module needs a member here, one
        /// with the same member name in Identifiers, and an entry in ModuleMapper, because the
        /// mapper returns an empty string for any name missing from its table.
        /// </summary>
        public static class Names
        {
            public static readonly string AUDIO_CONTROLLER = "audio_controller";
            public static readonly string AUDIO = "audio";
            public static readonly string BATTERY = "battery";
            public static readonly string BLUETOOTH = "bluetooth";
            public static readonly string CAMERA = "camera";
            public static readonly string CPU = "cpu";
            public static readonly string DISPLAY_INTERFACE = "display_interface";
            public static readonly string DISPLAY = "display";
            public static readonly string FAN = "fan";
            public static readonly string FINGERPRINT = "fingerprint";
            public static readonly string KEYBOARD = "keyboard";
            public static readonly string MEMORY = "memory";
            public static readonly string MOTHERBOARD = "motherboard";
            public static readonly string MOUSE_DEVICES = "mouse_devices";
            public static readonly string OPTICAL_DRIVE = "optical_drive";
            public static readonly string PCI_EXPRESS = "pci_express";
            public static readonly string RAID = "raid";
            public static readonly string RBS = "rbs";
            public static readonly string SENSORS = "sensors";
            public static readonly string SIM_CARD = "sim_card";
            public static readonly string STORAGE = "storage";
            public static readonly string TOUCHPAD_DEVICES = "touchpad_devices";
            public static readonly string TOUCHSCREEN = "touchscreen";
            public static readonly string VIDEO_CARD = "video_card";
            public static readonly string WIRED_ETHERNET = "wired_ethernet";
            public static readonly string WIRELESS = "wireless";
        }

        /// <summary>
        /// Identifiers are kept as strings, not integers, and ModuleMapper returns them as they
        /// are. For example, the BATTERY member holds "12", so the name "battery" maps to "12".
        /// </summary>
        public static class Identifiers
        {
            public static readonly string AUDIO_CONTROLLER = "19";
            public static readonly string AUDIO = "15";
            public static readonly string BATTERY = "12";
            public static readonly string BLUETOOTH = "23";
            public static readonly string CAMERA = "17";
            public static readonly string CPU = "13";
            public static readonly string DISPLAY_INTERFACE = "8";
            public static readonly string DISPLAY = "9";
            public static readonly string FAN = "11";
            public static readonly string FINGERPRINT = "2";
            public static readonly string KEYBOARD = "10";
            public static readonly string MEMORY = "0";
            public static readonly string MOTHERBOARD = "2";
            public static readonly string MOUSE_DEVICES = "20";
            public static readonly string OPTICAL_DRIVE = "3";
            public static readonly string PCI_EXPRESS = "5";
            public static readonly string RAID = "6";
            public static readonly string RBS = "50";
            public static readonly string SENSORS = "16";
            public static readonly string SIM_CARD = "26";
            public static readonly string STORAGE = "1";
            public static readonly string TOUCHPAD_DEVICES = "24";
            public static readonly string TOUCHSCREEN = "18";
            public static readonly string VIDEO_CARD = "7";
            public static readonly string WIRED_ETHERNET = "14";
            public static readonly string WIRELESS = "4";
        }
    }
}
