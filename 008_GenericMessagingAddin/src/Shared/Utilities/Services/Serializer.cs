using Newtonsoft.Json;

namespace GenericMessagingAddin.Shared.Utilities.Services
{
    /// <summary>
    /// Reads the JSON template data of a message, and writes a request payload.
    /// </summary>
    public static class Serializer
    {
        public static string Serialize(object value)
        {
            return JsonConvert.SerializeObject(value);
        }

        public static T Deserialize<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }
    }
}
