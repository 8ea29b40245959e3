/*
 * XML-serializable license holding an expiry date, written and read through ExpiresAtString as
 * "yyyy-MM-dd" text. Any time of day is dropped on write, and text in another format throws on
 * read.
 */
using Evritra.VantageService.Utilities.SerializeUtil;
using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Xml.Serialization;

namespace GenericMessagingAddin.Utilities
{
    public class VantageDeveloperLicense : Serialization<VantageDeveloperLicense>
    {
        [XmlIgnore]
        public DateTime ExpiredAt { get; set; }

        [XmlElement("ExpiredAt")]
        public string ExpiresAtString
        {
            get => ExpiredAt.ToString("yyyy-MM-dd");
            set => this.ExpiredAt = DateTime.ParseExact(value, "yyyy-MM-dd", CultureInfo.InvariantCulture);
        }
    }
}
