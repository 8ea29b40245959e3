/*
 * One diagnose-and-fix step entry. Value keeps the raw notification code, but JsonIgnore leaves it
 * out, so the JSON carries only step, result, msgId and undo.
 */
namespace SmartDisplayAddin
{
    [Newtonsoft.Json.JsonObject]
    public class StepResult
    {
        [Newtonsoft.Json.JsonProperty("step")]
        public int Step { get; set; }
        [Newtonsoft.Json.JsonIgnore]
        public int Value { get; set; }
        [Newtonsoft.Json.JsonProperty("result")]
        public bool Result { get; set; }
        [Newtonsoft.Json.JsonProperty("msgId")]
        public string MessageId { get; set; }

        [Newtonsoft.Json.JsonProperty("undo")]
        public bool Undo { get; set; }
    }
}
