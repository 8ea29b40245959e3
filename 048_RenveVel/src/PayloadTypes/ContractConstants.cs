/*
 * Holds one shared object whose read-only string properties name a contract, its version, its
 * commands, its payload data types and the setting keys used inside payloads. The payload classes
 * in this namespace read keys through ContractConstants.Get in two places: when they flatten typed
 * properties into Setting key/value lists, and when they rebuild those properties from such lists.
 * A key's text is therefore the name it carries in both directions. The object is built on the
 * first read of Get and the same instance is returned afterwards. Because every setter is private,
 * the values can only come from the initializer inside Get.
 */
namespace RenveVel.PayloadTypes
{
    /// <summary>
    /// Outside code can still call the implicit public constructor, but the resulting object keeps
    /// every string null because the setters are private; use Get to obtain the filled instance.
    /// </summary>
    public class ContractConstants
    {
        /// <summary>
        /// Backing field for Get: null until the first read, then the instance returned by every
        /// later read.
        /// </summary>
        private static ContractConstants _contractConstants;
        /// <summary>
        /// The payload setters call Get once per element inside their FirstOrDefault lambdas, so
        /// after the first call each read just returns the stored object without building anything.
        /// </summary>
        public static ContractConstants Get
        {
            get
            {
                // Null only before the first read; later reads skip straight to the return.
                if (_contractConstants == null)
                {
                    // The object initializer assigns each property exactly once. The payload
                    // setters compare incoming keys with these strings using ==, which is ordinal
                    // and case-sensitive, so an incoming key must match the spelling and casing
                    // here exactly. Changing a key's text changes both the writing and the reading
                    // side together, and lists stored or sent with the old text would no longer
                    // match.
                    _contractConstants = new ContractConstants
                    {
                        ContractName = "SystemManagement.WiFiSecurity",
                        ContractVersion = "2.0.0.0",
                        CommandNameGetState = "Get-State",
                        CommandNameSetState = "Set-State",
                        CommandNameGetWiFiAssessment = "Get-WiFiAssessment",
                        CommandNameGetWiFiHistory = "Get-WiFiHistory",
                        CommandNameGetDeviceConfig = "Get-DeviceConfig",
                        CommandNameActivateDevice = "Activate-Device",
                        CommandNameDeactivateDevice = "Deactivate-Device",
                        CommandNameGetDeviceActivateState = "Get-DeviceActivateState",
                        CommandNameGetCHSConsoleUrl = "Get-CHSConsoleUrl",
                        CommandNameGetCHSProfile = "Get-CHSProfile",
                        CommandNameStartCHSTrial = "Start-CHSTrial",
                        CommandNameSetEmailNotificationState = "Set-EmailNotificationState",

                        DataTypeWiFiSecurityGetStateRequest = "WiFiSecurityGetStateRequest",
                        DataTypeWiFiSecuritySetStateRequest = "WiFiSecuritySetStateRequest",
                        DataTypeWiFiSecurityStateResponse = "WiFiSecurityStateResponse",
                        DataTypeWiFiSecurityAssessmentResponse = "WiFiSecurityAssessmentResponse",
                        DataTypeWiFiSecurityHistoryRequest = "WiFiSecurityHistoryRequest",
                        DataTypeWiFiSecurityHistoryResponse = "WiFiSecurityHistoryResponse",
                        DataTypeDeviceSecurityGetDeviceConfigRequest = "DeviceSecurityGetDeviceConfigRequest",
                        DataTypeDeviceSecurityDeviceConfigResponse = "DeviceSecurityDeviceConfigResponse",
                        DataTypeDeviceSecurityDeviceActivationResponse = "DeviceSecurityDeviceActivationResponse",
                        DataTypeDeviceSecurityActivateDeviceRequest = "DeviceSecurityActivateDeviceRequest",
                        DataTypeDeviceSecurityGetActivationStateRequest = "DeviceSecurityGetActivationStateRequest",
                        DataTypeDeviceSecurityCHSConsoleUrlResponse = "DeviceSecurityCHSConsoleUrlResponse",
                        DataTypeDeviceSecurityGetCHSProfileRequest = "DeviceSecurityGetCHSProfileRequest",
                        DataTypeDeviceSecurityCHSProfileResponse = "DeviceSecurityCHSProfileResponse",
                        DataTypeDeviceSecuritySetCHSEmailNotificationStateRequest = "DeviceSecuritySetCHSEmailNotificationStateRequest",
                        DataTypeDeviceSecurityCHSCommonOperationResponse = "DeviceSecurityCHSCommonOperationResponse",

                        KeyUserPreference = "UserPreference",
                        KeyHasEverUsed = "HasEverUsed",
                        KeySystemPolicy = "SystemPolicy",
                        KeyIsSupported = "IsSupported",
                        KeyIsEnabled = "IsEnabled",
                        KeyLocationPermission = "LocationPermission",
                        KeyLocationPermissionPerApp = "LocationPermissionPerApp",
                        KeyRequireLocationPermission = "RequireLocationPermission",
                        KeySmartSwitch = "SmartSwitch",

                        KeyWiFiName = "WiFiName",
                        KeyIsConnected = "IsConnected",
                        KeyAssessmentLevel = "AssessmentLevel",
                        KeyScore = "Score",
                        KeyAssessmentLevelCode = "AssessmentLevelCode",
                        KeyAssessmentReason = "AssessmentReason",
                        KeyAssessmentReasonCode = "AssessmentReasonCode",
                        KeyPeriodType = "PeriodType",
                        KeyPeriodNumber = "PeriodNumber",
                        KeyRemoveDuplicate = "RemoveDuplicate",
                        KeyOnlyIncludeAssessed = "OnlyIncludeAssessed",
                        KeyConnectedTime = "ConnectedTime",
                        KeyResponseDuration = "ResponseDuration",
                        KeyAppPfn = "AppPfn",
                        KeyConfig = "Config",
                        KeyVulnerable = "Vulnerable",

                        KeyActivationError = "ActivationError",
                        KeyActivationFamilyId = "ActivationFamilyId",
                        KeyActivationNickname = "ActivationNickname",
                        KeyActivationImageUrl = "ActivationImageUrl",
                        KeyActivationInvitationCode = "ActivationInvitationCode",
                        KeyCHSConsoleUrl = "CHSConsoleUrl",
                        KeyOperationResult = "OperationResult",
                        KeyEmailNotificationState = "EmailNotificationState"

                    };
                }
                return _contractConstants;
            }
        }

