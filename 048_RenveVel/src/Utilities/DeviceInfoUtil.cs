/*
 * Asks a local RPC service for device information and flattens the reply into a JObject with
 * d_-prefixed keys plus a UTC timestamp. A reply without "payload", or any failure along the way,
 * gives an empty JObject.
 */
using GarneVel;
using Evritra.VantageService.Utilities.Contract;
using Newtonsoft.Json.Linq;
using System;
using System.Globalization;

namespace RenveVel.Utilities
{
    public class DeviceInfoUtil
    {
        public static JObject GetDeviceInfo()
        {
            JObject deviceInfoJson = new JObject();
            try
            {
                RpcClient client = new RpcClient("8EEFA2E8-D033-4A08-A484-139C0B09371D");
                var request = new Request()
                {
                    Contract = "VantageService.DeviceInfo",
                    Command = "Get-DeviceInfo",
                    Payload = string.Empty
                };
                string responseJson = client.MakeRequest(request.ToJson());
                // The reply is parsed twice: first the envelope, then the payload text, which is
                // itself JSON.
                JObject response = JObject.Parse(responseJson);
                if (!response.ContainsKey("payload"))
                {
                    return deviceInfoJson;
                }

                // ToString turns either a JSON string or a nested object into text that can be
                // parsed again.
                var payloadJObj = JObject.Parse(response["payload"].ToString());

                // Any missing nested field, such as os.version, raises an exception here, before
                // the assignment. The caught result therefore stays empty and is never partly
                // filled.
                deviceInfoJson = new JObject
                {
                    ["d_os"] = payloadJObj["os"]["name"].ToString(),
                    ["d_osver"] = payloadJObj["os"]["version"].ToString(),
                    ["d_lang"] = payloadJObj["os"]["locale"].ToString(),
                    ["d_geo"] = payloadJObj["os"]["geo"].ToString(),
                    ["d_brand"] = payloadJObj["bios"]["brand"].ToString(),
                    ["d_subbrand"] = payloadJObj["bios"]["subBrand"].ToString(),
                    ["d_fam"] = payloadJObj["bios"]["family"].ToString(),
                    ["d_mtm"] = payloadJObj["bios"]["mtm"].ToString(),
                    ["d_id"] = payloadJObj["deviceId"].ToString(),
                    ["d_time"] = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss",CultureInfo.InvariantCulture)
                };
            }
            catch(Exception)
            {
            }
            return deviceInfoJson;
        }
    }
}
