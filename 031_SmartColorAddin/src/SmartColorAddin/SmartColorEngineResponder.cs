/*
 * Data classes mapped to JSON with Newtonsoft.Json attributes. Each JsonProperty name is the key
 * used in the JSON text, and members marked JsonIgnore exist only in memory.
 */
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.LogUtil;
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace SmartColorAddin
{
    /// <summary>
    /// Declares no members of its own.
    /// </summary>
    [JsonObject]
    public class SmartDisplayResponse : Serialization<SmartDisplayResponse>
    {
    }

    //{"step":1,"result":true}
    [JsonObject]
    public class StepResult
    {
        [JsonProperty("step")]
        public int Step { set; get; }
        /// <summary>
        /// Never written to or read from JSON.
        /// </summary>
        [JsonIgnore]
        public int Value { set; get; }
        [JsonProperty("result")]
        public bool Result { set; get; }

        /// <summary>
        /// Written as "msgId"; it stays null when the JSON does not contain the key.
        /// </summary>
        [JsonProperty("msgId")]
        public string MessageId { set; get; }
        [JsonProperty("undo")]
        public bool Undo{ set; get; }
    }

    // {"result": false,"steps": [{"step": 1,"result": true},{"step": 2,"result": true}]}
    [JsonObject]
    public class DiagnoseAndFixResponse : Serialization<DiagnoseAndFixResponse>
    {
        [JsonProperty("result")]
        public bool Result { set; get; }

        /// <summary>
        /// Starts as an empty list, so a new instance serializes with an empty steps array rather
        /// than null.
        /// </summary>
        [JsonProperty("steps")]
        public List<StepResult> Steps { get; set; } = new List<StepResult>();

        /// <summary>
        /// A plain field that is left out of JSON and is false unless set in code.
        /// </summary>
        [JsonIgnore]
        public bool IsWorking = false;
    }

    [JsonObject]
    public class SmartDisplayEventArgs : Serialization<SmartDisplayEventArgs>
    {
        [JsonProperty("step")]
        public int Step { get; set; }
        [JsonProperty("status")]
        public int Status { set; get; }
    }
}
