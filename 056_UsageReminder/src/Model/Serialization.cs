using Newtonsoft.Json;

namespace UsageReminder.Model
{
    public abstract class Serialization<T>
    {
        /// <summary>
        /// Deserialization from Json string
        /// </summary>
        /// <param name="jsonPayload">The json string</param>
        /// <returns>Target object</returns>
        public static T FromJson(string jsonPayload)
        {
            return JsonConvert.DeserializeObject<T>(jsonPayload);
        }

        /// <summary>
        /// Serialization to Json string
        /// </summary>
        /// <returns>The json string</returns>
        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// Serialization to intended Json string
        /// </summary>
        /// <returns>The json string</returns>
        public string ToIntentedJson()
        {
            return JsonConvert.SerializeObject(this, Formatting.Indented);
        }
    }
}
