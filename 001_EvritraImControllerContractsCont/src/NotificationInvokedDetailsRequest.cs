/*
 * Carries the argument string of an invoked notification. In XML the root element is
 * NotificationInvokedDetails, not the class name.
 */
using System.Xml.Serialization;
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace Evritra.ImController.Contracts.Contracts.SystemManagement.Messaging
{
    [XmlRoot(ElementName = "NotificationInvokedDetails", Namespace = null)]
    public sealed class NotificationInvokedDetailsRequest : Serialization<NotificationInvokedDetailsRequest>
    {
        [XmlAttribute("arguments")]
        [JsonProperty("arguments")]
        public string Arguments { get; set; }
    }
}
