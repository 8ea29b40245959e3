using System.IO;
using System.Xml.Serialization;

namespace Rendavan.Engine
{
    /// <summary>
    /// XML text to object and back, with XmlSerializer.
    /// </summary>
    public static class Serializer
    {
        public static T Deserialize<T>(string xml)
        {
            using (StringReader reader = new StringReader(xml))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
            }
        }

        public static string Serialize<T>(T value)
        {
            using (StringWriter writer = new StringWriter())
            {
                new XmlSerializer(typeof(T)).Serialize(writer, value);
                return writer.ToString();
            }
        }
    }
}
