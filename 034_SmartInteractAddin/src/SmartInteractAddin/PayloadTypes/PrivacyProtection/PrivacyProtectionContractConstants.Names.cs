namespace SmartInteractAddin.PayloadTypes.PrivacyProtection
{
    /// <summary>
    /// The names under which the agent, the responder and RegHelper read the constants above: the feature
    /// ability and status values, the request and response keys (key_*) and the registry value names.
    /// </summary>
    public partial class PrivacyProtectionContractConstants
    {
        public enum FEATURE_ABILITY
        {
            NOT_SUPPORTED = valPrivacyProtectionAbility,
            SUPPORTED = 1
        }

        /// <summary>
        /// NOT_APPLYED: the user turned the feature on but the fusion service did not take it.
        /// </summary>
        public enum FEATURE_STATUS
        {
            OFF = 0,
            ON = 1,
            NOT_APPLYED = 2
        }

        public const string key_PrivacyProtection = privacyProtectionCommandKey;
        public const string key_AntiPeeping = antiPeepingCommandKey;
        public const string key_PrivacyAlert = privacyAlertCommandKey;
        public const string key_PrivacyAlertSnooze = privacyAlertSnoozeCommandKey;
        public const string key_ScreenBlur = screenBlurCommandKey;
        public const string key_PrivateLogin = privateLoginCommandKey;
        public const string key_PrivacyProtectionSupported = varPrivacyProtectionSupported;
        public const string key_PrivacyProtectionStatus = varPrivacyProtectionStatus;
        public const string key_AntiPeepingStatus = varAntiPeepingStatus;
        public const string key_PrivacyAlertStatus = varPrivacyAlertStatus;
        public const string key_ScreenBlurStatus = varScreenBlurStatus;
        public const string key_PrivateLoginStatus = varPrivateLoginStatus;
        public const string key_IsCVDSP = varIsCVDSP;
        public const string key_CVShutterStatus = varCVShutterStatus;

        public const string PrivacyProtectionAbility = regPrivacyProtectionAbility;
        public const string PrivacyProtection = regPrivacyProtectionStatus;
        public const string AntiPeeping = regAntiPeepingStatus;
        public const string PrivacyAlert = regPrivacyAlertStatus;
        public const string PrivacyAlertSnooze = regPrivacyAlertSnooze;
        public const string ScreenBlur = regScreenBlurStatus;
        public const string PrivateLogin = regPrivateLoginStatus;
        public const string IsCVDSP = regIsCVDSP;
    }
}
