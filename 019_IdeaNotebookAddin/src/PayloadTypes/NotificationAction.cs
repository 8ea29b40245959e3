/*
 * Carries a notification action that serializes to XML attributes and to JSON properties under the
 * same names: a notification ID, its argument string and a plugin name.
 */
using System.Xml.Serialization;
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace IdeaNotebookAddin.PayloadTypes
{
    [XmlRoot(ElementName="NotificationAction", Namespace=null)]
    public sealed class NotificationAction : Serialization<NotificationAction>
    {
        [XmlAttribute(AttributeName = "notificationId")]
        [JsonProperty("notificationId")]
        public string NotificationID { get; set; }

        [XmlAttribute(AttributeName = "notificationArguments")]
        [JsonProperty("notificationArguments")]
        public string NotificationArguments { get; set; }

        [XmlAttribute(AttributeName = "plugin")]
        [JsonProperty("plugin")]
        public string PluginName { get; set; }
    }
}
