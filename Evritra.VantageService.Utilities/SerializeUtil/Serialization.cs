using System.IO;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace Evritra.VantageService.Utilities.SerializeUtil
{
    /// <summary>
    /// Reads and writes a value of type T as JSON or XML; a contract type derives from it to get its own reader.
    /// </summary>
    public class Serialization<T>
    {
        public static T FromJson(string json)
        {
            return string.IsNullOrEmpty(json) ? default(T) : JsonConvert.DeserializeObject<T>(json);
        }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        public string ToXml()
        {
            using (var writer = new StringWriter())
            {
                new XmlSerializer(typeof(T)).Serialize(writer, this);
                return writer.ToString();
            }
        }

        public static T FromXml(string xml)
        {
            using (var reader = new StringReader(xml))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
            }
        }
    }
}
