/*
 * Holds a schedule-scan key and a package family name for each of three segments: consumer,
 * commercial and BaiYing. Other code can pick the pair that matches the running segment.
 */
namespace NormeVik.Core.Constants
{
    public static class HypothesisConstants
    {
        public static readonly string ConsumerScheduleScanKey = @"VAN_HardwareScanAvailableFeaturesScheduleScan";
        
        public static readonly string CommercialScheduleScanKey = @"LE_HardwareScanAvailableFeaturesScheduleScan";
        
        public static readonly string BaiYingScheduleScanKey = @"SMB_HardwareScanAvailableFeaturesScheduleScan";

        public static readonly string ConsumerPackageFamilyName = @"E046963F.EvritraCompanion_k1h2ywk1493x8";
        
        public static readonly string CommercialPackageFamilyName = @"E046963F.EvritraSettingsforEnterprise_k1h2ywk1493x8";

        /// <summary>
        /// Unlike the other two package family names, this value has no suffix after an underscore.
        /// </summary>
        public static readonly string BaiYingPackageFamilyName = @"EvritraBaiYing";
    }
}
