namespace NormeVik.Engine.Utils
{
    using NormeVik.Core.Modules.Util;

    /// <summary>
    /// Static common class use to store constant values.
    /// </summary>
    /// <remarks>
    /// This class includes the values contracted in the interface.
    /// </remarks>
    public static class Constants
    {
        /// <summary>
        /// Default error code.
        /// </summary>
        public const int DefaultErrorCode = -1;

        /// <summary>
        /// Modules included in update list for compatibility support.
        /// </summary>
        public static readonly string[] VantageModulesForCompatibilitySupport =
        {
            ModuleInformation.AudioControllerId,
            ModuleInformation.BatteryId,
            ModuleInformation.CpuId,
            ModuleInformation.MemoryId,
            ModuleInformation.MotherboardId,
            ModuleInformation.StorageId,
            ModuleInformation.WirelessId,
            ModuleInformation.SensorsId,
            ModuleInformation.RaidId,
            ModuleInformation.FanId,
        };

        /// <summary>
        /// Lde error codes.
        /// </summary>
        public enum ErrorCode
        {
            /// <summary>
            /// Diagnostics service is not running.
            /// </summary>
            DiagIsNotRunning = 1,

            /// <summary>
            /// Command not found.
            /// </summary>
            CommandNotFound = 404,
        }

        /// <summary>
        /// Legacy error codes.
        /// </summary>
        public enum LegacyErrorCode
        {
            /// <summary>
            /// Failed.
            /// </summary>
            Failed = 1,

            /// <summary>
            /// Success.
            /// </summary>
            Success = 0,
        }
    }
}
