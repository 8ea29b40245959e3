/*
 * Gathers noise-related device settings into a flat dictionary of feature keys and text values.
 * GetFeatureMap fills one dictionary by running three collectors in turn: earphone (TWS) settings,
 * speaker and microphone noise cancelling, and the noise driver vendor. Each collector sends JSON
 * requests through an RpcClient and parses the JSON replies with Newtonsoft. Each collector
 * catches its own exceptions, so a failing contract only leaves its keys out and the other
 * collectors still run. A single shared instance comes from GetInstance. The only other state is
 * the _twsConnect flag set during TWS collection.
 */
using System;
using System.Security.Cryptography;
using Microsoft.Win32;
using Evritra.VantageService.Utilities.LogUtil;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.Contract;
using Newtonsoft.Json.Converters;
using System.Diagnostics;
using GarneVel;

namespace SEHeartBeatAddin
{
    /// <summary>
    /// Single-instance collector; callers get it through GetInstance rather than constructing it.
    /// </summary>
    public class NoiseAgent
    {
        /// <summary>
        /// Set to true only when the TWS GetStatus reply reports a call pickup state of "1" or "2";
        /// nothing in this class sets it back to false.
        /// </summary>
        private bool _twsConnect;
        public static NoiseAgent _instance = null;
        private static readonly object _obj = new object();

        /// <summary>
        /// The lock makes the null check and the creation one step, so two threads calling at once
        /// still get the same instance.
        /// </summary>
        public static NoiseAgent GetInstance()
        {
            lock (_obj)
            {
                if (_instance == null)
                {
                    _instance = new NoiseAgent();
                }
                return _instance;
            }
        }

        /// <summary>
        /// The three collectors write disjoint keys (TWS.*,
        /// Sound.Speaker/MicrophoneNoiseCancelling, Sound.MicrophoneNoiseCancellingVendor), so
        /// their order changes only log order and timing, not the result. The returned map can be
        /// empty when every contract fails or reports no ability.
        /// </summary>
        public Dictionary<String, String> GetFeatureMap()
        {
            Stopwatch sw = new Stopwatch();
            sw.Start();
            Dictionary<String, String> map = new Dictionary<string, string>();

            // Collect TWS related features
            GetFeatureState_TWSReleted(ref map);

            // Collect Speaker Noise Cancell 'Ambient Noise Supression'
            GetFeatureState_SpeakerNoiseCancell_MicrophoneNoiseCancell(ref map);

            // Collect Microphone Noise Driver Type
            GetNoiseDriverType(ref map);

            sw.Stop();
            // Integer division logs whole seconds, truncated: 1999 ms is logged as 1 and anything
            // under 1000 ms as 0.
            LogUtil.Logger.Info($"---> Noise Cost Time: {sw.ElapsedMilliseconds / 1000}");
            return map;

        }

