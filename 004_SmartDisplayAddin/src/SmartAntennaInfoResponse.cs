/*
 * Response object with the same seven JSON keys and field types as SmartAntennaEventArgs, so JSON
 * produced from one can be read into the other. Only the C# name of the connection-type property
 * differs.
 */
using JsonConvert = Newtonsoft.Json.JsonConvert;
using Evritra.VantageService.Utilities.SerializeUtil;

namespace SmartDisplayAddin
{
    /// <summary>
    /// defined response object return to smart engine service(UI)
    /// </summary>
    [Newtonsoft.Json.JsonObject]
    public class SmartAntennaInfoResponse : Serialization<SmartAntennaInfoResponse>
    {
        /// <summary>
        /// Held as a string, unlike the integer value that SmartAntennaScanOvertime stores under
        /// the same status key.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("status")]
        public string Status { get; set; }

        [Newtonsoft.Json.JsonProperty("connecttype")]
        public int Connecttype { get; set; }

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
