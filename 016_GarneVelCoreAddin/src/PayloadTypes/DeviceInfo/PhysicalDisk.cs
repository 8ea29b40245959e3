using Newtonsoft.Json;

namespace GarneVel.CoreAddin.PayloadTypes.DeviceInfo
{
    /// <summary>
    /// One fixed drive of the "Get-DiskInfo" payload.
    /// </summary>
    [JsonObject]
    public sealed class PhysicalDisk
    {
        [JsonProperty("name")] public string Name { get; set; }

        [JsonProperty("format")] public string Format { get; set; }

        [JsonProperty("totalSizeInBytes")] public long TotalSizeInBytes { get; set; }

        [JsonProperty("freeSizeInBytes")] public long FreeSizeInBytes { get; set; }
    }
}
