/*
 * Enums for download and install state, installer URL kind and install context; XmlEnum attributes
 * fix each member's XML text to its own name during serialization.
 */
using System.Xml.Serialization;

namespace Telrevex.DataTypes
{
    public enum GenericDownloadAndInstallStatus
    {
        Idle,

        Downloading,

        Installing
    }

    public enum UrlType
    {
        [XmlEnum("Dynamic")]
        Dynamic,

        [XmlEnum("Fixed")]
        Fixed
    }

    public enum InstallContext
    {
        [XmlEnum("System")]
        System,

        [XmlEnum("User")]
        User,

        [XmlEnum("Admin")]
        Admin
    }
}
