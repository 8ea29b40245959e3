using System.Collections.Generic;
using System.Xml.Serialization;

namespace Evritra.Modern.CoreTypes.Models.AppTagList
{
    /// <summary>
    /// The installed apps and the machine tags kept in the shared AppsAndTags.xml.
    /// </summary>
    [XmlRoot("AppAndTagCollection")]
    public class AppAndTagCollection
    {
        [XmlArray("Tags"), XmlArrayItem("Tag")]
        public List<Tag> Tags { get; set; } = new List<Tag>();

        [XmlArray("InstalledApps"), XmlArrayItem("InstalledApp")]
        public List<InstalledApp> InstalledApps { get; set; } = new List<InstalledApp>();
    }
}
