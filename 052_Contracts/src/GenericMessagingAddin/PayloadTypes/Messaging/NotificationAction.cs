using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;
using System.Xml.Serialization;

namespace GenericMessagingAddin.PayloadTypes.Messaging
{
    /// <summary>
    /// Container for single notification IDs, use declared and registered notification classes
    /// </summary>
    [XmlRoot(ElementName = "NotificationAction", Namespace = null)]
    public sealed class NotificationAction : Serialization<NotificationAction>
    {
        /// <summary>
        /// Set with your own notificationID from one of your classes
        /// </summary>
        [JsonProperty("notificationId")]
        [XmlAttribute(AttributeName = "notificationId")]
        public string NotificationID { get; set; }

        /// <summary>
        /// Optional arguments passed to addin. Semantics decided by addin
        /// </summary>
        [JsonProperty("notificationArguments")]
        [XmlAttribute(AttributeName = "notificationArguments")]
        public string NotificationArguments { get; set; }

        /// <summary>
        /// Set with your pluginName.
        /// </summary>
        [JsonProperty("plugin")]
        [XmlAttribute(AttributeName = "plugin")]
        public string PluginName { get; set; }


    }
}
