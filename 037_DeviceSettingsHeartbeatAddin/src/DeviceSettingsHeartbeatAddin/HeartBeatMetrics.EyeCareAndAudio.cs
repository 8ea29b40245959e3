/*
 * Collects eye-care, OLED display, projector module, Dolby audio and microphone settings for a
 * heartbeat report by querying services through the shared static _rpcClient. Each collector
 * builds a Request from a contract, a command and a JSON payload, sends it with MakeRequest and
 * logs both sides. It stops through UpdateCancelLabel when the error-code check flags the service
 * as unavailable; otherwise it deserializes the Payload with Json.NET and turns raw values into
 * readable labels. Results go into the shared _settingsDictionary, except OLED values, which pass
 * through AddItemForVanNBaiying. Each collector catches and logs its own exceptions, so a failure
 * does not propagate to the caller.
 */
namespace DeviceSettingsHeartbeatAddin
{
    using Evritra.Modern.Contracts.OLED;
    using Evritra.Modern.Contracts.PicoProjectorPluginContracts;
    using Evritra.Modern.Plugins.Core.PicoProjectorPlugin;
    using Evritra.Multimedia.PayloadTypes;
    using Evritra.Multimedia.PayloadTypes.Dolby;
    using Evritra.Multimedia.PayloadTypes.Microphone;
    using Evritra.VantageService.Utilities;
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using SmartInteractAddin.PayloadTypes.EyeCareMode;
    using VisionProtectionContract = SmartInteractAddin.PayloadTypes.EyeCareMode;

    /// <summary>
    /// Heartbeat class to get all necessary settings from different sub modules.
    /// </summary>
    public partial class HeartBeatMetrics
    {
        /// <summary>
        /// Keys of the projector options as they appear in the projector service's response.
        /// X1PresenterModule compares each item's Key to these with ==, so a match must be exact in
        /// case and spelling, and any key not listed here is skipped.
        /// </summary>
        const string rsDimTabletDisplayAfterProjectorOnFor = "PicoPJ-DisplayDimMins-Value";
        const string rsPopupControlOpenWhenProjectorOn = "PicoPJ-PopupWndOpenOption-Value";
        const string rsPopupControlCloseIfIdle30Secs = "PicoPJ-PopupWndCloseOption-Value";
        const string rsPreventTabletSleepWhenProjecting = "PicoPJ-PreventSleepWhenOn-Value";
        const string rsProjectTabletContentWhenHDMIIn = "PicoPJ-HDMIOutOption-Value";

