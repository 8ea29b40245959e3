/*
 * Holds one process-wide agent that owns a HumanPresenceDetectionRpcClient and maps string-named
 * operations onto it. The lazily created singleton's constructor calls Initialize, which creates
 * the client, registers its driver callback and subscribes FireSettingsChangedEvent to
 * StatusUpdated. A driver settings change then flows from the client to FireSettingsChangedEvent.
 * That method publishes the settings JSON and then a combined capabilities-and-status JSON that
 * GetHPDStatus builds from two more driver requests. Uninit reverses Initialize under the shared
 * lock. GetSettings first asks a device-filter contract whether zero-touch is allowed and returns
 * null when it is not; otherwise it may switch on a static keep-alive flag when the sensor is
 * CVDSP.
 */
using System;
using System.Collections.Generic;
using GarneVel;
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.EventHub;
using Newtonsoft.Json;
using Evritra.VantageService.Utilities.EventHub.EventArgs;
using System.IO;
using SmartInteractAddin.PayloadTypes.Hypothesis;

namespace SmartInteractAddin.ContractHandlers.ZeroTouch
{
    public class ZeroTouchAgent
    {
        /// <summary>
        /// Lazy&lt;T&gt; in its default mode runs the factory once even under concurrent access,
        /// and GetInstance also reads it under _initLock.
        /// </summary>
        private static Lazy<ZeroTouchAgent> _instance = new Lazy<ZeroTouchAgent>(() => new ZeroTouchAgent());
        private static object _initLock = new object();
        /// <summary>
        /// Reported by IsInit. GetInstance sets it and Uninit clears it, regardless of whether the
        /// client actually connected to the driver.
        /// </summary>
        private static bool _initStatus = false;
        /// <summary>
        /// Process-wide flag read by GetZeroTouchKeepAliveStatus. Once GetSettings sets it to true,
        /// it stays true until SetZeroTouchKeepAliveStatus(false) is called.
        /// </summary>
        private static bool _isNeedKeepAlive = false;

        private HumanPresenceDetectionRpcClient _client;
        public static bool IsInit()
        {
            lock (_initLock)
            {
                return _initStatus;
            }
        }

        /// <summary>
        /// Unsubscribes before disconnecting so no further StatusUpdated reaches this agent. The
        /// singleton itself survives, and a later Initialize creates a new client.
        /// </summary>
        public void Uninit()
        {
            lock (_initLock)
            {
                if (_client != null)
                {
                    _client.StatusUpdated -= FireSettingsChangedEvent;
                    _client.Disconnect();
                    _client = null;
                }
                _initStatus = false;
            }
        }

        /// <summary>
        /// Not locked, so the null check only prevents a second client when calls do not overlap.
        /// The client registers its driver callback before this agent subscribes to StatusUpdated.
        /// </summary>
        public void Initialize()
        {
            if (_client == null)
            {
                _client = new HumanPresenceDetectionRpcClient();
                if (_client != null)
                {
                    _client.RegisterCallback();

                    _client.StatusUpdated += FireSettingsChangedEvent;
                }
            }
        }

        public static ZeroTouchAgent GetInstance()
        {
            lock (_initLock)
            {
                // Every call marks the agent initialised, even after Uninit and including the
                // internal calls from GetHPDStatus. It does not recreate a client that Uninit
                // removed.
                _initStatus = true;
                return _instance.Value;
            }
        }

        public static bool GetZeroTouchKeepAliveStatus()
        {
            return _isNeedKeepAlive;
        }

        public static void SetZeroTouchKeepAliveStatus(bool status)
        {
            LogUtil.Logger.Info(string.Format("ZeroTouch  SetZeroTouchKeepAliveStatus {0}", status));
            _isNeedKeepAlive = status;
            // A keep-alive request is sent on every call, whether status is true or false.
            CommonRequest.RequestKeepAlive();
        }

        public string GetSettings()
        {
            // The device-filter check is an RPC round trip made on every call. Null, not an empty
            // string, signals that zero-touch is not supported.
            if (!DoseARMSupportZeroTouchByHYP())
            {
                LogUtil.Logger.Info("ARM Device don't support ZeroTouch");
                return null;
            }
            // An empty string means there is no client. The client itself returns JSON with
            // errorCode -255 or -1 on failure, never an empty string.
            string request = _client == null ? string.Empty : _client.GetAllSetting();
            if (request != string.Empty)
            {
                if (_client != null)
                {
                    if (!_isNeedKeepAlive)
                    {
                        // IsCVDSP makes another driver query. Because the flag is only updated
                        // while false, a CVDSP result latches keep-alive on.
                        SetZeroTouchKeepAliveStatus(_client.IsCVDSP());
                    }
                }
            }
            return request;
        }

