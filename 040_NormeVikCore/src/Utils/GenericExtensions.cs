/*
 * Deep-copies an object through a Newtonsoft JSON round trip, so only serialized members carry
 * over.
 */
using Newtonsoft.Json;

namespace NormeVik.Core.Utils
{
    public static class GenericExtensions
    {
        public static T DeepCopy<T>(this T obj)
        {
            return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(obj));
        }
    }
}
