using Newtonsoft.Json;

namespace GenericMessagingAddin.Shared.Utilities.Services
{
    /// <summary>
    /// Reads the JSON template data of a message.
    /// </summary>
    public static class Serializer
    {
        public static T Deserialize<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }
    }
}
