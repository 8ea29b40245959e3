/*
 * Carries the outcome of a messaging request: a three-valued result, a free-text description and a
 * toast id, as XML attributes or JSON fields.
 */
using System.Xml.Serialization;
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Evritra.ImController.Contracts.Contracts.SystemManagement.Messaging
{
    [XmlRoot(ElementName = "MessageRequestResult", Namespace = null)]
    public sealed class MessageRequestResult : Serialization<MessageRequestResult>
    {
        /// <summary>
        /// As an XML attribute, the value is written with its XmlEnum name, so Result.Fail becomes
        /// fail.
        /// </summary>
        [XmlAttribute("result")]
        [JsonProperty("result")]
        [JsonConverter(typeof(StringEnumConverter))]
        public Result Result { get; set; }
        [XmlAttribute("description")]
        [JsonProperty("description")]
        public string Description { get; set; }
        /// <summary>
        /// Id of the toast shown by Trigger-Message; the caller passes it back to Dismiss-Message.
        /// </summary>
        [XmlAttribute("toastDialogId")]
        [JsonProperty("toastDialogId")]
        public string ToastDialogId { get; set; }
    }

    /// <summary>
    /// With this converter, Newtonsoft.Json reads and writes the members as strings instead of
    /// their numbers 0, 1 and 2.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum Result
    {
        [XmlEnum(Name = "success")]
        [JsonProperty("success")]
        Success,
        [XmlEnum(Name = "fail")]
        [JsonProperty("fail")]
        Fail,
        [XmlEnum(Name = "warning")]
        [JsonProperty("warning")]
        Warning
    }
}