        /// <summary>
        /// Every property below has a private setter, so once Get has built the instance its values
        /// cannot be changed from outside the class.
        /// </summary>
        public string ContractName { get; private set; }

        public string ContractVersion { get; private set; }
        /// <summary>
        /// Command name strings. The class stores them as plain text and does no lookup between a
        /// command and its data type names.
        /// </summary>
        public string CommandNameGetState { get; private set; }

        public string CommandNameSetState { get; private set; }

        public string CommandNameGetWiFiAssessment { get; private set; }

        public string CommandNameGetWiFiHistory { get; private set; }

        public string CommandNameGetDeviceConfig { get; private set; }

        public string CommandNameActivateDevice { get; private set; }

        public string CommandNameDeactivateDevice { get; private set; }

        public string CommandNameGetDeviceActivateState { get; private set; }

        public string CommandNameGetCHSConsoleUrl { get; private set; }

        public string CommandNameGetCHSProfile { get; private set; }

        public string CommandNameStartCHSTrial { get; private set; }

        public string CommandNameSetEmailNotificationState { get; private set; }

        /// <summary>
        /// Data type name strings. DataTypeWiFiSecurityAssessmentResponse and
        /// DataTypeWiFiSecurityHistoryRequest have the same text as the XmlRoot element names of
        /// WiFiSecurityAssessmentResponse and WiFiSecurityHistoryRequest.
        /// </summary>
        public string DataTypeWiFiSecurityGetStateRequest { get; private set; }

        public string DataTypeWiFiSecuritySetStateRequest { get; private set; }