        public string HandleRequest(string request)
        {
            // Returns an empty string when there is no client, or else the client's reply, which
            // is "failed" when the driver call fails.
            return _client == null ? string.Empty : _client.HandleRequest(request);
        }

        public long SetSettings(string itemName, string itemValue)
        {
            // Unknown item names fall through the switch and return 0, the success code.
            long retResult = 0L;
            if (_client == null)
            {
                return -255L;
            }
            switch (itemName)
            {
                case "SetApproachEnabled":
                    // bool.Parse accepts only true or false text in any case and throws
                    // FormatException on anything else. That exception is raised outside the
                    // client's try blocks, so it reaches the caller rather than becoming -1.
                    retResult = _client.SetApproachEnabled(bool.Parse(itemValue));
                    break;
                case "SetApproachDistance":
                    // int.Parse also throws on non-numeric text. Negative numbers pass on to the
                    // int setters, while uint.Parse in the yoga case throws OverflowException for
                    // text such as "-1".
                    retResult = _client.SetApproachDistance(int.Parse(itemValue));
                    break;
                case "SetApproachDistanceAutoAdjust":
                    retResult = _client.SetApproachDistanceAutoAdjust(bool.Parse(itemValue));
                    break;
                case "SetPresenceLeaveEnabled":
                    retResult = _client.SetPresenceLeaveEnabled(bool.Parse(itemValue));
                    break;
                case "SetPresenceLeaveWaitTime":
                    retResult = _client.SetPresenceLeaveWaitTime(int.Parse(itemValue));
                    break;
                case "SetPresenceLeaveCameraAssist":
                    retResult = _client.SetPresenceLeaveCameraAssist(bool.Parse(itemValue));
                    break;
                case "SetPresenceLeaveDistance":
                    retResult = _client.SetPresenceLeaveDistance(int.Parse(itemValue));
                    break;
                case "SetPresenceLeaveDistanceAutoAdjust":
                    retResult = _client.SetPresenceLeaveDistanceAutoAdjust(bool.Parse(itemValue));
                    break;
                case "SetVideoAutoPauseResume":
                    retResult = _client.SetVideoAutoPauseResume(bool.Parse(itemValue));
                    break;
                case "SetEnabledYogaMode":
                    retResult = _client.SetEnabledYogaMode(uint.Parse(itemValue));
                    break;
            }

            return retResult;
        }

        public string GetHPDStatus(string request)
        {
            // The first request fetches the extended capability list. Its keys are stored with a
            // _Supported suffix; for example, payload {"X":"true"} adds "X_Supported":"true".
            var InternalReq = new PayloadTypes.ZeroTouch.InternalRequest
            {
                Command = "Get-ExtendCapabilities",
                Payload = string.Empty
            };
            Dictionary<string, string> capabilitiesAndStatus = new Dictionary<string, string>();
            if (capabilitiesAndStatus == null)
            {
                throw new ArgumentNullException(nameof(capabilitiesAndStatus));
            }
            // Calls go through GetInstance rather than this instance, which also sets the
            // initialised flag.
            string result = ZeroTouchAgent.GetInstance().HandleRequest(InternalReq.ToJson());
            LogUtil.Logger.Info("ZeroTouch CommandGet_ExtendCapabilities " + InternalReq.ToJson() + " " + result);
            // The wrapper returns "failed" instead of null when the call fails; text that does not
            // parse, or a null Payload, is logged and skipped. A key repeated across the two
            // responses still throws.
            if (!string.IsNullOrEmpty(result))
            {
                Dictionary<string, string> dict = null;
                try
                {
                    var internalReqResult = Evritra.VantageService.Utilities.SerializeUtil.Serialization<PayloadTypes.ZeroTouch.InternalResponse>.FromJson(result);
                    dict = JsonConvert.DeserializeObject<Dictionary<string, string>>(internalReqResult.Payload);
                }
                catch (Exception ex)
                {
                    LogUtil.Logger.Info("ZeroTouch CommandGet_ExtendCapabilities parse error: " + ex.Message);
                }
                if (dict != null)
                {
                    foreach (KeyValuePair<string, string> item in dict)
                    {
                        capabilitiesAndStatus.Add(item.Key + "_Supported", item.Value);
                    }
                }
            }
            // The second request fetches the current status. Its keys are stored unchanged, next
            // to the suffixed capability keys.
            PayloadTypes.ZeroTouch.InternalRequest InternalStatusReq = new PayloadTypes.ZeroTouch.InternalRequest
            {
                Command = "Get-HPDStatus",
                Payload = string.Empty
            };
            var statusResult = ZeroTouchAgent.GetInstance().HandleRequest(InternalStatusReq.ToJson());
            LogUtil.Logger.Info("ZeroTouch CommandGet_HPDStatus " + InternalStatusReq.ToJson() + " " + statusResult);
            if (!string.IsNullOrEmpty(statusResult))
            {
                Dictionary<string, string> dict = null;
                try
                {
                    var internalReqResult = Evritra.VantageService.Utilities.SerializeUtil.Serialization<PayloadTypes.ZeroTouch.InternalResponse>.FromJson(statusResult);
                    dict = JsonConvert.DeserializeObject<Dictionary<string, string>>(internalReqResult.Payload);
                }
                catch (Exception ex)
                {
                    LogUtil.Logger.Info("ZeroTouch CommandGet_HPDStatus parse error: " + ex.Message);
                }
                if (dict != null)
                {
                    foreach (KeyValuePair<string, string> item in dict)
                    {
                        capabilitiesAndStatus.Add(item.Key, item.Value);
                    }
                }
            }

            // With no client both replies are empty and the result is "{}". If one reply fails to
            // parse, only the other request's keys appear.
            var responseResult = JsonConvert.SerializeObject(capabilitiesAndStatus);
            LogUtil.Logger.Info("ZeroTouch CommandGet_HPDStatus response " + responseResult);
            return responseResult;
        }

