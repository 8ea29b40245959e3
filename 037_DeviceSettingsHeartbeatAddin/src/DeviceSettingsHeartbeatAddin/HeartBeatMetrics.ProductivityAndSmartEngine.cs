/*
 * Collects hardware and smart-feature settings as string entries under
 * "Features.HardwareSettings..." keys, drawing on RPC contracts, WMI, the SmartStandby and
 * ThinkPower clients, and the current user's registry. The RPC-based methods share one pattern.
 * Each builds a Request, sends its JSON through _rpcClient.MakeRequest, and logs the exchange. It
 * then reads the ErrorCode and, when IsServiceRPCNotAavailable flags it, hands that code to
 * UpdateCancelLabel and stops. Otherwise it parses the Payload string as a second layer of JSON.
 * Results go into _settingsDictionary or through AddItemForVanNBaiying, except
 * GetDeviceInfoAndFilter, which sets the static isThink, isSMode and isARM fields, and
 * GetBatteryCount, which returns a count. Productivity_GetGPUMode first calls
 * Productivity_GetGPUModeCapability and asks for the mode only when that returns true.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using GarneVel;
using Evritra.VantageService.Utilities;
using System.Management;
using SmartStandbyClient;
using Newtonsoft.Json.Linq;
using SelveZo.PayloadTypes;
using SelveZo.WMI;
using Newtonsoft.Json;
using HeartbeatMetrics.Model.IdeaKBDManager;

namespace DeviceSettingsHeartbeatAddin
{
    public partial class HeartBeatMetrics
    {
        //HardwareSetting/BIOS Assistant
        private static void Productivity_GetBIOSAssisFeature()
        {
            try
            {
                // The request asks the Bios.Assistant contract for its supported functions.
                // Payload is an empty string because this command takes no arguments.
                Request re = new Request()
                {
                    Contract = "Bios.Assistant",
                    Command = "Get-SupportFunction",
                    Payload = ""
                };

                // MakeRequest returns the raw response JSON. A null result skips everything below,
                // with nothing recorded and no cancel label set.
                string result = _rpcClient.MakeRequest(re.ToJson());
                // The request payload and the full response are both logged before any parsing, so
                // a malformed response is still visible in the log.
                LogUtil.Logger.Info("Response for [" + re.Contract + "]: [" + re.Command + "]" + Environment.NewLine + "request:" + Environment.NewLine + re.Payload + "response:" + Environment.NewLine + result + Environment.NewLine);
                if (result != null)
                {
                    // If service not available
                    int errorcode = Serialization<Response>.FromJson(result).ErrorCode;
                    // The decision rests on the error code alone. When it is flagged, the code and
                    // this method's name go to UpdateCancelLabel and no feature entries are
                    // written.
                    if (IsServiceRPCNotAavailable(errorcode))
                    {
                        UpdateCancelLabel(errorcode, "Productivity_GetBIOSAssisFeature");
                        return;
                    }

                    // The Response envelope carries its Payload as a JSON string, so it is
                    // deserialized a second time into a typed BiosFunction.
                    string jsonValue = Serialization<Response>.FromJson(result).Payload;
                    if (jsonValue != null)
                    {
                        BiosFunction deserialObj = JsonConvert.DeserializeObject<BiosFunction>(jsonValue);
                        if (deserialObj != null)
                        {
                            // Each boolean flag from the BIOS becomes the literal text "True" or
                            // "False", so the recorded values are strings rather than booleans.
                            AddItemForVanNBaiying("Features.HardwareSettings.Advancedsettings.SecureWipe", deserialObj.SecureWipe ? "True" : "False");
                            AddItemForVanNBaiying("Features.HardwareSettings.Advancedsettings.SetupUtility", deserialObj.SetupUtility ? "True" : "False");
                            AddItemForVanNBaiying("Features.HardwareSettings.Advancedsettings.InterruptMenu", deserialObj.InterruptMenu ? "True" : "False");
                            AddItemForVanNBaiying("Features.HardwareSettings.Advancedsettings.BiosAssistant", deserialObj.BiosAssistant ? "True" : "False");
                            AddItemForVanNBaiying("Features.HardwareSettings.Advancedsettings.LogoDIY", deserialObj.LogoDIY ? "True" : "False");
                            // PCReset and FirmwareInfo are recorded as "True" whenever the payload
                            // deserializes, without reading any field of the response.
                            AddItemForVanNBaiying("Features.HardwareSettings.Advancedsettings.PCReset", "True");
                            AddItemForVanNBaiying("Features.HardwareSettings.Advancedsettings.FirmwareInfo", "True");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception here, from the RPC call or from JSON parsing, is logged by message
                // only. Entries added before the failure stay recorded.
                LogUtil.Logger.Info("InnerException: " + ex.Message);
            }
        }

        /// <summary>
        /// check supportGPUMode from BIOS
        /// </summary>
        /// <returns> true / false </returns>
        ///  
        private static bool Productivity_GetGPUModeCapability()
        {
            try
            {
                // Get-BiosCapability is a separate query from Get-SupportFunction, and its result
                // decides whether Productivity_GetGPUMode sends its own request.
                Request re = new Request()
                {
                    Contract = "Bios.Assistant",
                    Command = "Get-BiosCapability",
                    Payload = ""
                };

                string result = _rpcClient.MakeRequest(re.ToJson());
                LogUtil.Logger.Info("Response for [" + re.Contract + "]: [" + re.Command + "]" + Environment.NewLine + "request:" + Environment.NewLine + re.Payload + "response:" + Environment.NewLine + result + Environment.NewLine);

                if (result != null)
                {
                    // If service not available
                    int errorcode = Serialization<Response>.FromJson(result).ErrorCode;
                    if (IsServiceRPCNotAavailable(errorcode))
                    {
                        UpdateCancelLabel(errorcode, "Productivity_GetGPUModeCapability");
                        // Returning false here makes Productivity_GetGPUMode skip the Get-GPUMode
                        // request, after the cancel label has already been updated.
                        return false;
                    }

                    string jsonValue = Serialization<Response>.FromJson(result).Payload;
                    if (jsonValue != null)
                    {
                        BiosCapability deserialObj = JsonConvert.DeserializeObject<BiosCapability>(jsonValue);
                        if (deserialObj != null)
                        {
                            // Only SupportGPUMode values 2 or 3 count as supported. Any other
                            // number, including 0 or a missing field deserialized to its default,
                            // falls through and the method returns false.
                            LogUtil.Logger.Info($"Get GPU Mode Caps: {deserialObj.SupportGPUMode}");
                            //check if it is support wave1:  GPU switch Auto / Max perf
                            if ((deserialObj.SupportGPUMode == 2) || (deserialObj.SupportGPUMode == 3))
                            {
                                LogUtil.Logger.Info("Support GPU Mode wave1");
                                return true;
                            }
                            else
                            {
                                LogUtil.Logger.Info("Not for GPU Mode wave1");
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                LogUtil.Logger.Info("InnerException: " + ex.Message);
                // The method returns false in every path but one: a null result, a flagged error
                // code, a null payload, an unmatched capability value or an exception all end in
                // false.
                return false;
            }

            return false;
        }

        /// <summary>
        /// get GPUMode from BIOS
        /// </summary>
        private static void Productivity_GetGPUMode()
        {
            try
            {
                // The capability check sends its own Bios.Assistant request first. When it returns
                // false, no Get-GPUMode request is made and no GPUMode entry is written.
                if (Productivity_GetGPUModeCapability())
                {
                    Request re = new Request()
                    {
                        Contract = "Bios.Assistant",
                        Command = "Get-GPUMode",
                        Payload = ""
                    };

                    string result = _rpcClient.MakeRequest(re.ToJson());
                    LogUtil.Logger.Info("Response for [" + re.Contract + "]: [" + re.Command + "]" + Environment.NewLine + "request:" + Environment.NewLine + re.Payload + "response:" + Environment.NewLine + result + Environment.NewLine);

                    if (result != null)
                    {
                        // If service not available
                        int errorcode = Serialization<Response>.FromJson(result).ErrorCode;
                        if (IsServiceRPCNotAavailable(errorcode))
                        {
                            UpdateCancelLabel(errorcode, "Productivity_GetGPUMode");
                            return;
                        }

                        string jsonValue = Serialization<Response>.FromJson(result).Payload;
                        if (jsonValue != null)
                        {
                            GPUModeStatusData deserialObj = JsonConvert.DeserializeObject<GPUModeStatusData>(jsonValue);
                            if (deserialObj != null)
                            {
                                // Enum.GetName returns null for an IGPUMode number that
                                // GPUModeStatus does not define. That null is what gets logged and
                                // passed as the GPUMode value.
                                string gpuModeStatus = Enum.GetName(typeof(GPUModeStatus), deserialObj.IGPUMode);
                                LogUtil.Logger.Info($"GPU mode: {gpuModeStatus}");
                                AddItemForVanNBaiying("Features.HardwareSettings.Advancedsettings.GPUMode", gpuModeStatus);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Info("InnerException: " + ex.Message);
            }
        }

        /// <summary>
        /// Records whether any IO control items exist, then records one entry per item, keyed by
        /// item name.
        /// </summary>
        private static void Productivity_GetIOControlStatus()
        {
            try
            {
                // Get-IOControl is sent to the same Bios.Assistant contract as the other BIOS
                // queries in this file.
                Request re = new Request()
                {
                    Contract = "Bios.Assistant",
                    Command = "Get-IOControl",
                    Payload = ""
                };

                string result = _rpcClient.MakeRequest(re.ToJson());
                LogUtil.Logger.Info("Response for [" + re.Contract + "]: [" + re.Command + "]" + Environment.NewLine + "request:" + Environment.NewLine + re.Payload + "response:" + Environment.NewLine + result + Environment.NewLine);

                if (result != null)
                {
                    int errorcode = Serialization<Response>.FromJson(result).ErrorCode;
                    if (IsServiceRPCNotAavailable(errorcode))
                    {
                        UpdateCancelLabel(errorcode, "Productivity_GetIOControlStatus");
                        return;
                    }

                    string jsonValue = Serialization<Response>.FromJson(result).Payload;
                    if (jsonValue != null)
                    {
                        IOControlResponse deserialObj = JsonConvert.DeserializeObject<IOControlResponse>(jsonValue);
                        if (deserialObj != null)
                        {
                            // A null or empty IOControlItems array both count as zero items,
                            // giving "False". Example: a payload with two items gives "True",
                            // followed by two per-item entries.
                            AddItemForVanNBaiying("Features.HardwareSettings.Advancedsettings.IOControl", (deserialObj.IOControlItems?.Length ?? 0) != 0 ? "True" : "False");
                            if ((deserialObj.IOControlItems?.Length ?? 0) != 0)
                            {
                                foreach (var item in deserialObj.IOControlItems)
                                {
                                    // The item name becomes the last segment of the key. An item
                                    // named "USB" with value "1" is recorded as
                                    // "Features.HardwareSettings.Advancedsettings.IOControl.USB" =
                                    // "1".
                                    AddItemForVanNBaiying($"Features.HardwareSettings.Advancedsettings.IOControl.{item.ItemName}", item.ItemValue);
                                }

                                LogUtil.Logger.Info($"Has IOControl items: count = {deserialObj.IOControlItems?.Length}");
                            }
                            else
                            {
                                LogUtil.Logger.Info("No IOControl items");
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Info($"{nameof(Productivity_GetIOControlStatus)} Exception: " + ex.Message);
            }
        }

        // Sample get device info and filter
        private static void GetDeviceInfoAndFilter()
        {
            // This method has no try/catch, so a failed RPC call or a JObject.Parse error
            // propagates to whoever calls it.
            Request re = new Request()
            {
                Contract = "VantageService.DeviceInfo",
                Command = "Get-DeviceInfo",
                Payload = ""
            };

            string result = _rpcClient.MakeRequest(re.ToJson());
            LogUtil.Logger.Info("Response for [" + re.Contract + "]: [" + re.Command + "]" + Environment.NewLine + "request:" + Environment.NewLine + re.Payload + "response:" + Environment.NewLine + result + Environment.NewLine);

            if (result != null)
            {
                // If service not available
                int errorcode = Serialization<Response>.FromJson(result).ErrorCode;
                if (IsServiceRPCNotAavailable(errorcode))
                {
                    UpdateCancelLabel(errorcode, "GetDeviceInfoAndFilter");
                    return;
                }

                string jsonValue = Serialization<Response>.FromJson(result).Payload;
                if (jsonValue != null)
                {
                    //System overview page,OS->Smode
                    JObject jObject = JObject.Parse(jsonValue);
                    // The cast with "as" yields null when "bios" is missing or is not an object,
                    // and the ?. chain then leaves manu null instead of throwing.
                    JObject bio = jObject.GetValue("bios") as JObject;
                    string manu = bio?["brand"]?.ToString();
                    // The comparison ignores case, so a brand of "Think" or "THINK" sets isThink.
                    // A null brand compares unequal, so isThink becomes false.
                    isThink = string.Compare(manu, "think", true) == 0;

                    JObject os = jObject.GetValue("os") as JObject;
                    // A missing "os" object or "isSmode" property leaves isSMode false.
                    // Value<bool> can still throw if the property holds text that is not a
                    // boolean.
                    isSMode = os?["isSmode"]?.Value<bool>() ?? false;

                    JObject cpu = jObject.GetValue("cpu") as JObject;
                    string cpuType = cpu?["type"]?.ToString()?.ToUpper();
                    // cpuType is upper-cased and also compared ignoring case, so "arm64" and
                    // "ARM64" both set isARM. Any other value, or a null one, leaves it false.
                    isARM = (string.Compare(cpuType, "ARM64", true) == 0);

                    LogUtil.Logger.Info($"SMode: {isSMode}, ARMSystem: {isARM}");
                }
            }
        }

        /// <summary>
        /// number of batteries installed
        /// </summary>
        /// <returns></returns>
        private static int GetBatteryCount()
        {
            var count = 0;
            // Counts the instances returned by the WMI Win32_Battery class. A machine that reports
            // no battery gives 0.
            using (var searcher = new ManagementObjectSearcher("Select * from Win32_Battery"))
            {
                using (var collection = searcher.Get())
                {
                    foreach (var wmiObject in collection)
                    {
                        count++;
                        // Each returned ManagementObject is disposed as soon as it is counted.
                        // Only the number of objects is used, none of their properties.
                        wmiObject.Dispose();
                    }
                }
            }

            return count;
        }

        /// <summary>
        /// smart engine feature
        /// </summary>
        private static void SmartEngineNoiseCancelling()
        {
            try
            {
                //noise cancelling verify,get noise cancelling capability 
                Request requestCap = new Request()
                {
                    Contract = "Vantage.SmartNoiseCancelledAddin",
                    Command = "GetNoiseCancelledAbility",
                    Payload = ""
                };

                // The first call asks whether noise cancelling is supported. The status request
                // below is sent only if the payload parses to true.
                string result = _rpcClient.MakeRequest(requestCap.ToJson());
                LogUtil.Logger.Info("Response for [" + requestCap.Contract + "]: [" + requestCap.Command + "]" + Environment.NewLine + "request:" + Environment.NewLine + requestCap.Payload + "response:" + Environment.NewLine + result + Environment.NewLine);

                if (result != null)
                {
                    // If service not available
                    int errorcode = Serialization<Response>.FromJson(result).ErrorCode;
                    if (IsServiceRPCNotAavailable(errorcode))
                    {
                        UpdateCancelLabel(errorcode, "SmartEngineNoiseCancelling");
                        return;
                    }

                    string jsonValue = Serialization<Response>.FromJson(result).Payload;
                    if (jsonValue != null)
                    {
                        // bool.Parse accepts only "True" or "False", ignoring case and surrounding
                        // whitespace. Any other payload text throws and ends in the catch block
                        // below.
                        bool isSupport = bool.Parse(jsonValue);
                        if (isSupport)
                        {
                            //voice id support,get voice id status
                            Request request = new Request()
                            {
                                Contract = "Vantage.SmartNoiseCancelledAddin",
                                Command = "GetNoiseCancelledStatus",
                                Payload = ""
                            };

                            // The second call reuses result, errorcode and jsonValue from the
                            // first. Unlike the capability response, this response is not written
                            // to the log.
                            result = _rpcClient.MakeRequest(request.ToJson());
                            if (result != null)
                            {
                                // If service not available
                                errorcode = Serialization<Response>.FromJson(result).ErrorCode;
                                if (IsServiceRPCNotAavailable(errorcode))
                                {
                                    UpdateCancelLabel(errorcode, "SmartEngineNoiseCancelling");
                                    return;
                                }

                                jsonValue = Serialization<Response>.FromJson(result).Payload;
                                if (jsonValue != null)
                                {
                                    JObject jObject = JObject.Parse(jsonValue);
                                    // A missing TwsMicVoiceIDUIStatus counts as 0. With 0, no
                                    // VoiceprintCancelling entry is written at all, as opposed to
                                    // writing "Off".
                                    int voiceid_supported = jObject["TwsMicVoiceIDUIStatus"] != null ? jObject["TwsMicVoiceIDUIStatus"].Value<int>() : 0;
                                    if (voiceid_supported != 0)
                                    {
                                        bool isID = jObject["IsMicModeVoiceID"] != null ? jObject["IsMicModeVoiceID"].Value<bool>() : false;
                                        // IsMicModeVoiceID defaults to false when absent, so a
                                        // supported device with no mode field is recorded as
                                        // "Off".
                                        _settingsDictionary.Add("Features.HardwareSettings.Audio.EarphoneTWS.VoiceprintCancelling", isID ? "On" : "Off");
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Info($"{nameof(SmartEngineNoiseCancelling)} Exception: " + ex.Message);
            }
        }

        /// <summary>
        /// earphone tws
        /// </summary>
        private static void SmartEngineEarphoneTWS()
        {
            try
            {
                Request re = new Request()
                {
                    Contract = "Vantage.SmartEngine.EarphoneTWS",
                    Command = "GetStatus",
                    Payload = ""
                };

                string result = _rpcClient.MakeRequest(re.ToJson());
                LogUtil.Logger.Info("Response for [" + re.Contract + "]: [" + re.Command + "]" + Environment.NewLine + "request:" + Environment.NewLine + re.Payload + "response:" + Environment.NewLine + result + Environment.NewLine);

                if (result != null)
                {
                    // If service not available
                    int errorcode = Serialization<Response>.FromJson(result).ErrorCode;
                    if (IsServiceRPCNotAavailable(errorcode))
                    {
                        UpdateCancelLabel(errorcode, "SmartEngineEarphoneTWS");
                        return;
                    }

                    string jsonValue = Serialization<Response>.FromJson(result).Payload;
                    if (jsonValue != null)
                    {
                        JObject jObject = JObject.Parse(jsonValue);
                        // show_tws must be exactly 2 for any earphone entry to be written. A
                        // missing field reads as 0, as do the other fields below.
                        int show_tws = jObject["show_tws"] != null ? jObject["show_tws"].Value<int>() : 0;
                        if (show_tws == 2)
                        {
                            // The three battery values are recorded as plain integer text even
                            // when their fields are absent. In that case they show "0", which
                            // cannot be told apart from a reported zero.
                            int battery_left = jObject["battery_left"] != null ? jObject["battery_left"].Value<int>() : 0;
                            int battery_right = jObject["battery_right"] != null ? jObject["battery_right"].Value<int>() : 0;
                            int battery_case = jObject["battery_case"] != null ? jObject["battery_case"].Value<int>() : 0;
                            int low_battery = jObject["low_battery_popup"] != null ? jObject["low_battery_popup"].Value<int>() : 0;
                            int answer_hangup = jObject["answer_hangup"] != null ? jObject["answer_hangup"].Value<int>() : 0;
                            int switchdevice = jObject["switch"] != null ? jObject["switch"].Value<int>() : 0;

                            _settingsDictionary.Add("Features.HardwareSettings.Audio.EarphoneTWS.BatteryLeft", battery_left.ToString());
                            _settingsDictionary.Add("Features.HardwareSettings.Audio.EarphoneTWS.BatteryRight", battery_right.ToString());
                            _settingsDictionary.Add("Features.HardwareSettings.Audio.EarphoneTWS.BatteryCase", battery_case.ToString());
                            // These three toggles share a tri-state rule: 0 means not reported and
                            // writes nothing, 2 writes "On", and any other non-zero value writes
                            // "Off". Example: low_battery_popup = 1 gives "Off".
                            if (low_battery != 0)
                            {
                                _settingsDictionary.Add("Features.HardwareSettings.Audio.EarphoneTWS.LowBatteryPopup", low_battery == 2 ? "On" : "Off");
                            }

                            if (answer_hangup != 0)
                            {
                                _settingsDictionary.Add("Features.HardwareSettings.Audio.EarphoneTWS.AnswerHangup", answer_hangup == 2 ? "On" : "Off");
                            }

                            if (switchdevice != 0)
                            {
                                _settingsDictionary.Add("Features.HardwareSettings.Audio.EarphoneTWS.SwitchDevice", switchdevice == 2 ? "On" : "Off");
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Info($"{nameof(SmartEngineEarphoneTWS)} Exception: " + ex.Message);
            }
        }

        /// <summary>
        /// Thinkpower performance settings
        /// </summary>
        private static void ThinkPowerPerformance()
        {
            // status is shared across the easy resume, intelligent cooling and auto mode reads,
            // each of which overwrites it before it is used.
            bool status = default(bool);
            try
            {
                var smartStandbyClient = new SmartStandbyClient.RpcClient();
                // Initialization returning 0 is treated as success. A non-zero result skips only
                // the smart standby entries, and the power client section below still runs.
                int result = smartStandbyClient.SmartStandbyClientInitialize();
                if (result == 0)
                {
                    // smart standby enabled
                    smartStandbyClient.ClientGetSmartStandbyEnabled(out bool enabled);
                    _settingsDictionary.Add("Features.HardwareSettings.Power.SmartStandby.EnableToggleButton", enabled ? "On" : "Off");

                    smartStandbyClient.ClientIsAutonomic(out bool isAutonomic);
                    _settingsDictionary.Add("Features.HardwareSettings.Power.SmartStandby.IsAutonomic", isAutonomic ? "Auto" : "Manual");

                    smartStandbyClient.ClientGetActiveStartEnd(out string activeStartEndTimePicker);
                    _settingsDictionary.Add("Features.HardwareSettings.Power.SmartStandby.ActiveStartEndTimePicker", activeStartEndTimePicker);

                    // check days of week off
                    smartStandbyClient.ClientGetDaysOfWeekOff(out int daysOfWeekBitfield);
                    string daysofbedisabled = string.Empty;
                    // The list index i matches the bit at position i + 1 of the bitfield, so bit 1
                    // is "sun" and bit 7 is "sat". Bit 0 is never read in the loop.
                    var daysInWeekStr = new List<string> { "sun", "mon", "tue", "wed", "thurs", "fri", "sat" };
                    // A bitfield of exactly 1 is handled as its own case and records the five
                    // weekdays, without going through the bit loop.
                    if (daysOfWeekBitfield == 1)
                    {
                        daysofbedisabled = "mon,tue,wed,thurs,fri";
                    }
                    else
                    {
                        for (int i = 0; i < 7; i++)
                        {
                            // A day is listed when its bit is clear. Example: bitfield 2 sets only
                            // bit 1 (sun), so the result is "mon,tue,wed,thurs,fri,sat". Bitfield
                            // 254 sets bits 1 to 7 and gives an empty string.
                            if (((daysOfWeekBitfield >> (i + 1)) & 1) != 1)
                            {
                                // A comma is added only before the second and later names, so the
                                // list never starts or ends with a separator.
                                if (daysofbedisabled != string.Empty)
                                {
                                    daysofbedisabled += ",";
                                }

                                daysofbedisabled += daysInWeekStr[i];
                            }
                        }
                    }

                    _settingsDictionary.Add("Features.HardwareSettings.Power.SmartStandby.DaysofWeekOffSetButton", daysofbedisabled);
                }

                // Easy resume and Always on USB
                var powerClient = new ThinkPowerClient.RpcClient();
                // result now holds the ThinkPower initialization code. A non-zero value skips easy
                // resume, intelligent cooling and always-on USB together.
                result = powerClient.ClientInitialize();
                if (result == 0)
                {
                    powerClient.ClientIsEasyResumeCapable(out bool isEasyResumeCapable);
                    if (isEasyResumeCapable == true)
                    {
                        powerClient.ClientGetEasyResumeEnabled(out status);
                        _settingsDictionary.Add("Features.HardwareSettings.Power.EasyResume.EnableToggleButton", status ? "On" : "Off");

                        powerClient.ClientGetEasyResumeLockTimeout(out int easyResumeLockTimeout);
                        // The default text keeps the raw number for timeouts the switch does not
                        // name. Example: 45 gives "Unknown value: 45", while 300 gives "5
                        // minutes".
                        string easyResumeLockTimeoutValue = $"Unknown value: {easyResumeLockTimeout}";
                        switch (easyResumeLockTimeout)
                        {
                            case 0:
                                easyResumeLockTimeoutValue = "Immediately";
                                break;
                            case 30:
                                easyResumeLockTimeoutValue = "30 seconds";
                                break;
                            case 60:
                                easyResumeLockTimeoutValue = "1 minute";
                                break;
                            case 120:
                                easyResumeLockTimeoutValue = "2 minutes";
                                break;
                            case 300:
                                easyResumeLockTimeoutValue = "5 minutes";
                                break;
                            case 600:
                                easyResumeLockTimeoutValue = "10 minutes";
                                break;
                            case 65535:
                                easyResumeLockTimeoutValue = "Never";
                                break;
                        }
                        _settingsDictionary.Add("Features.HardwareSettings.Power.EasyResume.LockTimeoutComboBox", easyResumeLockTimeoutValue);
                    }

                    // The same boolean variable is reused to carry the intelligent cooling
                    // capability, and then auto mode support. Each call overwrites it before the
                    // following if reads it.
                    powerClient.ClientIsIntelligentCoolingCapable(ref isEasyResumeCapable);
                    if (isEasyResumeCapable == true)
                    {
                        powerClient.ClientGetIntelligentCooling(ref status);
                        _settingsDictionary.Add("Features.HardwareSettings.SmartSettings.IntelligentCooling.EnableToggleButton", status ? "Enable" : "Disable");
                        powerClient.ClientIsIntelligentCoolingAutoModeSupport(ref isEasyResumeCapable);
                        if (isEasyResumeCapable == true)
                        {
                            powerClient.ClientGetIntelligentCoolingAutoMode(ref status);
                            _settingsDictionary.Add("Features.HardwareSettings.SmartSettings.IntelligentCooling.AutoDetectToggleButton", status ? "Enable" : "Disable");
                        }

                        // The cooling type is recorded as its raw integer text, with no mapping to
                        // names.
                        powerClient.ClientIntelligentCoolingType(out int cooling_type);
                        _settingsDictionary.Add("Features.HardwareSettings.SmartSettings.IntelligentCooling.OptimizeMode", cooling_type.ToString());
                    }

                    powerClient.ClientIsAlwaysOnUsbCapable(out bool isAlwaysOnCapable);
                    if (isAlwaysOnCapable == true)
                    {
                        powerClient.ClientGetAlwaysOnUSBValue(out int onValue);
                        // 1 maps to "OnOrSleepOnly" and 0 to "Disabled". Every other value, for
                        // example 2, is recorded as "Enabled".
                        AddItemForVanNBaiying("Features.HardwareSettings.Power.AlwaysOnUSB.Mode", onValue == 1 ? "OnOrSleepOnly" : onValue == 0 ? "Disabled" : "Enabled");
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Info($"{nameof(ThinkPowerPerformance)} Exception: " + ex.Message);
            }
        }

        private static void IdeaDeviceInfoHotKey()
        {
            try
            {
                // No Payload is set on this request, unlike the others in this file, so it
                // serializes with whatever default Request gives that property.
                Request re = new Request()
                {
                    Contract = "SystemUtilities.IdeaKBDManager.DeviceInfoHotKey",
                    Command = "GetCapability"
                };

                string result = _rpcClient.MakeRequest(re.ToJson());
                LogUtil.Logger.Info("Response for [" + re.Contract + "]: [" + re.Command + "]" + Environment.NewLine + "request:" + Environment.NewLine + re.Payload + "response:" + Environment.NewLine + result + Environment.NewLine);

                if (result != null)
                {
                    int rst = Serialization<Response>.FromJson(result).ErrorCode;
                    if (IsServiceRPCNotAavailable(rst))
                    {
                        UpdateCancelLabel(rst, "IdeaDeviceInfoHotKey");
                        return;
                    }

                    // Capability is recorded from the error code only after the availability check.
                    _settingsDictionary.Add("Features.HardwareSettings.IdeaKBDManager.DeviceInfoHotKey.Capability", rst == 0 ? "yes" : "no");

                    string jsonValue = Serialization<Response>.FromJson(result).Payload;
                    // Here the version is skipped when the payload is empty as well as when it is
                    // null, while the capability entry above is written either way.
                    if (!string.IsNullOrEmpty(jsonValue))
                    {
                        _settingsDictionary.Add("Features.HardwareSettings.IdeaKBDManager.DeviceInfoHotKey.Version", jsonValue);
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Info($"{nameof(IdeaDeviceInfoHotKey)} Exception: " + ex.Message);
            }
        }

        //User-defined hotkey
        private static void IdeaUserDefinedKey()
        {
            try
            {
                Request re = new Request()
                {
                    Contract = "SystemUtilities.IdeaKBDManager.UserDefinedKey",
                    Command = "Get-UserDefinedKey"
                };

                string result = _rpcClient.MakeRequest(re.ToJson());
                LogUtil.Logger.Info("Response for [" + re.Contract + "]: [" + re.Command + "]" + Environment.NewLine + "request:" + Environment.NewLine + re.Payload + "response:" + Environment.NewLine + result + Environment.NewLine);

                if (result != null)
                {
                    // If service not available
                    int errorcode = Serialization<Response>.FromJson(result).ErrorCode;
                    if (IsServiceRPCNotAavailable(errorcode))
                    {
                        UpdateCancelLabel(errorcode, "IdeaUserDefinedKey");
                        return;
                    }

                    string jsonValue = Serialization<Response>.FromJson(result).Payload;
                    if (jsonValue != null)
                    {
                        UserDefinedKeyResponse userDefinedKeyResponse = JsonConvert.DeserializeObject<UserDefinedKeyResponse>(jsonValue);
                        // The checks run left to right and stop early, so SettingList is touched
                        // only on a non-null response whose Support is the string "1". Only the
                        // first settings group is examined.
                        if ((userDefinedKeyResponse != null) && (userDefinedKeyResponse.Support == "1") && (userDefinedKeyResponse.SettingList.Count != 0) && (userDefinedKeyResponse.SettingList[0].Settings.Count != 0))
                        {
                            // The action type is looked up by the key "UserDefinedKeyActionType"
                            // within the first group's settings.
                            var setting = userDefinedKeyResponse.SettingList[0].Settings.Find(i => i.Key == "UserDefinedKeyActionType");
                            string defaultUDK = string.Empty;
                            // Action types "0" to "3" map to the UserDefinedKeyConstants names.
                            // Any other value leaves defaultUDK empty, and that empty string is
                            // still recorded.
                            switch (setting.Value)
                            {
                                case "0":
                                    defaultUDK = UserDefinedKeyConstants.UDKApplicationFileName;
                                    break;
                                case "1":
                                    defaultUDK = UserDefinedKeyConstants.UDKWebURL;
                                    break;
                                case "2":
                                    defaultUDK = UserDefinedKeyConstants.UDKKeySequence;
                                    break;
                                case "3":
                                    defaultUDK = UserDefinedKeyConstants.UDKText;
                                    break;
                            }

                            _settingsDictionary.Add("Features.HardwareSettings.Input.KeyboardUserDefinedKey.DefaultUDK", defaultUDK);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Info($"{nameof(IdeaUserDefinedKey)} Exception: " + ex.Message);
            }
        }

        private static void EvritraBatteryGauge()
        {
            try
            {
                // OpenSubKey opens the key read-only and returns null when it does not exist. In
                // that case no gauge entries are written and nothing is logged.
                using (Microsoft.Win32.RegistryKey regKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("SOFTWARE\\\\Evritra\\\\BatteryGauge"))
                {
                    if (regKey != null)
                    {
                        // The value defaults to 0 when absent, giving "Off". A stored value that
                        // is not a DWORD makes the int cast throw, which is handled by the catch
                        // block below.
                        int show = (int)regKey.GetValue("ShowInTaskbar", 0);
                        string cap = show == 1 ? "On" : "Off";
                        _settingsDictionary.Add("Features.HardwareSettings.Widgets.EvritraBatteryGauge.EnableToggleButton", cap);

                        if (cap == "On")
                        {
                            // -1 marks a missing ShowShareIcon value, since the default passed to
                            // GetValue is returned only when the value is absent.
                            show = (int)regKey.GetValue("ShowShareIcon", -1);
                            if (show == -1)
                            {
                                LogUtil.Logger.Info("it should be win10, no need share icon data");
                                // Returning here keeps the EnableToggleButton entry already
                                // written and skips only the ShowShareIcon entry.
                                return;
                            }

                            cap = show == 1 ? "On" : "Off";
                            _settingsDictionary.Add("Features.HardwareSettings.Widgets.EvritraBatteryGauge.ShowShareIcon", cap);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Info($"{nameof(EvritraBatteryGauge)} Exception: " + ex.Message);
            }
        }
    }
}
