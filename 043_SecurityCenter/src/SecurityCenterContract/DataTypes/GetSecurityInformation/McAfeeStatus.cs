/*
 * JSON contract types that carry the security product's state to clients: per-product details,
 * subscription and expiry flags, install statistics and a capability string. Several property
 * names differ from their JSON keys; ApplicationStatus, for example, is sent as
 * mcafeeProductDetails. Enum-typed members are sent as names through StringEnumConverter.
 */
using Newtonsoft.Json;

namespace SecurityCenterContract.DataTypes.GetSecurityInformation
{
    public class McAfeeStatus
    {
        [JsonProperty("mcafeeProductDetails")]
        public McAfeeProductDetails[] ApplicationStatus { get; set; }

        /// <summary>
        /// Sent under its own key next to ApplicationStatus, with the same element type.
        /// </summary>
        [JsonProperty("mcafeeProductDetailsAll")]
        public McAfeeProductDetails[] ApplicationStatusAll { get; set; }

        [JsonProperty("subscriptionStatus")]
        public McAfeeSubscriptionStatus SubscriptionStatus { get; set; }

        [JsonProperty("promotionStatistic")]
        public McAfeePromotionStatistic PromotionStatistic { get; set; }

        /// <summary>
        /// A single string rather than an array; in McAfeeAgent the matching value is a
        /// comma-separated list.
        /// </summary>
        [JsonProperty("additionalCapabilities")]
        public string AdditionalCapabilities { get; set; }
    }

    public class McAfeePromotionStatistic
    {
        [JsonProperty("installDetails")]
        public InstallDetails InstallDetails { get; set; }

        [JsonProperty("statisticDetails")]
        public McAfeeProductDetails[] StatisticDetails { get; set; }
    }

    public class InstallDetails
    {
        [JsonProperty("installDate")]
        public string InstallDate { get; set; }

        [JsonProperty("latestCachedDate")]
        public string LatestCachedDate { get; set; }

        [JsonProperty("liveData")]
        public string LiveData { get; set; }

        /// <summary>
        /// Carried as a string, not a boolean, as are the dates above.
        /// </summary>
        [JsonProperty("svcRunning")]
        public string SVCRunning { get; set; }
    }

    /// <summary>
    /// McAfeeSubscriptionData also writes this type to disk with XmlSerializer. That serializer
    /// ignores the JSON attributes and names elements after the properties.
    /// </summary>
    public class McAfeeSubscriptionStatus
    {
        [JsonProperty("packageDetail")]
        public PackageDetails PackageDetails { get; set; }

        [JsonProperty("registrationDetail")]
        public RegistrationDetails RegistrationDetails { get; set; }

        [JsonProperty("expiryDetail")]
        public ExpiryDetails ExpiryDetails { get; set; }
    }

    public class McAfeeProductDetails
    {
        [JsonProperty("productName")]
        public string ProductName { get; set; }

        [JsonProperty("protectionStatus")]
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public ProtectStatus ProtectionStatus { get; set; }

        [JsonProperty("installationStatus")]
        public string InstallationStatus { get; set; }

        [JsonProperty("productId")]
        public string ProductId { get; set; }

        [JsonProperty("promotionStatisticId")]
        public string PromotionStatisticId { get; set; }

        [JsonProperty("promotionStatisticName")]
        public string PromotionStatisticName { get; set; }

        [JsonProperty("promotionStatisticValue")]
        public string PromotionStatisticValue { get; set; }
    }

    /// <summary>
    /// IsTrial and IsExpired are two of the three flags McAfeeSubscriptionData compares; changes in
    /// the other members here never trigger a save there.
    /// </summary>
    public class ExpiryDetails
    {
        [JsonProperty("isTrial")]
        public bool IsTrial { get; set; }

        [JsonProperty("isExpired")]
        public bool IsExpired { get; set; }

        [JsonProperty("extendedExpired")]
        public string ExtendedExpired { get; set; }

        [JsonProperty("daysSinceExpiry")]
        public int DaysSinceExpiry { get; set; }

        [JsonProperty("daysLeft")]
        public int DaysLeft { get; set; }
    }

    public class RegistrationDetails
    {
        /// <summary>
        /// The third flag used for change detection and the RegistrationStatus metric.
        /// </summary>
        [JsonProperty("isRegistrationComplete")]
        public bool IsRegistrationComplete { get; set; }
    }

    public class PackageDetails
    {
        [JsonProperty("productSuiteName")]
        public string ProductSuiteName { get; set; }

        [JsonProperty("trialUrl")]
        public string TrialUrl { get; set; }
    }
}
