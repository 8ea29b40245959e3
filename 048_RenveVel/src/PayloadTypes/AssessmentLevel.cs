/*
 * Traffic-light levels Green 0, Yellow 1 and Red 2, serialized as lower-case colour names.
 */
using System.Xml.Serialization;

namespace RenveVel.PayloadTypes
{
    public enum AssessmentLevel
    {
        [XmlEnum(Name = "green")]
        Green = 0,

        [XmlEnum(Name = "yellow")]
        Yellow,

        [XmlEnum(Name = "red")]
        Red
    }
}
