using System.Xml.Serialization;

namespace Evritra.Modern.CoreTypes.Models.AppTagList
{
    /// <summary>
    /// One installed app: its package name and version.
    /// </summary>
    public class InstalledApp
    {
        [XmlAttribute("displayName")]
        public string DisplayName { get; set; }

        [XmlAttribute("version")]
        public string Version { get; set; }
    }
}
