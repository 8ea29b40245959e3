/*
 * Converts Wi-Fi security data between the typed objects that code works with and the flat
 * key/value Setting arrays that are serialized. Each payload class hides its typed member from
 * JSON and XML with ignore attributes and exposes a Setting-array property in its place. That
 * property's getter builds settings from the typed state, and its setter rebuilds the state from
 * settings. Keys come from ContractConstants.Get, and values are strings: booleans are lowercased,
 * times use the sortable format, enum codes are integers, and multi-valued fields are joined by
 * commas. WiFiSecurityState is the typed state that the request and response classes both read and
 * write.
 */
using Evritra.VantageService.Utilities;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Serialization;

namespace RenveVel.PayloadTypes {

    /// <summary>
    /// History reply whose serialized form is NetworkList, with one Setting array per network.
    /// NetworkHistoryList is the typed view that code fills before serializing or reads after
    /// deserializing.
    /// </summary>
    [XmlRoot(ElementName="WiFiSecurityHistoryResponse", Namespace = null)]
    public sealed class WiFiSecurityHistoryResponse : SerializeUtil.Serialization<WiFiSecurityHistoryResponse> {

        /// <summary>
        /// Starting with an empty list lets the NetworkList getter iterate on a freshly constructed
        /// response without a null check.
        /// </summary>
        public WiFiSecurityHistoryResponse() {
            NetworkHistoryList = new List<NetworkHistory>();
        }

        /// <summary>
        /// Both serializers skip this list, so its contents reach the payload only through
        /// NetworkList.
        /// </summary>
        [JsonIgnore]
        [XmlIgnore]
        public List<NetworkHistory> NetworkHistoryList { get; set; }

