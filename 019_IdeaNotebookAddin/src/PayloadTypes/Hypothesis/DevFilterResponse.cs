using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace IdeaNotebookAddin.PayloadTypes.Hypothesis
{
    /// <summary>
    /// Response for dev filter request 
    /// </summary>
    public class DevFilterResponse : Serialization<DevFilterResponse>
    {
        /// <summary>
        /// The result.
        /// </summary>
        [JsonProperty("result")]
        public object Result { get; set; }
    }
}
