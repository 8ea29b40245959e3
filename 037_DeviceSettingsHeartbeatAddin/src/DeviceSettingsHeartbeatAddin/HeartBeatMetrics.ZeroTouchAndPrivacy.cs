/*
 * Gathers device settings for a heartbeat report from five sources: human presence detection,
 * flip-to-boot, privacy protection, super resolution and the Caps/Num Lock OSD. Each private
 * static method queries a service, turns raw numbers, flags or strings into labels such as "On",
 * "Off", "Near" or "Fast", and stores them under dotted feature keys. Results go either straight
 * into the shared _settingsDictionary or through AddItemForVanNBaiying. ZeroTouch first asks a
 * HumanPresenceDetection object and falls back to an RPC call through _rpcClient when that object
 * reports no Capacity or throws; the other four methods use _rpcClient alone. On every RPC path,
 * an error code that IsServiceRPCNotAavailable accepts goes to UpdateCancelLabel, and the method
 * stops without adding entries. Each method catches exceptions and only logs them, so no error
 * leaves these methods.
 */
using System;
using System.Collections.Generic;
using Evritra.Modern.Contracts.SmartSense;
using Evritra.VantageService.Utilities;
using Newtonsoft.Json;
using DeviceSettingsHeartbeatAddin.Model.ZeroTouch;
using SmartSenseHsaRpcClient;
using DeviceSettingsHeartbeatAddin.Model.PrivacyProtection;
using HeartbeatMetrics.Model.HotkeyOSD;

