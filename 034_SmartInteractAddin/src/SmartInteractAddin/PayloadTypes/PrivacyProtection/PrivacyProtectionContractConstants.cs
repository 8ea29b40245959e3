/*
 * Shared string and integer constants for the privacy-protection contract: the contract and
 * command names, the setting keys, the names of the registry values behind each setting with their
 * defaults, and two enums that number the alert actions and commands.
 */
namespace SmartInteractAddin.PayloadTypes.PrivacyProtection
{
    public partial class PrivacyProtectionContractConstants
    {
        /// <summary>
        /// Contract name and the three command names a caller sends with it.
        /// </summary>
        public const string ContractName = "SystemManagement.PrivacyProtection";
        public const string GetSettings = "Get-AllSettings";
        public const string SetSettings = "Set-Settings";
        public const string GetCapabilityMetrics = "Get-CapabilityMetrics";

        /// <summary>
        /// Key names for each command. The `var...` names below mostly add "Status" to these same
        /// words.
        /// </summary>
        public const string privacyProtectionCommandKey = "PrivacyProtection";
        public const string antiPeepingCommandKey = "AntiPeeping";
        public const string privacyAlertCommandKey = "PrivacyAlert";
        public const string privacyAlertSnoozeCommandKey = "PrivacyAlertSnooze";
        public const string screenBlurCommandKey = "ScreenBlur";
        public const string privateLoginCommandKey = "PrivateLogin";
        public const string varPrivacyProtectionSupported = "PrivacyProtectionSupported";
        public const string varPrivacyProtectionStatus = "PrivacyProtectionStatus";
        public const string varAntiPeepingStatus = "AntiPeepingStatus";
        public const string varPrivacyAlertStatus = "PrivacyAlertStatus";
        public const string varPrivacyAlertSnooze = "PrivacyAlertSnooze";
        public const string varScreenBlurStatus = "ScreenBlurStatus";
        public const string varPrivateLoginStatus = "PrivateLoginStatus";
        public const string varIsCVDSP = "IsCVDSP";
        public const string varCVShutterStatus = "CVShutterStatus";
        /// <summary>
        /// Registry location and value names for persisted settings. Most value names drop the
        /// "Status" suffix used by the `var...` keys.
        /// </summary>
        public const string privacyProtectionRegPath = @"Software\Evritra\VantageService\AddinData\SmartInteractAddin\PrivacyProtection";
        public const string regPrivacyProtectionAbility = "PrivacyProtectionAbility";
        public const string regPrivacyProtectionStatus = "PrivacyProtection";
        public const string regAntiPeepingStatus = "AntiPeeping";
        public const string regPrivacyAlertStatus = "PrivacyAlert";
        public const string regPrivacyAlertSnooze = "PrivacyAlertSnooze";
        public const string regScreenBlurStatus = "ScreenBlur";
        public const string regPrivateLoginStatus = "PrivateLogin";
        public const string regIsCVDSP = "IsCVDSP";
        /// <summary>
        /// A second registry path, under the SYSTEM tree, where the `SensorType` value is read
        /// from.
        /// </summary>
        public const string cvdspTypeRegPath = @"SYSTEM\CurrentControlSet\Services\SmartSense\Parameters\HPD";
        public const string regSensorType = "SensorType";

        /// <summary>
        /// Default value for each setting, one per `reg...` name. Only AntiPeeping and PrivacyAlert
        /// default to 1; the rest default to 0.
        /// </summary>
        public const int valPrivacyProtectionAbility = 0;
        public const int valPrivacyProtectionStatus = 0;
        public const int valAntiPeepingStatus = 1;
        public const int valPrivacyAlertStatus = 1;
        public const int valPrivacyAlertSnooze = 0;
        public const int valScreenBlurStatus = 0;
        public const int valPrivateLoginStatus = 0;
        public const int valIsCVDSP = 0;
        public const int valCVShutterStatus = 0;
        /// <summary>
        /// Numbered actions for a privacy alert. ALL equals POP_WND | BLUR_WND numerically (1 | 2 =
        /// 3).
        /// </summary>
        public enum PRIVACY_ALERT_LABEL
        {
            NO_ACT = 0,
            POP_WND = 1,
            BLUR_WND = 2,
            ALL = 3
        }

        /// <summary>
        /// Starts at 1, so a zero value matches no command. The order follows the command keys
        /// above.
        /// </summary>
        public enum PRIVACY_PROTECTION_COMMAND
        {
            PrivacyProtection = 1, AntiPeeping = 2, PrivacyAlert = 3, PrivacyAlertSnooze = 4, ScreenBlur = 5, PrivateLogin = 6
        }

        /// <summary>
        /// Full event name built from the contract name plus the CV shutter update suffix.
        /// </summary>
        public const string varCVShutterStatusEvent = "SystemManagement.PrivacyProtection.CVShutterUpdateEvent";

        public const int CVDSPLabel = 4;
    }
}
