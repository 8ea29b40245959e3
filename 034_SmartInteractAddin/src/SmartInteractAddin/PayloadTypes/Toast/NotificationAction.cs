/*
 * Describes a toast activation (notification id, its arguments and the target plugin). It maps to
 * JSON keys and, through XmlSerializer, to XML attributes of one element.
 */
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;
using System.Xml.Serialization;

namespace SmartInteractAddin.PayloadTypes.Toast
{
    /// <summary>
    /// Namespace = null gives the root element no namespace. The attribute names repeat the JSON
    /// keys, so both forms carry the same three values.
    /// </summary>
    [XmlRoot(ElementName = "NotificationAction", Namespace = null)]
    public sealed class NotificationAction : Serialization<NotificationAction>
    {
        [JsonProperty("notificationId")]
        [XmlAttribute(AttributeName = "notificationId")]
        public string NotificationID { get; set; }

        [JsonProperty("notificationArguments")]
        [XmlAttribute(AttributeName = "notificationArguments")]
        public string NotificationArguments { get; set; }

        [JsonProperty("plugin")]
        [XmlAttribute(AttributeName = "plugin")]
        public string PluginName { get; set; }
    }
}
