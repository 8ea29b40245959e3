/*
 * Gathers battery, power, Wi-Fi security and display settings from a local service over RPC, and
 * stores them as named feature values. Each private static method sends one or two JSON requests
 * through the shared _rpcClient and logs the raw exchange. If the error code marks the service as
 * unavailable, the method stops early through UpdateCancelLabel. Otherwise it deserializes the
 * payload and maps service states to short strings such as "On", "Check" or "Started", which go
 * into the shared _settingsDictionary directly or through AddItemForVanNBaiying. Every RPC method
 * catches and only logs its own exceptions, so a failure leaves its keys unset. IsECM5X instead
 * reads a flag from the current user's registry.
 */
using Evritra.Modern.Contracts.Battery.Common;
using Evritra.Modern.Contracts.Display;
using Evritra.Modern.Contracts.PowerProfile;
using Evritra.Modern.Contracts.SystemManagement.BatteryManagement;
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.DeviceInformation;
using Smbios = Evritra.VantageService.Utilities.DeviceInformation.Smbios;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
namespace DeviceSettingsHeartbeatAddin
{
    public partial class HeartBeatMetrics
    {
        /// <summary>
        /// Reports whether the battery widget host is running, as "On" or "Off". The request
        /// carries no payload, and nothing is recorded when the response or its payload is null.
        /// </summary>
        private static void EvritraBatteryWidget()
        {
            try
            {
                var request = new Request
                {
                    Contract = "BatteryWidget",
                    Command = "Get-BatteryWidgetStatus",
                };
                // The request is serialized to JSON and sent synchronously. A null return is
                // treated as no answer and skips all processing below.
                var responseString = _rpcClient.MakeRequest(request.ToJson());

                // Logs contract, command, request payload and raw response before any check, so
                // failed or unavailable calls still leave a trace.
                LogUtil.Logger.Info("Response for [" + request.Contract + "]: [" + request.Command + "]" + Environment.NewLine + "request:" + Environment.NewLine + request.Payload + "response:" + Environment.NewLine + responseString + Environment.NewLine);
                if (responseString != null)
                {
                    var rpcResponse = Response.FromJson(responseString);
                    var errorCode = rpcResponse.ErrorCode;
                    // When the error code marks the service RPC as unavailable, UpdateCancelLabel
                    // records it under this method's name and the method returns without adding
                    // any setting.
                    if (IsServiceRPCNotAavailable(errorCode))
                    {
                        UpdateCancelLabel(errorCode, nameof(EvritraBatteryWidget));
                        return;
                    }
                    var payloadString = rpcResponse.Payload;
                    if (payloadString != null)
                    {
                        // IsRunning is compared as text ignoring case, so only a value reading
                        // "true" maps to "On". Anything else maps to "Off", including an
                        // unexpected string.
                        var presence = JsonConvert.DeserializeObject<BatteryWidgetHostStatusResponse>(payloadString).IsRunning;
                        var setting = EqualOrdinalIgnoreCase(presence, "true") ? "On" : "Off";
                        // Writes straight to the shared dictionary rather than through
                        // AddItemForVanNBaiying.
                        _settingsDictionary.Add("Features.HardwareSettings.Widgets.BatteryWidget.EnableToggleButton", setting);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure is logged at Info level and not rethrown, so the setting is simply
                // absent. This covers the RPC call, JSON parsing and a null deserialized object.
                LogUtil.Logger.Info("EvritraBatteryWidget Exception: " + ex.Message);
            }
        }
        /// <summary>
        /// Reduces the Wi-Fi security state to "Enabled" or "Disabled". Once a payload arrives,
        /// exactly one of the two is recorded.
        /// </summary>
        private static void WifiSecurity()
        {
            try
            {
                // The payload asks for the state of a single app, named by the AppPfn entry of a
                // SettingList.
                var request = new Request
                {
                    Contract = Evritra.Modern.Contracts.WiFiSecurity.ContractConstants.Get.ContractName,
                    Command = Evritra.Modern.Contracts.WiFiSecurity.ContractConstants.Get.CommandNameGetState,
                    Payload = "{\"SettingList\":[{\"key\":\"AppPfn\",\"value\":\"E046963F.EvritraCompanion_k1h2ywk1493x8\"}]}",
                };
                // Same send-log-check sequence as the other RPC methods; a null response records
                // nothing.
                var responseString = _rpcClient.MakeRequest(request.ToJson());

                LogUtil.Logger.Info("Response for [" + request.Contract + "]: [" + request.Command + "]" + Environment.NewLine + "request:" + Environment.NewLine + request.Payload + "response:" + Environment.NewLine + responseString + Environment.NewLine);
                if (responseString != null)
                {
                    var rpcResponse = Response.FromJson(responseString);
                    var errorCode = rpcResponse.ErrorCode;
                    if (IsServiceRPCNotAavailable(errorCode))
                    {
                        UpdateCancelLabel(errorCode, nameof(WifiSecurity));
                        return;
                    }
                    var payloadString = rpcResponse.Payload;
                    if (payloadString != null)
                    {
                        var response = JsonConvert.DeserializeObject<Evritra.Modern.Contracts.WiFiSecurity.WiFiSecurityStateResponse>(payloadString);

                        // Starts from "Disabled", and only the case where every condition below
                        // holds turns it into "Enabled".
                        var settingValue = "Disabled";
                        // Four flags must all be true: UserPreference, IsEnabled, IsSupported and
                        // SystemPolicy. For example, with the first three true but SystemPolicy
                        // false the result stays "Disabled". The "== true" comparisons treat any
                        // non-true value like false.
                        if (response.State.UserPreference)
                        {
                            if (response.State.IsEnabled == true && response.State.IsSupported == true)
                            {
                                //If add policy, check policy value
                                if (response.State.SystemPolicy == true)
                                {
                                    settingValue = "Enabled";
                                }
                            }
                        }
                        // Recorded even when the result is "Disabled", unlike the charge-mode
                        // method, which leaves out features the device does not support.
                        _settingsDictionary.Add("Features.WifiSecurity.EnableWifiSecurity", settingValue);
                        LogUtil.Logger.Info("Wifi Security: Deserialize success");
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Info("WifiSecurity Exception: " + ex.Message);
            }
        }
        #region EvritraBatteryWidget

        /// <summary>
        /// Derives two settings, Express Charge and Conservation Mode, from one battery charge-mode
        /// query. The service returns the supported modes and the current mode as entries of a
        /// SettingList. Each feature is reported only when its mode is in the supported list.
        /// </summary>
        private static void IdeaConservationModeNExpressCharge()
        {
            try
            {
                var request = new Request
                {
                    Contract = "SystemManagement.BatteryMgmt",
                    Command = "Get-BatteryChargeMode",
                    Payload = ""
                };
                var responseString = _rpcClient.MakeRequest(request.ToJson());

                LogUtil.Logger.Info("Response for [" + request.Contract + "]: [" + request.Command + "]" + Environment.NewLine + "request:" + Environment.NewLine + request.Payload + "response:" + Environment.NewLine + responseString + Environment.NewLine);
                if (responseString != null)
                {
                    var rpcResponse = Response.FromJson(responseString);
                    var errorCode = rpcResponse.ErrorCode;
                    if (IsServiceRPCNotAavailable(errorCode))
                    {
                        UpdateCancelLabel(errorCode, nameof(IdeaConservationModeNExpressCharge));
                        return;
                    }
                    var payloadString = rpcResponse.Payload;
                    if (payloadString != null)
                    {
                        var response = JsonConvert.DeserializeObject<BatteryMgmtResponse>(payloadString);
                        // A null object or null SettingList skips everything, including the
                        // success log.
                        if (response != null && response.SettingList != null)
                        {
                            // Key lookup is exact and case-sensitive. Without a
                            // "Supported-BatteryChargeMode" entry neither feature is reported.
                            var supportedBatteryChargeMode = response.SettingList.FirstOrDefault(o => o.Key == "Supported-BatteryChargeMode");
                            if (supportedBatteryChargeMode != null)
                            {
                                var ispsbchargeModeSupported = false;
                                var isexbchargeModeSupported = false;
                                // The supported list is comma-separated, e.g. "Quick,Storage".
                                // Each piece is compared with the enum names Storage and Quick
                                // ignoring case; pieces are not trimmed before comparison.
                                var supportedModes = supportedBatteryChargeMode.Value.Split(new char[] { ',' });
                                // Storage support stands for Conservation Mode being available.
                                if (supportedModes.Any((o) => EqualCultureIgnoreCase(o, Evritra.Modern.Contracts.SystemManagement.BatteryManagement.BatteryChargeMode.Storage.ToString())))
                                {
                                    ispsbchargeModeSupported = true;
                                }
                                // Quick support stands for Express Charge being available.
                                if (supportedModes.Any((o) => EqualCultureIgnoreCase(o, Evritra.Modern.Contracts.SystemManagement.BatteryManagement.BatteryChargeMode.Quick.ToString())))
                                {
                                    isexbchargeModeSupported = true;
                                }
                                // The current mode is read after both support flags are known,
                                // because every branch of the switch needs them.
                                var batteryChargeMode = response.SettingList.FirstOrDefault(o => o.Key == "BatteryChargeMode");
                                if (batteryChargeMode != null)
                                {
                                    var currentMode = BatteryChargeMode.Normal;
                                    // This Enum.TryParse overload accepts a case-sensitive member
                                    // name or a numeric string. An unparsable value records
                                    // nothing.
                                    if (Enum.TryParse(batteryChargeMode.Value, out currentMode))
                                    {
                                        // An empty string marks "not reported". A feature stays
                                        // empty whenever its mode is missing from the supported
                                        // list.
                                        var expressChargeState = string.Empty;
                                        var conservationModeState = string.Empty;
                                        // Trace: with supported "Quick,Storage" and current
                                        // "Storage", Conservation Mode is "On" and Express Charge
                                        // is "Stopped". With supported "Quick" only and current
                                        // "Normal", only Express Charge "Stopped" is recorded.
                                        switch (currentMode)
                                        {
                                            // Normal means neither special mode is active, so
                                            // Express Charge is stopped and Conservation Mode is
                                            // off.
                                            case BatteryChargeMode.Normal:
                                                if (isexbchargeModeSupported)
                                                {
                                                    expressChargeState = "Stopped";
                                                }
                                                if (ispsbchargeModeSupported)
                                                {
                                                    conservationModeState = "Off";
                                                }
                                                break;
                                            // Quick active means Express Charge is running and
                                            // Conservation Mode is off.
                                            case BatteryChargeMode.Quick:
                                                if (isexbchargeModeSupported)
                                                {
                                                    expressChargeState = "Started";
                                                }
                                                if (ispsbchargeModeSupported)
                                                {
                                                    conservationModeState = "Off";
                                                }
                                                break;
                                            // Storage active means Conservation Mode is on and
                                            // Express Charge is not running.
                                            case BatteryChargeMode.Storage:
                                                if (ispsbchargeModeSupported)
                                                {
                                                    conservationModeState = "On";
                                                }
                                                if (isexbchargeModeSupported)
                                                {
                                                    expressChargeState = "Stopped";
                                                }
                                                break;
                                            // Any other parsed value, such as a numeric string
                                            // outside the named cases, leaves both states empty.
                                            default:
                                                break;
                                        }
                                        // Each feature goes through AddItemForVanNBaiying only if
                                        // a state was set above.
                                        if (expressChargeState != string.Empty)
                                        {
                                            AddItemForVanNBaiying("Features.HardwareSettings.Power.ExpressCharge.StartButton", expressChargeState);
                                        }
                                        if (conservationModeState != string.Empty)
                                        {
                                            AddItemForVanNBaiying("Features.HardwareSettings.Power.ConservationMode.EnableToggleButton", conservationModeState);
                                        }
                                    }
                                }
                            }
                            // Logged whenever the SettingList exists, even when no supported-mode
                            // or current-mode entry was found.
                            LogUtil.Logger.Info("BatteryChargeMode: Deserialize success");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Info("IdeaConservationModeNExpressCharge Exception: " + ex.Message);
            }
        }
        /// <summary>
        /// Records the battery temporary mode as a short code, but only when the service reports
        /// one of three known modes.
        /// </summary>
        private static void BatteryTemporaryMode()
        {
            try
            {
                var request = new Request
                {
                    Contract = "SystemManagement.BatteryMgmt",
                    Command = "Get-BatteryTemporaryMode",
                    Payload = ""
                };
                var responseString = _rpcClient.MakeRequest(request.ToJson());

                LogUtil.Logger.Info("Response for [" + request.Contract + "]: [" + request.Command + "]" + Environment.NewLine + "request:" + Environment.NewLine + request.Payload + "response:" + Environment.NewLine + responseString + Environment.NewLine);
                if (responseString != null)
                {
                    var rpcResponse = Response.FromJson(responseString);
                    var errorCode = rpcResponse.ErrorCode;
                    if (IsServiceRPCNotAavailable(errorCode))
                    {
                        UpdateCancelLabel(errorCode, nameof(BatteryTemporaryMode));
                        return;
                    }
                    var payloadString = rpcResponse.Payload;
                    if (payloadString != null)
                    {
                        var response = JsonConvert.DeserializeObject<BatteryMgmtResponse>(payloadString);
                        // The null-conditional check skips processing when either the response or
                        // its SettingList is null.
                        if (response?.SettingList != null)
                        {
                            // Looks up the entry by its exact, case-sensitive key; without it
                            // nothing is recorded or logged.
                            var temporaryMode = response.SettingList.FirstOrDefault(o => o.Key == "BatteryTemporaryMode");
                            if (temporaryMode != null)
                            {
                                var typemode = BatteryTemporaryModeType.None;
                                // A value that fails to parse records nothing, and so does None.
                                if (Enum.TryParse(temporaryMode.Value, out typemode))
                                {
                                    var currentmode = string.Empty;
                                    // Mapping: Permanent stays "Permanent", PlugIn becomes "PI"
                                    // and DynamicLifeSpan becomes "DLS". None and any other value
                                    // leave currentmode empty.
                                    switch (typemode)
                                    {
                                        case BatteryTemporaryModeType.Permanent:
                                            currentmode = "Permanent";
                                            break;
                                        case BatteryTemporaryModeType.PlugIn:
                                            currentmode = "PI";
                                            break;
                                        case BatteryTemporaryModeType.DynamicLifeSpan:
                                            currentmode = "DLS";
                                            break;
                                        case BatteryTemporaryModeType.None:
                                        default:
                                            break;
                                    }
                                    // The empty string serves as the "nothing to report" marker
                                    // from the switch.
                                    if (currentmode != string.Empty)
                                    {
                                        _settingsDictionary.Add("Features.HardwareSettings.Power.BatteryTemporaryMode.CurrentMode", currentmode);
                                    }
                                }
                                // Logged whenever the BatteryTemporaryMode entry exists, even when
                                // its value did not parse.
                                LogUtil.Logger.Info("BatteryTempModeSetting: Deserialize success");
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Info("BatteryTemporaryMode Exception: " + ex.Message);
            }
        }
        #endregion
        #region PowerUse
        /// <summary>
        /// Turns the USB charging statuses of the power profile into settings. Which key is written
        /// depends on the device brand and enclosure type read from Device.Smbios.
        /// </summary>
        private static void AlwaysOnUSB()
        {
            try
            {
                var request = new Request
                {
                    Contract = Evritra.Modern.Contracts.PowerProfile.ContractConstants.Get.ContractName,
                    Command = Evritra.Modern.Contracts.PowerProfile.ContractConstants.Get.CommandNameGetUSBChargingMode,
                    Payload = ""
                };
                var responseString = _rpcClient.MakeRequest(request.ToJson());

                LogUtil.Logger.Info("Response for [" + request.Contract + "]: [" + request.Command + "]" + Environment.NewLine + "request:" + Environment.NewLine + request.Payload + "response:" + Environment.NewLine + responseString + Environment.NewLine);
                if (responseString != null)
                {
                    var rpcResponse = Response.FromJson(responseString);
                    var errorCode = rpcResponse.ErrorCode;
                    if (IsServiceRPCNotAavailable(errorCode))
                    {
                        UpdateCancelLabel(errorCode, nameof(AlwaysOnUSB));
                        return;
                    }
                    var payloadString = rpcResponse.Payload;
                    if (payloadString != null)
                    {
                        var response = JsonConvert.DeserializeObject<PowerProfileResponse>(payloadString);
                        if (response != null)
                        {
                            // Nothing is recorded unless the main USB charging mode status has a
                            // value. This holds even for the in-battery and rapid-charging
                            // statuses, which are read inside this block.
                            if (response.USBChargingModeStatus.HasValue)
                            {
                                // AlwaysOnEnabled maps to "ChargeFromShutdown" under the
                                // AlwaysOnUSB key for the first brand, or to "Check" under the
                                // PowerUse checkbox key for a tablet of the second brand. Any
                                // other brand or enclosure records nothing for this status.
                                if (response.USBChargingModeStatus == USBChargingModeStatusType.AlwaysOnEnabled)
                                {
                                    if (Device.Smbios.Brand == Smbios.Model.BrandType.Evritra)
                                    {
                                        AddItemForVanNBaiying("Features.HardwareSettings.Power.AlwaysOnUSB.Mode", "ChargeFromShutdown");
                                    }
                                    else if (Device.Smbios.Brand == Smbios.Model.BrandType.MotoMobility && Device.Smbios.EvritraEnclosureType == Smbios.Model.EnclosureType.Tablet)
                                    {
                                        AddItemForVanNBaiying("Features.HardwareSettings.Power.PowerUse.UsbChargeWhenHibernationAndShutOffCheckBox", "Check");
                                    }
                                }
                                else if (response.USBChargingModeStatus == USBChargingModeStatusType.AlwaysOnDisabled)
                                {
                                    // The disabled state follows the same brand split, giving
                                    // "Off" for the first brand or "Uncheck" for a tablet of the
                                    // second.
                                    if (Device.Smbios.Brand == Smbios.Model.BrandType.Evritra)
                                    {
                                        AddItemForVanNBaiying("Features.HardwareSettings.Power.AlwaysOnUSB.Mode", "Off");
                                    }
                                    else if (Device.Smbios.Brand == Smbios.Model.BrandType.MotoMobility && Device.Smbios.EvritraEnclosureType == Smbios.Model.EnclosureType.Tablet)
                                    {
                                        AddItemForVanNBaiying("Features.HardwareSettings.Power.PowerUse.UsbChargeWhenHibernationAndShutOffCheckBox", "Uncheck");
                                    }
                                }
                                // In-battery-mode charging is reported regardless of brand.
                                // Statuses other than the two named values add nothing.
                                if (response.USBChargingInBatteryModeStatus == USBChargingInBatteryModeStatusType.ChargingInBatteryModeEnabled)
                                {
                                    AddItemForVanNBaiying("Features.HardwareSettings.Power.AlwaysOnUSB.InBatteryMode", "Checked");
                                }
                                else if (response.USBChargingInBatteryModeStatus == USBChargingInBatteryModeStatusType.ChargingInBatteryModeDisabled)
                                {
                                    AddItemForVanNBaiying("Features.HardwareSettings.Power.AlwaysOnUSB.InBatteryMode", "Unchecked");
                                }
                                // Rapid charging reuses the always-on enum values, mapping enabled
                                // to "Check" and disabled to "Uncheck".
                                if (response.USBRapidChargingModeStatus == USBChargingModeStatusType.AlwaysOnEnabled)
                                {
                                    AddItemForVanNBaiying("Features.HardwareSettings.Power.PowerUse.EnableRapidUsbChargeWhenSystemOnCheckBox", "Check");
                                }
                                else if (response.USBRapidChargingModeStatus == USBChargingModeStatusType.AlwaysOnDisabled)
                                {
                                    AddItemForVanNBaiying("Features.HardwareSettings.Power.PowerUse.EnableRapidUsbChargeWhenSystemOnCheckBox", "Uncheck");
                                }
                                // Logged whenever the main status has a value, whether or not any
                                // key was written.
                                LogUtil.Logger.Info("USBChargingMode: Deserialize success");
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Info("AlwaysOnUSB Exception: " + ex.Message);
            }
        }

        /// <summary>
        /// Records the name of each power agenda that the service reports as enabled.
        /// </summary>
        private static void PowerUse()
        {
            try
            {
                var request = new Request
                {
                    Contract = Evritra.Modern.Contracts.PowerProfile.ContractConstants.Get.ContractName,
                    Command = Evritra.Modern.Contracts.PowerProfile.ContractConstants.Get.CommandNameGetPowerAgenda,
                    Payload = ""
                };
                var responseString = _rpcClient.MakeRequest(request.ToJson());

                LogUtil.Logger.Info("Response for [" + request.Contract + "]: [" + request.Command + "]" + Environment.NewLine + "request:" + Environment.NewLine + request.Payload + "response:" + Environment.NewLine + responseString + Environment.NewLine);
                if (responseString != null)
                {
                    var rpcResponse = Response.FromJson(responseString);
                    var errorCode = rpcResponse.ErrorCode;
                    if (IsServiceRPCNotAavailable(errorCode))
                    {
                        UpdateCancelLabel(errorCode, nameof(PowerUse));
                        return;
                    }
                    var payloadString = rpcResponse.Payload;
                    if (payloadString != null)
                    {
                        var response = JsonConvert.DeserializeObject<AllPowerAgendaResponse>(payloadString);
                        // A null response or null agenda list skips both the loop and the success
                        // log.
                        if (response != null && response.AllPowerAgendas != null)
                        {
                            // Each enabled agenda calls Add with the same key and its own name. If
                            // no agenda is enabled, nothing is recorded.
                            foreach (var powerAgenda in response.AllPowerAgendas)
                            {
                                if (powerAgenda.Enabled == PowerAgendaStatusType.Enabled)
                                {
                                    _settingsDictionary.Add("Features.HardwareSettings.Power.PowerAgenda.AgendaActive", powerAgenda.Name);
                                }
                            }
                            LogUtil.Logger.Info("PowerUse: Deserialize success");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Info("PowerUse Exception: " + ex.Message);
            }
        }

        /// <summary>
        /// Reads the full power plan data but keeps only one value: whether the screen-lock option
        /// tied to the lock event is set.
        /// </summary>
        private static void GlobalPowerSettings()
        {
            try
            {
                var request = new Request
                {
                    Contract = Evritra.Modern.Contracts.PowerProfile.ContractConstants.Get.ContractName,
                    Command = Evritra.Modern.Contracts.PowerProfile.ContractConstants.Get.CommandNameGetAllPowerPlans,
                    Payload = ""
                };
                var responseString = _rpcClient.MakeRequest(request.ToJson());

                LogUtil.Logger.Info("Response for [" + request.Contract + "]: [" + request.Command + "]" + Environment.NewLine + "request:" + Environment.NewLine + request.Payload + "response:" + Environment.NewLine + responseString + Environment.NewLine);
                if (responseString != null)
                {
                    var rpcResponse = Response.FromJson(responseString);
                    var errorCode = rpcResponse.ErrorCode;
                    if (IsServiceRPCNotAavailable(errorCode))
                    {
                        UpdateCancelLabel(errorCode, nameof(GlobalPowerSettings));
                        return;
                    }
                    var payloadString = rpcResponse.Payload;
                    if (payloadString != null)
                    {
                        var response = JsonConvert.DeserializeObject<PowerProfileResponse>(payloadString);
                        if (response != null)
                        {
                            // Defaults to "Uncheck"; only YesNoType.Yes turns it into "Check", so
                            // any other value still records "Uncheck".
                            var isDynamicScreenLock = "Uncheck";
                            if (response.DBConLockEvent == YesNoType.Yes)
                            {
                                isDynamicScreenLock = "Check";
                            }
                            // Written whenever the deserialized response is non-null, so this key
                            // is present after any successful payload.
                            _settingsDictionary.Add("Features.HardwareSettings.Power.GlobalPowerSettings.DynamicScreenLockCheckBox", isDynamicScreenLock);
                            LogUtil.Logger.Info("Get-PowerPlan: Deserialize success");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Info("GlobalPowerSettings Exception: " + ex.Message);
            }
        }
        #endregion
        #region DisplayCameraAudio
        /// <summary>
        /// Makes two display requests in a fixed order: capabilities first, then current settings.
        /// The first call sets two local flags that decide which settings from the second call are
        /// recorded. Swapping the order or skipping the first call would suppress both settings.
        /// </summary>
        private static void DisplayCameraAudio()
        {
            try
            {

                var request = new Request
                {
                    Contract = DisplayContractConstants.Get.ContractName,
                    Command = DisplayContractConstants.Get.CommnadGetCapabilityes,
                    Payload = ""
                };
                var responseString = _rpcClient.MakeRequest(request.ToJson());

                LogUtil.Logger.Info("Response for [" + request.Contract + "]: [" + request.Command + "]" + Environment.NewLine + "request:" + Environment.NewLine + request.Payload + "response:" + Environment.NewLine + responseString + Environment.NewLine);
                // Both flags start false. If the capability call returns null or an empty answer,
                // the settings call still runs but records nothing for these two keys.
                bool Isvalid_ValBrightnessLevelOnLockScreen = false;
                bool Isvalid_ValDisplayPortSwitch = false;
                if (responseString != null)
                {
                    var rpcResponse = Response.FromJson(responseString);
                    var errorCode = rpcResponse.ErrorCode;
                    if (IsServiceRPCNotAavailable(errorCode))
                    {
                        UpdateCancelLabel(errorCode, nameof(DisplayCameraAudio));
                        // Returning here also skips the second request.
                        return;
                    }
                    var payloadString = rpcResponse.Payload;
                    if (payloadString != null)
                    {
                        var response = JsonConvert.DeserializeObject<CapabilityResponse>(payloadString);
                        if (response != null && response.List != null)
                        {
                            // Brightness control on the lock screen counts as supported only when
                            // the capability item's value reads "True", ignoring case.
                            if (response.List.Items.Any((o) => o.key == DisplayContractConstants.Get.ValBrightnessLevelOnLockScreen && EqualCultureIgnoreCase(o.value, bool.TrueString)))
                            {
                                Isvalid_ValBrightnessLevelOnLockScreen = true;
                            }
                            // The display-port capability is looked up by key; if it is missing,
                            // the flag stays false.
                            var valDisplayPortSwitch = response.List.Items.FirstOrDefault(o => o.key == DisplayContractConstants.Get.ValDisplayPortSwitch);
                            if (valDisplayPortSwitch != null)
                            {
                                // validnum counts how many of the five bits 0x1, 0x2, 0x4, 0x8 and
                                // 0x10 are set in the capability value. A non-numeric value leaves
                                // it at 0.
                                var val = 0;
                                var validnum = 0;
                                if (Int32.TryParse(valDisplayPortSwitch.value, out val))
                                {
                                    if ((val & 0x00000001) > 0)
                                        validnum++;
                                    if ((val & 0x00000004) > 0)
                                        validnum++;
                                    if ((val & 0x00000002) > 0)
                                        validnum++;
                                    if ((val & 0x00000008) > 0)
                                        validnum++;
                                    if ((val & 0x00000010) > 0)
                                        validnum++;
                                }
                                // Display priority counts as supported only when at least two of
                                // those bits are set. Value 5 (0x1 and 0x4) counts 2 and passes,
                                // while 1 or 16 counts 1 and fails. Higher bits are not counted.
                                if (validnum >= 2)
                                {
                                    Isvalid_ValDisplayPortSwitch = true;
                                }
                            }
                        }
                    }
                }
                //get all settings
                request = new Request
                {
                    Contract = DisplayContractConstants.Get.ContractName,
                    Command = DisplayContractConstants.Get.CommandNameGetSettings,
                    Payload = ""

                };
                // Reuses request and responseString; only the two flags carry over from the
                // capability call.
                responseString = _rpcClient.MakeRequest(request.ToJson());

                LogUtil.Logger.Info("Response for [" + request.Contract + "]: [" + request.Command + "]" + Environment.NewLine + "request:" + Environment.NewLine + request.Payload + "response:" + Environment.NewLine + responseString + Environment.NewLine);
                if (responseString != null)
                {
                    var rpcResponse = Response.FromJson(responseString);
                    var errorCode = rpcResponse.ErrorCode;
                    if (IsServiceRPCNotAavailable(errorCode))
                    {
                        UpdateCancelLabel(errorCode, nameof(DisplayCameraAudio));
                        // If the service is unavailable at this step, the method returns with the
                        // flags set but nothing recorded.
                        return;
                    }
                    var payloadString = rpcResponse.Payload;

                    if (payloadString != null)
                    {
                        var response = JsonConvert.DeserializeObject<DisplaySettingsResponse>(payloadString);
                        if (response != null && response.List != null && response.List.Items != null)
                        {
                            // Items whose keys match neither capability are ignored.
                            foreach (var item in response.List.Items)
                            {

                                if (item.key == DisplayContractConstants.Get.ValBrightnessLevelOnLockScreen)
                                {
                                    // Recorded only if the setting is enabled and the capability
                                    // check passed. The stored value is the item's raw value, not
                                    // a mapped string.
                                    if (EqualCultureIgnoreCase(item.enabled, "true"))
                                    {
                                        if (Isvalid_ValBrightnessLevelOnLockScreen)
                                        {
                                            _settingsDictionary.Add("Features.HardwareSettings.DisplayCameraAudio.ApplicationBrightnessControl.EnableToggleButton", item.value);
                                        }
                                    }
                                }
                                else if (item.key == DisplayContractConstants.Get.ValDisplayPortSwitch)
                                {
                                    // Skipped entirely unless the capability value had at least
                                    // two of the display bits set.
                                    if (Isvalid_ValDisplayPortSwitch)
                                    {
                                        var val = 0;
                                        // Starts from text that carries the raw value, so a
                                        // non-numeric value is still recorded with the "Unknown
                                        // value: " prefix.
                                        var displayprioritymodestr = "Unknown value: " + item.value;

                                        // Bits are tested in the order 0x1, 0x4, 0x2, 0x8, 0x10,
                                        // and the first set bit wins. Value 6 (0x2 and 0x4) gives
                                        // "OptionalModule" and value 3 gives "HDMI". A value with
                                        // none of these bits, such as 0, keeps the "Unknown value"
                                        // text.
                                        if (Int32.TryParse(item.value, out val))
                                        {
                                            if ((val & 0x00000001) > 0)
                                                displayprioritymodestr = "HDMI";
                                            else if ((val & 0x00000004) > 0)
                                                displayprioritymodestr = "OptionalModule";
                                            else if ((val & 0x00000002) > 0)
                                                displayprioritymodestr = "Dock";
                                            else if ((val & 0x00000008) > 0)
                                                displayprioritymodestr = "USBTypeC";
                                            else if ((val & 0x00000010) > 0)
                                                displayprioritymodestr = "WiGig";
                                        }
                                        _settingsDictionary.Add("Features.HardwareSettings.DisplayCameraAudio.DisplayPriorityControl.Mode", displayprioritymodestr);
                                    }
                                }
                            }
                            LogUtil.Logger.Info("DisplaySettings: Deserialize success");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Info("DisplayCameraAudio Exception: " + ex.Message);
            }
        }
        #endregion
        #region General
        /// <summary>
        /// Returns true only when the value named by Helper.regECM5XUpgradeDone, under the
        /// current-user subkey named by Helper.REGKEY_SMARTINTERACTADDIN_ADDIN_ECM, equals 1.
        /// </summary>
        private static bool IsECM5X()
        {
            bool result = false;
            // The subkey is opened with write access (second argument true), and the using block
            // releases the handle. A missing subkey gives null, so the result stays false.
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(Helper.REGKEY_SMARTINTERACTADDIN_ADDIN_ECM, true))
            {
                if (key != null)
                {
                    // A missing value falls back to 0 and gives false. The value is cast to int
                    // before the comparison.
                    result = (int)key.GetValue(Helper.regECM5XUpgradeDone, 0) == 1;
                }
            }
            return result;
        }
        #endregion
        
    }
}
