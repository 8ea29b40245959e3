/*
 * Shape of a toast activation message, readable as JSON or as an XML element with attributes. The
 * discovery agent reads only the notification id and arguments from it.
 */
using System.Xml.Serialization;
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace DeviceSettingsHeartbeatAddin.Toast
{
    [XmlRoot(ElementName = "NotificationAction", Namespace = null)]
    public sealed class NotificationAction : Serialization<NotificationAction>
    {
        [JsonProperty(PropertyName = "notificationId")]
        [XmlAttribute(AttributeName = "notificationId")]
        public string NotificationID { get; set; }

        [JsonProperty(PropertyName = "notificationArguments")]
        [XmlAttribute(AttributeName = "notificationArguments")]
        public string NotificationArguments { get; set; }

        [JsonProperty(PropertyName = "plugin")]
        [XmlAttribute(AttributeName = "plugin")]
        public string PluginName { get; set; }
    }
}
