/*
 * Combines the device-info pieces into one JSON object: a gaming flag and device id beside nested
 * BIOS, CPU and device-spec objects from this namespace, and OS and memory types from the external
 * DeviceInfo contract. Serialization nests each part under its own JSON name, and FromJson fills
 * whichever parts are present.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using MemoryInfo = Evritra.VantageService.DeviceInfo.Contract.MemoryInfo;
using OperatingSystemInfo = Evritra.VantageService.DeviceInfo.Contract.OperatingSystemInfo;

namespace GarneVel.CoreAddin.PayloadTypes.DeviceInfo
{
    [JsonObject]
    public sealed class MachineInfo
    {
        [JsonProperty("isGaming")] public bool IsGaming { get; set; }
        [JsonProperty("deviceId")] public string DeviceId { get; set; }

        [JsonProperty("bios")] public BiosInfo Bios { get; set; }

        [JsonProperty("cpu")] public CpuInfo Cpu { get; set; }

        /// <summary>
        /// OperatingSystemInfo and MemoryInfo are aliases for the external contract types, not
        /// local classes.
        /// </summary>
        [JsonProperty("os")] public OperatingSystemInfo Os { get; set; }

        [JsonProperty("deviceSpec")] public DeviceSpecInfo DeviceSpec { get; set; }
        /// <summary>
        /// The JSON name is "memorys" while the property is Memories; payload readers and writers
        /// must use the JSON spelling.
        /// </summary>
        [JsonProperty("memorys")] public IList<MemoryInfo> Memories { get; set; }

        public static MachineInfo FromJson(string jsonPayload)
        {
            return JsonConvert.DeserializeObject<MachineInfo>(jsonPayload);
        }

        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