        // Microphone/Speaker Noise cancell
        #region [Speaker Noise cancell & Microphone Noise Cancell]
        public void GetFeatureState_SpeakerNoiseCancell_MicrophoneNoiseCancell(ref Dictionary<string, string> map)
        {
            // Two requests run in a fixed order: an ability check that must answer exactly "true"
            // before the status request is sent, then a status request whose payload sets the
            // speaker key and the microphone key independently.
            LogUtil.Logger.Info($"=====> Start NoiseCancelled state collect");
            // A new client is created for each collector run; the same id string is used by every
            // collector in this file.
            RpcClient client = new RpcClient("8EEFA2E8-D033-4A08-A484-139C0B09371D");
            // First, check the ability of given device
            Request getAbilityRequest = new Request()
            {
                Contract = "Vantage.SmartNoiseCancelledAddin",
                Command = "GetNoiseCancelledAbility"
            };
            try
            {
                string response = client.MakeRequest(getAbilityRequest.ToJson());
                LogUtil.Logger.Info($"NoiseCancelled: GetAbility Response: {response}");
                JObject jResponse = JObject.Parse(response);

                // A missing "errorcode" key gives a null token, and ToObject on it throws, which
                // ends in the catch below and skips the status request.
                int errorCode = jResponse["errorcode"].ToObject<int>();
                if (errorCode != 0)
                {
                    LogUtil.Logger.Info($"NoiseCancelled GetAbility ErrorCode is {errorCode}, return");
                    return;
                }
                if (string.IsNullOrEmpty(jResponse["payload"].ToString()))
                {
                    LogUtil.Logger.Info("NoiseCancelled GetAbility return payload is NULL");
                    return;
                }
                string payload = jResponse["payload"].ToString();
                // Only the exact strings "true" and "false" are recognised; any other payload text
                // is treated as out of range and ends the method without a status request.
                if (payload == "true")
                {
                    LogUtil.Logger.Info("NoiseCancelled has ability");
                }
                else if (payload == "false")
                {
                    LogUtil.Logger.Info("NoiseCancelled has no ability, return");
                    return;
                }
                else
                {
                    LogUtil.Logger.Info($"NoiseCancelled Error! Not in range");
                    return;
                }
            }
            catch
            {
                // Any failure in the ability step returns here, so no speaker or microphone key is
                // written.
                LogUtil.Logger.Info($"Waring!!! something crush happened");
                return;
            }

            // Then get the status
            Request getStatusRequest = new Request()
            {
                Contract = "Vantage.SmartNoiseCancelledAddin",
                Command = "GetNoiseCancelledStatus"
            };
            try
            {
                string response = client.MakeRequest(getStatusRequest.ToJson());
                LogUtil.Logger.Info($"NoiseCancelled: GetStatus Response: {response}");
                JObject jResponse = JObject.Parse(response);

                // The payload is itself a JSON string; each field below parses it again with
                // JObject.Parse.
                string payload = jResponse["payload"].ToString();
                if (string.IsNullOrEmpty(payload))
                {
                    LogUtil.Logger.Info("NoiseCancelled GetStatus return payload is NULL");
                    return;
                }

                // Speaker
                bool IsSupportSpeaker = JObject.Parse(payload)["IsSupportSpeaker"].ToObject<bool>();
                bool SpeakerStatus = JObject.Parse(payload)["SpeakerStatus"].ToObject<bool>();
                // The speaker key is written only when the device reports speaker support;
                // SpeakerStatus then picks "On" or "Off".
                if (IsSupportSpeaker == true)
                {
                    if (SpeakerStatus == true)
                    {
                        map["Features.HardwareSettings.Sound.SpeakerNoiseCancelling"] = "On";
                        LogUtil.Logger.Info("Noise Cancelled state: ON");
                    }
                    else
                    {
                        map["Features.HardwareSettings.Sound.SpeakerNoiseCancelling"] = "Off";
                        LogUtil.Logger.Info("Noise Cancelled state: OFF");
                    }
                }
                else
                {
                    LogUtil.Logger.Info("Speaker NoiseCancelled UI is hiden, so do not report");
                }

                // Microphone
                bool page_enable = JObject.Parse(payload)["MicPageEnable"].ToObject<bool>();
                bool IsSupportVoiceIdMode = JObject.Parse(payload)["IsSupportVoiceIdMode"].ToObject<bool>();
                bool IsSupportSharedMode = JObject.Parse(payload)["IsSupportSharedMode"].ToObject<bool>();
                bool IsSupportSpacialMode = JObject.Parse(payload)["IsSupportSpacialMode"].ToObject<bool>();
                int MicrophoneStatus = JObject.Parse(payload)["MicrophoneStatus"].ToObject<int>();

                // All five microphone fields are read before this check, so a missing field throws
                // into the catch even when the page is hidden. Any speaker entry already written
                // stays in the map.
                if (page_enable == false)
                {
                    LogUtil.Logger.Info("MicroPhone NoiseCancelled UI is hidden, so do not report ");
                    return;
                }
                // MicrophoneStatus maps 0 to "Off", 2 to "Normal", and 1, 3, 4 to
                // "MultipleVoices", "VoiceRecognition", "OnlyMyVoice" only when the matching
                // support flag is true. For example, status 3 with IsSupportSpacialMode false
                // writes no key and only logs.
                if (MicrophoneStatus == 0) 
                { 
                   map["Features.HardwareSettings.Sound.MicrophoneNoiseCancelling"] = "Off";
                   LogUtil.Logger.Info("MicroPhone NoiseCancelled state: OFF ");
                }
                else if (MicrophoneStatus == 1)
                {
                    if (IsSupportSharedMode == true)
                    {
                        map["Features.HardwareSettings.Sound.MicrophoneNoiseCancelling"] = "MultipleVoices";
                        LogUtil.Logger.Info("MicroPhone NoiseCancelled state: Multiplevoices");
                    }
                    else
                    {
                        LogUtil.Logger.Info("MicroPhone NoiseCancelled state: Multiplevoices, while UI not show ");
                    }
                }
                else if (MicrophoneStatus == 2) 
                {
                    map["Features.HardwareSettings.Sound.MicrophoneNoiseCancelling"] = "Normal";
                    LogUtil.Logger.Info("MicroPhone NoiseCancelled state: Normal");
                }
                else if (MicrophoneStatus == 3) 
                {
                    if (IsSupportSpacialMode == true)
                    {
                        map["Features.HardwareSettings.Sound.MicrophoneNoiseCancelling"] = "VoiceRecognition";
                        LogUtil.Logger.Info("MicroPhone NoiseCancelled state: Voicerecogntion");
                    }
                    else
                    {
                        LogUtil.Logger.Info("MicroPhone NoiseCancelled state: Voicerecogntion, while UI not show ");
                    }
                }
                else if (MicrophoneStatus == 4) 
                {
                    if (IsSupportVoiceIdMode == true)
                    {
                        map["Features.HardwareSettings.Sound.MicrophoneNoiseCancelling"] = "OnlyMyVoice";
                        LogUtil.Logger.Info("MicroPhone NoiseCancelled state: Onlymyvoice");
                    }
                    else
                    {
                        LogUtil.Logger.Info("MicroPhone NoiseCancelled state: Onlymyvoice, while UI not show ");
                    }
                }
                else
                {
                    // Values outside 0..4 write no microphone key.
                    LogUtil.Logger.Info($"NoiseCancelled GetMicState Error! Not in range");
                }
            }
            catch
            {
                // Exceptions in the status step are swallowed; keys already written before the
                // throw stay in the map.
                LogUtil.Logger.Info($"ERROR!!! NoiseCancelled crush!!!");
            }
            
        }
        #endregion

