/*
 * Lists, as constants, the string names of a second contract that covers earphone operations. Its
 * contract name differs from the one in ContractConstants, so these commands form a separate set
 * from the noise-cancelling ones. Each string equals its field name.
 */
namespace SmartNoiseCancelledAddin
{
    public class ContractEarphoneTWS
    {
        public const string ContractName = "Vantage.SmartEngine.EarphoneTWS";

        public const string Connect = "Connect";

        public const string GetStatus = "GetStatus";

        public const string GetBattery = "GetBattery";

        public const string SetEarphone = "SetEarphone";

        public const string SimulateLowBattery = "SimulateLowBattery";

        /// <summary>
        /// This is a distinct command string from SimulateLowBattery; each is matched by its exact
        /// text, so the two cannot be merged.
        /// </summary>
        public const string SimulateLowBatteryEx = "SimulateLowBatteryEx";

        public const string ToastPopupMsg = "ToastPopupMsg";

        public const string FirstBtConnect = "FirstBtConnect";

        public const string AudioToSetting = "AudioToSetting";

        public const string GetFwVersion = "GetFwVersion";

        public const string DownloadInstallFW = "DownloadInstallFW";

        public const string GetEarphoneTWSAbility = "GetEarphoneTWSAbility";
    }
}
