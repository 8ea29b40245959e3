/*
 * User and Admin account roles, numbered from 1, so the default value 0 names neither role.
 */
using System.Xml.Schema;
using System.Xml.Serialization;

namespace RenveVel.PayloadTypes
{
    public enum AccountRole
    {
        [XmlEnum(Name = "User")]
        User = 1,
        [XmlEnum(Name = "Admin")]
        Admin = 2,
    }

}