        /// <summary>
        /// Reads eye-care settings and records them only when the service reports the API
        /// capability as exactly "True". IsECM5X picks one of two request shapes. Both branches
        /// send the same contract and command, but they differ in the request payload and in which
        /// response keys they translate. Any exception, whether from the call, the JSON parsing or
        /// a dictionary Add, is logged by the catch at the end, and entries already added stay in
        /// place.
        /// </summary>
        private static void EyeCareMode()
        {
            try
            {
                // IsECM5X chooses the branch. True sends the 5.x request and reads the switch,
                // color effect, custom temperature and schedule keys. False sends the 4.x request
                // and reads the eye mode state and color temperature keys.
                if (IsECM5X())
                {
                    LogUtil.Logger.Info("Collect ECM 5.x Metrics");

                    // The 5.x request carries a single setting, Key "Source" with Value "5.X",
                    // wrapped in the SettingList the contract type holds, and is serialized into
                    // the Request payload below.
                    CTempSettingsRequest requestPlayload = new CTempSettingsRequest
                    {
                        List = new VisionProtectionContract.SettingList
                        {
                            Items = new List<VisionProtectionContract.Setting>() { new VisionProtectionContract.Setting() { Key = "Source", Value = "5.X" } }
                        }
                    };

                    Request request = new Request
                    {
                        Contract = CTempContractConstants.Get.ContractName,
                        Command = CTempContractConstants.Get.CommandNameGetSettings,
                        Payload = JsonConvert.SerializeObject(requestPlayload),
                    };

                    // MakeRequest takes the whole Request as JSON and returns the service's JSON
                    // reply as a string. A null reply skips all parsing below, and the method ends
                    // with nothing added.
                    string jResponse = _rpcClient.MakeRequest(request.ToJson());

                    LogUtil.Logger.Info(
                        $"Response for [{request.Contract}]: [{request.Command}]{Environment.NewLine}request:{Environment.NewLine}{request.Payload}response:{Environment.NewLine}{jResponse}{Environment.NewLine}");

                    if (jResponse != null)
                    {
                        // The reply is parsed once for its ErrorCode. When
                        // IsServiceRPCNotAavailable returns true for it, UpdateCancelLabel records
                        // the code under the "EyeCareMode" name and the method returns before any
                        // payload is read.
                        int errorCode = HeartBeatMetrics.Response.FromJson(jResponse).ErrorCode;
                        if (HeartBeatMetrics.IsServiceRPCNotAavailable(errorCode))
                        {
                            UpdateCancelLabel(errorCode, "EyeCareMode");
                            return;
                        }

                        // The reply is parsed a second time for Payload, which holds the
                        // contract's own response as a JSON string and needs its own
                        // deserialization step.
                        string strResponsePayload = HeartBeatMetrics.Response.FromJson(jResponse).Payload;

                        if (strResponsePayload != null)
                        {
                            CTempSettingsResponse responsePayload =
                                    JsonConvert.DeserializeObject<CTempSettingsResponse>(
                                        strResponsePayload);

                            // A null object, List or Items means nothing is recorded and no
                            // success line is logged; the method simply falls through to its end.
                            if (responsePayload != null && responsePayload.List != null && responsePayload.List.Items != null)
                            {
                                // The gate key is matched with an exact, case-sensitive
                                // comparison, so an item keyed "ApiCapability" in the response
                                // does not count as found.
                                int index = responsePayload.List.Items.FindIndex(t => t.Key == "APICapability");
                                if (index != -1)
                                {
                                    // Only the exact string "True" lets collection go on; "true",
                                    // "False", an empty string or null all end the method here.
                                    // For example, Items holding APICapability with value "False"
                                    // logs the message and adds nothing.
                                    if (responsePayload.List.Items[index].Value != "True")
                                    {
                                        LogUtil.Logger.Info("ECM: show link, don't send metrics");
                                        return;
                                    }
                                }
                                else
                                {
                                    // A response without any APICapability item is treated the
                                    // same as one that reports the capability as unsupported.
                                    LogUtil.Logger.Info("ECM: show link, don't send metrics");
                                    return;
                                }

                                // The loop runs over every item in response order. Each recognized
                                // key is tested with its own if statement, and keys not listed are
                                // ignored.
                                foreach (VisionProtectionContract.Setting setting in responsePayload.List.Items)
                                {
                                    if (setting.Key == CTempContractConstants.Get.VarECMSwitch)
                                    {
                                        // GetStateValue receives the raw value twice, together
                                        // with the "On" and "Off" labels, and whatever it returns
                                        // is stored as the toggle entry.
                                        string strValue = GetStateValue(setting.Value, setting.Value, "On", "Off");
                                        _settingsDictionary.Add("Features.HardwareSettings.DisplayCameraAudio.EyeCareToggleButton", strValue);
                                    }

                                    // Color effect codes 1 to 4 map to four named modes, and
                                    // TryToInt32 is called again for each comparison. A value of
                                    // 3, for example, gives "Amber Glow". A value of 0 or 5, or
                                    // text that TryToInt32 does not turn into 1 to 4, adds no
                                    // entry at all.
                                    if (setting.Key == CTempContractConstants.Get.VarColorEffects)
                                    {
                                        if (TryToInt32(setting.Value) == 1)
                                        {
                                            _settingsDictionary.Add("Features.HardwareSettings.DisplayCameraAudio.EyeCareModeColorEffects", "Vivid View");
                                        }
                                        else if (TryToInt32(setting.Value) == 2)
                                        {
                                            _settingsDictionary.Add("Features.HardwareSettings.DisplayCameraAudio.EyeCareModeColorEffects", "Vision Care");
                                        }
                                        else if (TryToInt32(setting.Value) == 3)
                                        {
                                            _settingsDictionary.Add("Features.HardwareSettings.DisplayCameraAudio.EyeCareModeColorEffects", "Amber Glow");
                                        }
                                        else if (TryToInt32(setting.Value) == 4)
                                        {
                                            _settingsDictionary.Add("Features.HardwareSettings.DisplayCameraAudio.EyeCareModeColorEffects", "Custom Mode");
                                        }
                                    }

                                    // The custom mode temperature is stored exactly as the service
                                    // sent it, with no parsing or range check.
                                    if (setting.Key == CTempContractConstants.Get.VarCustomModeCT)
                                    {
                                        _settingsDictionary.Add("Features.HardwareSettings.DisplayCameraAudio.EyeCareModeCustomModeTemperature", setting.Value);
                                    }

                                    // Schedule mode 1 gives "Always Mode" and 2 gives "Nighttime
                                    // Mode"; any other value leaves the schedule entry out.
                                    if (setting.Key == CTempContractConstants.Get.VarScheduleMode)
                                    {
                                        if (TryToInt32(setting.Value) == 1)
                                        {
                                            _settingsDictionary.Add("Features.HardwareSettings.DisplayCameraAudio.EyeCareModeScheduleMode", "Always Mode");
                                        }
                                        else if (TryToInt32(setting.Value) == 2)
                                        {
                                            _settingsDictionary.Add("Features.HardwareSettings.DisplayCameraAudio.EyeCareModeScheduleMode", "Nighttime Mode");
                                        }
                                    }
                                }

                                LogUtil.Logger.Info("ECM: Deserialize success");
                            }
                        }
                    }
                }
                else
                {
                    // The 4.x branch repeats the request, error check and capability gate of the
                    // 5.x branch, but with a different request payload and different response
                    // keys.
                    LogUtil.Logger.Info("Collect ECM 4.x Metrics");

                    // The 4.x request sends two settings: the OS version key with a fixed build
                    // string, and "ApiCapability" set to "False".
                    CTempSettingsRequest requestPlayload = new CTempSettingsRequest
                    {
                        List = new VisionProtectionContract.SettingList
                        {
                            Items = new List<VisionProtectionContract.Setting>()
                            {
                                new VisionProtectionContract.Setting() { Key = CTempContractConstants.Get.VarOsVersion, Value = "10.0.17134"},
                                new VisionProtectionContract.Setting() { Key = "ApiCapability", Value = "False"}
                            }
                        }
                    };

                    Request request = new Request
                    {
                        Contract = CTempContractConstants.Get.ContractName,
                        Command = CTempContractConstants.Get.CommandNameGetSettings,
                        Payload = JsonConvert.SerializeObject(requestPlayload),
                    };

                    string jResponse = _rpcClient.MakeRequest(request.ToJson());

                    LogUtil.Logger.Info(
                        $"Response for [{request.Contract}]: [{request.Command}]{Environment.NewLine}request:{Environment.NewLine}{request.Payload}response:{Environment.NewLine}{jResponse}{Environment.NewLine}");

                    if (jResponse != null)
                    {
                        int errorCode = HeartBeatMetrics.Response.FromJson(jResponse).ErrorCode;
                        // When the check reports the service as unavailable, the cancel label is
                        // recorded under the same "EyeCareMode" name that the 5.x branch uses.
                        if (HeartBeatMetrics.IsServiceRPCNotAavailable(errorCode))
                        {
                            UpdateCancelLabel(errorCode, "EyeCareMode");
                            return;
                        }

                        string strResponsePayload = HeartBeatMetrics.Response.FromJson(jResponse).Payload;

                        if (strResponsePayload != null)
                        {
                            CTempSettingsResponse responsePayload =
                                    JsonConvert.DeserializeObject<CTempSettingsResponse>(
                                        strResponsePayload);

                            if (responsePayload != null && responsePayload.List != null && responsePayload.List.Items != null)
                            {
                                // As in the 5.x branch, a missing APICapability item or any value
                                // other than the exact "True" ends the method with nothing
                                // recorded.
                                int index = responsePayload.List.Items.FindIndex(t => t.Key == "APICapability");
                                if (index != -1)
                                {
                                    if (responsePayload.List.Items[index].Value != "True")
                                    {
                                        LogUtil.Logger.Info("ECM: show link, don't send metrics");
                                        return;
                                    }
                                }
                                else
                                {
                                    LogUtil.Logger.Info("ECM: show link, don't send metrics");
                                    return;
                                }

                                foreach (VisionProtectionContract.Setting setting in responsePayload.List.Items)
                                {
                                    // Here the keys are tested with else-if, so each item yields
                                    // at most one entry. The eye mode state becomes the same
                                    // toggle entry the 5.x branch writes, through GetStateValue,
                                    // and the color temperature is stored raw as the slider value.
                                    if (setting.Key == CTempContractConstants.Get.VarEyeModeState)
                                    {
                                        string strValue = GetStateValue(setting.Value, setting.Value, "On", "Off");
                                        _settingsDictionary.Add("Features.HardwareSettings.DisplayCameraAudio.EyeCareToggleButton", strValue);
                                    }
                                    else if (setting.Key == CTempContractConstants.Get.VarColorTemperature)
                                    {
                                        _settingsDictionary.Add("Features.HardwareSettings.DisplayCameraAudio.EyeCareSliderBar", setting.Value);
                                    }
                                }

                                LogUtil.Logger.Info("ECM: Deserialize success");
                            }
                        }
                    }
                }
            }
            catch(Exception exc)
            {
                // The catch covers both branches and logs only the exception message, so entries
                // added before the failure stay in _settingsDictionary.
                LogUtil.Logger.Info("EyeCareMode Exception: " + exc.Message);
            }
        }