        /// <summary>
        /// Sends one GetVendorID request and maps the vendor code in the payload to the
        /// MicrophoneNoiseCancellingVendor key. No ability check runs first.
        /// </summary>
        public void GetNoiseDriverType(ref Dictionary<string, string> map)
        {
            LogUtil.Logger.Info($"=====> Start NoiseCancelled driver type collect");
            RpcClient client = new RpcClient("8EEFA2E8-D033-4A08-A484-139C0B09371D");
            // Get vendor ID
            Request getGetDriverTypeRequest = new Request()
            {
                Contract = "Vantage.SmartNoiseCancelledAddin",
                Command = "GetVendorID"
            };
            try
            {
                string response = client.MakeRequest(getGetDriverTypeRequest.ToJson());
                LogUtil.Logger.Info($"NoisedCancelled: Get Driver Type Response: {response}");
                JObject jResponse = JObject.Parse(response);
                int errorCode = jResponse["errorcode"].ToObject<int>();
                if (errorCode != 0)
                {
                    LogUtil.Logger.Info($"NoiseCancelled GetVendorID ErrorCode is {errorCode}, return");
                    return;
                }

                string payload = jResponse["payload"].ToString();
                // The payload is compared as text: "0" means no driver and writes nothing; "1" to
                // "4" write the vendor strings exactly as given below, which may differ from the
                // logged names; anything else writes nothing.
                if (payload == "0")
                {
                    LogUtil.Logger.Info($"No NoiseCancelled driver");
                }
                else if (payload == "1")
                {
                    LogUtil.Logger.Info($"Driver: Elevoc");
                    map["Features.HardwareSettings.Sound.MicrophoneNoiseCancellingVendor"] = "ELEVOC";
                }
                else if(payload == "2")
                {
                    LogUtil.Logger.Info($"Driver: Fudi");
                    map["Features.HardwareSettings.Sound.MicrophoneNoiseCancellingVendor"] = "Fudi";
                }
                else if(payload == "3")
                {
                    LogUtil.Logger.Info($"Driver: AISpeech");
                    map["Features.HardwareSettings.Sound.MicrophoneNoiseCancellingVendor"] = "iSpeech";
                }
                else if(payload == "4")
                {
                    LogUtil.Logger.Info($"Driver: Inhouse");
                    map["Features.HardwareSettings.Sound.MicrophoneNoiseCancellingVendor"] = "inhouse";
                }
                else
                {
                    LogUtil.Logger.Info($"NoiseCancelled GetVendorID Error! Out of range!");
                }
            }
            catch{
                // A parse failure or a missing key ends here with no vendor key written.
                LogUtil.Logger.Info($"Warning! somrthing crush happened!");
            }
        }

