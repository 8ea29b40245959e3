/*
 * Security configuration checks, with Unknown at -1 and the rest counting up from
 * HardDriveEncryption at 0 to AutomaticUpdatesServiceAvailability at 9. Each XmlEnum name repeats
 * its member name, so the XML text matches ToString(). Inserting a member mid-list shifts the
 * numeric value of every member after it.
 */
using System.Xml.Schema;
using System.Xml.Serialization;

namespace RenveVel.PayloadTypes
{
    public enum ConfigType
    {
        [XmlEnum(Name = "Unknown")]
        Unknown = -1,

        [XmlEnum(Name = "HardDriveEncryption")]
        HardDriveEncryption = 0,
        [XmlEnum(Name = "AppsFromUnknownSources")]
        AppsFromUnknownSources,
        [XmlEnum(Name = "AntiVirusAvailability")]
        AntiVirusAvailability,
        [XmlEnum(Name = "PasswordProtection")]
        PasswordProtection,
        [XmlEnum(Name = "DeveloperMode")]
        DeveloperMode,
        [XmlEnum(Name = "NotActivatedWindows")]
        NotActivatedWindows,
        [XmlEnum(Name = "FirewallAvailability")]
        FirewallAvailability,
        [XmlEnum(Name = "UacNotification")]
        UacNotification,
        [XmlEnum(Name = "SecurityUpdatesAvailability")]
        SecurityUpdatesAvailability,
        [XmlEnum(Name = "AutomaticUpdatesServiceAvailability")]
        AutomaticUpdatesServiceAvailability
    }
}