        /// <summary>
        /// Reads OLED display settings. It maps the selected color profile to a readable mode name
        /// and records the three dimmer timers through AddItemForVanNBaiying, not by adding to
        /// _settingsDictionary directly.
        /// </summary>
        private static void ColorSettings()
        {
            try
            {
                // The display-settings query is sent with an empty string as its payload.
                Request request = new Request
                {
                    Contract = OLEDContractConstants.Get.ContractName,
                    Command = OLEDContractConstants.Get.CommandNameGetDisplaySettings,
                    Payload = "",
                };

                string jResponse = _rpcClient.MakeRequest(request.ToJson());

                LogUtil.Logger.Info(
                    $"Response for [{request.Contract}]: [{request.Command}]{Environment.NewLine}request:{Environment.NewLine}{request.Payload}response:{Environment.NewLine}{jResponse}{Environment.NewLine}");

                // The null check, error-code check and payload parse follow the same order as in
                // EyeCareMode, with "ColorSettings" passed to UpdateCancelLabel.
                if (jResponse != null)
                {
                    int errorCode = HeartBeatMetrics.Response.FromJson(jResponse).ErrorCode;
                    if (HeartBeatMetrics.IsServiceRPCNotAavailable(errorCode))
                    {
                        UpdateCancelLabel(errorCode, "ColorSettings");
                        return;
                    }

                    string strResponsePayload = HeartBeatMetrics.Response.FromJson(jResponse).Payload;

                    if (strResponsePayload != null)
                    {
                        DisplaySettingsResponse responsePayload =
                                JsonConvert.DeserializeObject<DisplaySettingsResponse>(
                                    strResponsePayload);

                        // Response items are OLED Setting objects whose members are the lowercase
                        // key and value. Four keys are recognized, and every other key is ignored.
                        if (responsePayload != null && responsePayload.List != null && responsePayload.List.Items != null)
                        {
                            foreach (Evritra.Modern.Contracts.OLED.Setting setting in responsePayload.List.Items)
                            {
                                if(setting.key == "SelectedColorProfile")
                                {
                                    // mode starts as "Unknown Mode id: " plus the raw value and
                                    // keeps that text when the value cannot be parsed into ModeID;
                                    // for example, a value of "abc" is reported as "Unknown Mode
                                    // id: abc".
                                    ModeID modeId = ModeID.NONE;
                                    string mode = "Unknown Mode id: " + setting.value;
                                    // This Enum.TryParse overload is case-sensitive and accepts
                                    // either a member name or a number. So "CINEMA" and its
                                    // numeric value both reach the CINEMA case, while "cinema"
                                    // fails to parse and keeps the unknown text.
                                    if (Enum.TryParse(setting.value, out modeId))
                                    {
                                        switch (modeId)
                                        {
                                            case ModeID.NONE:
                                                mode = "Native";
                                                break;
                                            case ModeID.STANDARD:
                                                mode = "Standard";
                                                break;
                                            case ModeID.PHOTOPRO:
                                                mode = "PhotoPro";
                                                break;
                                            case ModeID.CINEMA:
                                                mode = "MoviePro";
                                                break;
                                            case ModeID.OFFICE:
                                                mode = "BlueLightCutForOffice";
                                                break;
                                            case ModeID.EREADER:
                                                mode = "BlueLightCutForReading";
                                                break;
                                            case ModeID.CUSTOM:
                                                mode = "Custom";
                                                break;
                                            // A value that parses but is none of the listed
                                            // members falls here. ToString then gives its member
                                            // name or, for a number the enum does not define, its
                                            // digits.
                                            default:
                                                mode = modeId.ToString();
                                                break;
                                        }
                                    }

                                    // The mode is recorded once per SelectedColorProfile item,
                                    // whether it was mapped, taken from ToString or left as the
                                    // unknown text.
                                    AddItemForVanNBaiying("Features.HardwareSettings.DisplayCameraAudio.ColorSettings.Mode", mode);
                                }
                                else if(setting.key == "TaskbarDimmer")
                                {
                                    // The three dimmer keys share one path: GetSettingTimerValue
                                    // receives the whole Setting, and its returned text is
                                    // recorded under the combo box name for that dimmer.
                                    string value = GetSettingTimerValue(setting);
                                    AddItemForVanNBaiying("Features.HardwareSettings.DisplayCameraAudio.OLEDPowerSettings.TaskBarDimComboBox", value);
                                }
                                else if (setting.key == "BackgroundDimmer")
                                {
                                    string value = GetSettingTimerValue(setting);
                                    AddItemForVanNBaiying("Features.HardwareSettings.DisplayCameraAudio.OLEDPowerSettings.BackgroundDimComboBox", value);
                                }
                                else if (setting.key == "DisplayDimmer")
                                {
                                    string value = GetSettingTimerValue(setting);
                                    AddItemForVanNBaiying("Features.HardwareSettings.DisplayCameraAudio.OLEDPowerSettings.DisplayDimComboBox", value);
                                }
                            }

                            LogUtil.Logger.Info("OLED: Deserialize success");
                        }
                    }
                }
            }
            catch(Exception exc)
            {
                // Errors are logged by message only; entries already passed to
                // AddItemForVanNBaiying are not undone.
                LogUtil.Logger.Info("ColorSettings Exception: " + exc.Message);
            }
        }