        /// <summary>
        /// Runs three requests in order: TWS GetStatus for call pickup and click switch, then a
        /// noise-cancelled ability check, then the noise-cancelled status for the TWS microphone
        /// key. A non-zero error code, an empty payload, or a disconnected state in the first step
        /// returns before the later steps run.
        /// </summary>
        public void GetFeatureState_TWSReleted(ref Dictionary<string, string> map)
        {
            LogUtil.Logger.Info($"=====> Start TWS Releted Feature Collection");
            RpcClient client = new RpcClient("8EEFA2E8-D033-4A08-A484-139C0B09371D");

            // UI PART: Call pickup & Clickswitch
            Request getStateRequest = new Request()
            {
                Contract = "Vantage.SmartEngine.EarphoneTWS",
                Command = "GetStatus"
            };
            try
            {
                string response = client.MakeRequest(getStateRequest.ToJson());
                LogUtil.Logger.Info($"TWS: GetStatus Response: {response}");
                JObject jResponse = JObject.Parse(response);

                // Check error code
                int errorCode = jResponse["errorcode"].ToObject<int>();
                if (errorCode != 0)
                {
                    LogUtil.Logger.Info($"TWS: GetStatus ErrorCode is {errorCode}, return");
                    return;
                }

                // Check payload
                string payload = jResponse["payload"].ToString();
                if (string.IsNullOrEmpty(payload))
                {
                    LogUtil.Logger.Info($"TWS: GetStatus return payload is NULL, return");
                    return;
                }

                // Like the other replies, the payload is a JSON string parsed a second time here.
                JObject payloadJson = JObject.Parse(payload);
                // Call Pick up UI
                String callPickupState = payloadJson["answer_hangup"].ToString();
                // Call pickup state "0" hides the setting and writes nothing, "1" writes "Off",
                // "2" writes "On". Both of the last two also set _twsConnect.
                if (callPickupState == "0")
                {
                    LogUtil.Logger.Info($"TWS: Current UI not show");
                }
                else if (callPickupState == "1")
                {
                    map["Features.HardwareSettings.TWS.Callpickup"] = "Off";
                    _twsConnect = true;
                    LogUtil.Logger.Info($"TWS:Current Callpickup UI is OFF");
                }
                else if (callPickupState == "2")
                {
                    map["Features.HardwareSettings.TWS.Callpickup"] = "On";
                    _twsConnect = true;
                    LogUtil.Logger.Info($"TWS:Current Callpickup UI is ON");
                }
                else
                {
                    LogUtil.Logger.Info($"TWS Error! Callpickup Not in range");
                }

                // Click Switch
                String clickSwitchState = payloadJson["switch"].ToString();
                // Click switch uses the same 0/1/2 scheme as call pickup, but does not touch
                // _twsConnect.
                if (clickSwitchState == "0")
                {
                    LogUtil.Logger.Info($"TWS: Current UI not show");
                }
                else if (clickSwitchState == "1")
                {
                    map["Features.HardwareSettings.TWS.Clickswitch"] = "Off";
                    LogUtil.Logger.Info($"TWS:Current Clickswitch UI is OFF");
                }
                else if (clickSwitchState == "2")
                {
                    map["Features.HardwareSettings.TWS.Clickswitch"] = "On";
                    LogUtil.Logger.Info($"TWS:Current Clickswitch UI is ON");
                }
                else
                {
                    LogUtil.Logger.Info($"TWS Error! Clickswitch Not in range");
                }

                // Only connect_status "2" lets the microphone steps run. Call pickup and click
                // switch keys written above stay in the map even when this returns.
                if (payloadJson["connect_status"].ToString() != "2")
                {
                    LogUtil.Logger.Info($"Current TWS not connected,  ui_show_1 != 2, so no ui, return");
                    return;
                }
                LogUtil.Logger.Info($"Current connected,  ui_show_1 == 2, check ui_show_2");
            }
            catch
            {
                // Unlike the other early exits in this step, the catch does not return, so an
                // exception here still lets the microphone ability and status requests run.
                LogUtil.Logger.Info($"Warning !!! something crush happen when call TWS contract");
            }

            // Get mic status
            client = new RpcClient("8EEFA2E8-D033-4A08-A484-139C0B09371D");
            // First, check the ability of given device
            Request getAbilityRequest = new Request()
            {
                Contract = "Vantage.SmartNoiseCancelledAddin",
                Command = "GetNoiseCancelledAbility"
            };
            // Same ability gate as in GetFeatureState_SpeakerNoiseCancell_MicrophoneNoiseCancell;
            // only the exact payload "true" continues.
            try
            {
                string response = client.MakeRequest(getAbilityRequest.ToJson());
                LogUtil.Logger.Info($"NoiseCancelled: GetAbility Response: {response}");
                JObject jResponse = JObject.Parse(response);

                int errorCode = jResponse["errorcode"].ToObject<int>();
                if (errorCode != 0)
                {
                    LogUtil.Logger.Info($"NoiseCancelled GetAbility ErrorCode is {errorCode}, return");
                    return;
                }
                if (string.IsNullOrEmpty(jResponse["payload"].ToString()))
                {
                    LogUtil.Logger.Info("NoiseCancelled GetAbility return payload is NULL");
                    return;
                }
                string payload = jResponse["payload"].ToString();
                if (payload == "true")
                {
                    LogUtil.Logger.Info("NoiseCancelled has ability");
                }
                else if (payload == "false")
                {
                    LogUtil.Logger.Info("NoiseCancelled has no ability, return");
                    return;
                }
                else
                {
                    LogUtil.Logger.Info($"NoiseCancelled Error! Not in range");
                    return;
                }
            }
            catch
            {
                LogUtil.Logger.Info($"Waring!!! something crush happened");
                return;
            }
            // Then get the status
            client = new RpcClient("8EEFA2E8-D033-4A08-A484-139C0B09371D");
            // A fresh client is created before the status request, just as one was before the
            // ability request.
            Request getStatusRequest = new Request()
            {
                Contract = "Vantage.SmartNoiseCancelledAddin",
                Command = "GetNoiseCancelledStatus"
            };
            try
            {
                string response = client.MakeRequest(getStatusRequest.ToJson());
                LogUtil.Logger.Info($"NoiseCancelled: GetStatus Response: {response}");
                JObject jResponse = JObject.Parse(response);
                string payload = jResponse["payload"].ToString();
                // The GetStatus error code is not read here; only an empty payload stops the
                // method.
                if (string.IsNullOrEmpty(payload))
                {
                    LogUtil.Logger.Info("NoiseCancelled GetStatus return payload is NULL");
                    return;
                }
                JObject payloadJson = JObject.Parse(payload);

                // Microphone NoiseCancell
                String micVoiceIdUiStatus = payloadJson["TwsMicVoiceIDUIStatus"].ToString();
                // TwsMicVoiceIDUIStatus "0" means the setting is not shown, so no TWS microphone
                // key is written; any other value continues.
                if (micVoiceIdUiStatus == "0")
                {
                    LogUtil.Logger.Info($"ui_enable_2 == 0, so currently, ui not show, return");
                    return;
                }

                // IsMicModeVoiceID true writes "On", false writes "Off"; a missing field throws
                // into the catch and writes nothing.
                if (payloadJson["IsMicModeVoiceID"].ToObject<bool>())
                {
                    // on
                    LogUtil.Logger.Info($" TWS NoiseCancell: ON");
                    map["Features.HardwareSettings.TWS.MicNoiseCancelling"] = "On";
                }
                else
                {
                    // off
                    LogUtil.Logger.Info($" TWS NoiseCancell: OFF");
                    map["Features.HardwareSettings.TWS.MicNoiseCancelling"] = "Off";
                }
            }
            catch
            {
                // This is the only failure in the class logged at Error level; the others use
                // Info.
                LogUtil.Logger.Error($"Error! Call contract Crush");
            }

        }
    }
}
