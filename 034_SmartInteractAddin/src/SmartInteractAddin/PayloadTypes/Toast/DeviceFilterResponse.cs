/*
 * Wire shape for a device-filter reply whose `result` can be any JSON value.
 */
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace SmartInteractAddin.PayloadTypes.Toast
{
    public class DeviceFilterResponse : Serialization<DeviceFilterResponse>
    {
        /// <summary>
        /// Object-typed, so Newtonsoft yields a JToken for objects and arrays, or a primitive
        /// value.
        /// </summary>
        [JsonProperty("result")]
        public object Result { get; set; }
    }
}