        /// <summary>
        /// Each inner array holds the name and connection time, plus four assessment settings when
        /// AssessmentLevel is set. Example: a network with level code 2 and reasons (3,"A") and
        /// (5,"B") yields level code "2", its level text, reason codes "3,5" and reason texts
        /// "A,B".
        /// </summary>
        public Setting[][] NetworkList {
            get {
                List<Setting[]> items = new List<Setting[]>();
                foreach(NetworkHistory network in NetworkHistoryList) {
                    // The "s" format is the sortable pattern yyyy-MM-ddTHH:mm:ss with no offset,
                    // which DateTime.TryParse reads back in the setter.
                    List<Setting> item = new List<Setting>() {
                        new Setting() { Key = ContractConstants.Get.KeyWiFiName, Value = network.WiFiName },
                        new Setting() { Key = ContractConstants.Get.KeyConnectedTime, Value = network.ConnectedTime.ToString("s") }
                    };
                    if(network.AssessmentLevel != null) {
                        item.Add(new Setting() { Key = ContractConstants.Get.KeyAssessmentLevelCode, Value = Convert.ToInt32(network.AssessmentLevel.Item1).ToString() });
                        item.Add(new Setting() { Key = ContractConstants.Get.KeyAssessmentLevel, Value = network.AssessmentLevel.Item2 });

                        // Both reason settings are added whenever a level exists. With no reasons,
                        // both values stay null.
                        Setting reasonCodeSetting = new Setting() { Key = ContractConstants.Get.KeyAssessmentReasonCode };
                        Setting reasonStringSetting = new Setting() { Key = ContractConstants.Get.KeyAssessmentReason };
                        foreach(Tuple<Explanation, string> reasonTuple in network.AssessmentReasons) {
                            // The first reason sets the code list, and each later reason appends
                            // its integer code after a comma.
                            if(String.IsNullOrEmpty(reasonCodeSetting.Value)) {
                                reasonCodeSetting.Value = Convert.ToInt32(reasonTuple.Item1).ToString();
                            }
                            else {
                                reasonCodeSetting.Value = reasonCodeSetting.Value + "," + Convert.ToInt32(reasonTuple.Item1).ToString();
                            }
                            // This tests the code string just built: no comma means this is the
                            // first reason, so the text replaces rather than appends. That keeps
                            // the texts in the same order and count as the codes.
                            if(!reasonCodeSetting.Value.Contains(",")) {
                                reasonStringSetting.Value = reasonTuple.Item2;
                            }
                            else {
                                reasonStringSetting.Value = reasonStringSetting.Value + "," + reasonTuple.Item2;
                            }
                        }
                        item.Add(reasonCodeSetting);
                        item.Add(reasonStringSetting);
                    }
                    items.Add(item.ToArray());
                }
                return items.ToArray();
            }
            // The whole list is replaced rather than merged, so a deserialized value fully defines
            // the history. Each inner array is searched by key with FirstOrDefault, so the order
            // of settings inside an array is free and a duplicate key keeps its first occurrence.
            set {
                NetworkHistoryList = new List<NetworkHistory>();
                foreach(Setting[] item in value) {
                    NetworkHistory network = new NetworkHistory();
                    Setting wifiNameSetting = item.FirstOrDefault(setting => setting.Key == ContractConstants.Get.KeyWiFiName);
                    if(wifiNameSetting != null) {
                        network.WiFiName = wifiNameSetting.Value;
                    }
                    Setting connectedTimeSetting = item.FirstOrDefault(setting => setting.Key == ContractConstants.Get.KeyConnectedTime);
                    // A missing or unparsable time is ignored rather than rejected, leaving
                    // ConnectedTime as NetworkHistory constructs it.
                    if(connectedTimeSetting != null && DateTime.TryParse(connectedTimeSetting.Value, out DateTime connectedTime)) {
                        network.ConnectedTime = connectedTime;
                    }
                    AssessmentLevel? assessmentLevelCode = null;
                    string assessmentLevelString = null;
                    Setting levelCodeSetting = item.FirstOrDefault(setting => setting.Key == ContractConstants.Get.KeyAssessmentLevelCode);
                    if(levelCodeSetting != null) {
                        // The trimmed code is compared with each enum value's integer string, so "
                        // 2" matches 2. A number that matches no value leaves the code null.
                        foreach(var levelValue in Enum.GetValues(typeof(AssessmentLevel))) {
                            if(levelCodeSetting.Value.Trim().Equals(((int)levelValue).ToString())) {
                                assessmentLevelCode = (AssessmentLevel)levelValue;
                                break;
                            }
                        }
                    }
                    Setting levelStringSetting = item.FirstOrDefault(setting => setting.Key == ContractConstants.Get.KeyAssessmentLevel);
                    if(levelStringSetting != null) {
                        assessmentLevelString = levelStringSetting.Value;
                    }
                    // The level is restored only when both its code and its text were found. If
                    // either is missing, AssessmentLevel is left untouched.
                    if(assessmentLevelCode != null && assessmentLevelString != null) {
                        network.AssessmentLevel = new Tuple<AssessmentLevel, string>(assessmentLevelCode.Value, assessmentLevelString);
                    }
                    List<Explanation> explanationList = new List<Explanation>();
                    List<string> explanationStringList = new List<string>();
                    Setting reasonCodeSetting = item.FirstOrDefault(setting => setting.Key == ContractConstants.Get.KeyAssessmentReasonCode);
                    if(reasonCodeSetting != null && !string.IsNullOrEmpty(reasonCodeSetting.Value)) {
                        // Codes that match no Explanation value are dropped, so the code list can
                        // come out shorter than the text list.
                        foreach(string reasonCode in reasonCodeSetting.Value.Split(',')) {
                            foreach(var explanationValue in Enum.GetValues(typeof(Explanation))) {
                                if(reasonCode.Trim().Equals(((int)explanationValue).ToString())) {
                                    explanationList.Add((Explanation)explanationValue);
                                    break;
                                }
                            }
                        }
                    }
                    Setting reasonStringSetting = item.FirstOrDefault(setting => setting.Key == ContractConstants.Get.KeyAssessmentReason);
                    // Example: "Open network, no password,Weak" splits into "Open network, no
                    // password" and "Weak", because only the second comma has no space after it.
                    if(reasonStringSetting != null && !string.IsNullOrEmpty(reasonStringSetting.Value)) {
                        // The writer joins texts with a bare comma; a comma inside a display
                        // text is followed by a space, so it stays in its text.
                        foreach(string reasonString in Regex.Split(reasonStringSetting.Value, @",(?!\s)")) {
                            explanationStringList.Add(reasonString);
                        }
                    }
                    // Codes and texts are paired by position, and pairing stops at the shorter
                    // list, so extra codes or texts are discarded. With codes "3,5" and texts
                    // "A,B", this adds (3,"A") and (5,"B").
                    for(int i = 0; i < explanationStringList.Count && i < explanationList.Count; i++) {
                        network.AssessmentReasons.Add(new Tuple<Explanation, string>(explanationList[i], explanationStringList[i]));
                    }
                    // Networks are added in the order of the outer array.
                    NetworkHistoryList.Add(network);
                }
            }
        }
    }

