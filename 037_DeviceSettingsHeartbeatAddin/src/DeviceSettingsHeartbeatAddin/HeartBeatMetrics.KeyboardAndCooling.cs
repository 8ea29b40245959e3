/*
 * Collects keyboard, function-key, smart-sensing and cooling settings from a service reached
 * through _rpcClient and records them as dotted-path entries. Each method builds a Request with a
 * contract, a command and an empty payload, then sends it as JSON and logs the raw exchange. It
 * then unwraps the Response envelope: an error code flagged by IsServiceRPCNotAavailable goes to
 * UpdateCancelLabel and ends the method, and otherwise the Payload is deserialized into a list of
 * key/value items. Matching items are written into the shared _settingsDictionary, either directly
 * or through AddItemForVanNBaiying. ThinkKBDManagerFunction and IntelligentCooling each make a
 * capabilities call before a settings call, and the keyboard manager uses the first result to
 * decide which settings from the second to record. Every method catches all exceptions and only
 * logs the message, so entries added before a failure remain.
 */
using Evritra.Modern.Contracts.Keyboard;
using Evritra.Modern.Contracts.SmartSense;
using Evritra.VantageService.Utilities;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using HeartbeatMetrics.Model.ThinkKBDManager;

namespace DeviceSettingsHeartbeatAddin
{
    public partial class HeartBeatMetrics
    {
        #region KeyboardBacklight
        /// <summary>
        /// Reads the keyboard backlight items and records the level type, mode, reserve and
        /// auto-dim values through AddItemForVanNBaiying. It records them only when a level item
        /// exists and parses to something other than NoCapability.
        /// </summary>
        private static void KeyboardBacklight()
        {
            try
            {
                // The request carries an empty payload, and the reply is read as a
                // KeyboardSettingsResponse item list from which the keys below are picked.
                var request = new Request()
                {
                    Contract = KeyboardContractConstants.Get.ContractName,
                    Command = KeyboardContractConstants.Get.CommandNameGetBacklight,
                    Payload = string.Empty,
                };

                var response = _rpcClient.MakeRequest(request.ToJson(), null, null);

                // The request payload and the full response text are logged before any parsing, so
                // a reply that later fails to deserialize still shows up in the log.
                LogUtil.Logger.Info(
                    $"Response for [{request.Contract}]: [{request.Command}]" +
                    $"{Environment.NewLine}request:{Environment.NewLine}{request.Payload}" +
                    $"response:{Environment.NewLine}{response}" +
                    $"{Environment.NewLine}");

                // A null reply has already been logged at this point and leaves the method without
                // recording anything.
                if (null != response)
                {
                    // The envelope is parsed for its error code first. When
                    // IsServiceRPCNotAavailable flags that code, UpdateCancelLabel receives the
                    // code and this method's name, and the method returns before the payload is
                    // touched.
                    var errorCode = Serialization<Response>.FromJson(response).ErrorCode;
                    if (IsServiceRPCNotAavailable(errorCode))
                    {
                        UpdateCancelLabel(errorCode, nameof(KeyboardBacklight));
                        return;
                    }
                    // The envelope is parsed again to read Payload, which is itself a JSON string
                    // and is deserialized separately on the next step.
                    var payload = Serialization<Response>.FromJson(response).Payload;
                    if (null != payload)
                    {
                        var keyboardSettings = JsonConvert.DeserializeObject<KeyboardSettingsResponse>(payload);
                        // The null-conditional chain turns a missing List or Items into a null
                        // item, so an empty or partial payload skips recording instead of
                        // throwing. FirstOrDefault takes the first item with the key, and any
                        // later duplicates are ignored.
                        var keyboardBacklight = keyboardSettings?.List?.Items?.FirstOrDefault(i => i.key == KeyboardContractConstants.Get.ValueKeyboardBacklightLevel);
                        if (null != keyboardBacklight)
                        {
                            // Enum.TryParse here is case-sensitive and also accepts numeric
                            // strings, so "2" parses even without a named member of that value.
                            // When the parse fails or yields NoCapability, the mode, reserve and
                            // auto-dim items are not read either, but the success line below is
                            // still logged.
                            if (Enum.TryParse<BacklightMaxLevelType>(keyboardBacklight.value, out BacklightMaxLevelType backlightMaxLevel) && backlightMaxLevel != BacklightMaxLevelType.NoCapability)
                            {
                                AddItemForVanNBaiying(@"Features.HardwareSettings.Input.KeyboardBacklight.LevelType", backlightMaxLevel.ToString());
                                // List and Items are used without null checks because finding
                                // keyboardBacklight above already proved that both exist.
                                var keyboardLightMode = keyboardSettings.List.Items.FirstOrDefault(i => i.key == KeyboardContractConstants.Get.ValueKeyboardBacklightStatus);
                                if (null != keyboardLightMode)
                                {
                                    // result starts as Off and resultTmp as the raw value, but
                                    // only the parsed enum name is ever written, and only when
                                    // TryParse succeeds. An unparsable mode leaves no Mode entry.
                                    BacklightLevelType result = BacklightLevelType.Off;
                                    string resultTmp = keyboardLightMode.value;
                                    if (Enum.TryParse<BacklightLevelType>(keyboardLightMode.value, out result))
                                    {
                                        resultTmp = result.ToString();
                                        AddItemForVanNBaiying(@"Features.HardwareSettings.Input.KeyboardBacklight.Mode", resultTmp);
                                    }
                                }

                                // Reserve and auto-dim are recorded as raw strings, with
                                // NoCapability filtered out in any letter case. For example,
                                // "nocapability" is skipped, while any other text is stored
                                // unchanged.
                                var keyboardReserve = keyboardSettings.List.Items.FirstOrDefault(i => i.key == "KeyboardBacklightReserve");
                                if (null != keyboardReserve && !keyboardReserve.value.Equals("NoCapability", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    AddItemForVanNBaiying(@"Features.HardwareSettings.Input.KeyboardBacklight.Reserve", keyboardReserve.value);
                                }

                                var keyboardAutoDim = keyboardSettings.List.Items.FirstOrDefault(i => i.key == "KeyboardBacklightAutoDimStatus");
                                if (null != keyboardAutoDim && !keyboardAutoDim.value.Equals("NoCapability", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    AddItemForVanNBaiying(@"Features.HardwareSettings.Input.KeyboardBacklight.AutoDimStatus", keyboardAutoDim.value);
                                }
                            }

                            // This line is logged whenever the level item exists, whether or not
                            // any entry was actually recorded.
                            LogUtil.Logger.Info("backlight: Deserialize success");
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                // JSON errors and any other exception end here with only the message logged, and
                // entries added before the failure stay in place.
                LogUtil.Logger.Info($"{nameof(KeyboardBacklight)} Exception: " + exp.Message);
            }
        }
        #endregion

        #region IdeaFnLock
        /// <summary>
        /// Reads the function-lock item from the keyboard contract and stores it under FnLock.Mode
        /// in _settingsDictionary, after converting it with GetStateValue using the labels "On" and
        /// "Off".
        /// </summary>
        private static void IdeaFnLock()
        {
            try
            {
                var request = new Request()
                {
                    Contract = KeyboardContractConstants.Get.ContractName,
                    Command = KeyboardContractConstants.Get.CommandNameGetFnLockStatus,
                    Payload = string.Empty,
                };

                // The same request, log and error-code sequence as the backlight reader is used,
                // but with the function-lock command.
                var response = _rpcClient.MakeRequest(request.ToJson(), null, null);

                LogUtil.Logger.Info(
                    $"Response for [{request.Contract}]: [{request.Command}]" +
                    $"{Environment.NewLine}request:{Environment.NewLine}{request.Payload}" +
                    $"response:{Environment.NewLine}{response}" +
                    $"{Environment.NewLine}");

                if (null != response)
                {
                    var errorCode = Serialization<Response>.FromJson(response).ErrorCode;
                    if (IsServiceRPCNotAavailable(errorCode))
                    {
                        // A flagged error code is reported under this method's name, so the cancel
                        // label identifies which reader stopped.
                        UpdateCancelLabel(errorCode, nameof(IdeaFnLock));
                        return;
                    }
                    var payload = Serialization<Response>.FromJson(response).Payload;
                    if (null != payload)
                    {
                        var keyboardSettingResponse = JsonConvert.DeserializeObject<KeyboardSettingsResponse>(payload);
                        // Unlike the backlight reader, Items is checked up front, so the lookup
                        // below can use it directly.
                        if (keyboardSettingResponse?.List?.Items != null)
                        {
                            var fnLockStatus = keyboardSettingResponse.List.Items.FirstOrDefault(i => i.key == KeyboardContractConstants.Get.ValueFnLockStatus);
                            if (null != fnLockStatus)
                            {
                                // The item's value is passed as both the first and the second
                                // argument. A null or empty result from GetStateValue records
                                // nothing.
                                var status = GetStateValue(fnLockStatus.value, fnLockStatus.value, "On", "Off");
                                if (!string.IsNullOrEmpty(status))
                                {
                                    // This is written straight to _settingsDictionary rather than
                                    // through AddItemForVanNBaiying. ThinkKBDManagerFunction
                                    // writes the same FnLock.Mode key, so both paths target one
                                    // entry name.
                                    _settingsDictionary.Add(@"Features.HardwareSettings.Input.FnLock.Mode", status);
                                }
                            }

                            LogUtil.Logger.Info("FnLock: Deserialize success");
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                LogUtil.Logger.Info($"{nameof(IdeaFnLock)} Exception: " + exp.Message);
            }
        }
        #endregion IdeaFnLock

        #region IdeaKeyboardTopRow
        /// <summary>
        /// Reads the prime-key item from the keyboard contract and stores its value unchanged under
        /// KeyboardTopRow.Mode.
        /// </summary>
        private static void IdeaKeyboardTopRow()
        {
            try
            {
                var request = new Request()
                {
                    Contract = KeyboardContractConstants.Get.ContractName,
                    Command = KeyboardContractConstants.Get.CommandNameGetPrimeKey,
                    Payload = string.Empty,
                };

                var response = _rpcClient.MakeRequest(request.ToJson(), null, null);

                LogUtil.Logger.Info(
                    $"Response for [{request.Contract}]: [{request.Command}]" +
                    $"{Environment.NewLine}request:{Environment.NewLine}{request.Payload}" +
                    $"response:{Environment.NewLine}{response}" +
                    $"{Environment.NewLine}");

                if (null != response)
                {
                    var errorCode = Serialization<Response>.FromJson(response).ErrorCode;
                    if (IsServiceRPCNotAavailable(errorCode))
                    {
                        UpdateCancelLabel(errorCode, nameof(IdeaKeyboardTopRow));
                        return;
                    }
                    var payload = Serialization<Response>.FromJson(response).Payload;
                    if (null != payload)
                    {
                        var keyboardSettingResponse = JsonConvert.DeserializeObject<KeyboardSettingsResponse>(payload);
                        if (keyboardSettingResponse?.List?.Items != null)
                        {
                            // Only the first item whose key equals ValuePrimeKey is considered.
                            var keyboardTopRow = keyboardSettingResponse.List.Items.FirstOrDefault(i => i.key == KeyboardContractConstants.Get.ValuePrimeKey);
                            if (null != keyboardTopRow)
                            {
                                // Each item carries its own errorCode besides the envelope's code.
                                // Only an item with errorCode 0 is recorded, so a per-item failure
                                // drops the value without any log entry of its own.
                                if (keyboardTopRow.errorCode == 0)
                                {
                                    _settingsDictionary.Add(@"Features.HardwareSettings.Input.KeyboardTopRow.Mode", keyboardTopRow.value);
                                }
                            }

                            // This is logged whenever Items is present, even if the prime-key item
                            // was missing or carried an error.
                            LogUtil.Logger.Info("PrimeKey: Deserialize success");
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                LogUtil.Logger.Info($"{nameof(IdeaKeyboardTopRow)} Exception: " + exp.Message);
            }
        }
        #endregion IdeaKeyboardTopRow

        #region ThinkKBDManager

        /// <summary>
        /// Queries the keyboard manager contract twice. The first call reads its capabilities and
        /// turns them into existence flags, and the second reads its current settings, recording
        /// only those whose capability was reported. It also reads the per-type user-defined-key
        /// assignments.
        /// </summary>
        private static void ThinkKBDManagerFunction()
        {
            try
            {
                // The flags start false. If the capability call is flagged, returns null or lacks
                // an item, the matching setting is never recorded, even when the settings call
                // returns it.
                var isExistPrimeKey = false;
                var isExistUDK = false;
                var isExistFnStick = false;
                var isExistFnLock = false;
                var isExistFnCtrl = false;
                var isExistKeyboardMap = false;

                var request = new Request()
                {
                    Contract = KBDManagerContractConstants.Get.ContractName,
                    Command = KBDManagerContractConstants.Get.CommandNameGetCapabilities,
                    Payload = string.Empty,
                };

                var response = _rpcClient.MakeRequest(request.ToJson(), null, null);

                LogUtil.Logger.Info(
                    $"Response for [{request.Contract}]: [{request.Command}]" +
                    $"{Environment.NewLine}request:{Environment.NewLine}{request.Payload}" +
                    $"response:{Environment.NewLine}{response}" +
                    $"{Environment.NewLine}");

                if (null != response)
                {
                    var errorCode = Serialization<Response>.FromJson(response).ErrorCode;
                    if (IsServiceRPCNotAavailable(errorCode))
                    {
                        UpdateCancelLabel(errorCode, nameof(ThinkKBDManagerFunction));
                        return;
                    }
                    var payload = Serialization<Response>.FromJson(response).Payload;
                    if (null != payload)
                    {
                        // The capability payload uses the ThinkKBDManager CapabilityResponse
                        // model, which is distinct from the smart-sense model of the same name
                        // used further down.
                        var capabilityResponse = JsonConvert.DeserializeObject<HeartbeatMetrics.Model.ThinkKBDManager.CapabilityResponse>(payload);
                        if (capabilityResponse?.List?.Items != null)
                        {
                            // Each flag comes from ThinkKBDManager_ExistItem on the same
                            // capability list, with one capability key constant per flag.
                            isExistPrimeKey = ThinkKBDManager_ExistItem(capabilityResponse.List.Items, KBDManagerContractConstants.Get.PrimaryFunction);
                            isExistUDK = ThinkKBDManager_ExistItem(capabilityResponse.List.Items, KBDManagerContractConstants.Get.UserDefinedKey);
                            isExistFnStick = ThinkKBDManager_ExistItem(capabilityResponse.List.Items, KBDManagerContractConstants.Get.FnStickKey);
                            isExistFnLock = ThinkKBDManager_ExistItem(capabilityResponse.List.Items, KBDManagerContractConstants.Get.FnLock);
                            isExistFnCtrl = ThinkKBDManager_ExistItem(capabilityResponse.List.Items, KBDManagerContractConstants.Get.FnCtrlSwap);
                            isExistKeyboardMap = ThinkKBDManager_ExistItem(capabilityResponse.List.Items, KBDManagerContractConstants.Get.KeyboardMap);
                        }
                    }
                }

            /*************************get KBDManagerSettings******************************/
                request = new Request()
                {
                    Contract = KBDManagerContractConstants.Get.ContractName,
                    Command = KBDManagerContractConstants.Get.CommandNameGetKBDManagerSettings,
                    Payload = string.Empty,
                };

                // The settings request goes out whenever the first call was not flagged, even if
                // its reply was null or had no items. A flagged error code on this second reply
                // also returns, so in that case no settings are recorded.
                response = _rpcClient.MakeRequest(request.ToJson(), null, null);

                LogUtil.Logger.Info(
                    $"Response for [{request.Contract}]: [{request.Command}]" +
                    $"{Environment.NewLine}request:{Environment.NewLine}{request.Payload}" +
                    $"response:{Environment.NewLine}{response}" +
                    $"{Environment.NewLine}");

                if (null != response)
                {
                    var errorCode = Serialization<Response>.FromJson(response).ErrorCode;
                    if (IsServiceRPCNotAavailable(errorCode))
                    {
                        UpdateCancelLabel(errorCode, nameof(ThinkKBDManagerFunction));
                        return;
                    }
                    var payload = Serialization<Response>.FromJson(response).Payload;
                    if (null != payload)
                    {
                        // The settings payload uses the SettingsResponse model, which holds a
                        // plain key/value List and a separate UDKTypeList.
                        var deserializeResponse = JsonConvert.DeserializeObject<SettingsResponse>(payload);
                        if (deserializeResponse != null && deserializeResponse.List?.Items != null)
                        {
                            // Each key can match at most one branch, and keys other than the four
                            // handled ones are ignored.
                            foreach (var item in deserializeResponse.List.Items)
                            {
                                if (item.key == KBDManagerContractConstants.Get.PrimaryFunction)  //get topRow
                                {
                                    if (isExistPrimeKey)
                                    {
                                        // string.Equals is exact and case-sensitive. A value equal
                                        // to the Select constant maps to "F1F12Function", and any
                                        // other value, including an empty one, maps to
                                        // "IconFunction".
                                        _settingsDictionary.Add("Features.HardwareSettings.Input.KeyboardTopRow.PrimaryFunctionStatus", item.value.Equals(KBDManagerContractConstants.Get.Select) ? "F1F12Function" : "IconFunction");
                                    }
                                }
                                else if (item.key == KBDManagerContractConstants.Get.FnStickKey)  //get fnsticky
                                {
                                    if (isExistFnStick)
                                    {
                                        // Unlike IdeaFnLock, the GetStateValue result is added
                                        // here without an emptiness check.
                                        var stickyStatus = GetStateValue(item.value, item.value, "On", "Off");
                                        _settingsDictionary.Add("Features.HardwareSettings.Input.KeyboardTopRow.StickyStatus", stickyStatus);
                                    }
                                }
                                else if (item.key == KBDManagerContractConstants.Get.FnLock)  //get fnLock
                                {
                                    if (isExistFnLock)
                                    {
                                        var fnLockStatus = GetStateValue(item.value, item.value, "On", "Off");
                                        // This uses the same FnLock.Mode key that IdeaFnLock
                                        // writes.
                                        _settingsDictionary.Add("Features.HardwareSettings.Input.FnLock.Mode", fnLockStatus);
                                    }
                                }
                                else if (item.key == KBDManagerContractConstants.Get.FnCtrlSwap) //get fnctrlswap
                                {
                                    if (isExistFnCtrl)
                                    {
                                        // The swap state is converted with the same GetStateValue
                                        // arguments as the other toggles and stored under the
                                        // FnKeyAndCtrlKeySwap path.
                                        var fnCtrlSwapStatus = GetStateValue(item.value, item.value, "On", "Off");
                                        _settingsDictionary.Add("Features.HardwareSettings.Input.FnKeyAndCtrlKeySwap.FnCtrlKeySwapStatus", fnCtrlSwapStatus);
                                    }
                                }
                            }

                            LogUtil.Logger.Info("ThinkKBDManager: Deserialize success");
                        }
                    /**********************get UDK*************************************/
                        if (deserializeResponse?.UDKTypeList?.Items != null && isExistUDK)
                        {
                            var defaultUDKState = string.Empty;
                            // Each of the four slots starts at NONE and is overwritten by the last
                            // UDK type entry that maps to it. With two entries of the same type,
                            // the later one wins.
                            UserDefinedKeyOptionEnum udkKBDPress = UserDefinedKeyOptionEnum.NONE;
                            UserDefinedKeyOptionEnum udkCtrl = UserDefinedKeyOptionEnum.NONE;
                            UserDefinedKeyOptionEnum udkShift = UserDefinedKeyOptionEnum.NONE;
                            UserDefinedKeyOptionEnum udkAlt = UserDefinedKeyOptionEnum.NONE;

                            foreach (var currentUDKType in deserializeResponse.UDKTypeList.Items)
                            {
                                // An entry whose settings lack a type key counts as plain
                                // USER_DEFINED_KEY, and one lacking an action key gets NONE. Such
                                // an entry therefore resets the DefaultUDK slot to NONE.
                                var userDefinedKeyType = UserDefinedKeyTypeEnum.USER_DEFINED_KEY;
                                var UdkActionType = UserDefinedKeyOptionEnum.NONE;
                                // Only the first element of UDKSettingsList is read, and further
                                // elements are ignored. An empty list keeps the defaults above.
                                if (currentUDKType.UDKSettingsList.Count > 0 && currentUDKType.UDKSettingsList[0].Items != null)
                                {
                                    foreach (var udkSetting in currentUDKType.UDKSettingsList[0].Items)
                                    {
                                        if (udkSetting.key == KBDManagerContractConstants.Get.UserDefinedKeyType)
                                        {
                                            int intValue = 0;
                                            // int.TryParse sets intValue to 0 when the text is not
                                            // an integer, so "abc" becomes 0 cast to the enum. A
                                            // numeric string such as "3" is cast straight to value
                                            // 3 without any check that the enum defines it.
                                            int.TryParse(udkSetting.value, out intValue);

                                            userDefinedKeyType = (UserDefinedKeyTypeEnum)intValue;
                                        }

                                        if (udkSetting.key == KBDManagerContractConstants.Get.UserDefinedKeyActionType)
                                        {
                                            int intValue = 0;
                                            // The action value goes through the same
                                            // parse-and-cast, so unparsable text also becomes 0
                                            // cast to UserDefinedKeyOptionEnum.
                                            int.TryParse(udkSetting.value, out intValue);

                                            UdkActionType = (UserDefinedKeyOptionEnum)intValue;
                                        }
                                    }
                                }
                                // A type outside the four handled members leaves every slot
                                // unchanged.
                                if (userDefinedKeyType == UserDefinedKeyTypeEnum.USER_DEFINED_KEY)
                                {
                                    udkKBDPress = UdkActionType;
                                }
                                else if (userDefinedKeyType == UserDefinedKeyTypeEnum.USER_DEFINED_KEY_CTRL)
                                {
                                    udkCtrl = UdkActionType;
                                }
                                else if (userDefinedKeyType == UserDefinedKeyTypeEnum.USER_DEFINED_KEY_SHIFT)
                                {
                                    udkShift = UdkActionType;
                                }
                                else if (userDefinedKeyType == UserDefinedKeyTypeEnum.USER_DEFINED_KEY_ALT)
                                {
                                    udkAlt = UdkActionType;
                                }
                            }

                            // All four entries are written whenever this block runs, including
                            // NONE for types that never appeared. Enum.ToString gives the member
                            // name, or the bare number for an undefined value.
                            _settingsDictionary.Add("Features.HardwareSettings.Input.KeyboardUserDefinedKey.DefaultUDK", udkKBDPress.ToString());
                            _settingsDictionary.Add("Features.HardwareSettings.Input.KeyboardUserDefinedKey.AdvancedUDK.CTRL", udkCtrl.ToString());
                            _settingsDictionary.Add("Features.HardwareSettings.Input.KeyboardUserDefinedKey.AdvancedUDK.SHIFT", udkShift.ToString());
                            _settingsDictionary.Add("Features.HardwareSettings.Input.KeyboardUserDefinedKey.AdvancedUDK.ALT", udkAlt.ToString());

                            // This repeats the log text used after the settings loop, so a run
                            // that also reads UDK data logs it twice.
                            LogUtil.Logger.Info("ThinkKBDManager: Deserialize success");
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                // Exceptions from either call end here. Entries already added stay in
                // _settingsDictionary, and the capability flags are discarded with the method's
                // locals.
                LogUtil.Logger.Info($"{nameof(ThinkKBDManagerFunction)} Exception: " + exp.Message);
            }
        }
        #endregion ThinkKBDManager

        #region Intelligent Sensing
        /// <summary>
        /// Reads the smart-sense settings and records the walking-mode and browsing-mode toggles as
        /// GetStateValue results and the browsing dim time as its raw string.
        /// </summary>
        private static void IntelligentSensing()
        {
            try
            {
                var request = new Request()
                {
                    Contract = SmartSenseContractConstants.Get.ContractName,
                    Command = SmartSenseContractConstants.Get.CommandNameGetSmartSenseSetting,
                    Payload = string.Empty,
                };

                var response = _rpcClient.MakeRequest(request.ToJson(), null, null);

                LogUtil.Logger.Info(
                    $"Response for [{request.Contract}]: [{request.Command}]" +
                    $"{Environment.NewLine}request:{Environment.NewLine}{request.Payload}" +
                    $"response:{Environment.NewLine}{response}" +
                    $"{Environment.NewLine}");

                if (null != response)
                {
                    var errorCode = Serialization<Response>.FromJson(response).ErrorCode;
                    if (IsServiceRPCNotAavailable(errorCode))
                    {
                        UpdateCancelLabel(errorCode, nameof(IntelligentSensing));
                        return;
                    }
                    var payload = Serialization<Response>.FromJson(response).Payload;
                    if (null != payload)
                    {
                        // The reply is deserialized into SmartSenseSettingsResponse, whose
                        // SettingList is enumerated directly.
                        var smartSensesetting = JsonConvert.DeserializeObject<SmartSenseSettingsResponse>(payload);

                        if (smartSensesetting != null && smartSensesetting.SettingList != null)
                        {
                            foreach (SmartSenseSettingsResponse.Setting item in smartSensesetting.SettingList)
                            {
                                // Only the three keys compared here are recorded, and all other
                                // settings in the list are ignored.
                                if (item.Key == SmartSenseContractConstants.Get.szWalkingMode) //AutoTurnOffDisplayWhenFacedownWalkingToggleButton
                                {
                                    var facedownWalkingToggleButton = GetStateValue(item.Value, item.Value, "On", "Off");
                                    _settingsDictionary.Add(@"Features.HardwareSettings.SmartSettings.IntelligentSensing.AutoTurnOffDisplayWhenFacedownWalkingToggleButton", facedownWalkingToggleButton);
                                }
                                else if (item.Key == SmartSenseContractConstants.Get.szBrowsingMode)//KeepDisplayOnLongerWhenReadingBrowsingToggleButton
                                {
                                    var readingBrowsingToggleButton = GetStateValue(item.Value, item.Value, "On", "Off");
                                    _settingsDictionary.Add(@"Features.HardwareSettings.SmartSettings.IntelligentSensing.KeepDisplayOnLongerWhenReadingBrowsingToggleButton", readingBrowsingToggleButton);
                                }
                                else if (item.Key == SmartSenseContractConstants.Get.szBrowsingModeTime) //MinsBeforeDisplayDimWhenBrowsingSliderBar
                                {
                                    // The value is stored without conversion or range checks, so
                                    // whatever text the service sends for the minutes appears
                                    // unchanged.
                                    _settingsDictionary.Add("Features.HardwareSettings.SmartSettings.IntelligentSensing.MinsBeforeDisplayDimWhenBrowsingSliderBar", item.Value);
                                }
                            }
                            LogUtil.Logger.Info("Intelligent sensing: Deserialize success");
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                // Failures in the request, the envelope parsing or the payload parsing all end
                // here with the message logged.
                LogUtil.Logger.Info("IntelligentSensing Exception: " + exp.Message);
            }
        }
        #endregion IntelligentSensing

        #region Intelligent cooling
        /// <summary>
        /// Makes a capabilities call and then a settings call on the smart-sense contract.
        /// Capability values are parsed into locals, and the settings call yields the auto toggle
        /// and the MMC mode entries.
        /// </summary>
        private static void IntelligentCooling()
        {
            try
            {
                // These locals start at 0 and false and keep those values when an item is absent
                // or fails to parse.
                short DYTCVersion = 0;
                var PMDrvInstalled = false;
                var EMDrvInstalled = false;
                var ITSSvcRunning = false;
                var CQLSupported = false;
                var TIO = false;
                var FHPSupported = false;
                var MMCCoolSupported = false;
                var MMCOptimizedSupported = false;
                var MMCPerformanceSupported = false;
                var request = new Request()
                {
                    Contract = SmartSenseContractConstants.Get.ContractName,
                    Command = SmartSenseContractConstants.Get.CommnadGetCapabilityes,
                    Payload = string.Empty,
                };

                var response = _rpcClient.MakeRequest(request.ToJson(), null, null);

                LogUtil.Logger.Info(
                    $"Response for [{request.Contract}]: [{request.Command}]" +
                    $"{Environment.NewLine}request:{Environment.NewLine}{request.Payload}" +
                    $"response:{Environment.NewLine}{response}" +
                    $"{Environment.NewLine}");

                if (null != response)
                {
                    var errorCode = Serialization<Response>.FromJson(response).ErrorCode;
                    if (IsServiceRPCNotAavailable(errorCode))
                    {
                        UpdateCancelLabel(errorCode, nameof(IntelligentCooling));
                        return;
                    }
                    var payload = Serialization<Response>.FromJson(response).Payload;
                    if (null != payload)
                    {
                        // The fully qualified name selects the smart-sense CapabilityResponse,
                        // since a ThinkKBDManager type of the same name is also imported.
                        var smartSensesetting = JsonConvert.DeserializeObject<Evritra.Modern.Contracts.SmartSense.CapabilityResponse>(payload);

                        if (smartSensesetting != null && smartSensesetting.CapabilityList != null)
                        {
                            foreach (Evritra.Modern.Contracts.SmartSense.Capability item in smartSensesetting.CapabilityList)
                            {
                                // This check is a separate if rather than part of the else-if
                                // chain, so a DYTCVersion item also runs through the chain below
                                // and matches none of its keys. short.TryParse leaves 0 on
                                // failure, so "3" gives 3 but "70000" gives 0.
                                if (item.Key == "DYTCVersion")
                                {
                                    short.TryParse(item.Value, out DYTCVersion);
                                }
                                if (item.Key == "PMDrvInstalled")
                                {
                                    // bool.TryParse accepts "True" or "false" in any letter case,
                                    // while text such as "1" or "yes" leaves the flag false. The
                                    // same rule applies to each flag below.
                                    bool.TryParse(item.Value, out PMDrvInstalled);
                                }
                                else if (item.Key == "EMDrvInstalled")
                                {
                                    bool.TryParse(item.Value, out EMDrvInstalled);
                                }
                                else if (item.Key == "ITSSvcRunning")
                                {
                                    bool.TryParse(item.Value, out ITSSvcRunning);
                                }
                                else if (item.Key == "CQL")
                                {
                                    bool.TryParse(item.Value, out CQLSupported);
                                }
                                else if (item.Key == "TIO")
                                {
                                    bool.TryParse(item.Value, out TIO);
                                }
                                else if (item.Key == "FHP")
                                {
                                    bool.TryParse(item.Value, out FHPSupported);
                                }
                                else if (item.Key == "MMCCool")
                                {
                                    bool.TryParse(item.Value, out MMCCoolSupported);
                                }
                                else if (item.Key == "MMCOptimized")
                                {
                                    bool.TryParse(item.Value, out MMCOptimizedSupported);
                                }
                                else if (item.Key == "MMCPerformance")
                                {
                                    bool.TryParse(item.Value, out MMCPerformanceSupported);
                                }
                            }
                            LogUtil.Logger.Info("intelligent cooling: Deserialize success");
                        }
                    }
                }


                // The settings call goes out even when the capabilities reply was null or
                // unparsable. Only an error code flagged by IsServiceRPCNotAavailable on the first
                // reply prevents it.
                request = new Request() //get IC setting state
                {
                    Contract = SmartSenseContractConstants.Get.ContractName,
                    Command = "Get-IntelligentCoolingSetting",
                    Payload = string.Empty,
                };

                response = _rpcClient.MakeRequest(request.ToJson(), null, null);
                LogUtil.Logger.Info(
                    $"Response for [{request.Contract}]: [{request.Command}]" +
                    $"{Environment.NewLine}request:{Environment.NewLine}{request.Payload}" +
                    $"response:{Environment.NewLine}{response}" +
                    $"{Environment.NewLine}");

                if (null != response)
                {
                    var errorCode = Serialization<Response>.FromJson(response).ErrorCode;
                    if (IsServiceRPCNotAavailable(errorCode))
                    {
                        UpdateCancelLabel(errorCode, nameof(IntelligentCooling));
                        return;
                    }
                    var payload = Serialization<Response>.FromJson(response).Payload;
                    if (null != payload)
                    {
                        // This reply is parsed with the same flat SmartSenseSettingsResponse model
                        // used by IntelligentSensing.
                        var intelligentCoolingsetting = JsonConvert.DeserializeObject<SmartSenseSettingsResponse>(payload);

                        if (intelligentCoolingsetting != null && intelligentCoolingsetting.SettingList != null && intelligentCoolingsetting.SettingList != null)
                        {
                            foreach (SmartSenseSettingsResponse.Setting item in intelligentCoolingsetting.SettingList)
                            {
                                if (item.Key == "Auto") //IntelligentCoolingAutoToggleButton
                                {
                                    // The Auto item is converted with "On" and "Off" as the labels
                                    // and stored even if the result is empty.
                                    var enableToggleButton = GetStateValue(item.Value, item.Value, "On", "Off");
                                    _settingsDictionary.Add(@"Features.HardwareSettings.SmartSettings.IntelligentCooling.EnableToggleButton", enableToggleButton);
                                }
                                else if (item.Key == "MMC" && !EqualCultureIgnoreCase(item.Value, "Error") && !EqualCultureIgnoreCase(item.Value, "NoCapability")) //IntelligentCoolingModesCombbox
                                {
                                    // The MMC value is stored raw, and only when
                                    // EqualCultureIgnoreCase matches neither "Error" nor
                                    // "NoCapability"; otherwise no OptimizeMode entry is made.
                                    _settingsDictionary.Add(@"Features.HardwareSettings.SmartSettings.IntelligentCooling.OptimizeMode", item.Value);
                                }
                            }
                            LogUtil.Logger.Info("intelligent cooling: Deserialize success");
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                // Both calls share this handler, so a failure in the settings call keeps no
                // capability data, because those values were only ever locals.
                LogUtil.Logger.Info("IntelligentCooling Exception: " + exp.Message);
            }
        }
        #endregion IntelligentCooling
    }
}
