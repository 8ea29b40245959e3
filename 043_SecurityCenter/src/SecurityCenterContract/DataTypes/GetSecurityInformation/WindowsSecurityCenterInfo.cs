/*
 * JSON contract for the Security Center section: overall status and error text, flags, single
 * antivirus and firewall entries alongside full lists, and the vendor status block. AntiVirus and
 * Firewall have identical members but stay separate types. ProductDetails pairs a product type
 * with an optional up-to-date flag. Enum-typed members are sent as names through
 * StringEnumConverter.
 */
using System;
using Newtonsoft.Json;

namespace SecurityCenterContract.DataTypes.GetSecurityInformation
{
    public class WindowsSecurityCenterInfo
    {
        /// <summary>
        /// A plain string, unlike the enum-typed product statuses in the entry types below.
        /// </summary>
        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("errorMessage")]
        public string ErrorMessage { get; set; }

        [JsonProperty("mcafeeInstalled")]
        public bool McAfeeInstalled { get; set; }

        [JsonProperty("hide")]
        public bool Hide { get; set; }

        [JsonProperty("antiVirus")]
        public AntiVirus AntiVirus { get; set; }

        /// <summary>
        /// The full list is sent under avList, separate from the single entry above; the same
        /// applies to fwList for firewalls.
        /// </summary>
        [JsonProperty("avList")]
        public AntiVirus[] AntiVirusArray { get; set; }

        [JsonProperty("firewall")]
        public Firewall Firewall { get; set; }

        [JsonProperty("fwList")]
        public Firewall[] FirewallArray { get; set; }
        
        [JsonProperty("mcafeeStat")]
        public McAfeeStatus McAfeeStatus { get; set; }
    }

    public class Firewall
    {
        [JsonProperty("type")]
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public AntiVirusType Type { get; set; }

        [JsonProperty("productName")]
        public string ProductName { get; set; }

        [JsonProperty("productStatus")]
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public ProtectStatus ProductStatus { get; set; }
    }

    public class AntiVirus
    {
        [JsonProperty("type")]
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public AntiVirusType Type { get; set; }

        [JsonProperty("productName")]
        public string ProductName { get; set; }

        [JsonProperty("productStatus")]
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public ProtectStatus ProductStatus { get; set; }
    }

    public class ProductDetails
    {
        [JsonProperty("productType")]
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public ProductType ProductType { get; set; }

        [JsonProperty("productName")]
        public string ProductName { get; set; }

        [JsonProperty("productStatus")]
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public ProtectStatus ProductStatus { get; set; }

        /// <summary>
        /// Nullable here, unlike AntiVirusInfo.IsUpToDate, which is a plain bool.
        /// </summary>
        [JsonProperty("isUpToDate")]
        public bool? IsUpToDate { get; set; }
    }   
}
