/*
 * Static table of module identifiers. It holds lowercase snake_case ids, one of which each module
 * class returns as its ModuleId, and a separate set of numeric ids, kept as strings, for five
 * modules.
 */
namespace NormeVik.Core.Modules.Util
{
    /// <summary>
    /// Class holds the available DCS modules
    /// </summary>
    public static class ModuleInformation
    {
        /// <summary>
        /// These are static readonly fields, not constants, so other assemblies read the current
        /// values at run time instead of copies compiled into them.
        /// </summary>
        public static readonly string AudioControllerId = "audio_controller";
        public static readonly string BatteryId = "battery";
        public static readonly string BluetoothId = "bluetooth";
        public static readonly string CpuId = "cpu";
        public static readonly string DisplayId = "display";
        public static readonly string DisplayInterfaceId = "display_interface";
        public static readonly string FanId = "fan";
        public static readonly string MemoryId = "memory";
        public static readonly string MotherboardId = "motherboard";
        public static readonly string ProcessorId = "processor";
        public static readonly string RaidId = "raid";
        public static readonly string SensorsId = "sensors";
        public static readonly string SimCardId = "sim_card";
        public static readonly string StorageId = "storage";
        public static readonly string VideoCardId = "video_card";
        public static readonly string WiredEthernetId = "wired_ethernet";
        public static readonly string WirelessId = "wireless";

        /// <summary>
        /// The numeric ids are separate from the text ids above: CPU, for example, has both cpu and
        /// 13. Compare them as strings, because "13" is not the integer 13.
        /// </summary>
        public static readonly string CpuModuleId = "13";
        public static readonly string FanModuleId = "11";
        public static readonly string MotherboardModuleId = "2";
        public static readonly string StorageModuleId = "1";
        public static readonly string VideoCardModuleId = "7";

    }
}
