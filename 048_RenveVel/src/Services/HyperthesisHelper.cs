using System;
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.Messaging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace RenveVel.Services
{
    /// <summary>
    /// Reads a hypothesis setting (e.g. "1_10_24h") from the service's device filter; empty when
    /// the filter has none or cannot be reached.
    /// </summary>
    public static class HyperthesisHelper
    {
        public static string GetHypothesisSetting(string key)
        {
            try
            {
                string payload = JsonConvert.SerializeObject(new { var = "HypothesisGroups." + key });
                Response response = new RpcClientWrapper().SendRequest("Utilities.DeviceFilter", "calc", payload);
                if (response == null || response.ErrorCode != 0 || string.IsNullOrEmpty(response.Payload))
                {
                    return string.Empty;
                }
                JToken result = JObject.Parse(response.Payload)["Result"] ?? JObject.Parse(response.Payload)["result"];
                return result == null || result.Type == JTokenType.Null ? string.Empty : result.ToString();
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Warn($"Get hypothesis setting {key} failed: {ex.Message}");
                return string.Empty;
            }
        }
    }
}
