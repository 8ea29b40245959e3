/*
 * Asks a local RPC service whether the CTA device tag is present. The answer is requested fresh on
 * every read of IsCtaTagEnabled.
 */
using GarneVel;
using Windows.Data.Json;

namespace DraneVo.Utilities
{
    public sealed class CtaTagDetector
    {
        /// <summary>
        /// This is a computed property, so each read makes a new RPC round trip.
        /// </summary>
        public static bool IsCtaTagEnabled => CtaTagExits();

        public static bool UserAgreeInternet { get; set; } = true;

        private static bool CtaTagExits()
        {
            try
            {
                var rpcClient = new RpcClient("8EEFA2E8-D033-4A08-A484-139C0B09371D");
                var payload = new JsonObject{ { "var", JsonValue.CreateStringValue("DeviceTags.System.Profile.CTA") } };
                // The inner payload is sent as a JSON string nested inside the request, not as a
                // nested object; the reply's payload is parsed the same way.
                var request = new JsonObject { { "contract", JsonValue.CreateStringValue("Utilities.DeviceFilter") }, { "command", JsonValue.CreateStringValue("calc") }, { "payload", JsonValue.CreateStringValue(payload.Stringify()) } }.Stringify();
                var reply = rpcClient.MakeRequest(request, null, null);
                var json = JsonObject.Parse(reply);
                var payloadJson = JsonObject.Parse(json["payload"].GetString());
                // Any non-null result means the tag exists. Any exception, such as a failed
                // request or a missing field, ends in the empty catch and returns false.
                return payloadJson["result"].ValueType != JsonValueType.Null;
            }
            catch
            {
            }

            return false;
        }
    }
}
