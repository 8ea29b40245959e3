/*
 * Defines enums carried in payloads: threat explanations, WLAN interface states, location
 * permission, notification kinds, operation results and period units. Most members carry XmlEnum
 * names, so XmlSerializer writes and reads exactly that text, independent of later member renames.
 */
using Newtonsoft.Json;
using System.Xml.Serialization;

namespace RenveVel.PayloadTypes
{
    /// <summary>
    /// Values are implicit, counting from 0 in declaration order, so inserting a member shifts the
    /// numbers of every later member wherever the number rather than the name is stored.
    /// </summary>
    public enum Explanation
    {
        [XmlEnum(Name = "ArpSpoofing")]
        ArpSpoofing,

        [XmlEnum(Name = "IpSpoofing")]
        IpSpoofing,

        [XmlEnum(Name = "IcmpRedirect")]
        IcmpRedirect,

        [XmlEnum(Name = "EvilTwin")]
        EvilTwin,

        [XmlEnum(Name = "Honeypot")]
        Honeypot,

        [XmlEnum(Name = "HoneypotPnl")]
        HoneypotPnl,

        [XmlEnum(Name = "NetworkSignature")]
        NetworkSignature,

        [XmlEnum(Name = "WlanSignature")]
        WlanSignature,

        [XmlEnum(Name = "DeviceSignature")]
        DeviceSignature,

        [XmlEnum(Name = "SevereEvilTwin")]
        SevereEvilTwin,

        [XmlEnum(Name = "HttpsSslStripping")]
        HttpsSslStripping,

        [XmlEnum(Name = "HttpsCertificateProxy")]
        HttpsCertificateProxy,

        [XmlEnum(Name = "EapCredentials")]
        EapCredentials,

        [XmlEnum(Name = "CaptivePortal")]
        CaptivePortal,

        [XmlEnum(Name = "OpenSecurityProtocol")]
        OpenSecurityProtocol,
    }

    /// <summary>
    /// No XmlEnum names here, so XmlSerializer uses the member names as written, underscores
    /// included, and renaming a member changes its XML text.
    /// </summary>
    public enum InterfaceState
    {
        Not_ready,
        Connected,
        Ad_hoc_network_formed,
        Disconnecting,
        Disconnected,
        Associating,
        Discovering,
        Authenticating,
    }

    /// <summary>
    /// Values start at 1, so an unset field holding 0 matches no named member and XmlSerializer
    /// rejects it when writing.
    /// </summary>
    public enum LocationPermission
    {
        [XmlEnum(Name = "Allow")]
        Allow = 1,

        [XmlEnum(Name = "Prompt")]
        Prompt = 2,

        [XmlEnum(Name = "Deny")]
        Deny = 3,
    }

    public enum NotificationType
    {
        [XmlEnum(Name = "ConnectedToUnsafeNetwork")]
        ConnectedToUnsafeNetwork,

        [XmlEnum(Name = "UnknownDeviceConnected")]
        UnknownDeviceConnected,

        [XmlEnum(Name = "ApplianceDisconnected")]
        ApplianceDisconnected,

        [XmlEnum(Name = "VulnerableDeviceDetected")]
        VulnerableDeviceDetected,

        [XmlEnum(Name = "HomeNetworkUnsafe")]
        HomeNetworkUnsafe,
    }

    /// <summary>
    /// XmlRoot lets an OperationResult value be serialized on its own as an OperationResult
    /// element.
    /// </summary>
    [XmlRoot(ElementName = "OperationResult")]
    public enum OperationResult
    {
        [XmlEnum(Name = "Success")]
        Success,

        [XmlEnum(Name = "General")]
        General,

        [XmlEnum(Name = "BadInternetConnectivity")]
        BadInternetConnectivity,

        [XmlEnum(Name = "ActivationNotFound")]
        ActivationNotFound,

        [XmlEnum(Name = "LIDNotLoggedIn")]
        LIDNotLoggedIn,

        [XmlEnum(Name = "InvalidToken")]
        InvalidToken,

        [XmlEnum(Name = "InvalidActivationCode")]
        InvalidActivationCode,

        [XmlEnum(Name = "NoLocationPermission")]
        NoLocationPermission,

        [XmlEnum(Name = "TimeStampIncorrect")]
        TimeStampIncorrect,
    }

    public enum PeriodType
    {
        /// <summary>
        /// XML text is lowercase, so "times" and "days" read back as Times and Days, while
        /// capitalized text is not matched.
        /// </summary>
        [XmlEnum(Name = "times")]
        Times,

        [XmlEnum(Name = "days")]
        Days,
    }
}
