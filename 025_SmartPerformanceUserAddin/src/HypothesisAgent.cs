/*
 * Fetches one entry of the HypothesisGroups value by sending the DeviceFilter contract's calc
 * command over RPC, then reading the JSON reply; any exception yields an empty string.
 */
using System;
using Evritra.VantageService.Utilities.Contract;
using Newtonsoft.Json.Linq;

namespace SmartPerformanceUserAddin
{
    class HypothesisAgent
    {
        public static string GetHypothesisSetting(string key)
        {
            var result = string.Empty;
            try
            {
                var myRpcClient = new GarneVel.RpcClient("8EEFA2E8-D033-4A08-A484-139C0B09371D");
                var request = new Request();
                request.Contract = "Utilities.DeviceFilter";
                request.Command = "calc";
                request.Payload = "{\"var\":\"HypothesisGroups\"}";
                var response = myRpcClient.MakeRequest(request.ToJson(), null, null);
                // The payload field holds JSON text, so it is parsed a second time and its result
                // object is indexed by key.
                var values = JObject.Parse(response)["payload"].ToString();
                var hypotheses = JObject.Parse(values)["result"][key].ToString();
                result = hypotheses;
            }
            catch (Exception)
            {
            }
            return result;
        }
    }
}