    /// <summary>
    /// Request carrying the state a caller wants to set. Its XML root element is named
    /// WiFiSecurityStateRequest, unlike the class name, and that is the element name XmlSerializer
    /// writes and expects.
    /// </summary>
    [XmlRoot(ElementName="WiFiSecurityStateRequest", Namespace = null)]
    public sealed class WiFiSecuritySetStateRequest : SerializeUtil.Serialization<WiFiSecuritySetStateRequest> {

        /// <summary>
        /// AppPfn defaults to empty rather than null, so the always-written AppPfn setting has a
        /// value even when nothing was assigned.
        /// </summary>
        public WiFiSecuritySetStateRequest() {
            State = new WiFiSecurityState();
            AppPfn = string.Empty;
        }

        [JsonIgnore]
        [XmlIgnore]
        public WiFiSecurityState State { get; set; }

        [JsonIgnore]
        [XmlIgnore]
        public string AppPfn { get; set; }

        /// <summary>
        /// A request carries only the user preference, the smart switch and AppPfn. Other
        /// WiFiSecurityState fields are neither written nor read here.
        /// </summary>
        public Setting[] SettingList {
            get {
                List<Setting> items = new List<Setting>();
                if(State.UserPreference.HasValue) {
                    // bool.ToString gives "True" or "False", and lowercasing yields "true" or
                    // "false". bool.TryParse in the setter accepts these because it ignores case.
                    items.Add(new Setting() { Key = ContractConstants.Get.KeyUserPreference, Value = State.UserPreference.ToString().ToLower() });
                }
                if(State.SmartSwitch.HasValue) {
                    items.Add(new Setting() { Key = ContractConstants.Get.KeySmartSwitch, Value = State.SmartSwitch.ToString().ToLower() });
                }
                items.Add(new Setting() { Key = ContractConstants.Get.KeyAppPfn, Value = AppPfn });
                return items.ToArray();
            }
            set {
                // Clearing first means a missing or unparsable setting leaves the field null
                // instead of keeping an earlier value.
                State.UserPreference = null;
                Setting userPreferenceSetting = value.FirstOrDefault(setting => setting.Key == ContractConstants.Get.KeyUserPreference);
                if(userPreferenceSetting != null && bool.TryParse(userPreferenceSetting.Value, out bool userPreference)) {
                    State.UserPreference = userPreference;
                }
                State.SmartSwitch = null;
                Setting smartSwitchSetting = value.FirstOrDefault(setting => setting.Key == ContractConstants.Get.KeySmartSwitch);
                if(smartSwitchSetting != null && bool.TryParse(smartSwitchSetting.Value, out bool smartSwitch)) {
                    State.SmartSwitch = smartSwitch;
                }
                // Unlike the two flags, AppPfn is not cleared first. A payload without that key
                // keeps the current value, which on a new instance is the empty string.
                Setting appPfnSetting = value.FirstOrDefault(setting => setting.Key == ContractConstants.Get.KeyAppPfn);
                if(appPfnSetting != null) {
                    AppPfn = appPfnSetting.Value;
                }
            }
        }
    }

    /// <summary>
    /// Typed state shared by both payload classes. A null flag means the value was not sent or
    /// could not be parsed, and each setter resets the fields it handles before parsing.
    /// </summary>
    public sealed class WiFiSecurityState {
        public bool? UserPreference { get; set; }
        public bool? HasEverUsed { get; set; }
        public bool? SystemPolicy { get; set; }
        public bool? IsSupported { get; set; }
        public bool? IsEnabled { get; set; }
        /// <summary>
        /// This flag is not nullable, so the response getter always writes it and the setter falls
        /// back to false when it is absent.
        /// </summary>
        public bool RequireLocationPermission { get; set; }
        public bool? SmartSwitch { get; set; }
        /// <summary>
        /// Each tuple slot can be null independently, and each tuple travels as one comma-separated
        /// string.
        /// </summary>
        public Tuple<LocationPermission?, LocationPermission?, LocationPermission?, LocationPermission?, LocationPermission?> LocationPermission { get; set; }
        public Tuple<LocationPermission?, LocationPermission?, LocationPermission?> LocationPermissionPerApp { get; set; }
        public WiFiSecurityState() {
        }
    }

