using System.Collections.Generic;
using System.Xml.Serialization;

namespace GenericMessagingAddin.Shared
{
    /// <summary>
    /// The add-in's configuration file (config.xml): message categories and their throttling,
    /// localized strings, the cloud side (CMS digests, the key that signs them) and revoked messages.
    /// </summary>
    [XmlRoot("AddinConfiguration")]
    public class AddinConfiguration
    {
        [XmlArray("Categories"), XmlArrayItem("Category")]
        public List<CategoryItem> CategoryList { get; set; } = new List<CategoryItem>();

        [XmlArray("Localizations"), XmlArrayItem("String")]
        public List<LocalizationItem> LocalizationList { get; set; } = new List<LocalizationItem>();

        [XmlElement("Cloud")]
        public CloudConfiguration CloudConfiguration { get; set; } = new CloudConfiguration();

        [XmlArray("Revoked"), XmlArrayItem("Message")]
        public List<string> RevokedItemList { get; set; } = new List<string>();

        public class CategoryItem
        {
            [XmlAttribute("id")] public string CategoryId { get; set; }
            [XmlAttribute("sessionDuration")] public string SessionDuration { get; set; }
            [XmlAttribute("sessionSpacing")] public string SessionSpacing { get; set; }
            [XmlAttribute("perSession")] public string PerSession { get; set; }
        }

        public class LocalizationItem
        {
            [XmlAttribute("appId")] public string AppId { get; set; }
            [XmlAttribute("lang")] public string Lang { get; set; }
            [XmlAttribute("id")] public string Id { get; set; }
            [XmlText] public string Data { get; set; }
        }
    }

    public class CloudConfiguration
    {
        [XmlArray("CmsDigests"), XmlArrayItem("Digest")]
        public List<CmsDigestItem> CmsDigests { get; set; } = new List<CmsDigestItem>();

        /// <summary>Base64 of the P-384 public key (ECCPUBLICBLOB) that signs the digests.</summary>
        [XmlElement("MessagePublicKey")]
        public string MessagePublicKey { get; set; }

        public class CmsDigestItem
        {
            [XmlAttribute("name")] public string Name { get; set; }
        }
    }
}