        /// <summary>
        /// Reads the projector module options from one all-settings query. It records four check
        /// boxes as "Check" or "Uncheck" and the dim timeout as a readable duration. The response
        /// is a list of lists: the outer Items and each inner Item list are null-checked
        /// separately, and every key/value pair in every list is compared with the constants
        /// declared at the top of this class.
        /// </summary>
        private static void X1PresenterModule()
        {
            try
            {
                // The all-settings command is sent with an empty payload, as the OLED query is.
                Request request = new Request
                {
                    Contract = ContractConstants.Get.ContractName,
                    Command = ContractConstants.Get.CommandNameGetPicoProjectorAllSettings,
                    Payload = "",
                };

                string jResponse = _rpcClient.MakeRequest(request.ToJson());

                LogUtil.Logger.Info(
                    $"Response for [{request.Contract}]: [{request.Command}]{Environment.NewLine}request:{Environment.NewLine}{request.Payload}response:{Environment.NewLine}{jResponse}{Environment.NewLine}");

                if (jResponse != null)
                {
                    int errorCode = HeartBeatMetrics.Response.FromJson(jResponse).ErrorCode;
                    if (HeartBeatMetrics.IsServiceRPCNotAavailable(errorCode))
                    {
                        // When the service is unavailable, the cancel label is recorded under
                        // "X1PresenterModule" and no settings are read.
                        UpdateCancelLabel(errorCode, "X1PresenterModule");
                        return;
                    }

                    string strResponsePayload = HeartBeatMetrics.Response.FromJson(jResponse).Payload;

                    if (strResponsePayload != null)
                    {
                        // The payload is deserialized into a PicoPJStatusDictionary. A null result
                        // or null Items skips the whole loop and the success log line.
                        PicoPJStatusDictionary responsePayload =
                                JsonConvert.DeserializeObject<PicoPJStatusDictionary>(
                                    strResponsePayload);
                        if(responsePayload != null)
                        {
                            if(responsePayload.Items != null)
                            {
                                foreach(PicoPJStatusDictionaryKeyValueList lv in responsePayload.Items)
                                {
                                    // An inner list with a null Item is skipped, while the
                                    // remaining lists are still processed.
                                    if(lv.Item != null)
                                    {
                                        foreach (PicoPJStatusDictionaryKeyValueListItem item in lv.Item)
                                        {
                                            string key = item.Key;
                                            string value = item.Value;
                                            // For the four boolean options, a value the helper
                                            // reports as equal to "true" gives "Check". Anything
                                            // else, including an empty string or "false", gives
                                            // "Uncheck".
                                            if (key == HeartBeatMetrics.rsPreventTabletSleepWhenProjecting)
                                            {
                                                _settingsDictionary.Add("Features.HardwareSettings.DisplayCameraAudio.X1PresenterModule.PreventTabletSleepWhenProjectingCheckBox",
                                                    EqualCultureIgnoreCase(value, "true") ? "Check" : "Uncheck");
                                            }
                                            else if (key == HeartBeatMetrics.rsPopupControlOpenWhenProjectorOn)
                                            {
                                                _settingsDictionary.Add("Features.HardwareSettings.DisplayCameraAudio.X1PresenterModule.PopupControlOpenWhenProjectorOnCheckBox",
                                                    EqualCultureIgnoreCase(value, "true") ? "Check" : "Uncheck");
                                            }
                                            else if (key == HeartBeatMetrics.rsPopupControlCloseIfIdle30Secs)
                                            {
                                                _settingsDictionary.Add("Features.HardwareSettings.DisplayCameraAudio.X1PresenterModule.PopupControlCloseIfIdle30SecsCheckBox",
                                                    EqualCultureIgnoreCase(value, "true") ? "Check" : "Uncheck");
                                            }
                                            else if (key == HeartBeatMetrics.rsDimTabletDisplayAfterProjectorOnFor)
                                            {
                                                // The dim timeout is read as a count of seconds; a
                                                // value that Int32.TryParse rejects, such as "" or
                                                // "ten", adds no entry.
                                                int nValue;
                                                if (Int32.TryParse(value, out nValue))
                                                {
                                                    string strDimTabletDisplayAfterProjectorOnFor = "";
                                                    // Known counts get fixed labels: for example, 60
                                                    // gives "1min", 300 gives "5mins", and 999999 is
                                                    // reported as "Never".
                                                    if (nValue == 10)
                                                    {
                                                        strDimTabletDisplayAfterProjectorOnFor = "10secs";
                                                    }
                                                    else if (nValue == 30)
                                                    {
                                                        strDimTabletDisplayAfterProjectorOnFor = "30secs";
                                                    }
                                                    else if (nValue == 60)
                                                    {
                                                        strDimTabletDisplayAfterProjectorOnFor = "1min";
                                                    }
                                                    else if (nValue == 120)
                                                    {
                                                        strDimTabletDisplayAfterProjectorOnFor = "2mins";
                                                    }
                                                    else if (nValue == 300)
                                                    {
                                                        strDimTabletDisplayAfterProjectorOnFor = "5mins";
                                                    }
                                                    else if (nValue == 600)
                                                    {
                                                        strDimTabletDisplayAfterProjectorOnFor = "10mins";
                                                    }
                                                    else if (nValue == 999999)
                                                    {
                                                        strDimTabletDisplayAfterProjectorOnFor = "Never";
                                                    }
                                                    else
                                                    {
                                                        // Any other number is written as seconds with no
                                                        // unit conversion, so 45 gives "45secs" and 3600
                                                        // gives "3600secs" rather than a minute or hour
                                                        // label.
                                                        strDimTabletDisplayAfterProjectorOnFor = nValue.ToString() + "secs";
                                                    }

                                                    _settingsDictionary.Add("Features.HardwareSettings.DisplayCameraAudio.X1PresenterModule.DimTabletDisplayAfterProjectorOnForComboBox",
                                                        strDimTabletDisplayAfterProjectorOnFor);
                                                }
                                            }
                                            else if (key == HeartBeatMetrics.rsProjectTabletContentWhenHDMIIn)
                                            {
                                                _settingsDictionary.Add("Features.HardwareSettings.DisplayCameraAudio.X1PresenterModule.ProjectTabletContentWhenHDMIInButNoInputSignalCheckBox",
                                                    EqualCultureIgnoreCase(value, "true") ? "Check" : "Uncheck");
                                            }
                                        }
                                    }
                                }

                                // The success line is logged whenever Items was present, even if
                                // no key matched.
                                LogUtil.Logger.Info("PicoPJStatus: Deserialize success");
                            }                            
                        }
                    }
                }
            }
            catch(Exception exc)
            {
                LogUtil.Logger.Info("X1PresenterModule Exception: " + exc.Message);
            }
        }

