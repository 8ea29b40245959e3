using System.Collections.Generic;
using Newtonsoft.Json;

namespace UsageReminder.EServicesApi.Warranty.V1.Models
{
    /// <summary>
    /// The support service's warranty answer for one serial number: every warranty period.
    /// </summary>
    public class SupportAPIWarrantyStatus
    {
        [JsonProperty("serial")]
        public string Serial { get; set; }

        [JsonProperty("warranties")]
        public List<WarrantyPeriod> Warranties { get; set; } = new List<WarrantyPeriod>();
    }
}
