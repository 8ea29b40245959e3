/*
 * Reads device settings and capability data for a heartbeat report and records them in the class's
 * shared static state. Each setting reader sends one JSON request through the static _rpcClient
 * and logs the raw exchange. If IsServiceRPCNotAavailable flags the error code, it hands the code
 * to UpdateCancelLabel and stops; otherwise it deserializes the nested payload and stores an
 * "On"/"Off" style entry through AddItemForVanNBaiying or _settingsDictionary.
 * GetCapabilityMetrics merges key/value lists from several sources into one MetricsCapabilityList
 * and passes it once to EventLogger.Instance.LogCapability, using GetMetricsSafely to contain
 * failures of some sources. The remaining helpers turn raw strings, integers, nullable booleans
 * and enum values into the labels the report uses.
 */
using Evritra.Modern.Contracts.BatteryManagement;
using Evritra.Modern.Contracts.OLED;
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.DeviceInformation;
using Evritra.VantageService.Utilities.DeviceInformation.OS;
using Evritra.VantageService.Utilities.DeviceInformation.Smbios;
using Evritra.VantageService.Utilities.DeviceInformation.Smbios.Model;
using DeviceSettingsHeartbeatAddin.Model.BatteryMgmt;
using DeviceSettingsHeartbeatAddin.Model.IdeaFnCtrlSwap;
using DeviceSettingsHeartbeatAddin.Model.PrecisionTouchPad;
using DeviceSettingsHeartbeatAddin.Services;
using Newtonsoft.Json;
using SmartSenseHsaRpcClient;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Capability = Evritra.Modern.Contracts.Battery.Common.Capability;
using HeartbeatCapability = HeartbeatMetrics.Model.Power.Capability;
using SGSettingsResponse = HeartbeatMetrics.Model.SmartGesture.SGSettingsResponse;

