/*
 * Describes the JSON document for one diagnostic run history, read and written by Newtonsoft.Json.
 * It holds machine details, start and finish times in both DateTime and integer epoch form, and a
 * list of iterations that nest modules, diagnostics, tests and messages. The validity flags are
 * kept as strings, exactly as they appear in the JSON. Any JSON property with no matching member
 * lands in AdditionalData, which the wired Ethernet address getter searches as a fallback.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Evritra.LdeApi.Core.JsonObjects
{
    [JsonObject]
    public class LogHistory
    {
        [JsonProperty("application_version")]
        public string ApplicationVersion { get; set; }

        [JsonProperty("bios_version")]
        public string BiosVersion { get; set; }

        [JsonProperty("finish_time")]
        public DateTime FinishTime { get; set; }

        [JsonProperty("finish_time_epoch")]
        public int FinishTimeEpoch { get; set; }

        [JsonProperty("iterations")]
        public List<LogHistoryIteration> Iterations { get; set; }

        [JsonProperty("machine_model")]
        public string MachineModel { get; set; }

        [JsonProperty("machine_serial_number")]
        public string MachineSerialNumber { get; set; }

        [JsonProperty("machine_type_model")]
        public string MachineTypeModel { get; set; }

        [JsonProperty("machine_type_model_is_valid")]
        public string MachineTypeModelIsValid { get; set; }

        [JsonProperty("machine_uuid")]
        public string MachineUuid { get; set; }

        [JsonProperty("model_name_is_valid")]
        public string ModelNameIsValid { get; set; }

        [JsonProperty("serial_number_is_valid")]
        public string SerialNumberIsValid { get; set; }

        [JsonProperty("start_time")]
        public DateTime StartTime { get; set; }

        [JsonProperty("start_time_epoch")]
        public int StartTimeEpoch { get; set; }

        [JsonProperty("total_iterations")]
        public int TotalIterations { get; set; }

        /// <summary>
        /// When the "wired_ethernet_mac_address_1" value is null or empty, the getter returns the
        /// text of the first AdditionalData entry whose key starts with
        /// "wired_ethernet_mac_address_", such as a "wired_ethernet_mac_address_2" property that no
        /// member maps. With no such entry, or no AdditionalData at all, it returns null.
        /// Serialization also reads this getter, so the fallback value is written out under the _1
        /// key.
        /// </summary>
        [JsonProperty("wired_ethernet_mac_address_1")]
        public string WiredEthernetMacAddress1
        {
            get
            {
                if (string.IsNullOrEmpty(_wiredEthernetMacAddress1))
                {
                    var macAddress = AdditionalData?
                                .FirstOrDefault(data => data.Key.StartsWith("wired_ethernet_mac_address_"))
                                .Value;

                    return macAddress?.ToString();
                }

                return _wiredEthernetMacAddress1;
            }
            set
            {
                _wiredEthernetMacAddress1 = value;
            }
        }
        private string _wiredEthernetMacAddress1;

        [JsonProperty("wireless_mac_address_1")]
        public string WirelessMacAddress1 { get; set; }

        /// <summary>
        /// The serializer fills this with every JSON property not bound to a member above and
        /// writes them back on serialization, so unknown fields survive a read-and-write round
        /// trip.
        /// </summary>
        [JsonExtensionData]
        public IDictionary<string, JToken> AdditionalData { get; set; }
    }
}
