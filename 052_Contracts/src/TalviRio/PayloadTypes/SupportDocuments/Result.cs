/*
 * Three outcomes. success is the zero value, so an unset Result field reads as success.
 */
using System.Xml.Serialization;

namespace TalviRio.PayloadTypes.SupportDocuments
{
    public enum Result
    {
        [XmlEnum(Name = "success")]
        success,
        [XmlEnum(Name = "fail")]
        fail,
        [XmlEnum(Name = "warning")]
        warning
    }
}