        /// <summary>
        /// Reads Dolby audio settings through two calls to the audio profile contract. The first
        /// call, Get-Capability, asks whether the device has a Dolby audio profile. Only when the
        /// answer is "true" is the second call, Get-AudioProfileState, sent with the same request
        /// payload, and its settings turned into On/Off labels or stored as text. Any failed step
        /// in the first call leaves bIsDolby false, so no state is read and no Dolby entries are
        /// added.
        /// </summary>
        private static void DolbySettings()
        {
            try
            {
                // The request payload holds one setting list containing the single setting
                // APIFirst set to "True". It is built once and serialized for both calls.
                Evritra.Multimedia.PayloadTypes.Setting capabilityIn = new Evritra.Multimedia.PayloadTypes.Setting
                {
                    Key = "APIFirst",
                    Value = "True"
                };

                Evritra.Multimedia.PayloadTypes.SettingList capabilityListIn = new Evritra.Multimedia.PayloadTypes.SettingList();
                capabilityListIn.Setting.Add(capabilityIn);

                AudioProfileStateRequest requestPlayload = new AudioProfileStateRequest();
                requestPlayload.SettingList.Add(capabilityListIn);
                
                // bIsDolby starts false and is set only when the capability reply holds
                // IsDolbyAudioProfile equal to "true", ignoring case.
                bool bIsDolby = false;

                // The capability and state queries use literal contract and command strings rather
                // than contract constants.
                Request request = new Request
                {
                    Contract = "SystemManagement.AudioProfile",
                    Command = "Get-Capability",
                    Payload = JsonConvert.SerializeObject(requestPlayload),
                };

                string jResponse = _rpcClient.MakeRequest(request.ToJson());

                LogUtil.Logger.Info(
                    $"Response for [{request.Contract}]: [{request.Command}]{Environment.NewLine}request:{Environment.NewLine}{request.Payload}response:{Environment.NewLine}{jResponse}{Environment.NewLine}");

                if (jResponse != null)
                {
                    int errorCode = HeartBeatMetrics.Response.FromJson(jResponse).ErrorCode;
                    if (HeartBeatMetrics.IsServiceRPCNotAavailable(errorCode))
                    {
                        // When the service is unavailable on the first call, the method stops
                        // before the state query, passing "DolbySettings" to UpdateCancelLabel.
                        UpdateCancelLabel(errorCode, "DolbySettings");
                        return;
                    }

                    string strResponsePayload = HeartBeatMetrics.Response.FromJson(jResponse).Payload;

                    if (strResponsePayload != null)
                    {
                        CapabilityResponse responsePayload =
                                    JsonConvert.DeserializeObject<CapabilityResponse>(
                                        strResponsePayload);

                        // Because of the null-conditional, a null responsePayload makes the
                        // comparison false and skips the block. Only the first capability list is
                        // searched.
                        if (responsePayload?.CapabilityList.Count > 0)
                        {
                            if (responsePayload.CapabilityList[0].Capability != null)
                            {
                                // Find returns the first item whose Key is exactly
                                // "IsDolbyAudioProfile"; a missing item leaves capability null and
                                // bIsDolby false.
                                Capability capability = responsePayload.CapabilityList[0].Capability.Find(i => i.Key == "IsDolbyAudioProfile");
                                // ToLower makes "True" and "TRUE" count as well. Any other value,
                                // such as "false" or "1", keeps the state query from being sent.
                                if (capability != null && capability.Value.ToLower() == "true")
                                {
                                    bIsDolby = true;
                                }
                            }
                        }
                    }
                }

                if (bIsDolby)
                {
                    // The state query reuses the capability request's payload and reassigns
                    // request and jResponse, so the log line below shows the second exchange.
                    request = new Request
                    {
                        Contract = "SystemManagement.AudioProfile",
                        Command = "Get-AudioProfileState",
                        Payload = JsonConvert.SerializeObject(requestPlayload),
                    };

                    jResponse = _rpcClient.MakeRequest(request.ToJson());

                    LogUtil.Logger.Info(
                        $"Response for [{request.Contract}]: [{request.Command}]{Environment.NewLine}request:{Environment.NewLine}{request.Payload}response:{Environment.NewLine}{jResponse}{Environment.NewLine}");

                    if (jResponse != null)
                    {
                        int errorCode = HeartBeatMetrics.Response.FromJson(jResponse).ErrorCode;
                        if (HeartBeatMetrics.IsServiceRPCNotAavailable(errorCode))
                        {
                            // When the service is unavailable on the second call, the method also
                            // records "DolbySettings" and returns.
                            UpdateCancelLabel(errorCode, "DolbySettings");
                            return;
                        }

                        string strResponsePayload = HeartBeatMetrics.Response.FromJson(jResponse).Payload;

                        if (strResponsePayload != null)
                        {
                            AudioProfileStateResponse responsePayload =
                                        JsonConvert.DeserializeObject<AudioProfileStateResponse>(
                                            strResponsePayload);

                            // As with the capability reply, only the first setting list is read,
                            // and a null responsePayload skips it.
                            if (responsePayload?.SettingList.Count > 0)
                            {
                                if (responsePayload.SettingList[0].Setting != null)
                                {
                                    // Keys are compared ordinally, ignoring case, and each is
                                    // tested with its own if statement; values are compared with
                                    // the culture-based helper.
                                    foreach (Evritra.Multimedia.PayloadTypes.Setting setting in responsePayload.SettingList[0].Setting)
                                    {
                                        // For the profile-enabled key, "true" in any case gives
                                        // "On", and every other value, including "error", gives
                                        // "Off".
                                        if (EqualOrdinalIgnoreCase(setting.Key, "IsAudioProfileEnabled"))
                                        {
                                            string strValue = "Off";
                                            if (EqualCultureIgnoreCase(setting.Value, "true"))
                                            {
                                                strValue = "On";
                                            }

                                            _settingsDictionary.Add("Features.HardwareSettings.DisplayCameraAudio.DolbySettings.EnableToggleButton", strValue);
                                        }

                                        if (EqualOrdinalIgnoreCase(setting.Key, "CurrentAudioProfile"))
                                        {
                                            // The current profile name is stored as sent unless it
                                            // equals "error", ignoring case; in that case no
                                            // profile entry is added.
                                            if (!EqualCultureIgnoreCase(setting.Value, "error"))
                                            {
                                                _settingsDictionary.Add("Features.HardwareSettings.DisplayCameraAudio.DolbySettings.Profile", setting.Value);
                                            }
                                        }

                                        if (EqualOrdinalIgnoreCase(setting.Key, "VoIPStatus"))
                                        {
                                            // VoIP status uses the same rule as the enabled flag:
                                            // "true" gives "On", and anything else gives "Off".
                                            string strValue = "Off";
                                            if (EqualCultureIgnoreCase(setting.Value, "true"))
                                            {
                                                strValue = "On";
                                            }

                                            _settingsDictionary.Add("Features.HardwareSettings.DisplayCameraAudio.DolbySettings.VoIPStatus", strValue);
                                        }

                                        if (EqualOrdinalIgnoreCase(setting.Key, "EntertainmentStatus"))
                                        {
                                            // "NotSupport" is tested with an exact, case-sensitive
                                            // comparison, so only that spelling suppresses the
                                            // entertainment entry. Other values become "On" for
                                            // "true" and "Off" otherwise.
                                            if (setting.Value != "NotSupport")
                                            {
                                                string strValue = "Off";
                                                if (EqualCultureIgnoreCase(setting.Value, "true"))
                                                {
                                                    strValue = "On";
                                                }

                                                _settingsDictionary.Add("Features.HardwareSettings.DisplayCameraAudio.DolbySettings.EntertainmentStatus", strValue);
                                            }
                                        }

                                        if (EqualOrdinalIgnoreCase(setting.Key, "ECourseStatus"))
                                        {
                                            // The e-course entry is left out for "error" in any
                                            // case or for the exact "NotSupport". Otherwise it
                                            // follows the same On/Off rule, so "TRUE" gives "On"
                                            // and "unknown" gives "Off".
                                            if (!EqualCultureIgnoreCase(setting.Value, "error") && setting.Value != "NotSupport")
                                            {
                                                string strValue = "Off";
                                                if (EqualCultureIgnoreCase(setting.Value, "true"))
                                                {
                                                    strValue = "On";
                                                }

                                                _settingsDictionary.Add("Features.HardwareSettings.DisplayCameraAudio.DolbySettings.ECourseStatus", strValue);
                                            }
                                        }
                                    }
                                }
                                
                                // The success line is logged whenever the first setting list
                                // exists, even when its Setting list was null and nothing was
                                // added.
                                LogUtil.Logger.Info("Dolby: Deserialize success");
                            }
                        }
                    }
                }
            }
            catch(Exception exc)
            {
                LogUtil.Logger.Info("DolbySettings Exception: " + exc.Message);
            }
        }

