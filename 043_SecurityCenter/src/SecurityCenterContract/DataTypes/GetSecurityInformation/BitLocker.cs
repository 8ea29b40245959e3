/*
 * JSON shape for drive encryption status: a list of volumes, each with a name, label, type and
 * encrypted flag.
 */
using Newtonsoft.Json;

namespace SecurityCenterContract.DataTypes.GetSecurityInformation
{
    public class BitLocker
    {
        [JsonProperty("volumeList")]
        public VolumeStatus[] VolumeList { get; set; }
    }

    public class VolumeStatus
    {
        [JsonProperty("volumeName")]
        public string VolumeName { get; set; }

        [JsonProperty("volumeLabel")]
        public string VolumeLabel { get; set; }

        [JsonProperty("volumeType")]
        public string VolumeType { get; set; }

        /// <summary>
        /// Nullable, so the JSON can carry true, false or null.
        /// </summary>
        [JsonProperty("encrypted")]
        public bool? Encrypted { get; set; }
    }
}
