/*
 * Deserializes a JSON string into T with Newtonsoft.Json, and returns a new T instead when the
 * string is null or empty, deserializes to null, or throws.
 */
using Newtonsoft.Json;

namespace NormeVik.Engine.Extensions
{
    public static class JsonExtensions
    {
        public static T ParsePayload<T>(this string payload) where T : class, new()
        {
            if (string.IsNullOrEmpty(payload))
            {
                return new T();
            }

            try
            {
                return JsonConvert.DeserializeObject<T>(payload) ?? new T();
            }
            catch
            {
                return new T();
            }
        }
    }
}