        public bool IsCVDSPZeroTouchSupport()
        {
            // Returns false without a client; otherwise it uses the client's CVDSP-and-Capacity
            // check, which queries the driver.
            bool retResult = _client != null && _client.IsCVDSPZeroTouchSupport();
            return retResult;
        }

        public void Reset()
        {
            if (_client != null)
            {
                LogUtil.Logger.Info("ZeroTouch Reset");
                // Only switches video auto pause/resume off. The returned error code is ignored,
                // and other settings are left unchanged.
                _client.SetVideoAutoPauseResume(false);
            }
        }

        private ZeroTouchAgent()
        {
            Initialize();
        }

        /// <summary>
        /// Runs on the thread-pool task the client starts for each driver update. Exceptions thrown
        /// here are caught and logged by the client's StatusUpdated invoke.
        /// </summary>
        private void FireSettingsChangedEvent(object sender, string e)
        {
            LogUtil.Logger.Info("----------FireSettingsChangedEvent to UI-------");
            var customEvent = new Event
            {
                Name = "SystemManagement.ZeroTouch.SettingsChangedEvent",
                EventArgs = e
            };
            LogUtil.Logger.Info("ZeroTouch ZeroTouchSettingsChangedEvent: " + e);
            EventHelper.FireCustomEvent(customEvent);

            List<string> hpdStatusRequestList = new List<string>()
            {
                "all"
            };
            // Produces the JSON array ["all"].
            var hpdStatusRequest = JsonConvert.SerializeObject(hpdStatusRequestList);

            // Building this event runs GetHPDStatus, so each settings change costs two extra
            // driver round trips before the second event is fired.
            var hpdEvent = new Event
            {
                Name = "SystemManagement.ZeroTouch.HPDSettingsChangedEvent",
                EventArgs = GetHPDStatus(hpdStatusRequest)
            };
            LogUtil.Logger.Info("ZeroTouch ZeroTouchHPDSettingsChangedEvent: " + hpdEvent.EventArgs);
            EventHelper.FireCustomEvent(hpdEvent);
            LogUtil.Logger.Info("----------FireSettingsChangedEvent to UI------- End");
        }

        private bool DoseARMSupportZeroTouchByHYP()
        {
            try
            {
                string contractId = "8EEFA2E8-D033-4A08-A484-139C0B09371D";
                string contract = "Utilities.DeviceFilter";
                string command = "calc";
                string payload = "{\"var\": \"HypothesisGroups.ARMSupportZeroTouch\"}";
                string requestJson = new Request { Contract = contract, Command = command, Payload = payload }.ToJson();

                RpcClient rpcClient = new RpcClient(contractId);
                var result = rpcClient.MakeRequest(requestJson, null, null);

                Response response = Response.FromJson(result);

                DevFilterResponse devFilterResponse = Evritra.VantageService.Utilities.SerializeUtil.Serialization<DevFilterResponse>.FromJson(response.Payload);

                // Result null returns true, treated as allowed. Result text goes through
                // bool.TryParse, so "true" in any case gives true and any other text gives false.
                // A non-string Result fails the cast and, like any RPC or parse error, lands in
                // the catch and gives false.
                if (devFilterResponse.Result != null)
                {
                    bool.TryParse((string)devFilterResponse.Result, out bool outBool);
                    LogUtil.Logger.Info($"DoseARMSupportZeroTouchByHYP:: HYP file result is {outBool}");
                    return outBool;
                }
                else
                {
                    LogUtil.Logger.Info("DoseARMSupportZeroTouchByHYP:: No HYP File, ARM Support ");
                    return true;
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Info("DoseARMSupportZeroTouchByHYP has an exception: " + ex.Message);
                return false;
            }
        }
    }
}