    /// <summary>
    /// Full state reply: its SettingList writes and reads every WiFiSecurityState field, unlike the
    /// request.
    /// </summary>
    [XmlRoot(ElementName="WiFiSecurityStateResponse", Namespace = null)]
    public sealed class WiFiSecurityStateResponse : SerializeUtil.Serialization<WiFiSecurityStateResponse> {

        public WiFiSecurityStateResponse() {
            State = new WiFiSecurityState();
        }

        [JsonIgnore]
        [XmlIgnore]
        public WiFiSecurityState State { get; set; }

        /// <summary>
        /// Nullable flags appear only when set, while RequireLocationPermission and SmartSwitch are
        /// always written.
        /// </summary>
        public Setting[] SettingList {
            get {
                List<Setting> items = new List<Setting>();
                if(State.UserPreference != null) {
                    items.Add(new Setting() { Key = ContractConstants.Get.KeyUserPreference, Value = State.UserPreference.ToString().ToLower() });
                }
                if(State.HasEverUsed != null) {
                    items.Add(new Setting() { Key = ContractConstants.Get.KeyHasEverUsed, Value = State.HasEverUsed.ToString().ToLower() });
                }
                if(State.SystemPolicy != null) {
                    items.Add(new Setting() { Key = ContractConstants.Get.KeySystemPolicy, Value = State.SystemPolicy.ToString().ToLower() });
                }
                if(State.IsSupported != null) {
                    items.Add(new Setting() { Key = ContractConstants.Get.KeyIsSupported, Value = State.IsSupported.ToString().ToLower() });
                }
                if(State.IsEnabled != null) {
                    items.Add(new Setting() { Key = ContractConstants.Get.KeyIsEnabled, Value = State.IsEnabled.ToString().ToLower() });
                }
                items.Add(new Setting() { Key = ContractConstants.Get.KeyRequireLocationPermission, Value = State.RequireLocationPermission.ToString().ToLower() });
                // SmartSwitch is written even when null. A null Nullable<bool> prints as an empty
                // string, which bool.TryParse rejects in the setter, so null survives the round
                // trip.
                items.Add(new Setting() { Key = ContractConstants.Get.KeySmartSwitch, Value = State.SmartSwitch.ToString().ToLower() });
                if(State.LocationPermission != null) {
                    // Tuple.ToString yields "(A, B, C, D, E)", and lowercasing plus trimming the
                    // parentheses leaves "a, b, c, d, e". A null slot prints as nothing, giving
                    // for example "a, , c, d, e".
                    items.Add(new Setting() { Key = ContractConstants.Get.KeyLocationPermission, Value = State.LocationPermission.ToString().ToLower().Trim('(',')') });
                }
                if(State.LocationPermissionPerApp != null) {
                    items.Add(new Setting() { Key = ContractConstants.Get.KeyLocationPermissionPerApp, Value = State.LocationPermissionPerApp.ToString().ToLower().Trim('(',')') });
                }
                return items.ToArray();
            }
            set {
                State.UserPreference = null;
                Setting userPreferenceSetting = value.FirstOrDefault(setting => setting.Key == ContractConstants.Get.KeyUserPreference);
                if(userPreferenceSetting != null && bool.TryParse(userPreferenceSetting.Value, out bool userPreference)) {
                    State.UserPreference = userPreference;
                }
                State.HasEverUsed = null;
                Setting hasEverUsedSetting = value.FirstOrDefault(setting => setting.Key == ContractConstants.Get.KeyHasEverUsed);
                if(hasEverUsedSetting != null && bool.TryParse(hasEverUsedSetting.Value, out bool hasEverUsed)) {
                    State.HasEverUsed = hasEverUsed;
                }
                State.SystemPolicy = null;
                Setting systemPolicySetting = value.FirstOrDefault(setting => setting.Key == ContractConstants.Get.KeySystemPolicy);
                if(systemPolicySetting != null && bool.TryParse(systemPolicySetting.Value, out bool systemPolicy)) {
                    State.SystemPolicy = systemPolicy;
                }
                State.IsSupported = null;
                Setting isSupportedSetting = value.FirstOrDefault(setting => setting.Key == ContractConstants.Get.KeyIsSupported);
                if(isSupportedSetting != null && bool.TryParse(isSupportedSetting.Value, out bool isSupported)) {
                    State.IsSupported = isSupported;
                }
                State.IsEnabled = null;
                Setting isEnabledSetting = value.FirstOrDefault(setting => setting.Key == ContractConstants.Get.KeyIsEnabled);
                if(isEnabledSetting != null && bool.TryParse(isEnabledSetting.Value, out bool isEnabled)) {
                    State.IsEnabled = isEnabled;
                }
                // This field is not nullable, so its reset value is false rather than null.
                State.RequireLocationPermission = false;
                Setting requireLocationPermissionSetting = value.FirstOrDefault(setting => setting.Key == ContractConstants.Get.KeyRequireLocationPermission);
                if(requireLocationPermissionSetting != null && bool.TryParse(requireLocationPermissionSetting.Value, out bool requireLocationPermission)) {
                    State.RequireLocationPermission = requireLocationPermission;
                }
                State.SmartSwitch = null;
                Setting smartSwitchSetting = value.FirstOrDefault(setting => setting.Key == ContractConstants.Get.KeySmartSwitch);
                if(smartSwitchSetting != null && bool.TryParse(smartSwitchSetting.Value, out bool smartSwitch)) {
                    State.SmartSwitch = smartSwitch;
                }
                State.LocationPermission = null;
                Setting locationPermissionSetting = value.FirstOrDefault(setting => setting.Key == ContractConstants.Get.KeyLocationPermission);
                // The value is split on commas. Fewer than three parts leaves LocationPermission
                // null, and the fourth and fifth slots are read only when present. For example,
                // three parts fill the first three slots and leave the last two null.
                if(locationPermissionSetting != null) {
                    string[] permissions = locationPermissionSetting.Value?.Split(',');
                    if(permissions != null && permissions.Count() >= 3) {
                        LocationPermission? outerAudio = null;
                        LocationPermission? outerCellular = null;
                        LocationPermission? outerCharging = null;
                        LocationPermission? innerCellular = null;
                        LocationPermission? innerCharging = null;
                        // Each part is parsed ignoring case, which undoes the getter's
                        // lowercasing. A part that fails, such as the blank slot left by a null
                        // item, stays null without affecting the others.
                        if(Enum.TryParse(permissions[0], true, out LocationPermission outerAudioPermission)) {
                            outerAudio = outerAudioPermission;
                        }
                        if(Enum.TryParse(permissions[1], true, out LocationPermission outerCellularPermission)) {
                            outerCellular = outerCellularPermission;
                        }
                        if(Enum.TryParse(permissions[2], true, out LocationPermission outerChargingPermission)) {
                            outerCharging = outerChargingPermission;
                        }
                        if(permissions.Count() >= 4 && Enum.TryParse(permissions[3], true, out LocationPermission innerCellularPermission)) {
                            innerCellular = innerCellularPermission;
                        }
                        if(permissions.Count() >= 5 && Enum.TryParse(permissions[4], true, out LocationPermission innerChargingPermission)) {
                            innerCharging = innerChargingPermission;
                        }
                        State.LocationPermission = new Tuple<LocationPermission?, LocationPermission?, LocationPermission?, LocationPermission?, LocationPermission?>(
                            outerAudio, outerCellular, outerCharging, innerCellular, innerCharging);
                    }
                }
                State.LocationPermissionPerApp = null;
                Setting locationPermissionPerAppSetting = value.FirstOrDefault(setting => setting.Key == ContractConstants.Get.KeyLocationPermissionPerApp);
                if(locationPermissionPerAppSetting != null) {
                    // This follows the same scheme as LocationPermission but with exactly three
                    // slots, and any parts beyond the third are ignored.
                    string[] permissions = locationPermissionPerAppSetting.Value?.Split(',');
                    if(permissions != null && permissions.Count() >= 3) {
                        LocationPermission? isLocationEnabled = null;
                        LocationPermission? isLocationPermission = null;
                        LocationPermission? isLocationWarning = null;
                        if(Enum.TryParse(permissions[0], true, out LocationPermission isLocationEnabledPermission)) {
                            isLocationEnabled = isLocationEnabledPermission;
                        }
                        if(Enum.TryParse(permissions[1], true, out LocationPermission isLocationPermissionPermission)) {
                            isLocationPermission = isLocationPermissionPermission;
                        }
                        if(Enum.TryParse(permissions[2], true, out LocationPermission isLocationWarningPermission)) {
                            isLocationWarning = isLocationWarningPermission;
                        }
                        State.LocationPermissionPerApp = new Tuple<LocationPermission?, LocationPermission?, LocationPermission?>(
                            isLocationEnabled, isLocationPermission, isLocationWarning);
                    }
                }
            }
        }
    }
}
