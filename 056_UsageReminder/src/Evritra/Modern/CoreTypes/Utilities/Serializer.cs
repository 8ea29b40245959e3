using System.IO;
using System.Xml.Serialization;

namespace Evritra.Modern.CoreTypes.Utilities
{
    /// <summary>
    /// XML text to object, with XmlSerializer (the shared files such as AppsAndTags.xml).
    /// </summary>
    public static class Serializer
    {
        public static T Deserialize<T>(string xml)
        {
            using (var reader = new StringReader(xml))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
            }
        }
    }
}
