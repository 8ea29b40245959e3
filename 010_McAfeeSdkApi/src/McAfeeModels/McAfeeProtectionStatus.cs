/*
 * Classes that System.Xml.Serialization attributes map onto two XML replies: a capability reply
 * rooted at Capability_API and a protection-status reply rooted at mcafeeprotectionstatus. Each
 * property binds to one exact element or attribute name, so mixed casings such as
 * Localized-product-name or package-Id must match the XML exactly. The nested classes mirror the
 * element tree: the status root holds OOBE, application, subscription and promotion sections, and
 * the subscription section holds package, registration and expiry details.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace McAfeeSdkApi.McAfeeModels
{
    /// <summary>
    /// Each child element reports its result only in the API-Status attribute, kept as raw text, so
    /// callers compare strings rather than numbers.
    /// </summary>
    [XmlRoot(ElementName = "Capability_API")]
    public class CapabilityApi
    {
        [XmlElement("LaunchMcAfeeBuy")]
        public ApiStatus LaunchMcAfeeBuy { get; set; }

        [XmlElement("OpenWSSInContext")]
        public ApiStatus OpenWSSInContext { get; set; }
        
    }

    public class ApiStatus
    {
        [XmlAttribute("API-Status")]
        public string status { get; set; }
    }


    [XmlRoot(ElementName = "mcafeeprotectionstatus")]
    public class McAfeeProtectionStatus
    {
        [XmlElement("OOBE")]
        public Oobe OOBE { get; set; }

        [XmlElement("mcafeeApplicationstatus")]
        public McAfeeApplicationList McAfeeApplicationStatus { get; set; }

        [XmlElement("mcafeeSubscriptionstatus")]
        public MSubscriptionStatus McAfeeSubscriptionStatus { get; set; }

        [XmlElement("promotionstatistics")]
        public PromotionStatistics PromotionStatistics { get; set; }
    }

    public class Oobe
    {
        /// <summary>
        /// The serializer parses int attributes: an absent attribute leaves 0, and non-numeric text
        /// makes deserialization fail.
        /// </summary>
        [XmlAttribute(AttributeName = "ready")]
        public int Ready { get; set; }

        [XmlAttribute(AttributeName = "wait-time")]
        public int WaitTime { get; set; }
    }

    public class McAfeeApplicationList
    {
        /// <summary>
        /// Creating the list here keeps Items an empty list, not null, when the element has no
        /// productdetails children.
        /// </summary>
        public McAfeeApplicationList()
        {
            Items = new List<MProductDetails>();
        }
        [XmlElement("productdetails")]
        public List<MProductDetails> Items { get; set; }
    }

    /// <summary>
    /// One shape serves both product entries and promotion entries, and attributes an element lacks
    /// stay null or 0. For example, a product entry without promotion-statistic-ID leaves
    /// PromotionStatisticId null, so readers must check which fields were actually filled.
    /// </summary>
    public class MProductDetails
    {
        [XmlAttribute(AttributeName = "product-name")]
        public string ProductName { get; set; }

        [XmlAttribute(AttributeName = "product-status")]
        public int ProductStatus { get; set; }

        [XmlAttribute(AttributeName = "Localized-product-name")]
        public string LocalizedProductName { get; set; }

        [XmlAttribute(AttributeName = "deep-protection-status")]
        public int DeepProtectionStatus { get; set; }

        [XmlAttribute(AttributeName = "product-id")]
        public string ProductId { get; set; }

        [XmlAttribute(AttributeName = "scheduled-scan-status")]
        public int ScheduledScanStatus { get; set; }

        [XmlAttribute(AttributeName = "promotion-statistic-ID")]
        public string PromotionStatisticId { get; set; }

        /// <summary>
        /// The unprefixed attribute names name and Value are bound here, so any productdetails
        /// element carrying them fills these two properties.
        /// </summary>
        [XmlAttribute(AttributeName = "name")]
        public string PromotionStatisticName { get; set; }

        [XmlAttribute(AttributeName = "Value")]
        public string PromotionStatisticValue { get; set; }
    }


    public class PromotionStatistics
    {
        /// <summary>
        /// Gives the same empty-list default as McAfeeApplicationList, because promotion entries
        /// reuse MProductDetails.
        /// </summary>
        public PromotionStatistics()
        {
            Items = new List<MProductDetails>();
        }
        [XmlElement("productdetails")]
        public List<MProductDetails> Items { get; set; }

        [XmlElement("WSSInstalldetails")]
        public WSSInstallDetails WssInstallDetails { get; set; }
    }

    /// <summary>
    /// Dates and flags are kept as unparsed strings, so a malformed value reaches the caller
    /// unchanged instead of failing deserialization.
    /// </summary>
    public class WSSInstallDetails
    {
        [XmlAttribute(AttributeName = "install-date")]
        public string InstallDate { get; set; }

        [XmlAttribute(AttributeName = "Latest-Cached-Date")]
        public string LatestCachedDate { get; set; }

        [XmlAttribute(AttributeName = "LiveData")]
        public string LiveData { get; set; }

        [XmlAttribute(AttributeName = "SVCRunning")]
        public string SVCRunning { get; set; }
    }

    public class MSubscriptionStatus
    {
        [XmlElement(ElementName = "packagedetails")]
        public MPackageDetails PackageDetails { get; set; }

        [XmlElement(ElementName = "registrationdetails")]
        public MRegistrationDetails RegistrationDetails { get; set; }

        [XmlElement(ElementName = "expirydetails")]
        public MExpiryDetails ExpiryDetails { get; set; }
    }

    public class MExpiryDetails
    {
        /// <summary>
        /// Trial, Expired, DaysSinceExpiry and DaysLeft parse as ints while ExtendedExpired stays a
        /// string, so only the int ones can break deserialization on bad text.
        /// </summary>
        [XmlAttribute(AttributeName = "trial")]
        public int Trial { get; set; }

        [XmlAttribute(AttributeName = "expired")]
        public int Expired { get; set; }

        [XmlAttribute(AttributeName = "extended-expired")]
        public string ExtendedExpired { get; set; }

        [XmlAttribute(AttributeName = "days-since-expiry")]
        public int DaysSinceExpiry { get; set; }

        [XmlAttribute(AttributeName = "days-left")]
        public int DaysLeft { get; set; }
    }

    public class MRegistrationDetails
    {
        [XmlAttribute(AttributeName = "registration-complete-status")]
        public int RegistrationCompleteStatus { get; set; }
    }

    public class MPackageDetails
    {
        /// <summary>
        /// Every package attribute, LCID included, is a string, so this element never triggers
        /// numeric conversion.
        /// </summary>
        [XmlAttribute(AttributeName = "product-suite-name")]
        public string ProductSuiteName { get; set; }

        [XmlAttribute(AttributeName = "Localized-product-suite-name")]
        public string LocalizedProductSuiteName { get; set; }

        [XmlAttribute(AttributeName = "package-Id")]
        public string PackageId { get; set; }

        [XmlAttribute(AttributeName = "Release-Version")]
        public string ReleaseVersion { get; set; }

        [XmlAttribute(AttributeName = "rcode")]
        public string ReleaseCode { get; set; }

        [XmlAttribute(AttributeName = "Affid")]
        public string Affid { get; set; }

        [XmlAttribute(AttributeName = "culture")]
        public string Culture { get; set; }

        [XmlAttribute(AttributeName = "LCID")]
        public string LCID { get; set; }
    }
}
