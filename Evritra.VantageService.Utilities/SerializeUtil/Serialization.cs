using Newtonsoft.Json;

namespace Evritra.VantageService.Utilities.SerializeUtil
{
    /// <summary>
    /// Reads a value of type T from JSON; a contract type derives from it to get its own reader.
    /// </summary>
    public class Serialization<T>
    {
        public static T FromJson(string json)
        {
            return string.IsNullOrEmpty(json) ? default(T) : JsonConvert.DeserializeObject<T>(json);
        }
    }
}
