/*
 * Overall scan outcome with a final result code and its description. The scan date is held as a
 * DateTimeOffset that JSON skips, and it is written and read only as a formatted string under the
 * ScanDate key.
 */
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;
using System;
using System.Globalization;

namespace NormeVik.Core.DataTypes
{
    [JsonObject]
    public class BaseScanSummary : Serialization<BaseScanSummary>
    {
        [JsonProperty("result")]
        public OverallResultType Result { get; set; }

        [JsonProperty("finalResultCode")]
        public string FinalResultCode { get; set; }

        [JsonProperty("finalResultCodeDescription")]
        public string FinalResultCodeDescription { get; set; }

        /// <summary>
        /// Date of when the ScanResult was executed.
        /// </summary>
        [JsonIgnore]
        public DateTimeOffset ScanDate { get; set; }

        [JsonProperty("ScanDate")]
        public string XmlStartDateDoNotUSe
        {
            get
            {
                // The Z is a literal, so the value is converted to UTC first: 14:00 at +02:00 is
                // written as 12:00:00Z.
                const string format = "yyyy-MM-dd'T'HH:mm:ss'Z'";
                string xmlStartDate = string.Empty;
                // An unset date (MinValue) is written as an empty string, not a year-1 timestamp.
                if (this.ScanDate != DateTimeOffset.MinValue)
                {
                    xmlStartDate = this.ScanDate.UtcDateTime.ToString(format, CultureInfo.InvariantCulture);
                }

                return xmlStartDate;
            }

            set
            {
                // Null or blank text leaves ScanDate unchanged; other text is parsed with the
                // current culture, and malformed text throws FormatException.
                if (!string.IsNullOrWhiteSpace(value))
                {
                    this.ScanDate = DateTimeOffset.Parse(value);
                }
            }
        }
    }
}
