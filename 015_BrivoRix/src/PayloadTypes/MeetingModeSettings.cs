/*
 * Carries meeting settings in which every field is nullable and dropped from the JSON when null,
 * so one object can carry just the settings being changed. For example, {"preview":true} yields
 * Preview = true with the other eight properties null.
 */
using Evritra.VantageService.Utilities.SerializeUtil;
using BrivoRix.Common;
using Newtonsoft.Json;

namespace BrivoRix.PayloadTypes
{
    public class MeetingModeSettings : Serialization<MeetingModeSettings>
    {
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "preview")]
        public bool? Preview {  get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "autoEnable")]
        public bool? AutoEnable { get; set; }
        /// <summary>
        /// Takes a VantageType value and, being nullable, is omitted when unset.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "previewClient")]
        public VantageType? PreviewClient { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "autoFraming")]
        public bool? AutoFraming { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "backgroundBlur")]
        public bool? BackgroundBlur { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "lowLightEnhancer")]
        public bool? LowLightEnhancer { get; set; }
        /// <summary>
        /// The two battery flags use short keys, "lleBatterySetting" and "vpBatterySetting", which
        /// are written exactly as spelled.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "lleBatterySetting")]
        public bool? LLEBatterySetting { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "virtualPresenter")]
        public bool? VirtualPresenter { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "vpBatterySetting")]
        public bool? VPBatterySetting { get; set; }
    }
}
