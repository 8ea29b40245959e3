/*
 * Data object with seven JSON fields for an antenna event: a string status, an integer connection
 * type, an orientation and four corner strings.
 */
using Evritra.VantageService.Utilities.SerializeUtil;

namespace SmartDisplayAddin
{
    [Newtonsoft.Json.JsonObject]
    public class SmartAntennaEventArgs : Serialization<SmartAntennaEventArgs>
    {
        [Newtonsoft.Json.JsonProperty("status")]
        public string Status { get; set; }

        /// <summary>
        /// The C# property name differs from the JSON key; serialization reads and writes
        /// connecttype.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("connecttype")]
        public int SAConnectType { get; set; }

        [Newtonsoft.Json.JsonProperty("orientation")]
        public string Orientation { get; set; }

        [Newtonsoft.Json.JsonProperty("topleft")]
        public string Topleft { get; set; }

        [Newtonsoft.Json.JsonProperty("topright")]
        public string Topright { get; set; }

        [Newtonsoft.Json.JsonProperty("bottomleft")]
        public string Bottomleft { get; set; }

        [Newtonsoft.Json.JsonProperty("bottomright")]
        public string Bottomright { get; set; }
    }
}