namespace DeviceSettingsHeartbeatAddin
{
    public partial class HeartBeatMetrics
    {
        /// <summary>
        /// Has two routes to its result. The first reads every presence setting from a
        /// HumanPresenceDetection instance, plus two extra JSON commands sent to that instance, and
        /// returns on success. The fallback sends Get-HPDSettings over _rpcClient and decodes
        /// numeric codes key by key. The fallback runs when Capacity is false or when anything in
        /// the first block throws. Entries added before such a throw stay in place when the
        /// fallback starts adding its own.
        /// </summary>
        private static void ZeroTouch()
        {
            try
            {
                // The using block disposes the detection object on every exit from this block,
                // including the early return after a successful collection.
                using (var humanPresenceDetection = new HumanPresenceDetection())
                {
                    LogUtil.Logger.Info("ZeroTouch HumanPresenceDetection Calling");
                    var ret = humanPresenceDetection.GetAllSetting();
                    // When Capacity is false, nothing is added here and control drops through to
                    // the RPC fallback below.
                    if (ret.Capacity)
                    {
                        LogUtil.Logger.Info("ZeroTouch HumanPresenceDetection Capacity is true");

                        // Every helper result is tested with IsNullOrWhiteSpace further down, so a
                        // blank result leaves that setting out. The boolean helpers receive the
                        // two labels to choose between; cameraDetect uses "Checked"/"UnChecked"
                        // instead of "On"/"Off".
                        var zeroTouchLogin = GetBoolValueState(ret.ApproachEnabled, "On", "Off");
                        var wakeAutoAdjust = GetBoolValueState(ret.ApproachDistanceAutoAdjust, "On", "Off");
                        var approachDistance = GetApproachDistanceTypeValueState(ret.ApproachDistance, "Near", "Middle", "Far");
                        var faceIdRegistered = GetBoolValueState(ret.FaceIdRegistered, "On", "Off");
                        var zeroTouchLock = GetBoolValueState(ret.PresenceLeaveEnabled, "On", "Off");
                        var leaveAutoAdjust = GetBoolValueState(ret.PresenceLeaveDistanceAutoAdjust, "On", "Off");
                        var leaveDistanceThreshold = GetPresenceLeaveDistanceTypeValueState(ret.PresenceLeaveDistance, "Near", "Middle", "Far");
                        // Unlike the other helpers, the leave-wait mapping also receives the
                        // sensor type, so its label can depend on which sensor is present.
                        var leaveWait = GetPresenceLeaveWaitTimeTypeValueState(ret.PresenceLeaveWaitTime, "Fast", "Medium", "Slow", ret.SensorType);
                        var cameraDetect = GetBoolValueState(ret.PresenceLeaveCameraAssist, "Checked", "UnChecked");
                        var videoPlayback = GetBoolValueState(ret.VideoAutoPauseResumeEnabled, "On", "Off");

                        if (!string.IsNullOrWhiteSpace(zeroTouchLogin))
                            AddItemForVanNBaiying("Features.HardwareSettings.SmartSettings.IntelligentSecurity.ZeroTouchLogin", zeroTouchLogin);
                        if (!string.IsNullOrWhiteSpace(approachDistance))
                            _settingsDictionary.Add("Features.HardwareSettings.SmartSettings.IntelligentSecurity.ApproachDistance", approachDistance);
                        if (!string.IsNullOrWhiteSpace(faceIdRegistered))
                            _settingsDictionary.Add("Features.HardwareSettings.SmartSettings.IntelligentSecurity.FaceIdRegistered", faceIdRegistered);
                        // The key string, trailing space included, is the same one the fallback
                        // path writes at the PresentLeave case, so both paths report under an
                        // identical key.
                        if (!string.IsNullOrWhiteSpace(zeroTouchLock))
                            AddItemForVanNBaiying("Features.HardwareSettings.SmartSettings.IntelligentSecurity.ZeroTouchLock ", zeroTouchLock);
                        if (!string.IsNullOrWhiteSpace(leaveDistanceThreshold))
                            _settingsDictionary.Add("Features.HardwareSettings.SmartSettings.IntelligentSecurity.LeaveDistanceThreshold", leaveDistanceThreshold);
                        if (!string.IsNullOrWhiteSpace(leaveWait))
                            _settingsDictionary.Add("Features.HardwareSettings.SmartSettings.IntelligentSecurity.LeaveWait", leaveWait);
                        if (!string.IsNullOrWhiteSpace(videoPlayback))
                            AddItemForVanNBaiying("Features.HardwareSettings.SmartSettings.IntelligentMedia.VideoPlayback", videoPlayback);

                        // The three auto-adjust and camera-assist values are computed for every
                        // sensor but reported only when SensorType is not NotSupport.
                        if (ret.SensorType != SmartSenseHsaRpcClient.SensorType.NotSupport)
                        {
                            if (!string.IsNullOrWhiteSpace(wakeAutoAdjust))
                                _settingsDictionary.Add("Features.HardwareSettings.SmartSettings.IntelligentSecurity.WakeAutoAdjust", wakeAutoAdjust);
                            if (!string.IsNullOrWhiteSpace(leaveAutoAdjust))
                                _settingsDictionary.Add("Features.HardwareSettings.SmartSettings.IntelligentSecurity.LeaveAutoAdjust", leaveAutoAdjust);
                            if (!string.IsNullOrWhiteSpace(cameraDetect))
                                _settingsDictionary.Add("Features.HardwareSettings.SmartSettings.IntelligentSecurity.CameraDetect", cameraDetect);
                        }

                        // EnabledYogaMode is a nullable flags value; it is checked for a value
                        // first, and each mode bit is then tested on its own.
                        if (ret.EnabledYogaMode.HasValue)
                        {
                            // Builds a space-separated list with a trailing space. For example,
                            // Clamshell and Tent set gives "Clamshell Tent ". If a value is
                            // present but no tested bit is set, an empty string is still added.
                            var yogaMode = string.Empty;
                            if ((ret.EnabledYogaMode & YogaModeType.Clamshell) != YogaModeType.None)
                                yogaMode += "Clamshell ";
                            if ((ret.EnabledYogaMode & YogaModeType.Tablet) != YogaModeType.None)
                            {
                                // The Tablet bit is reported as "Book" when bit 8192 (bit 13) is
                                // set in the detection object's Capability, and as "Stand"
                                // otherwise.
                                var BookSupportCap = 8192;
                                if (((int)humanPresenceDetection.Capability & BookSupportCap) != 0)
                                    yogaMode += "Book ";
                                else
                                    yogaMode += "Stand ";
                            }
                            if ((ret.EnabledYogaMode & YogaModeType.Tent) != YogaModeType.None)
                                yogaMode += "Tent ";
                            if ((ret.EnabledYogaMode & YogaModeType.Pad) != YogaModeType.None)
                                yogaMode += "Pad ";

                            _settingsDictionary.Add("Features.HardwareSettings.SmartSettings.IntelligentMedia.YogaMode", yogaMode);
                        }

                        // Holds both replies in one case-sensitive map. Extended-capability keys
                        // get a "_Supported" suffix so they cannot clash with the status keys of
                        // the same name from Get-HPDStatus.
                        var capabilitiesAndStatus = new Dictionary<string, string>();

                        try
                        {
                            var req = new InternalRequest()
                            {
                                Command = "Get-ExtendCapabilities",
                                Payload = string.Empty
                            };

                            // The command goes to the same detection object as a JSON
                            // InternalRequest with an empty payload. A null reply simply leaves
                            // the map without "_Supported" entries.
                            string resString = humanPresenceDetection.HandleRequest(req.ToJson());

                            LogUtil.Logger.Info("ZeroTouch CommandGet_ExtendCapabilities " + req.ToJson() + " " + resString);

                            if (resString != null)
                            {
                                InternalResponse res = Evritra.VantageService.Utilities.SerializeUtil.Serialization<InternalResponse>.FromJson(resString);
                                // The response payload is itself a JSON object of string values,
                                // such as a key mapped to "1", which is why a second
                                // deserialization is needed.
                                Dictionary<string, string> settingList = JsonConvert.DeserializeObject<Dictionary<string, string>>(res.Payload);

                                foreach (var item in settingList)
                                {
                                    // If this block throws, the "_Supported" keys are missing, so
                                    // all three capability flags below stay false and none of the
                                    // external-monitor or battery-saver entries are added.
                                    capabilitiesAndStatus.Add(item.Key + "_Supported", item.Value);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // The exception is logged and swallowed, so the status query below
                            // still runs.
                            LogUtil.Logger.Info("ZeroTouch CommandGet_ExtendCapabilities Exception: " + ex.Message);
                        }

                        // GET_HPDSTATUS
                        try
                        {
                            var req = new InternalRequest()
                            {
                                Command = "Get-HPDStatus",
                                Payload = string.Empty
                            };

                            // The status reply uses the same envelope and payload shape as the
                            // capabilities reply.
                            string resString = humanPresenceDetection.HandleRequest(req.ToJson());
                            LogUtil.Logger.Info("ZeroTouch CommandGet_HPDStatus " + req.ToJson() + " " + resString);
                            if (resString != null)
                            {
                                InternalResponse res = Evritra.VantageService.Utilities.SerializeUtil.Serialization<InternalResponse>.FromJson(resString);
                                Dictionary<string, string> settingList = JsonConvert.DeserializeObject<Dictionary<string, string>>(res.Payload);

                                foreach (var item in settingList)
                                {
                                    // A status key that is already in the map makes Dictionary.Add
                                    // throw ArgumentException. The catch below then swallows it,
                                    // and none of the three entries that follow are added.
                                    capabilitiesAndStatus.Add(item.Key, item.Value);
                                }
                            }

                            // Capability flags default to false and status labels default to null;
                            // each stays that way unless its key shows up in the merged map.
                            bool cap_Leave_TurnOffDisplay_ExternalMonitor = false;
                            bool cap_Approach_WeakDevice_ExternalMonitor = false;
                            bool cap_Approach_WeakDevice_BatterySaver = false;

                            string status_Leave_TurnOffDisplay_ExternalMonitor = null;
                            string status_Approach_WeakDevice_ExternalMonitor = null;
                            string status_Approach_WeakDevice_BatterySaver = null;

                            // Each key is matched case-insensitively against six fixed names, and
                            // keys that match none of them are ignored. Convert.ToInt32 turns a
                            // null value into 0 and throws FormatException on text that is not a
                            // number, which ends this block through its catch.
                            foreach (var settingItem in capabilitiesAndStatus)
                            {
                                if (string.Compare(settingItem.Key, "Leave_TurnOffDisplay_ExternalMonitor_Supported", true) == 0)
                                {
                                    // Only the exact value 1 counts as supported. For example, "1"
                                    // gives true, while "0" or "2" give false.
                                    cap_Leave_TurnOffDisplay_ExternalMonitor = (Convert.ToInt32(settingItem.Value) == 1);
                                }

                                if (string.Compare(settingItem.Key, "Approach_WeakDevice_ExternalMonitor_Supported", true) == 0)
                                {
                                    cap_Approach_WeakDevice_ExternalMonitor = (Convert.ToInt32(settingItem.Value) == 1);
                                }

                                if (string.Compare(settingItem.Key, "Approach_WeakDevice_BatterySaver_Supported", true) == 0)
                                {
                                    cap_Approach_WeakDevice_BatterySaver = (Convert.ToInt32(settingItem.Value) == 1);
                                }

                                if (string.Compare(settingItem.Key, "Leave_TurnOffDisplay_ExternalMonitor", true) == 0)
                                {
                                    status_Leave_TurnOffDisplay_ExternalMonitor = Convert.ToInt32(settingItem.Value) == 1 ? "On" : "Off";
                                }

                                if (string.Compare(settingItem.Key, "Approach_WeakDevice_ExternalMonitor", true) == 0)
                                {
                                    status_Approach_WeakDevice_ExternalMonitor = Convert.ToInt32(settingItem.Value) == 1 ? "On" : "Off";
                                }

                                if (string.Compare(settingItem.Key, "Approach_WeakDevice_BatterySaver", true) == 0)
                                {
                                    status_Approach_WeakDevice_BatterySaver = Convert.ToInt32(settingItem.Value) == 1 ? "On" : "Off";
                                }
                            }

                            // An entry is added only when its capability is 1. If the matching
                            // status key never arrived, the added value is null.
                            if (cap_Leave_TurnOffDisplay_ExternalMonitor)
                            {
                                _settingsDictionary.Add("Features.HardwareSettings.SmartSettings.IntelligentMedia.LockWithExternalMonitor", status_Leave_TurnOffDisplay_ExternalMonitor);
                            }

                            if (cap_Approach_WeakDevice_ExternalMonitor)
                            {
                                _settingsDictionary.Add("Features.HardwareSettings.SmartSettings.IntelligentMedia.LoginWithExternalMonitor", status_Approach_WeakDevice_ExternalMonitor);
                            }

                            if (cap_Approach_WeakDevice_BatterySaver)
                            {
                                _settingsDictionary.Add("Features.HardwareSettings.SmartSettings.IntelligentMedia.LoginWithBatterySaver", status_Approach_WeakDevice_BatterySaver);
                            }
                        }
                        catch (Exception ex)
                        {
                            LogUtil.Logger.Info("ZeroTouch CommandGet_HPDStatus Exception: " + ex.Message);
                        }

                        LogUtil.Logger.Info("Zero Touch: metrics collect success");
                        // Returning here keeps the RPC fallback from running once the detection
                        // object has answered with Capacity true.
                        return;
                    }
                }
            }
            catch (Exception e)
            {
                LogUtil.Logger.Info("ZeroTouch Exception: " + e.Message);
            }

            // The fallback runs when Capacity was false or the block above threw.
            try
            {
                var request = new Request()
                {
                    Contract = "SystemManagement.SmartSense",
                    Command = "Get-HPDSettings",
                    Payload = ""
                };

                // The reply is a JSON Response envelope whose ErrorCode and Payload are each read
                // by parsing the whole string again.
                var responseString = _rpcClient.MakeRequest(request.ToJson(), null, null);
                LogUtil.Logger.Info("Response for [" + request.Contract + "]: [" + request.Command + "]" + Environment.NewLine +
                                        "request:" + Environment.NewLine + request.Payload +
                                        "response:" + Environment.NewLine + responseString + Environment.NewLine);
                if (responseString != null)
                {
                    // When IsServiceRPCNotAavailable accepts the code, it and the feature name go
                    // to UpdateCancelLabel, and the method returns without adding any entries.
                    int errorCode = Serialization<Response>.FromJson(responseString).ErrorCode;
                    if (IsServiceRPCNotAavailable(errorCode))
                    {
                        UpdateCancelLabel(errorCode, "ZeroTouch");
                        return;
                    }
                    var payloadString = Serialization<Response>.FromJson(responseString).Payload;
                    if (payloadString != null)
                    {
                        // The payload deserializes to a list of key/value settings. A null object
                        // or list leaves nothing added.
                        SmartSenseSettingsResponse response = Newtonsoft.Json.JsonConvert.DeserializeObject<SmartSenseSettingsResponse>(payloadString);
                        if (response != null && response.SettingList != null)
                        {
                            foreach (SmartSenseSettingsResponse.Setting item in response.SettingList)
                            {
                                int value;

                                // Settings are handled in list order, and keys not named in the
                                // switch are ignored.
                                switch (item.Key)
                                {
                                    case "Capability":
                                        value = TryToInt32(item.Value);
                                        LogUtil.Logger.Info(string.Format("capability {0}", value));
                                        // The check passes when the number is above 1 or the text
                                        // is "true" in any case; otherwise the method returns at
                                        // once. Entries from settings earlier in the list remain,
                                        // and the settings after it are skipped.
                                        if (value > 1 || item.Value.ToLower() == "true")
                                        {
                                            LogUtil.Logger.Info("Zero Touch: Support Zero Touch By Addin Contract");
                                            continue;
                                        }
                                        else
                                        {
                                            return;
                                        }
                                    case "Approach":
                                        value = TryToInt32(item.Value);
                                        LogUtil.Logger.Info(string.Format("approach {0}", value));
                                        // Values of 0 or 1 add nothing. Above 1, only 3 and 5 map
                                        // to "On". For example, 2 gives "Off", 3 gives "On" and 4
                                        // gives "Off".
                                        if (value > 1)
                                        {
                                            AddItemForVanNBaiying("Features.HardwareSettings.SmartSettings.IntelligentSecurity.ZeroTouchLogin", value == 3 || value == 5 ? "On" : "Off");
                                        }
                                        break;
                                    case "ApproachDistance":
                                        // Only the low four bits are used, shifted down by one.
                                        // For example, 18 gives 18 % 16 = 2, then 1, which is
                                        // "Middle"; 16 or 0 gives -1, and nothing is added. Any
                                        // result of 2 or more is "Far".
                                        value = (TryToInt32(item.Value) % 16) - 1;
                                        LogUtil.Logger.Info(string.Format("ApproachDistance {0}", value));
                                        if (value >= 0)
                                        {
                                            _settingsDictionary.Add("Features.HardwareSettings.SmartSettings.IntelligentSecurity.ApproachDistance", value == 0 ? "Near" : value == 1 ? "Middle" : "Far");
                                        }
                                        break;
                                    case "FacialFeatureRegistered":
                                        value = TryToInt32(item.Value);
                                        LogUtil.Logger.Info(string.Format("FacialFeatureRegistered {0}", value));
                                        // The entry is always added: "Off" when the number is 1 or
                                        // the text is "false", and "On" for anything else, such as
                                        // 2.
                                        _settingsDictionary.Add("Features.HardwareSettings.SmartSettings.IntelligentSecurity.FaceIdRegistered", value == 1 || item.Value.ToLower() == "false" ? "Off" : "On");
                                        break;
                                    case "PresentLeave":
                                        value = TryToInt32(item.Value);
                                        LogUtil.Logger.Info(string.Format("PresentLeave {0}", value));
                                        // Uses the same rule as Approach, where only 3 or 5 mean
                                        // "On" once the value is above 1, and writes to the same
                                        // ZeroTouchLock key as the first path.
                                        if (value > 1)
                                        {
                                            AddItemForVanNBaiying("Features.HardwareSettings.SmartSettings.IntelligentSecurity.ZeroTouchLock ", value == 3 || value == 5 ? "On" : "Off");
                                        }
                                        break;
                                    case "LeaveWait":
                                        // Uses the same low-four-bits-minus-one decoding as the
                                        // distances. For example, 1 gives 0, which is "Fast"; 3
                                        // gives 2, which is "Slow"; 0 gives -1 and is skipped.
                                        value = (TryToInt32(item.Value) % 16) - 1;
                                        LogUtil.Logger.Info(string.Format("LeaveWait {0}", value));
                                        if (value >= 0)
                                        {
                                            _settingsDictionary.Add("Features.HardwareSettings.SmartSettings.IntelligentSecurity.LeaveWait", value == 0 ? "Fast" : value == 1 ? "Medium" : "Slow");
                                        }
                                        break;
                                    case "LeaveDistance":
                                        // Decoded like ApproachDistance. For example, 17 gives 17
                                        // % 16 - 1 = 0, which is "Near".
                                        value = (TryToInt32(item.Value) % 16) - 1;
                                        LogUtil.Logger.Info(string.Format("LeaveDistance {0}", value));
                                        if (value >= 0)
                                        {
                                            _settingsDictionary.Add("Features.HardwareSettings.SmartSettings.IntelligentSecurity.LeaveDistanceThreshold", value == 0 ? "Near" : value == 1 ? "Middle" : "Far");
                                        }
                                        break;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LogUtil.Logger.Info("ZeroTouch Exception: " + e.Message);
            }
        }

        /// <summary>
        /// Sends Get-Capability to the flip-to-boot contract and reports CurrentMode as "On"/"Off"
        /// through AddItemForVanNBaiying, but only when a Supported setting equal to 1 was seen.
        /// </summary>
        private static void FlipToBoot()
        {
            try
            {
                var request = new Request()
                {
                    Contract = "SystemManagement.FlipToBoot",
                    Command = "Get-Capability",
                    Payload = ""
                };

                // The flag is updated while the list is walked, so CurrentMode is reported only if
                // Supported came before it in the list. If Supported comes later, CurrentMode is
                // skipped.
                bool isSupported = false;
                var responseString = _rpcClient.MakeRequest(request.ToJson(), null, null);
                if (responseString != null)
                {
                    int errorCode = Serialization<Response>.FromJson(responseString).ErrorCode;
                    if (IsServiceRPCNotAavailable(errorCode))
                    {
                        UpdateCancelLabel(errorCode, "FlipToBoot");
                        return;
                    }
                    var payloadString = Serialization<Response>.FromJson(responseString).Payload;
                    if (payloadString != null)
                    {
                        List<Setting> settings = Serialization<SettingList>.FromJson(payloadString).SettingListItem;
                        for (int index = 0; index < settings.Count; ++index)
                        {
                            if (settings[index].Key == "Supported")
                            {
                                // The comparison is on an integer Value; any value other than 1,
                                // including a later duplicate Supported entry, clears the flag.
                                isSupported = (settings[index].Value == 1);
                            }
                            if (settings[index].Key == "CurrentMode")
                            {
                                if (isSupported)
                                {
                                    var val = GetIntValueState(settings[index].Value, "On", "Off");
                                    AddItemForVanNBaiying("Features.HardwareSettings.Power.PowerSettings.FlipToBoot", val);
                                }
                            }
                        }
                        // This success line is logged whenever a payload was parsed, even when
                        // nothing was added.
                        LogUtil.Logger.Info("flip to boot: metrics collect success");
                    }
                }
            }
            catch (Exception e)
            {
                LogUtil.Logger.Info("FlipToBoot Exception: " + e.Message);
            }
        }

        /// <summary>
        /// Reads every privacy-protection setting in one Get-AllSettings call. When the feature is
        /// supported, it reports six entries: five as "On"/"Off" labels and one raw snooze number.
        /// </summary>
        private static void PrivacyProtection()
        {
            try
            {
                var request = new Request()
                {
                    Contract = "SystemManagement.PrivacyProtection",
                    Command = "Get-AllSettings",
                    Payload = ""
                };

                var responseString = _rpcClient.MakeRequest(request.ToJson(), null, null);
                LogUtil.Logger.Info("Response for [" + request.Contract + "]: [" + request.Command + "]" + Environment.NewLine +
                                        "request:" + Environment.NewLine + request.Payload +
                                        "response:" + Environment.NewLine + responseString + Environment.NewLine);
                if (responseString != null)
                {
                    int errorCode = Serialization<Response>.FromJson(responseString).ErrorCode;
                    if (IsServiceRPCNotAavailable(errorCode))
                    {
                        UpdateCancelLabel(errorCode, "PrivacyProtection");
                        return;
                    }
                    var payloadString = Serialization<Response>.FromJson(responseString).Payload;
                    if (payloadString != null)
                    {
                        PrivacyProtectionResponse response = Newtonsoft.Json.JsonConvert.DeserializeObject<PrivacyProtectionResponse>(payloadString);

                        if (response != null && response.SettingList != null)
                        {
                            // All values default to 0, so a key missing from the reply is reported
                            // as whatever GetIntValueState gives for 0. The supported flag also
                            // stays 0, which suppresses every entry.
                            int privacyProtectionSupported = 0;
                            int privacyProtectionStatus = 0;
                            int antiPeepingStatus = 0;
                            int privacyAlertStatus = 0;
                            int screenBlurStatus = 0;
                            int privacyAlertSnooze = 0;
                            int privateLoginStatus = 0;

                            // Unknown keys are ignored. If a key appears twice, the last value
                            // wins.
                            foreach (Model.PrivacyProtection.Setting item in response.SettingList)
                            {
                                switch (item.Key)
                                {
                                    case "PrivacyProtectionSupported":
                                        privacyProtectionSupported = item.Value;
                                        break;
                                    case "PrivacyProtectionStatus":
                                        privacyProtectionStatus = item.Value;
                                        break;
                                    case "AntiPeepingStatus":
                                        antiPeepingStatus = item.Value;
                                        break;
                                    case "PrivacyAlertStatus":
                                        privacyAlertStatus = item.Value;
                                        break;
                                    case "ScreenBlurStatus":
                                        screenBlurStatus = item.Value;
                                        break;
                                    case "PrivacyAlertSnooze":
                                        privacyAlertSnooze = item.Value;
                                        break;
                                    case "PrivateLoginStatus":
                                        privateLoginStatus = item.Value;
                                        break;
                                }
                            }

                            // Only the exact value 1 enables reporting. For any other value, none
                            // of the six entries are added.
                            if (privacyProtectionSupported == 1)
                            {
                                _settingsDictionary.Add("Features.HardwareSettings.PrivacyProtection.PrivacyProtectionStatus", GetIntValueState(privacyProtectionStatus, "On", "Off"));
                                AddItemForVanNBaiying("Features.HardwareSettings.PrivacyProtection.AntiPeepingStatus", GetIntValueState(antiPeepingStatus, "On", "Off"));
                                _settingsDictionary.Add("Features.HardwareSettings.PrivacyProtection.PrivacyAlertStatus", GetIntValueState(privacyAlertStatus, "On", "Off"));
                                _settingsDictionary.Add("Features.HardwareSettings.PrivacyProtection.ScreenBlurStatus", GetIntValueState(screenBlurStatus, "On", "Off"));
                                // The snooze value is written as its decimal text, not mapped to a
                                // label. For example, 15 becomes "15".
                                _settingsDictionary.Add("Features.HardwareSettings.PrivacyProtection.PrivacyAlertSnooze", privacyAlertSnooze.ToString());
                                AddItemForVanNBaiying("Features.HardwareSettings.PrivacyProtection.PrivateLoginStatus", GetIntValueState(privateLoginStatus, "On", "Off"));
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LogUtil.Logger.Info("PrivacyProtection Exception: " + e.Message);
            }
        }

        /// <summary>
        /// Follows the same pattern as FlipToBoot for the super resolution contract: Supported must
        /// be 1 and must appear before CurrentMode for the mode to be reported.
        /// </summary>
        private static void SuperResolution()
        {
            try
            {
                var request = new Request()
                {
                    Contract = "SystemManagement.SuperResolution",
                    Command = "Get-Capability",
                    Payload = ""
                };

                bool isSupported = false;
                var responseString = _rpcClient.MakeRequest(request.ToJson(), null, null);
                if (responseString != null)
                {
                    int errorCode = Serialization<Response>.FromJson(responseString).ErrorCode;
                    if (IsServiceRPCNotAavailable(errorCode))
                    {
                        UpdateCancelLabel(errorCode, "SuperResolution");
                        return;
                    }
                    var payloadString = Serialization<Response>.FromJson(responseString).Payload;
                    if (payloadString != null)
                    {
                        // These setting values are converted with Convert.ToInt32 rather than
                        // compared directly, so numeric text is accepted. Text that is not a
                        // number throws and is handled by the catch below.
                        List<SRSetting> settings = Serialization<SRSettingList>.FromJson(payloadString).SettingListItem;
                        for (int index = 0; index < settings.Count; ++index)
                        {
                            if (settings[index].Key == "Supported")
                            {
                                isSupported = (Convert.ToInt32(settings[index].Value) == 1);
                            }
                            if (settings[index].Key == "CurrentMode")
                            {
                                if (isSupported)
                                {
                                    var val = GetIntValueState(Convert.ToInt32(settings[index].Value), "On", "Off");
                                    AddItemForVanNBaiying("Features.HardwareSettings.SmartSettings.IntelligentMedia.SuperResolution", val);
                                }
                            }
                        }
                        // Logged for every parsed payload, whether or not the feature was
                        // supported.
                        LogUtil.Logger.Info("SR: metrics collect success");
                    }
                }
            }
            catch (Exception e)
            {
                LogUtil.Logger.Info("SuperResolution Exception: " + e.Message);
            }
        }

        /// <summary>
        /// Reads the Caps Lock and Num Lock OSD statuses in one call and adds an "On" or "Off"
        /// entry for each type the reply reports as On or Off.
        /// </summary>
        private static void IdeaOsdIntegration()
        {
            try
            {
                var request = new Request()
                {
                    Contract = "SystemUtilities.IdeaKBDManager.HotkeyOSD",
                    Command = "Get-CapsNumLkOSDStatus",
                    Payload = ""
                };

                var responseString = _rpcClient.MakeRequest(request.ToJson(), null, null);
                LogUtil.Logger.Info("Response for [" + request.Contract + "]: [" + request.Command + "]" + Environment.NewLine +
                                        "request:" + Environment.NewLine + request.Payload +
                                        "response:" + Environment.NewLine + responseString + Environment.NewLine);
                if (responseString != null)
                {
                    int errorCode = Serialization<Response>.FromJson(responseString).ErrorCode;
                    if (IsServiceRPCNotAavailable(errorCode))
                    {
                        UpdateCancelLabel(errorCode, "IdeaOsdIntegration");
                        return;
                    }
                    var payloadString = Serialization<Response>.FromJson(responseString).Payload;
                    if (payloadString != null)
                    {
                        OSDStatusResponse response = JsonConvert.DeserializeObject<OSDStatusResponse>(payloadString);
                        if (response != null && response.OSDList != null)
                        {
                            foreach (var item in response.OSDList)
                            {
                                // NotSupported entries are skipped, and any status other than On
                                // or Off is skipped through continue, so only those two produce a
                                // label.
                                if (item.Status != OSDStatusType.NotSupported)
                                {
                                    string status;
                                    if (item.Status == OSDStatusType.On)
                                        status = "On";
                                    else if (item.Status == OSDStatusType.Off)
                                        status = "Off";
                                    else
                                        continue;

                                    // Only CapsLk and NumLk have keys; other OSD types are dropped
                                    // even when their status is On or Off.
                                    switch (item.Type)
                                    {
                                        case OSDType.CapsLk:
                                            _settingsDictionary.Add("Features.HardwareSettings.Input.CapsLkOSD.Status", status);
                                            break;
                                        case OSDType.NumLk:
                                            _settingsDictionary.Add("Features.HardwareSettings.Input.NumLkOSD.Status", status);
                                            break;
                                        default:
                                            break;
                                    }
                                }
                            }
                            // Logged once the list has been walked, even if no entry was added.
                            LogUtil.Logger.Info("CapsNumLk: Deserialize success");
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LogUtil.Logger.Info("IdeaOsdIntegration Exception: " + e.Message);
            }
        }
    }
}
