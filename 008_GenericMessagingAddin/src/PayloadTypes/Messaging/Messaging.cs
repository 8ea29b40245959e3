/*
 * Enums used in messaging payloads. Each XmlEnum attribute gives a member a lower-case XML name,
 * such as High serialized as "high". MessageOrigin, MessagePriority, MessageType and
 * MessageActionType carry only these XML names.
 */
using System.Xml.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace GenericMessagingAddin.PayloadTypes.Messaging
{
    public enum MessageOrigin
    {
        [XmlEnum(Name = "offer")]
        Offer,

        [XmlEnum(Name = "notification")]
        Notification
    }


    public enum MessagePriority
    {
        [XmlEnum(Name = "high")]
        High,

        [XmlEnum(Name = "medium")]
        Medium,

        [XmlEnum(Name = "low")]
        Low
    }


    public enum MessageType
    {
        [XmlEnum(Name = "livetile")]
        LiveTile,

        [XmlEnum(Name = "toast")]
        Toast,

        [XmlEnum(Name = "criticalalert")]
        CriticalAlert,

        [XmlEnum(Name = "inappmessage")]
        InAppMessage,

        [XmlEnum(Name = "inappadvertisement")]
        InAppAdvertisement
    }

    public enum MessageActionType
    {
        [XmlEnum(Name = "webaddress")]
        WebAddress,

        [XmlEnum(Name = "protocol")]
        Protocol,

        [XmlEnum(Name = "installeditem")]
        InstalledItem,

        [XmlEnum(Name = "other")]
        Other,
    }


    /// <summary>
    /// StringEnumConverter makes Json.NET write Result by member name, such as "Success", instead
    /// of its number. XML uses the lower-case names below, such as "success".
    /// </summary>
    [JsonConverterAttribute(typeof(StringEnumConverter))]
    public enum Result
    {
        [XmlEnum(Name = "success")]
        Success,

        [XmlEnum(Name = "fail")]
        Fail,

        [XmlEnum(Name = "warning")]
        Warning
    }


    /// <summary>
    /// Carries no XmlEnum names, so XmlSerializer writes the member names as they are; NotSet is
    /// first and so has the value 0.
    /// </summary>
    public enum Preference
    {
        NotSet,

        Enabled,

        Disabled
    }
}
