/*
 * Header of a scan log summary. It keeps start and end times as DateTimeOffset, while JSON sees
 * them as strings through two wrapper properties. On write, the time is formatted in UTC with
 * DateTimeFormat; on read, the string is parsed back and blank input is ignored. The other members
 * carry machine and version details and the network interfaces.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json;

namespace NormeVik.Core.DataTypes
{
    [JsonObject]
    public sealed class ScanLogSummaryHeader
    {
        [JsonIgnore]
        public DateTimeOffset StartDate { get; set; }

        [JsonProperty("startDate")]
        public string XmlStartDateDoNotUSe
        {
            get => FormatDate(StartDate);
            set
            {
                if (!string.IsNullOrWhiteSpace(value))
                {
                    this.StartDate = DateTimeOffset.Parse(value);
                }
            }
        }

        [JsonIgnore]
        public DateTimeOffset EndDate { get; set; }

        [JsonProperty("endDate")]
        public string XmlEndDateDoNotUSe
        {
            get => FormatDate(EndDate);
            set
            {
                if (!string.IsNullOrWhiteSpace(value))
                {
                    this.EndDate = DateTimeOffset.Parse(value);
                }
            }
        }

        [JsonProperty("machineModel")]
        public string MachineModel { get; set; }

        [JsonProperty("serialNumber")]
        public string SerialNumber { get; set; }

        [JsonProperty("biosVersion")]
        public string BiosVersion { get; set; }

        [JsonProperty("cliVersion")]
        public string CliVersion { get; set; }

        [JsonProperty("pluginVersion")]
        public string PluginVersion { get; set; }

        [JsonProperty("productName")]
        public string ProductName { get; set; }

        /// <summary>
        /// An unset value, MinValue, becomes an empty string. Any other time is first converted to
        /// UTC, so 10:00 at +02:00 becomes 08:00, and is then written with the literal Z.
        /// </summary>
        private string FormatDate(DateTimeOffset dateTime)
        {
            var formattedDateTime = string.Empty;
            if (dateTime != DateTimeOffset.MinValue)
            {
                formattedDateTime = dateTime.UtcDateTime.ToString(DateTimeFormat, CultureInfo.InvariantCulture);
            }

            return formattedDateTime;
        }

        /// <summary>
        /// Changing this format changes both date strings. It must stay readable by
        /// DateTimeOffset.Parse, or a save-and-load round trip fails.
        /// </summary>
        [JsonIgnore]
        public string DateTimeFormat { get; set; } = "yyyy-MM-dd'T'HH:mm:ss'Z'";

        /// <summary>
        /// Starts empty, not null.
        /// </summary>
        [JsonProperty("networkInterfaces")]
        public List<NetworkInterfaceEntry> NetworkInterfaces { get; set; } = new List<NetworkInterfaceEntry>();
    }
}
