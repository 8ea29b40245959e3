using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace RenveVel.Utilities
{
    public static class JsonUtil
    {
        /// <summary>
        /// The JSON indented for the log; text that is not JSON comes back as it is.
        /// </summary>
        public static string Prettify(string json)
        {
            try
            {
                return JToken.Parse(json).ToString(Formatting.Indented);
            }
            catch (JsonException)
            {
                return json;
            }
        }
    }
}
