/*
 * Collects cooling and shock-protection settings as string entries, reading one group from a
 * current-user registry key and the others through RPC requests on the shared _rpcClient. The
 * registry path maps raw numeric values to labels such as "On", "Off" or "Yes" and adds them to
 * the shared _settingsDictionary. Each RPC path sends a JSON Request and logs it with the raw
 * response. It then stops early when IsServiceRPCNotAavailable flags the envelope's error code,
 * and otherwise deserializes the payload into labelled entries. Each method catches and logs any
 * exception from its body, so a failure keeps the entries already added.
 */
using HeartbeatMetrics.Model.Power;
using Evritra.Modern.Contracts.APS;
using Evritra.VantageService.Utilities;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace DeviceSettingsHeartbeatAddin
{
    public partial class HeartBeatMetrics
    {
        /// <summary>
        /// Reads cooling values from the BatteryGauge key under HKEY_CURRENT_USER. Nothing is added
        /// unless the version value is at least 0x5000 and GetDYTCVersionString gives a non-blank
        /// string.
        /// </summary>
        private static void IntelligentCoolingEx()
        {
            // Declared outside the try so the finally block can close the subkey on every path,
            // including the early return and exceptions.
            RegistryKey keyModule = null;
            try
            {
                // When IsNewWindowsOS returns true, no registry value is read and no entry is
                // added; the finally block still runs but finds keyModule null.
                if (IsNewWindowsOS())
                {
                    return;
                }

                RegistryKey CUKeyLoc = Registry.CurrentUser;
                keyModule = CUKeyLoc.OpenSubKey(@"Software\Evritra\BatteryGauge");

                if (keyModule != null)
                {
                    // A missing version value stays 0, which fails the 0x5000 check below, so no
                    // cooling entries are added.
                    ulong dytcVersion = 0;
                    object objDytcVersion = keyModule.GetValue("ThinkITSSupport");
                    if (objDytcVersion != null)
                    {
                        // The value goes through ToString before parsing, so it may be stored as a
                        // string or a number. Text that is not an unsigned integer, such as "abc"
                        // or "-1", throws. That exception is caught below and ends the method
                        // after any entries already added.
                        dytcVersion = Convert.ToUInt64(objDytcVersion.ToString());
                    }

                    string versionStr = GetDYTCVersionString(dytcVersion);
                    // The version string is added first; the three optional values after it are
                    // each added only when present in the key.
                    if (dytcVersion >= 0x5000 && !string.IsNullOrWhiteSpace(versionStr))
                    {
                        _settingsDictionary.Add("Features.HardwareSettings.SmartSettings.IntelligentCooling.DYTC.Version", versionStr);

                        object objValue = keyModule.GetValue("ThinkITSEnableAutoMode");
                        if (objValue != null)
                        {
                            ulong itsAuto = Convert.ToUInt64(objValue.ToString());

                            // Maps the raw value as follows: 0 gives "NotSupport", 1 gives "Off",
                            // and any larger value, such as 2 or 7, gives "On".
                            string itsMode = "NotSupport";
                            if (0x1 == itsAuto)
                            {
                                itsMode = "Off";
                            }
                            else if (0x0 < itsAuto)
                            {
                                itsMode = "On";
                            }
                            _settingsDictionary.Add("Features.HardwareSettings.SmartSettings.IntelligentCooling.DYTC.EnableAutoMode", itsMode);
                        }

                        object objSupport = keyModule.GetValue("ThinkITSSupportWorkStation");
                        if (objSupport != null)
                        {
                            ulong workStation = Convert.ToUInt64(objSupport.ToString());

                            // Same mapping shape as the auto-mode value: 0 gives
                            // "Unknown_OldDriver", 1 gives "No", and anything above 1 gives "Yes".
                            string isWorkStation = "Unknown_OldDriver";
                            if (0x1 == workStation)
                            {
                                isWorkStation = "No";
                            }
                            else if (0x0 < workStation)
                            {
                                isWorkStation = "Yes";
                            }
                            _settingsDictionary.Add("Features.HardwareSettings.SmartSettings.IntelligentCooling.DYTC.IsMobileWorkStation", isWorkStation);
                        }

                        object objMetricsText = keyModule.GetValue("ThinkITSMetricsText");
                        if (objMetricsText != null)
                        {
                            // Copied as text with no parsing, so any stored value type is
                            // accepted.
                            string strMetricsText = objMetricsText.ToString();

                            _settingsDictionary.Add("Features.HardwareSettings.SmartSettings.IntelligentCooling.DYTC.CurrentSetting", strMetricsText);
                        }

                    }
                }

                // Reached only when no exception occurs; the subkey is closed separately in the
                // finally block.
                CUKeyLoc.Close();

            }
            catch (Exception e)
            {
                LogUtil.Logger.Info("IntelligentCoolingEx Exception: " + e.Message);
            }
            finally
            {
                if (keyModule != null)
                {
                    keyModule.Close();
                }
            }
        }

        /// <summary>
        /// Asks the APS contract for its settings over RPC and turns each recognised setting key
        /// into one labelled entry. Keys that match none of the branches add nothing.
        /// </summary>
        private static void ActiveProtectionSystem()
        {
            try
            {
                // Empty payload: the get-settings command takes no arguments here.
                Request apsRpcRequest = new Request
                {
                    Contract = APSContractConstants.Get.ContractName,
                    Command = APSContractConstants.Get.CommandNameGetAPSSettings,
                    Payload = ""
                };

                // Both extra arguments are passed as null. The request JSON and the raw response,
                // possibly null, are logged before any parsing.
                string apsResponse = _rpcClient.MakeRequest(apsRpcRequest.ToJson(), null, null);
                LogUtil.Logger.Info("Response for [" + apsRpcRequest.Contract + "]: [" + apsRpcRequest.Command + "]" +
                                    Environment.NewLine + "request:" + Environment.NewLine + apsRpcRequest.Payload +
                                    "response:" + Environment.NewLine + apsResponse + Environment.NewLine);

                // A null response skips all parsing and adds nothing.
                if (apsResponse != null)
                {
                    // Reads only the envelope's error code first, so a flagged code returns before
                    // the payload is touched.
                    int errorCode = Serialization<Response>.FromJson(apsResponse).ErrorCode;

                    // For a flagged code, UpdateCancelLabel records it under this method's name,
                    // and the method returns without adding APS entries.
                    if (IsServiceRPCNotAavailable(errorCode))
                    {
                        UpdateCancelLabel(errorCode, "ActiveProtectionSystem");
                        return;
                    }

                    // The envelope is parsed again, this time for the payload string that holds
                    // the APS settings JSON.
                    string responsePayload = Serialization<Response>.FromJson(apsResponse).Payload;
                    if (responsePayload != null)
                    {
                        APSSettingsResponse apsRPCResponse =
                            JsonConvert.DeserializeObject<APSSettingsResponse>(responsePayload);
                        // A payload that deserializes to null, or has no SettingList, adds nothing
                        // and skips the success log.
                        if (apsRPCResponse != null && apsRPCResponse.SettingList != null)
                        {
                            // Each setting's Key is compared in turn against the contract's key
                            // constants; at most one branch handles a given entry.
                            foreach (APSSettingsResponse.Setting apsSetting in apsRPCResponse.SettingList)
                            {
                                if (apsSetting.Key == APSContractConstants.Get.szIsAPSEnabled)
                                {
                                    // GetStateValue receives the same Value twice and picks
                                    // between the "On" and "Off" labels. The same call pattern is
                                    // used for every toggle below.
                                    string apsEnable = GetStateValue(apsSetting.Value, apsSetting.Value, "On", "Off");
                                    _settingsDictionary.Add("Features.HardwareSettings.SmartSettings.ActiveProtectionSystem.EnableToggleButton",
                                                    apsEnable);
                                }
                                else if (apsSetting.Key == APSContractConstants.Get.szSensitivitySetting)
                                {
                                    int apsSensitivity;
                                    // A value that does not parse as an integer adds no
                                    // sensitivity entry.
                                    if (Int32.TryParse(apsSetting.Value, out apsSensitivity))
                                    {
                                        // Maps 0 to "High", 1 to "Middle" and 2 to "Low". Any
                                        // other number, such as 3 or -1, leaves the string empty,
                                        // and the check below then skips the entry.
                                        string apsSensitivityToString = string.Empty;
                                        if (apsSensitivity == 0)
                                        {
                                            apsSensitivityToString = "High";
                                        }
                                        else if (apsSensitivity == 1)
                                        {
                                            apsSensitivityToString = "Middle";
                                        }
                                        else if (apsSensitivity == 2)
                                        {
                                            apsSensitivityToString = "Low";
                                        }

                                        if (apsSensitivityToString != string.Empty)
                                        {
                                            _settingsDictionary.Add("Features.HardwareSettings.SmartSettings.ActiveProtectionSystem.ShockDetectionSensitivitySliderBar",
                                                            apsSensitivityToString);
                                        }

                                    }

                                }
                                else if (apsSetting.Key == APSContractConstants.Get.szSensitivityRange)
                                {
                                }
                                else if (apsSetting.Key == APSContractConstants.Get.szAutoDisable)
                                {
                                    string apsIsAutoDisable = GetStateValue(apsSetting.Value, apsSetting.Value, "On", "Off");
                                    _settingsDictionary.Add("Features.HardwareSettings.SmartSettings.ActiveProtectionSystem.IgnoreFrequentRepetitiveShocksToggleButton",
                                                    apsIsAutoDisable);
                                }
                                else if (apsSetting.Key == APSContractConstants.Get.szSnoozeSetting)
                                {
                                    string apsSnoozeEnable = GetStateValue(apsSetting.Value, apsSetting.Value, "On", "Off");
                                    _settingsDictionary.Add("Features.HardwareSettings.SmartSettings.ActiveProtectionSystem.ManuallySuspendAPSToggleButton",
                                                    apsSnoozeEnable);
                                }
                                else if (apsSetting.Key == APSContractConstants.Get.szSnoozeTime)
                                {
                                    // The raw value gets a minutes suffix with no parsing, so "5"
                                    // becomes "5min" and an empty value becomes "min".
                                    _settingsDictionary.Add("Features.HardwareSettings.SmartSettings.ActiveProtectionSystem.ManuallySuspendDurationComboBox",
                                                    apsSetting.Value + "min");
                                }
                                else if (apsSetting.Key == APSContractConstants.Get.szPenSetting)
                                {
                                    string apsPenSetting = GetStateValue(apsSetting.Value, apsSetting.Value, "On", "Off");
                                    _settingsDictionary.Add("Features.HardwareSettings.SmartSettings.ActiveProtectionSystem.SuspendWhenPenInputToggleButton",
                                                    apsPenSetting);
                                }
                                else if (apsSetting.Key == APSContractConstants.Get.szPenDelayTime)
                                {
                                    // The raw value gets a seconds suffix, so "30" becomes "30s".
                                    _settingsDictionary.Add("Features.HardwareSettings.SmartSettings.ActiveProtectionSystem.MinsBeforeEnableAPSWhenPenOutRangeComboBox",
                                                    apsSetting.Value + "s");
                                }
                                else if (apsSetting.Key == APSContractConstants.Get.szTouchSetting)
                                {
                                    string apsTouchSetting = GetStateValue(apsSetting.Value, apsSetting.Value, "On", "Off");
                                    _settingsDictionary.Add("Features.HardwareSettings.SmartSettings.ActiveProtectionSystem.TouchInputEnableToggleButton",
                                                    apsTouchSetting);
                                }
                                else if (apsSetting.Key == APSContractConstants.Get.szPSensorSetting)
                                {
                                    string apsPSensorSetting = GetStateValue(apsSetting.Value, apsSetting.Value, "On", "Off");
                                    _settingsDictionary.Add("Features.HardwareSettings.SmartSettings.ActiveProtectionSystem.HandSensingOnEdgesToggleButton",
                                                    apsPSensorSetting);
                                }
                            }
                            // Logged after the loop, even when no setting key matched.
                            LogUtil.Logger.Info("APS: Deserialize success");
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LogUtil.Logger.Info("ActiveProtectionSystem Exception: " + e.Message);
            }
        }

        /// <summary>
        /// Makes two RPC requests on the power contract: first for capabilities, to record the
        /// highest supported cooling version, then for the current ITS mode details. Entries go
        /// through AddItemForVanNBaiying.
        /// </summary>
        private static void IdeaIntelligentCooling()
        {
            try
            {
                Request itsRequest = new Request
                {
                    Contract = HeartbeatMetrics.Model.Power.ContractConstants.Get.ContractName,
                    Command = HeartbeatMetrics.Model.Power.ContractConstants.Get.CommandNameGetCapability,
                    Payload = ""
                };

                // Same request and log pattern as the APS query, using the get-capability command
                // with an empty payload.
                string response = _rpcClient.MakeRequest(itsRequest.ToJson(), null, null);
                LogUtil.Logger.Info("Response for [" + itsRequest.Contract + "]: [" + itsRequest.Command + "]" +
                                    Environment.NewLine + "request:" + Environment.NewLine + itsRequest.Payload +
                                    "response:" + Environment.NewLine + response + Environment.NewLine);

                // A null capability response skips only this block; execution still falls through
                // to the mode request below.
                if (response != null)
                {
                    int errorCode = Serialization<Response>.FromJson(response).ErrorCode;

                    if (IsServiceRPCNotAavailable(errorCode))
                    {
                        // A flagged error code returns from the whole method, so the mode request
                        // is never sent.
                        UpdateCancelLabel(errorCode, "IdeaIntelligentCooling");
                        return;
                    }

                    string responsePayload = Serialization<Response>.FromJson(response).Payload;
                    if (responsePayload != null)
                    {
                        HeartbeatMetrics.Model.Power.CapabilityResponse capabilityResponse = JsonConvert.DeserializeObject<HeartbeatMetrics.Model.Power.CapabilityResponse>(responsePayload);
                        // If the payload deserializes to null, or has none of the six ITS or
                        // Dispatcher flags, the method returns here. That early return also skips
                        // the mode request below.
                        if (capabilityResponse == null || (capabilityResponse.Capabilities & (HeartbeatMetrics.Model.Power.CapabilityType.ITS3
                            | HeartbeatMetrics.Model.Power.CapabilityType.ITS4
                            | HeartbeatMetrics.Model.Power.CapabilityType.ITS5
                            | HeartbeatMetrics.Model.Power.CapabilityType.DispatcherV2
                            | HeartbeatMetrics.Model.Power.CapabilityType.DispatcherV3
                            | HeartbeatMetrics.Model.Power.CapabilityType.DispatcherV4)) == 0)
                        {
                            return;
                        }

                        // Checks flags from newest to oldest and records only the first match. For
                        // example, capabilities with both ITS4 and DispatcherV2 set record
                        // "DispatcherV2".
                        if ((capabilityResponse.Capabilities & CapabilityType.DispatcherV4) == CapabilityType.DispatcherV4)
                        {
                            AddItemForVanNBaiying("Features.HardwareSettings.Power.ITS.Version", "DispatcherV4");
                        }
                        else if ((capabilityResponse.Capabilities & CapabilityType.DispatcherV3) == CapabilityType.DispatcherV3)
                        {
                            AddItemForVanNBaiying("Features.HardwareSettings.Power.ITS.Version", "DispatcherV3");
                        }
                        else if ((capabilityResponse.Capabilities & CapabilityType.DispatcherV2) == CapabilityType.DispatcherV2)
                        {
                            AddItemForVanNBaiying("Features.HardwareSettings.Power.ITS.Version", "DispatcherV2");
                        }
                        else if ((capabilityResponse.Capabilities & CapabilityType.ITS5) == CapabilityType.ITS5)
                        {
                            AddItemForVanNBaiying("Features.HardwareSettings.Power.ITS.Version", "ITS5");
                        }
                        else if ((capabilityResponse.Capabilities & CapabilityType.ITS4) == CapabilityType.ITS4)
                        {
                            AddItemForVanNBaiying("Features.HardwareSettings.Power.ITS.Version", "ITS4");
                        }
                        else if ((capabilityResponse.Capabilities & CapabilityType.ITS3) == CapabilityType.ITS3)
                        {
                            AddItemForVanNBaiying("Features.HardwareSettings.Power.ITS.Version", "ITS3");
                        }

                        LogUtil.Logger.Info("Idea intelligent cooling: Deserialize success");
                    }
                }

                // IdeaIntelligentCoolingDetails:
                itsRequest = new Request
                {
                    Contract = HeartbeatMetrics.Model.Power.ContractConstants.Get.ContractName,
                    Command = HeartbeatMetrics.Model.Power.ContractConstants.Get.CommandNameGetITSMode,
                    Payload = "{\"settingList\":[{\"key\":\"UISupportGeekMode\",\"value\":\"True\"}]}"
                };

                response = _rpcClient.MakeRequest(itsRequest.ToJson(), null, null);
                LogUtil.Logger.Info("Response for [" + itsRequest.Contract + "]: [" + itsRequest.Command + "]" +
                                    Environment.NewLine + "request:" + Environment.NewLine + itsRequest.Payload +
                                    "response:" + Environment.NewLine + response + Environment.NewLine);

                // A null response here ends the method without adding mode entries.
                if (response != null)
                {
                    int errorCode = Serialization<Response>.FromJson(response).ErrorCode;

                    // A flagged error code records a cancel label under the same method name as
                    // the capability step.
                    if (IsServiceRPCNotAavailable(errorCode))
                    {
                        UpdateCancelLabel(errorCode, "IdeaIntelligentCooling");
                        return;
                    }

                    string responsePayload = Serialization<Response>.FromJson(response).Payload;
                    if (responsePayload != null)
                    {
                        PowerSettingsResponse itsModeResponse = JsonConvert.DeserializeObject<PowerSettingsResponse>(responsePayload);
                        if (itsModeResponse != null)
                        {
                            if (itsModeResponse.ITSMode.HasValue)
                            {
                                // The nullable value's ToString gives the underlying value's text,
                                // which is recorded as the current mode.
                                AddItemForVanNBaiying("Features.HardwareSettings.Power.ITS.CurrentMode", itsModeResponse.ITSMode.ToString());
                            }
                            if (itsModeResponse.IsAutoTransitionEnabled.HasValue)
                            {
                                // Recorded as "On" or "Off" only when the service sent a value; a
                                // missing field adds nothing.
                                AddItemForVanNBaiying("Features.HardwareSettings.Power.ITS.ITSAutoTransition", itsModeResponse.IsAutoTransitionEnabled.GetValueOrDefault() ? "On" : "Off");
                            }

                            if (itsModeResponse.ShowBsmAsQuietBsm.HasValue)
                            {
                                // Only a true value adds an entry; false and missing both add
                                // nothing.
                                if (itsModeResponse.ShowBsmAsQuietBsm.GetValueOrDefault())
                                {
                                    AddItemForVanNBaiying("Features.HardwareSettings.Power.ITS.ShowBsmAsQuietBsm", "True");
                                }
                            }

                            if (itsModeResponse.ShowGeekAsCreator.HasValue)
                            {
                                // Same rule as the quiet-mode flag: only true is recorded, as
                                // "True".
                                if (itsModeResponse.ShowGeekAsCreator.GetValueOrDefault())
                                {
                                    AddItemForVanNBaiying("Features.HardwareSettings.Power.ITS.ShowGeekAsCreator", "True");
                                }
                            }

                            if (itsModeResponse.ErrorCode.HasValue)
                            {
                                // Records the service-reported error code from inside the payload,
                                // which is separate from the envelope code checked above.
                                AddItemForVanNBaiying("Features.HardwareSettings.Power.ITS.ErrorCode", itsModeResponse.ErrorCode.ToString());
                            }

                            LogUtil.Logger.Info("idea intelligent cooling: Deserialize success");
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception from either request or from deserialization is logged here, and
                // entries already added stay in place.
                LogUtil.Logger.Info("IdeaIntelligentCooling Exception: " + e.Message);
            }
        }

    }
}
