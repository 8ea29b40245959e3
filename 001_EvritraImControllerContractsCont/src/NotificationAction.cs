/*
 * Describes an action taken on a notification: its id, an argument string and a plugin name, each
 * as an XML attribute or JSON field.
 */
using System.Xml.Serialization;
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace Evritra.ImController.Contracts.Contracts.SystemManagement.Messaging
{
    [XmlRoot(ElementName = "NotificationAction", Namespace = null)]
    public sealed class NotificationAction : Serialization<NotificationAction>
    {
        [XmlAttribute("notificationId")]
        [JsonProperty("notificationId")]
        public string NotificationID { get; set; }
        [XmlAttribute("notificationArguments")]
        [JsonProperty("notificationArguments")]
        public string NotificationArguments { get; set; }
        /// <summary>
        /// The wire name differs from the property name, so renaming the property keeps the format,
        /// but changing plugin changes it.
        /// </summary>
        [XmlAttribute("plugin")]
        [JsonProperty("plugin")]
        public string PluginName { get; set; }
    }
}