        /// <summary>
        /// Reads microphone settings from a single query and records the optimized mode, three
        /// toggles and the default device name. Toggle values are mapped from fixed numeric
        /// strings, and a value outside a toggle's mapping adds no entry for that toggle.
        /// </summary>
        private static void MicrophoneSettings()
        {
            try
            {
                Request request = new Request
                {
                    Contract = "SystemManagement.Audio",
                    Command = "Get-MicrophoneSettings",
                    Payload = ""
                };

                string jResponse = _rpcClient.MakeRequest(request.ToJson());

                LogUtil.Logger.Info(
                    $"Response for [{request.Contract}]: [{request.Command}]{Environment.NewLine}request:{Environment.NewLine}{request.Payload}response:{Environment.NewLine}{jResponse}{Environment.NewLine}");

                if (jResponse != null)
                {
                    int errorCode = HeartBeatMetrics.Response.FromJson(jResponse).ErrorCode;
                    if (HeartBeatMetrics.IsServiceRPCNotAavailable(errorCode))
                    {
                        UpdateCancelLabel(errorCode, "MicrophoneSettings");
                        return;
                    }

                    string strResponsePayload = HeartBeatMetrics.Response.FromJson(jResponse).Payload;

                    if (strResponsePayload != null)
                    {
                        MicrophoneSettingsResponse responsePayload =
                                    JsonConvert.DeserializeObject<MicrophoneSettingsResponse>(
                                        strResponsePayload);
                        // All four levels are checked before the loop: the payload, its
                        // SettingList, that list's size, and the first list's Setting. Only the
                        // first setting list is read.
                        if (responsePayload != null && responsePayload.SettingList != null &&
                            responsePayload.SettingList.Count > 0 && responsePayload.SettingList[0].Setting != null)
                        {
                            foreach (Evritra.Multimedia.PayloadTypes.Setting setting in responsePayload.SettingList[0].Setting)
                            {
                                if (EqualOrdinalIgnoreCase(setting.Key, "CurrentMode"))
                                {
                                    // The mode text is stored as sent unless it equals
                                    // "NotSupported", compared ordinally and ignoring case.
                                    if (!EqualOrdinalIgnoreCase(setting.Value, "NotSupported"))
                                    {
                                        _settingsDictionary.Add("Features.HardwareSettings.DisplayCameraAudio.MicrophoneSettings.OptimizedMode", setting.Value);
                                    }
                                }

                                if (EqualOrdinalIgnoreCase(setting.Key, "Microphone-KeyboardNoiseSuppression"))
                                {
                                    // strValue starts empty and stays empty for anything but "1"
                                    // or "0", so "2" or "true" adds no keyboard noise entry. The
                                    // two if statements can never both match.
                                    string strValue = string.Empty;
                                    if (setting.Value == "1")
                                    {
                                        strValue = "On";
                                    }

                                    if (setting.Value == "0")
                                    {
                                        strValue = "Off";
                                    }

                                    if (strValue != string.Empty)
                                    {
                                        _settingsDictionary.Add("Features.HardwareSettings.DisplayCameraAudio.MicrophoneSettings.SuppressKeyboardNoiseToggleButton", strValue);
                                    }
                                }

                                // The voice effect uses different codes: "2" gives "On" and "1"
                                // gives "Off". So "0", which gives "Off" for the other two
                                // toggles, adds no voice effect entry.
                                if (EqualOrdinalIgnoreCase(setting.Key, "Microphone-VoiceEffect"))
                                {
                                    string strValue = string.Empty;
                                    if (setting.Value == "2")
                                    {
                                        strValue = "On";
                                    }
                                    else if (setting.Value == "1")
                                    {
                                        strValue = "Off";
                                    }

                                    if (strValue != string.Empty)
                                    {
                                        _settingsDictionary.Add("Features.HardwareSettings.DisplayCameraAudio.MicrophoneSettings.VoiceEffectToggleButton", strValue);
                                    }
                                }

                                if (EqualOrdinalIgnoreCase(setting.Key, "Microphone-AutomaticAudioOptimization"))
                                {
                                    // Automatic optimization follows the keyboard noise codes: "1"
                                    // gives "On", "0" gives "Off", and anything else adds nothing.
                                    string strValue = string.Empty;
                                    if (setting.Value == "1")
                                    {
                                        strValue = "On";
                                    }
                                    else if (setting.Value == "0")
                                    {
                                        strValue = "Off";
                                    }

                                    if (strValue != string.Empty)
                                    {
                                        _settingsDictionary.Add("Features.HardwareSettings.DisplayCameraAudio.MicrophoneSettings.AutoAudioOptToggleButton", strValue);
                                    }
                                }

                                if (EqualOrdinalIgnoreCase(setting.Key, "Microphone-DeviceFriendlyName"))
                                {
                                    string strValue = setting.Value;

                                    // A null name is recorded as "Unknown". An empty string is not
                                    // null, so it is recorded as an empty name.
                                    if (strValue != null)
                                    {
                                        _settingsDictionary.Add("Features.HardwareSettings.DisplayCameraAudio.MicrophoneSettings.DefaultMicrophoneName", strValue);
                                    }
                                    else
                                    {
                                        _settingsDictionary.Add("Features.HardwareSettings.DisplayCameraAudio.MicrophoneSettings.DefaultMicrophoneName", "Unknown");
                                    }
                                }
                            }

                            // This line is logged after the loop regardless of which keys matched.
                            LogUtil.Logger.Info("Microphone: Deserialize success");
                        }                            
                    }
                }
            }
            catch (Exception exc)
            {
                // The catch logs only the message, so entries added earlier in the loop remain in
                // _settingsDictionary.
                LogUtil.Logger.Info("MicrophoneSettings Exception: " + exc.Message);
            }
        }
    }
}
