using Newtonsoft.Json;
using System.Collections.Generic;

namespace Evritra.VantageService.DeviceInfo.Contract
{
    /// <summary>
    /// Root device document nesting the other info types; any nested part may be null when its key
    /// is absent.
    /// </summary>
    [JsonObject]
    public sealed class MachineInfo
    {
        [JsonProperty("isGaming")]
        public bool IsGaming { get; set; }

        [JsonProperty("deviceId")]
        public string DeviceId { get; set; }

        [JsonProperty("bios")]
        public BiosInfo Bios { get; set; }

        [JsonProperty("cpu")]
        public CPUInfo Cpu { get; set; }

        [JsonProperty("os")]
        public OperatingSystemInfo Os { get; set; }

        /// <summary>
        /// Absent "memorys" (the key that the device-info producer writes) leaves this null, not empty, so iterate only after a null check.
        /// </summary>
        [JsonProperty("memorys")]
        public IList<MemoryInfo> Memories { get; set; }

        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// Nested objects are built through their own JsonProperty names, so those names must stay
        /// in step.
        /// </summary>
        public static MachineInfo FromJson(string jsonPayload)
        {
            return JsonConvert.DeserializeObject<MachineInfo>(jsonPayload);
        }        
    }
}
