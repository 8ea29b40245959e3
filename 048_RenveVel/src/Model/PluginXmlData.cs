/*
 * Maps a plugin XML document for XmlSerializer: a PluginXmlData root holds one Resources element,
 * whose LocalizationList element holds Text items, and each Text carries lang and id attributes.
 */
using System.Xml.Serialization;
using Evritra.VantageService.Utilities.SerializeUtil;

namespace RenveVel.Model
{
    [XmlRoot(ElementName = "PluginXmlData", Namespace = null)]
    public sealed class PluginXmlData : Serialization<PluginXmlData>
    {
        #region XML Serialization
        [XmlElement(ElementName = "Resources")]
        public Resources Resources { get; set; }
        #endregion
    }

    [XmlRoot(ElementName = "Resources", Namespace = null)]
    public sealed class Resources
    {
        [XmlArray("LocalizationList")]
        [XmlArrayItem("Text")]
        public Text[] LocalizationList { get; set; }
    }

    [XmlRoot(ElementName = "Text", Namespace = null)]
    public sealed class Text
    {
        [XmlAttribute(AttributeName = "lang")]
        public string Lang { get; set; }

        [XmlAttribute(AttributeName = "id")]
        public string Id { get; set; }

        /// <summary>
        /// [XmlText] binds Value to the element's inner text, so &lt;Text lang="x"
        /// id="y"&gt;Hello&lt;/Text&gt; gives Value "Hello".
        /// </summary>
        [XmlText]
        public string Value { get; set; }
    }
}
