using System.Xml.Serialization;

namespace Evritra.Modern.CoreTypes.Models.AppTagList
{
    /// <summary>
    /// One machine tag, e.g. Key "System.Os.Preload.DateTime".
    /// </summary>
    public class Tag
    {
        [XmlAttribute("key")]
        public string Key { get; set; }

        [XmlAttribute("value")]
        public string Value { get; set; }
    }
}
