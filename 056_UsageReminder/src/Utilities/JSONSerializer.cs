using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;

namespace UsageReminder.Utilities
{
    /// <summary>
    /// JSON text to a [DataContract] object, with DataContractJsonSerializer.
    /// </summary>
    public static class JSONSerializer
    {
        public static T DeSerialize<T>(string json)
        {
            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(json)))
            {
                return (T)new DataContractJsonSerializer(typeof(T)).ReadObject(stream);
            }
        }
    }
}
