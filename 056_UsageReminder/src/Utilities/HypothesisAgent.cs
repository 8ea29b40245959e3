/*
 * Reads one hypothesis group value for a key from the DeviceFilter calc command over RPC.
 */
using System;
using GarneVel;
using Evritra.VantageService.Utilities.LogUtil;
using Newtonsoft.Json.Linq;

namespace UsageReminder.Utilities
{
    public class HypothesisAgent
    {
        private const string RpcClientKey = "<RPC_CLIENT_KEY>";

        public string GetFeatureSetting(string key)
        {
            var groupId = string.Empty;
            try
            {
                var rpcClient = new RpcClient(RpcClientKey);
                var configurationRequest = new Evritra.VantageService.Utilities.Contract.Request()
                {
                    Contract = "Utilities.DeviceFilter",
                    Command = "calc",
                    Payload = "{\"var\":\"HypothesisGroups\"}"
                };

                // The response Payload is parsed as a JSON object.
                var result = JObject.Parse(Evritra.VantageService.Utilities.Contract.Response.FromJson(rpcClient.MakeRequest(configurationRequest.ToJson(), null, null)).Payload);
                // Returns null when the payload lacks "result" or the key. If the request, parsing
                // or lookup throws, the warning is logged and the empty string set above is
                // returned instead.
                groupId = result["result"]?[key]?.ToString();
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.Level.Warn, "VantageService.DeviceFilter calc HypothesisGroups: " + ex.Message);
            }

            return groupId;
        }
    }
}