        public string DataTypeWiFiSecurityStateResponse { get; private set; }

        public string DataTypeWiFiSecurityAssessmentResponse { get; private set; }

        public string DataTypeWiFiSecurityHistoryRequest { get; private set; }

        public string DataTypeWiFiSecurityHistoryResponse { get; private set; }

        public string DataTypeDeviceSecurityGetDeviceConfigRequest { get; private set; }

        public string DataTypeDeviceSecurityDeviceConfigResponse { get; private set; }

        public string DataTypeDeviceSecurityDeviceActivationResponse { get; private set; }

        public string DataTypeDeviceSecurityActivateDeviceRequest { get; private set; }

        public string DataTypeDeviceSecurityGetActivationStateRequest { get; private set; }

        public string DataTypeDeviceSecurityCHSConsoleUrlResponse { get; private set; }

        public string DataTypeDeviceSecurityGetCHSProfileRequest { get; private set; }

        public string DataTypeDeviceSecurityCHSProfileResponse { get; private set; }

        public string DataTypeDeviceSecuritySetCHSEmailNotificationStateRequest { get; private set; }
        public string DataTypeDeviceSecurityCHSCommonOperationResponse { get; private set; }

        public string KeyUserPreference { get; private set; }

        public string KeyHasEverUsed { get; private set; }

        public string KeySystemPolicy { get; private set; }

        public string KeyIsSupported { get; private set; }

        public string KeyIsEnabled { get; private set; }

        public string KeyLocationPermission { get; private set; }

        public string KeyLocationPermissionPerApp { get; private set; }

        public string KeyRequireLocationPermission { get; private set; }

        public string KeySmartSwitch { get; private set; }

        /// <summary>
        /// WiFiSecurityAssessmentResponse.NetworkList writes these keys for each network in this
        /// order: WiFiName, IsConnected, ConnectedTime, AssessmentLevelCode, AssessmentLevel,
        /// Score, AssessmentReasonCode, AssessmentReason.
        /// </summary>
        public string KeyWiFiName { get; private set; }

        public string KeyIsConnected { get; private set; }

        public string KeyAssessmentLevel { get; private set; }

        public string KeyScore { get; private set; }

        /// <summary>
        /// AssessmentLevelCode carries the level enum's integer value and AssessmentLevel its
        /// display text; the reader needs both present to replace a network's default level.
        /// </summary>
        public string KeyAssessmentLevelCode { get; private set; }

        public string KeyAssessmentReason { get; private set; }

        /// <summary>
        /// AssessmentReasonCode and AssessmentReason each hold a comma-joined list rather than one
        /// value, built and split by NetworkList.
        /// </summary>
        public string KeyAssessmentReasonCode { get; private set; }

        /// <summary>
        /// These four keys map to the fields of NetworkHistoryFilter in WiFiSecurityHistoryRequest.
        /// </summary>
        public string KeyPeriodType { get; private set; }

        public string KeyPeriodNumber { get; private set; }

        public string KeyRemoveDuplicate { get; private set; }

        public string KeyOnlyIncludeAssessed { get; private set; }

        public string KeyConnectedTime { get; private set; }

        /// <summary>
        /// All three request types here write ResponseDuration with TimeSpan.ToString, for example
        /// five seconds as 00:00:05, and read it back with TimeSpan.TryParse.
        /// </summary>
        public string KeyResponseDuration { get; private set; }

        /// <summary>
        /// Used by WiFiSecurityGetStateRequest for its AppPfn value.
        /// </summary>
        public string KeyAppPfn { get; private set; }

        public string KeyConfig { get; private set; }

        public string KeyVulnerable { get; private set; }

        public string KeyActivationError { get; private set; }

        public string KeyActivationFamilyId { get; private set; }

        public string KeyActivationNickname { get; private set; }

        public string KeyActivationImageUrl { get; private set; }

        public string KeyActivationInvitationCode { get; private set; }

        public string KeyCHSConsoleUrl { get; private set; }

        public string KeyOperationResult { get; private set; }

        public string KeyEmailNotificationState { get; private set; }
    }
}
