/*
 * Risk assessments numbered in rising order from Neutral (0) to HighlySuspicious (4), serialized
 * under lower-case XML names such as "slightly abnormal".
 */
using System.Xml.Serialization;


namespace RenveVel.PayloadTypes
{
    public enum Assessment
    {
        [XmlEnum(Name = "neutral")]
        Neutral = 0,

        [XmlEnum(Name = "slightly abnormal")]
        SlightlyAbnormal,

        [XmlEnum(Name = "abnormal")]
        Abnormal,

        [XmlEnum(Name = "suspicious")]
        Suspicious,

        [XmlEnum(Name = "highly suspicious")]
        HighlySuspicious
    }
}