namespace DeviceSettingsHeartbeatAddin
{
    public partial class HeartBeatMetrics
    {
        // Idea Battery Night Charge
        private static void IdeaBatteryNightCharge()
        {
            // Any exception from the RPC call, JSON parsing or recording is logged at Info level
            // and swallowed, so the method always returns normally to its caller.
            try
            {
                // The command needs no arguments, so the payload is an empty string.
                Request req = new Request
                {
                    Contract = "SystemManagement.BatteryMgmt",
                    Command = "Get-BatteryNightChargeMode",
                    Payload = string.Empty
                };
                // The request is serialized to JSON before sending, and the returned string may be
                // null, which is checked below.
                string reqResponse = _rpcClient.MakeRequest(req.ToJson());
                // Logs the request payload and raw response for every call, whatever the outcome.
                LogUtil.Logger.Info($"Response for [{req.Contract}]: [{req.Command}]{Environment.NewLine}"
                    + $"request:{Environment.NewLine}{req.Payload}"
                    + $"response:{Environment.NewLine}{reqResponse}{Environment.NewLine}");

                // A null response records nothing and sets no cancel label.
                if (reqResponse != null)
                {
                    // The response envelope is parsed first only to read its ErrorCode.
                    var respMain = Serialization<Response>.FromJson(reqResponse);
                    int nErrorCode = respMain.ErrorCode;
                    // When the code marks the service as unavailable, the code is recorded under
                    // this method's name and no setting entry is added.
                    if (IsServiceRPCNotAavailable(nErrorCode))
                    {
                        UpdateCancelLabel(nErrorCode, "IdeaBatteryNightCharge");
                        return;
                    }

                    // The envelope is deserialized again here to read Payload, which is itself a
                    // JSON string parsed on the next step.
                    var payload = Serialization<Response>.FromJson(reqResponse).Payload;
                    if (payload != null)
                    {
                        BatteryMgmtResponse resp = JsonConvert.DeserializeObject<BatteryMgmtResponse>(payload);
                        // A null mode or NotSupported adds no entry, so the report shows the
                        // feature only on machines that support it.
                        if (resp == null || resp.BatteryNightChargeMode == null ||
                            resp.BatteryNightChargeMode == BatteryNightChargeModeType.NotSupported)
                        {
                            return;
                        }

                        // Only On and Off produce an entry; any other enum value adds nothing but
                        // still reaches the success log below.
                        if (resp.BatteryNightChargeMode == BatteryNightChargeModeType.On)
                        {
                            AddItemForVanNBaiying(
                                "Features.HardwareSettings.Power.BatteryNightCharge.CurrentMode", "On");
                        }
                        else if (resp.BatteryNightChargeMode == BatteryNightChargeModeType.Off)
                        {
                            AddItemForVanNBaiying(
                                "Features.HardwareSettings.Power.BatteryNightCharge.CurrentMode", "Off");
                        }
                        LogUtil.Logger.Info("BatteryNightChargeMode: Deserialize success");
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Info("IdeaBatteryNightCharge Exception: " + ex.Message);
            }
        }

        /// <summary>
        /// Idea smart gesture
        /// </summary>
        private static void IdeaSmartGesture()
        {
            try
            {
                Request req = new Request
                {
                    Contract = "SystemManagement.SmartGesture",
                    Command = "Get-AllSettings",
                    Payload = string.Empty
                };
                string reqResponse = _rpcClient.MakeRequest(req.ToJson());
                LogUtil.Logger.Info($"Response for [{req.Contract}]: [{req.Command}]{Environment.NewLine}"
                    + $"request:{Environment.NewLine}{req.Payload}"
                    + $"response:{Environment.NewLine}{reqResponse}{Environment.NewLine}");

                if (reqResponse != null)
                {
                    var respMain = Serialization<Response>.FromJson(reqResponse);
                    int nErrorCode = respMain.ErrorCode;
                    if (IsServiceRPCNotAavailable(nErrorCode))
                    {
                        UpdateCancelLabel(nErrorCode, "IdeaSmartGesture");
                        return;
                    }

                    var payload = Serialization<Response>.FromJson(reqResponse).Payload;
                    if (payload != null)
                    {
                        SGSettingsResponse resp = JsonConvert.DeserializeObject<SGSettingsResponse>(payload);
                        // Nothing is recorded unless the payload contains a SettingList.
                        if (resp != null && resp.SettingList != null)
                        {
                            // Every flag and state starts at 0, so a key missing from the list
                            // counts as unsupported and off.
                            int nTouchpadSupported = 0;
                            int nTouchscreenSupported = 0;
                            int nAirGestureSupported = 0;

                            int nTouchpad = 0;
                            int nTouchscreen = 0;
                            int nAirGesture = 0;
                            // Each known key overwrites its own counter, so if a key appears twice
                            // the later value wins; unknown keys are ignored.
                            foreach (var item in resp.SettingList)
                            {
                                // A string switch matches keys exactly, including case, so
                                // "touchpad" would not match.
                                switch (item.Key)
                                {
                                    case "Touchpad":
                                        nTouchpad = item.Value;
                                        break;
                                    case "TouchpadSupported":
                                        nTouchpadSupported = item.Value;
                                        break;
                                    case "Touchscreen":
                                        nTouchscreen = item.Value;
                                        break;
                                    case "TouchscreenSupported":
                                        nTouchscreenSupported = item.Value;
                                        break;
                                    case "AirGesture":
                                        nAirGesture = item.Value;
                                        break;
                                    case "AirGestureSupported":
                                        nAirGestureSupported = item.Value;
                                        break;
                                }
                            }

                            // A feature is reported only when its Supported flag is exactly 1, and
                            // it reads "On" only when its state is exactly 1. For example,
                            // Touchpad=1 with TouchpadSupported=1 gives "On", Touchpad=2 gives
                            // "Off", and TouchscreenSupported=0 adds no touchscreen entry.
                            if (nTouchpadSupported == 1)
                            {
                                AddItemForVanNBaiying(
                                    "Features.HardwareSettings.SmartSettings.SmartGesture.Touchpad", nTouchpad == 1 ? "On" : "Off");
                            }

                            if (nTouchscreenSupported == 1)
                            {
                                AddItemForVanNBaiying(
                                    "Features.HardwareSettings.SmartSettings.SmartGesture.Touchscreen", nTouchscreen == 1 ? "On" : "Off");
                            }

                            if (nAirGestureSupported == 1)
                            {
                                AddItemForVanNBaiying(
                                    "Features.HardwareSettings.SmartSettings.SmartGesture.AirGesture", nAirGesture == 1 ? "On" : "Off");
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Info("IdeaSmartGesture Exception: " + ex.Message);
            }
        }

        /// <summary>
        /// Precision Touch Pad
        /// </summary>
        private static void PrecisionTouchPad()
        {
            try
            {
                Request req = new Request
                {
                    Contract = "SystemManagement.PrecisionTouchPad",
                    Command = "Get-PrecisionTouchPad",
                    Payload = string.Empty
                };
                string reqResponse = _rpcClient.MakeRequest(req.ToJson());
                LogUtil.Logger.Info($"Response for [{req.Contract}]: [{req.Command}]{Environment.NewLine}"
                    + $"request:{Environment.NewLine}{req.Payload}"
                    + $"response:{Environment.NewLine}{reqResponse}{Environment.NewLine}");

                if (reqResponse != null)
                {
                    var respMain = Serialization<Response>.FromJson(reqResponse);
                    int nErrorCode = respMain.ErrorCode;
                    if (IsServiceRPCNotAavailable(nErrorCode))
                    {
                        UpdateCancelLabel(nErrorCode, "PrecisionTouchPad");
                        return;
                    }

                    var payload = Serialization<Response>.FromJson(reqResponse).Payload;
                    // Unlike the other readers, this one also stops on an empty payload, not only
                    // on a null one.
                    if (string.IsNullOrEmpty(payload))
                    {
                        return;
                    }
                    var resp = JsonConvert.DeserializeObject<TouchPadResponse>(payload);
                    // A response that reports no support adds no entry.
                    if (resp == null || !resp.Support)
                    {
                        return;
                    }
                    // Writes straight into _settingsDictionary. Status 0 maps to "Off" and any
                    // other value, such as 2, maps to "On", unlike the smart gesture mapping,
                    // where only 1 means on.
                    _settingsDictionary.Add("Features.HardwareSettings.Input.PrecisionTouchPad.Status", resp.Status == 0 ? "Off" : "On");
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Info("PrecisionTouchPad Exception: " + ex.Message);
            }
        }

        /// <summary>
        /// Idea Fn CtrlSwap
        /// </summary>
        private static void IdeaFnCtrlSwap()
        {
            try
            {
                Request req = new Request
                {
                    Contract = "SystemManagement.FnCtrlSwap",
                    Command = "Get-FnCtrlSwap",
                    Payload = string.Empty
                };
                string reqResponse = _rpcClient.MakeRequest(req.ToJson());
                LogUtil.Logger.Info($"Response for [{req.Contract}]: [{req.Command}]{Environment.NewLine}"
                    + $"request:{Environment.NewLine}{req.Payload}"
                    + $"response:{Environment.NewLine}{reqResponse}{Environment.NewLine}");

                if (reqResponse != null)
                {
                    var respMain = Serialization<Response>.FromJson(reqResponse);
                    int nErrorCode = respMain.ErrorCode;
                    if (IsServiceRPCNotAavailable(nErrorCode))
                    {
                        UpdateCancelLabel(nErrorCode, "IdeaFnCtrlSwap");
                        return;
                    }

                    var payload = Serialization<Response>.FromJson(reqResponse).Payload;
                    // Only null is rejected here; an empty payload goes on to deserialization.
                    if (payload != null)
                    {
                        var resp = JsonConvert.DeserializeObject<FnCtrlResponse>(payload);
                        if (resp == null || !resp.Support)
                        {
                            return;
                        }
                        // Uses the same mapping as the touch pad: 0 is "Off" and every nonzero
                        // status is "On".
                        _settingsDictionary.Add("Features.HardwareSettings.Input.IdeaFnCtrlSwap.Status", resp.Status == 0 ? "Off" : "On");
                        LogUtil.Logger.Info("IdeaFnCtrlSwap: Deserialize success");
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Info("IdeaFnCtrlSwap Exception: " + ex.Message);
            }
        }

        /// <summary>
        /// Compares two strings using invariant culture rules with case ignored; the capability
        /// lookups below rely on it.
        /// </summary>
        private static bool EqualCultureIgnoreCase(string a, string b)
        {
            return string.Equals(a, b, System.StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Compares two strings by character code after case folding, so the current culture does
        /// not affect the result.
        /// </summary>
        private static bool EqualOrdinalIgnoreCase(string a, string b)
        {
            return string.Equals(a, b, System.StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Returns trueVal or falseVal when the text parses as a boolean, which bool.TryParse does
        /// without regard to case. Otherwise it returns defaultVal; for example "True" gives
        /// trueVal, while "yes" or null gives defaultVal.
        /// </summary>
        private static string GetStateValue(string strToParse, string defaultVal, string trueVal, string falseVal)
        {
            string value = defaultVal;
            bool boolValue;
            if (bool.TryParse(strToParse, out boolValue))
            {
                value = boolValue ? trueVal : falseVal;
            }
            return value;
        }

        private static bool Battery_ExistItem(List<Capability> capabilityList, string itemName)
        {
            // True when an entry's Key equals itemName exactly, including case, and its Value is
            // "true" in any casing. An empty list gives false, and a null list makes Any throw.
            return capabilityList.Any(c => c.Key == itemName && EqualCultureIgnoreCase(c.Value, bool.TrueString.ToLower()));
        }

        [ExcludeFromCodeCoverage]
        private static bool PointingDevice_ExistItem(List<Evritra.Modern.Plugins.Core.PointingDeviceContracts.Capability> capabilityList, string itemName)
        {
            // Same lookup as the battery version, but over the pointing device contract's
            // lowercase key/value fields; the value may be "True" in any casing.
            return capabilityList.Any(o => o.key == itemName && EqualCultureIgnoreCase(o.value, bool.TrueString));
        }

        /// <summary>
        /// Same lookup over the keyboard manager capability type.
        /// </summary>
        private static bool ThinkKBDManager_ExistItem(List<HeartbeatMetrics.Model.ThinkKBDManager.Capability> capabilityList, string itemName)
        {
            return capabilityList.Any(o => o.key == itemName && EqualCultureIgnoreCase(o.value, bool.TrueString));
        }

        /// <summary>
        /// Parses the text as hexadecimal, so "1A" gives 26 and "ff" gives 255. Text that is not
        /// valid hex, such as "xyz", logs an error and returns 0, which cannot be told apart from
        /// the input "0".
        /// </summary>
        private static int TryToInt32(string value)
        {
            int square = 0;
            try
            {
                square = Convert.ToInt32(value, 16);
            }
            catch
            {
                LogUtil.Logger.Error("try to int32 fail");
            }
            return square;
        }

        /// <summary>
        /// Turns an OLED setting into a display timeout label. The trigger is checked first with a
        /// case-sensitive match: "None" gives "Never" and "KeyMouseIdleHalf" gives
        /// "HalfOfDisplayOffTimer", whatever the timer holds. Only other triggers look at the
        /// timer, which is taken as a count of seconds.
        /// </summary>
        private static string GetSettingTimerValue(Evritra.Modern.Contracts.OLED.Setting setting)
        {
            string displayTimeOut;
            if (string.Equals(setting.trigger, "None"))
            {
                displayTimeOut = "Never";
            }
            else if (string.Equals(setting.trigger, "KeyMouseIdleHalf"))
            {
                displayTimeOut = "HalfOfDisplayOffTimer";
            }
            else
            {
                int timer;
                if (int.TryParse(setting.timer, out timer))
                {
                    switch (timer)
                    {
                        // A timer of 0 seconds means the display never turns off on a timer, so it
                        // is labeled AlwaysOn.
                        case 0:
                            displayTimeOut = "AlwaysOn";
                            break;
                        case 30:
                            displayTimeOut = "30sec";
                            break;
                        case 60:
                            displayTimeOut = "1min";
                            break;
                        case 120:
                            displayTimeOut = "2mins";
                            break;
                        case 180:
                            displayTimeOut = "3mins";
                            break;
                        case 300:
                            displayTimeOut = "5mins";
                            break;
                        case 600:
                            displayTimeOut = "10mins";
                            break;
                        case 900:
                            displayTimeOut = "15mins";
                            break;
                        case 1200:
                            displayTimeOut = "20mins";
                            break;
                        default:
                            // Values without a named label reuse the original text, so "45" gives
                            // "45sec" and "045" gives "045sec", because the parsed number is used
                            // only to choose the case.
                            displayTimeOut = setting.timer + "sec";
                            break;
                    }
                }
                else
                {
                    // A timer that is not an integer, such as "abc", gives "Unknown timer: abc"
                    // rather than throwing.
                    displayTimeOut = "Unknown timer: " + setting.timer;
                }
            }
            return displayTimeOut;
        }

        /// <summary>
        /// Returns falseVal for 0 and trueVal for 1. Any other value, such as 2 or -1, returns the
        /// literal "Off" whatever falseVal is.
        /// </summary>
        private static string GetIntValueState(int intval, string trueVal, string falseVal)
        {
            string val = "Off";
            if (intval == 0)
            {
                val = falseVal;
            }
            if (intval == 1)
            {
                val = trueVal;
            }
            return val;
        }

        /// <summary>
        /// A null value gives an empty string, so callers can tell "unknown" apart from both
        /// labels.
        /// </summary>
        private static string GetBoolValueState(bool? boolvalue, string trueVal, string falseVal)
        {
            string val = string.Empty;
            if (boolvalue == true)
            {
                val = trueVal;
            }
            else if (boolvalue == false)
            {
                val = falseVal;
            }
            return val;
        }

        /// <summary>
        /// Maps the three distance values to the caller's labels; null or any other value gives an
        /// empty string.
        /// </summary>
        private static string GetApproachDistanceTypeValueState(ApproachDistanceType? value, string nearVal, string middleVal, string farVal)
        {
            string val = string.Empty;
            if (value == ApproachDistanceType.Near)
            {
                val = nearVal;
            }
            else if (value == ApproachDistanceType.Middle)
            {
                val = middleVal;
            }
            else if (value == ApproachDistanceType.Far)
            {
                val = farVal;
            }
            return val;
        }

        /// <summary>
        /// Same mapping as the approach distance, applied to the leave distance enum.
        /// </summary>
        private static string GetPresenceLeaveDistanceTypeValueState(PresenceLeaveDistanceType? value, string nearVal, string middleVal, string farVal)
        {
            string val = string.Empty;
            if (value == PresenceLeaveDistanceType.Near)
            {
                val = nearVal;
            }
            else if (value == PresenceLeaveDistanceType.Middle)
            {
                val = middleVal;
            }
            else if (value == PresenceLeaveDistanceType.Far)
            {
                val = farVal;
            }
            return val;
        }

        /// <summary>
        /// For a LeavingAware sensor, values 0 to 3 map to fixed wait-time texts and the supplied
        /// labels are ignored. For any other sensor type, including null, values 0 to 2 map to
        /// fast, medium and slow. Values outside these ranges, such as 3 for a non-LeavingAware
        /// sensor or 4 for any sensor, give an empty string.
        /// </summary>
        private static string GetPresenceLeaveWaitTimeTypeValueState(uint value, string fastVal, string mediumVal,
            string slowVal, SensorType? sensorType)
        {
            string val = string.Empty;
            if (sensorType == SensorType.LeavingAware)
            {
                switch (value)
                {
                    case 0:
                        val = "Immediately";
                        break;
                    case 1:
                        val = "10 seconds";
                        break;
                    case 2:
                        val = "30 seconds";
                        break;
                    case 3:
                        val = "2 minutes";
                        break;
                }
            }
            else
            {
                switch (value)
                {
                    case 0:
                        val = fastVal;
                        break;
                    case 1:
                        val = mediumVal;
                        break;
                    case 2:
                        val = slowVal;
                        break;
                }
            }
            return val;
        }

        /// <summary>
        /// Chooses a label by which 0x1000-wide hex band the value falls in. For example, 0x5ABC
        /// gives "DYTC50" and 0x6123 gives "DYTC60", while 0x7000 and 0x4FFF give an empty string.
        /// </summary>
        private static string GetDYTCVersionString(ulong nSupportDYTCVersion)
        {
            string strSupportDYTCVersion = string.Empty;
            if (nSupportDYTCVersion >= 0x5000 && nSupportDYTCVersion < 0x6000)
            {
                strSupportDYTCVersion = "DYTC50";
            }
            else if (nSupportDYTCVersion >= 0x6000 && nSupportDYTCVersion < 0x7000)
            {
                strSupportDYTCVersion = "DYTC60";
            }
            else if (8 == nSupportDYTCVersion || (nSupportDYTCVersion >= 0x8000 && nSupportDYTCVersion < 0x9000))
            {
                // Reached either for the exact value 8 or for any value in the 0x8000 to 0x8FFF
                // band.
                strSupportDYTCVersion = "DYTC80";
            }

            return strSupportDYTCVersion;
        }

        /// <summary>
        /// Takes the third dot-separated part of the full OS version and divides it by 10 until it
        /// is 100 or less, then treats 21 or more as new. For example, "10.0.22000" goes
        /// 22000→2200→220→22 and gives true, while "10.0.19045" ends at 19 and gives false. 101
        /// becomes 10 and gives false, but 100 stays 100 and gives true.
        /// </summary>
        private static bool IsNewWindowsOS()
        {
            bool newWindows = false;
            try
            {
                string buildVersion = Device.Os.OsFullVersion;
                char[] separator = new char[] { '.' };
                string[] buildSubVersion = buildVersion.Split(separator);
                // A version with fewer than three parts leaves the result false.
                if (buildSubVersion.Length >= 3)
                {
                    // Non-numeric text makes this conversion throw; the empty catch below turns
                    // that into false.
                    Int64 thirdVersion = Convert.ToInt64(buildSubVersion[2]);
                    while (thirdVersion > 100)
                    {
                        thirdVersion = thirdVersion / 10;
                    }

                    newWindows = thirdVersion >= 21;
                }
            }
            catch(Exception)
            { }
            return newWindows;
        }

        /// <summary>
        /// Merges the capability lists in a fixed order: machine info, notebook, toolbar, battery
        /// widget, audio, add-in versions, vision protection, privacy protection and zero-touch.
        /// Null lists are skipped. The machine info, toolbar, battery widget and add-in version
        /// sources are called directly, so an exception from any of them jumps to the catch and
        /// nothing is passed to LogCapability.
        /// </summary>
        private static void GetCapabilityMetrics()
        {
            try
            {
                var batteryCapabilityList = new MetricsCapabilityList();
                var machineInfoMetrics = GetMachineInfoMetrics();
                if(machineInfoMetrics != null)
                {
                    batteryCapabilityList.CapabilityList.AddRange(machineInfoMetrics);
                }
                // Wrapped sources turn their own exceptions into null, so a failing service only
                // drops its own entries.
                var ideaNotebookCapabilityMetrics = GetMetricsSafely(GetIdeaNotebookCapabilityMetrics, "GetIdeaNotebookCapabilityMetrics");
                if (ideaNotebookCapabilityMetrics != null)
                {
                    batteryCapabilityList.CapabilityList.AddRange(ideaNotebookCapabilityMetrics);
                }
                var toolbarInfoMetrics = GetToolbarInfoMetrics();
                if (toolbarInfoMetrics != null)
                {
                    batteryCapabilityList.CapabilityList.AddRange(toolbarInfoMetrics);
                }
                var batteryWidgetInfoMetrics = GetBatteryWidgetInfoMetrics();
                if (batteryWidgetInfoMetrics != null)
                {
                    batteryCapabilityList.CapabilityList.AddRange(batteryWidgetInfoMetrics);
                }
                var dolbyCapabilityMetrics = GetMetricsSafely(GetDolbyCapabilityMetrics, "GetDolbyCapabilityMetrics");
                if (dolbyCapabilityMetrics != null)
                {
                    batteryCapabilityList.CapabilityList.AddRange(dolbyCapabilityMetrics);
                }
                var AddinsVersionMetrics = GetAllAddinsVersions();
                if (AddinsVersionMetrics != null)
                {
                    batteryCapabilityList.CapabilityList.AddRange(AddinsVersionMetrics);
                }
                var ecmMetrics = GetMetricsSafely(GetECMMetrics, "GetECMMetrics");
                if (ecmMetrics != null)
                {
                    batteryCapabilityList.CapabilityList.AddRange(ecmMetrics);
                }
                var privacyProtectionMetrics = GetMetricsSafely(GetPrivacyProtectionMetrics, "GetPrivacyProtectionMetrics");
                if (privacyProtectionMetrics != null)
                {
                    batteryCapabilityList.CapabilityList.AddRange(privacyProtectionMetrics);
                }
                var cvdSpZeroTouchMetrics = GetMetricsSafely(GetCVDSPZeroTouchMetrics, "GetCVDSPZeroTouchMetrics");
                if (cvdSpZeroTouchMetrics != null)
                {
                    batteryCapabilityList.CapabilityList.AddRange(cvdSpZeroTouchMetrics);
                }
                // The merged list is logged once, and only if every directly called source
                // completed.
                EventLogger.Instance.LogCapability(batteryCapabilityList);
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Info("GetCapabilityMetrics Exception: " + ex.Message);
            }
        }

        /// <summary>
        /// Returns the getter's list, or logs the exception with the given name and returns null.
        /// Because the RPC getters also return null when the service is unavailable, a caller
        /// cannot tell a failure from an empty result.
        /// </summary>
        private static List<HeartbeatCapability> GetMetricsSafely(Func<List<HeartbeatCapability>> getter, string name)
        {
            try
            {
                return getter();
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Info(name + " Exception: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Payload is not set here, unlike in the setting readers, so the request carries whatever
        /// default Request gives it.
        /// </summary>
        private static List<HeartbeatCapability> GetDolbyCapabilityMetrics()
        {
            Request req = new Request
            {
                Contract = "SystemManagement.AudioProfile",
                Command = "Get-CapabilityMetrics",
            };
            string reqResponse = _rpcClient.MakeRequest(req.ToJson());
            LogUtil.Logger.Info($"Response for [{req.Contract}]: [{req.Command}]{Environment.NewLine}"
                + $"request:{Environment.NewLine}{req.Payload}"
                + $"response:{Environment.NewLine}{reqResponse}{Environment.NewLine}");
            // Returns null when the response is missing, the service is flagged unavailable, or
            // the payload is null; otherwise it returns the deserialized CapabilityList, which may
            // itself be null.
            if (reqResponse != null)
            {
                var respMain = Serialization<Response>.FromJson(reqResponse);
                int nErrorCode = respMain.ErrorCode;
                if (IsServiceRPCNotAavailable(nErrorCode))
                {
                    UpdateCancelLabel(nErrorCode, "GetDolbyCapabilityMetrics");
                    return null;
                }

                string payload = Serialization<Response>.FromJson(reqResponse).Payload;
                if (payload != null)
                {
                    MetricsCapabilityList resp = JsonConvert.DeserializeObject<MetricsCapabilityList>(payload);
                    return resp?.CapabilityList;
                }
            }
            return null;
        }

        /// <summary>
        /// Same request-and-unwrap pattern as the audio metrics, sent to the battery management
        /// contract that IdeaBatteryNightCharge also uses.
        /// </summary>
        private static List<HeartbeatCapability> GetIdeaNotebookCapabilityMetrics()
        {
            Request req = new Request
            {
                Contract = "SystemManagement.BatteryMgmt",
                Command = "Get-CapabilityMetrics",
            };
            string reqResponse = _rpcClient.MakeRequest(req.ToJson());
            LogUtil.Logger.Info($"Response for [{req.Contract}]: [{req.Command}]{Environment.NewLine}"
                + $"request:{Environment.NewLine}{req.Payload}"
                + $"response:{Environment.NewLine}{reqResponse}{Environment.NewLine}");
            if (reqResponse != null)
            {
                var respMain = Serialization<Response>.FromJson(reqResponse);
                int nErrorCode = respMain.ErrorCode;
                if (IsServiceRPCNotAavailable(nErrorCode))
                {
                    UpdateCancelLabel(nErrorCode, "GetIdeaNotebookCapabilityMetrics");
                    return null;
                }

                string payload = Serialization<Response>.FromJson(reqResponse).Payload;
                if (payload != null)
                {
                    MetricsCapabilityList resp = JsonConvert.DeserializeObject<MetricsCapabilityList>(payload);
                    return resp?.CapabilityList;
                }
            }
            return null;
        }

        /// <summary>
        /// Builds the four machine entries from SMBIOS and OS information. For CurrentOSVersion, S
        /// mode takes precedence over the SKU, and the SKU is compared in lowercase with "win11"
        /// and "win10". Any other SKU leaves the value null, and a null SKU would throw on ToLower;
        /// that exception would reach GetCapabilityMetrics.
        /// </summary>
        private static List<HeartbeatCapability> GetMachineInfoMetrics()
        {
            ISmbInfo smbInfo = Device.Smbios;
            IWindowsInfo windowsInfo = Device.Os;
            string currentOSVersion = null;
            if (windowsInfo.IsSMode)
            {
                currentOSVersion = "SMode";
            }
            else if (windowsInfo.OsSku.ToLower().Equals("win11"))
            {
                currentOSVersion = "Win11";
            }
            else if (windowsInfo.OsSku.ToLower().Equals("win10"))
            {
                currentOSVersion = "Win10";
            }

            return new List<HeartbeatCapability>
            {
                new HeartbeatCapability
                {
                    // BIOS version, MTM and family are copied directly from the SMBIOS
                    // information, with no check for null.
                    Key = "BiosVersion",
                    Value = smbInfo.BiosVersion,
                },
                new HeartbeatCapability
                {
                    Key = "MTM",
                    Value = smbInfo.Mtm
                },
                new HeartbeatCapability
                {
                    Key = "FamilyName",
                    Value = smbInfo.Family
                },
                new HeartbeatCapability
                {
                    Key = "CurrentOSVersion",
                    Value = currentOSVersion
                }
            };
        }

        /// <summary>
        /// Starts the three install flags as false and lets GetToolbarInstallStatus fill them
        /// through ref, so any flag it leaves unset is reported as "False". Booleans are written as
        /// "True"/"False" through ToString.
        /// </summary>
        private static List<HeartbeatCapability> GetToolbarInfoMetrics()
        {
            bool isIdeaNoteBookQuickSettingExeInstalled = false;
            bool isQuickSettingNeedReinstall = false;
            bool isToolbarCompletelyInstalled = false;
            GetToolbarInstallStatus(
                ref isIdeaNoteBookQuickSettingExeInstalled, ref isToolbarCompletelyInstalled, ref isQuickSettingNeedReinstall);
            var toolbarInfoMetrics = new List<HeartbeatCapability>
            {
                new HeartbeatCapability
                {
                    Key = "IsIdeaNotebookAddinInstalled",
                    Value = IsIdeaNotebookAddinInstalled().ToString()
                },
                new HeartbeatCapability
                {
                    Key = "IsQuickSettingExeInstalled",
                    Value = isIdeaNoteBookQuickSettingExeInstalled.ToString()
                },
                new HeartbeatCapability
                {
                    Key = "IsToolbarCompletelyInstalled",
                    Value = isToolbarCompletelyInstalled.ToString()
                },
                new HeartbeatCapability
                {
                    Key = "NeedRebootToCompleteInstallation",
                    Value = isQuickSettingNeedReinstall.ToString()
                }
            };
            // The power and battery driver check is reported only on Idea-brand machines.
            if (Device.Smbios.Brand == BrandType.Idea)
            {
                toolbarInfoMetrics.Add(new HeartbeatCapability
                {
                    Key = "IsPowerNBatteryDriverRunning",
                    Value = IsPowerNBatteryDriverRunning().ToString()
                });
            }
            // The PC manager and commercial application entries are added only when the toolbar
            // add-in is not registered.
            if (!IsToolbarAddinRegistered())
            {
                toolbarInfoMetrics.Add(new HeartbeatCapability
                {
                    Key = "IsPCManagerInstalled",
                    Value = IsConflictWithPCManager().ToString()
                });
                toolbarInfoMetrics.Add(new HeartbeatCapability
                {
                    Key = "IsCommercialVantageInstalled",
                    Value = IsCommercialVantageInstalled().ToString()
                });
            }
            return toolbarInfoMetrics;
        }

        private static List<HeartbeatCapability> GetBatteryWidgetInfoMetrics()
        {
            // The settings widget entry depends on the battery widget add-in; it is added only
            // when that add-in is installed, and IsBatteryWidgetAddinInstalled is queried a second
            // time for that check.
            var batteryWidgetInfoMetrics = new List<HeartbeatCapability>
            {
                new HeartbeatCapability
                {
                    Key = "IsBatteryWidgetAddinInstalled",
                    Value = IsBatteryWidgetAddinInstalled().ToString()
                }
            };
            if (IsBatteryWidgetAddinInstalled())
            {
                batteryWidgetInfoMetrics.Add(new HeartbeatCapability
                {
                    Key = "IsSettingsWidgetAddinInstalled",
                    Value = IsSettingsWidgetAddinInstalled().ToString()
                });
            }
            return batteryWidgetInfoMetrics;
        }

        /// <summary>
        /// Same request-and-unwrap pattern, sent to the vision protection contract.
        /// </summary>
        private static List<HeartbeatCapability> GetECMMetrics()
        {
            Request req = new Request
            {
                Contract = "SystemManagement.VisionProtection",
                Command = "Get-CapabilityMetrics",
            };
            string reqResponse = _rpcClient.MakeRequest(req.ToJson());
            LogUtil.Logger.Info($"Response for [{req.Contract}]: [{req.Command}]{Environment.NewLine}"
                + $"request:{Environment.NewLine}{req.Payload}"
                + $"response:{Environment.NewLine}{reqResponse}{Environment.NewLine}");
            if (reqResponse != null)
            {
                var respMain = Serialization<Response>.FromJson(reqResponse);
                int nErrorCode = respMain.ErrorCode;
                if (IsServiceRPCNotAavailable(nErrorCode))
                {
                    UpdateCancelLabel(nErrorCode, "GetECMMetrics");
                    return null;
                }

                string payload = Serialization<Response>.FromJson(reqResponse).Payload;
                if (payload != null)
                {
                    MetricsCapabilityList resp = JsonConvert.DeserializeObject<MetricsCapabilityList>(payload);
                    return resp?.CapabilityList;
                }
            }
            return null;
        }

        /// <summary>
        /// Same request-and-unwrap pattern, sent to the privacy protection contract.
        /// </summary>
        private static List<HeartbeatCapability> GetPrivacyProtectionMetrics()
        {
            Request req = new Request
            {
                Contract = "SystemManagement.PrivacyProtection",
                Command = "Get-CapabilityMetrics",
            };
            string reqResponse = _rpcClient.MakeRequest(req.ToJson());
            LogUtil.Logger.Info($"Response for [{req.Contract}]: [{req.Command}]{Environment.NewLine}"
                + $"request:{Environment.NewLine}{req.Payload}"
                + $"response:{Environment.NewLine}{reqResponse}{Environment.NewLine}");
            if (reqResponse != null)
            {
                var respMain = Serialization<Response>.FromJson(reqResponse);
                int nErrorCode = respMain.ErrorCode;
                if (IsServiceRPCNotAavailable(nErrorCode))
                {
                    UpdateCancelLabel(nErrorCode, "GetPrivacyProtectionMetrics");
                    return null;
                }

                string payload = Serialization<Response>.FromJson(reqResponse).Payload;
                if (payload != null)
                {
                    MetricsCapabilityList resp = JsonConvert.DeserializeObject<MetricsCapabilityList>(payload);
                    return resp?.CapabilityList;
                }
            }
            return null;
        }
    }
}
