/*
 * Account states numbered 1 to 3, with XML names equal to the member names; the value 0 matches no
 * member.
 */
using System.Xml.Serialization;

namespace RenveVel.PayloadTypes
{
    public enum AccountState
    {
        [XmlEnum(Name = "NoAccount")]
        NoAccount = 1,
        [XmlEnum(Name = "Trial")]
        Trial = 2,
        [XmlEnum(Name = "Upgraded")]
        Upgraded = 3,
    }
}
