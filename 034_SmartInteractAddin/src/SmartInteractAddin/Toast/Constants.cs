/*
 * String constants for the toast code: registry value names, action names, and per-toast message
 * ids, registry key paths and names. CameraCoverToast uses the CameraCover set and the shared
 * action names, opening the key paths under the current user hive.
 */
namespace SmartInteractAddin.Toast
{
    public class Constants
    {
        public Constants() {}

        public static readonly string SmartInteractAddinName = "SmartInteractAddin";

        public static readonly string QuietTimeFinished = "QuietTimeFinished";
        public static readonly string ToastDisplayTimes = "DisplayTimes";
        public static readonly string ToastLastDisplayDateTime = "LastDisplayDateTime";

        public static readonly string ToastSendMessageTrigger = "SendMessage";
        /// <summary>
        /// Used three ways: as the registry value name of the opt-out flag, as the marker searched
        /// for in callback arguments, and as a metrics action label.
        /// </summary>
        public static readonly string ToastNotShowAgainButton = "NotShowAgain";
        public static readonly string ToastLearnMoreButton = "LearnMore";
        public static readonly string ToastDismissButton = "Dismiss";
        public static readonly string ToastCloseButton = "Close";
        /// <summary>
        /// Matched as a substring of the lower-cased callback arguments, so any argument text
        /// containing choice=content is logged as a content choice.
        /// </summary>
        public static readonly string ToastChoiceContent = "choice=content";
        public static readonly string ToastClickContent = "Content";
        public static readonly string ToastDisplayed = "Displayed";

        // Toast - CameraCover
        public static readonly string CameraCoverMessageId = "8697429B-0D55-47AB-8894-80A9C4171569";
        /// <summary>
        /// Also passed to CommonToastFunc.IsQuietTimeFinished, so the QuietTimeFinished value sits
        /// beside DisplayInfo and NotShowAgain under this key.
        /// </summary>
        public static readonly string CameraCoverToastRegKey = @"Software\Evritra\VantageService\AddinData\SmartInteractAddin\Toast\CameraCover";
        public static readonly string CameraCoverToastName = "CameraCoverToast";
        public static readonly string CameraCoverToastDisplayInfo = "DisplayInfo";

        // Toast - PrivacyAlert
        public static readonly string PrivacyAlertMessageId = "99176552-18B9-4DA6-981E-9B6E7F9510B4";
        public static readonly string PrivacyAlertToastRegKey = @"Software\Evritra\VantageService\AddinData\SmartInteractAddin\Toast\PrivacyAlert";
        public static readonly string PrivacyAlertToastName = "PrivacyAlertToast";
        public static readonly string PrivacyAlertToastTitle = "PrivacyAlertTitle";
        public static readonly string PrivacyAlertToastDescription = "PrivacyAlertDesc";

        // ByToast
        // Toast - CameraCover
        public static readonly string ByCameraCoverMessageId = "EE649C35-9EBB-467B-A0F9-2AA88CE5F480";
        public static readonly string ByCameraCoverToastRegKey = @"Software\Evritra\VantageService\AddinData\SmartInteractAddin\ByToast\CameraCover";

        // PrivacyAlert
        public static readonly string ByPrivacyAlertMessageId = "FE06EB6E-B1DC-4A16-9E70-E44C8BE82BD7";
        public static readonly string ByPrivacyAlertToastRegKey = @"Software\Evritra\VantageService\AddinData\SmartInteractAddin\ByToast\PrivacyAlert";
    }
}
