/*
 * Wraps a list of PhysicalDisk entries under the JSON name "disks" for the disk-info payload,
 * converting through Newtonsoft defaults.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace GarneVel.CoreAddin.PayloadTypes.DeviceInfo
{
    [JsonObject]
    public sealed class DiskInfo
    {
        /// <summary>
        /// Absent from the input, the list stays null and is written back as "disks": null.
        /// </summary>
        [JsonProperty("disks")]
        public IList<PhysicalDisk> Disks { get; set; }

        public static DiskInfo FromJson(string jsonPayload)
        {
            return JsonConvert.DeserializeObject<DiskInfo>(jsonPayload);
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
