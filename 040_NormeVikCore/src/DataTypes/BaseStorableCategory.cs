/*
 * Stored category record with an id, category information, localized items and a scan date. The
 * DateTimeOffset is hidden from JSON and mirrored by a scanDate string, formatted with this
 * instance's DateTimeFormat. DateTimeFormat and DateFormat are not serialized themselves.
 */
using System;
using System.Globalization;
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace NormeVik.Core.DataTypes
{
    [JsonObject]
    public class BaseStorableCategory : Serialization<BaseStorableCategory>
    {
        /// <summary>
        /// Changing this changes only the written scanDate text; reading ignores it and goes
        /// through DateTimeOffset.Parse.
        /// </summary>
        [JsonIgnore]
        public string DateTimeFormat { get; set; } = "yyyy-MM-dd'T'HH:mm:ss'Z'";

        [JsonIgnore]
        public string DateFormat { get; set; } = "yyyy-MM-dd";

        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("categoryInformation")]
        public CategoryInformation Information { get; set; }

        /// <summary>
        /// Date of when the ScanResult was executed.
        /// </summary>
        [JsonIgnore]
        public DateTimeOffset ScanDate { get; set; }

        [JsonProperty("scanDate")]
        public string XmlScanDateDoNotUSe
        {
            get
            {
                string xmlScanDate = string.Empty;
                if (this.ScanDate != DateTimeOffset.MinValue)
                {
                    xmlScanDate = this.ScanDate.UtcDateTime.ToString(DateTimeFormat, CultureInfo.InvariantCulture);
                }

                return xmlScanDate;
            }

            set
            {
                // Blank input keeps the previous ScanDate, so an unset date written as an empty
                // string reads back as MinValue.
                if (!string.IsNullOrWhiteSpace(value))
                {
                    this.ScanDate = DateTimeOffset.Parse(value);
                }
            }
        }

        [JsonProperty("localizedItems")]
        public LocalizedItem[] LocalizedItems { get; set; }
    }
}
