/*
 * Wraps RPC calls to the "Vantage.SmartWireless" contract that toggle and query a wireless switch
 * and read Wi-Fi quality. Each method creates its own RpcClientWrapper, sends one Request, logs
 * the request and the raw response payload, and then interprets that payload as JSON. The methods
 * share no state. Every failure, including transport errors and unparsable JSON, is logged and
 * turned into false or null, so callers cannot tell a failed call from a negative answer.
 */
using RenveVel;
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.Messaging;
using Evritra.VantageService.Utilities.LogUtil;
using System;
using Newtonsoft.Json.Linq;
using Evritra.VantageService.Utilities.SerializeUtil;
using RenveVel.PayloadTypes;

namespace RenveVel.Services
{
    public class SmartSwitchAgent : ISmartSwitchAgent
    {
        public bool SetEnableSwitch(bool isEnable)
        {
            RpcClientWrapper client = new RpcClientWrapper();
            // The boolean is sent as the string "1" or "0".
            Request request = new Request { Contract = "Vantage.SmartWireless", Command = "Set-EnableSwitch", Payload = isEnable ? "1" : "0" };

            try
            {
                LogUtil.Logger.Info($"Request:{request.ToIntentedJson()}");

                var response = client.SendRequest(request);

                LogUtil.Logger.Info($"Response payload:{response.Payload}");

                // JObject.Parse throws when the payload is not a JSON object; the catch below then
                // yields false.
                var payloadContent = JObject.Parse(response.Payload);
                if (payloadContent.ContainsKey("status"))
                {
                    var status = payloadContent["status"]?.ToString() ?? string.Empty;
                    // Success means the reported status echoes the request: "enable" for true and
                    // "disable" for false. Any other value, such as "open", returns false.
                    return isEnable ? status == "enable" : status == "disable";
                }

                return false;
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error(ex.Message);
                return false;
            }
        }

        public bool GetActualSwitchStatus()
        {
            RpcClientWrapper client = new RpcClientWrapper();
            Request request = new Request { Contract = "Vantage.SmartWireless", Command = "Get-SwitchStatus", Payload = "" };

            try
            {
                LogUtil.Logger.Info($"Request:{request.ToIntentedJson()}");

                var response = client.SendRequest(request);

                LogUtil.Logger.Info($"Response payload:{response.Payload}");

                var payloadContent = JObject.Parse(response.Payload);

                if (payloadContent.ContainsKey("status"))
                {
                    var status = payloadContent["status"]?.ToString() ?? string.Empty;
                    // Only the exact, case-sensitive value "open" reports true; "close", a missing
                    // key or any other text all give false.
                    if (status == "open")
                    {
                        return true;
                    }
                }
                return false;
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error(ex.Message);
                return false;
            }
        }

        public bool SetActualSwitchStatus(bool isEnable)
        {
            RpcClientWrapper client = new RpcClientWrapper();
            Request request = new Request { Contract = "Vantage.SmartWireless", Command = "Set-SwitchStatus", Payload = isEnable ? "1" : "0" };

            try
            {
                LogUtil.Logger.Info($"Request:{request.ToIntentedJson()}");

                var response = client.SendRequest(request);

                LogUtil.Logger.Info($"Response payload:{response.Payload}");
                var payloadContent = JObject.Parse(response.Payload);

                if (payloadContent.ContainsKey("status"))
                {
                    var status = payloadContent["status"]?.ToString() ?? string.Empty;
                    // Unlike SetEnableSwitch, this command confirms with "open" or "close": a
                    // request for true succeeds only when the status is "open".
                    return isEnable ? status == "open" : status == "close";
                }

                return false;
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error(ex.Message);
                return false;
            }
        }

        public WifiQuality GetWifiQuality()
        {
            RpcClientWrapper client = new RpcClientWrapper();
            Request request = new Request { Contract = "Vantage.SmartWireless", Command = "Get-WifiQuality", Payload = "" };

            try
            {
                LogUtil.Logger.Info($"Request:{request.ToIntentedJson()}");

                var response = client.SendRequest(request);

                LogUtil.Logger.Info($"Response payload:{response.Payload}");

                // The whole payload is deserialized into WifiQuality; a deserialization error is
                // caught below and returns null.
                return Serialization<WifiQuality>.FromJson(response.Payload);
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error(ex.Message);
                // Callers must check for null, which stands for any failed request or parse.
                return null;
            }
        }

    }
}
