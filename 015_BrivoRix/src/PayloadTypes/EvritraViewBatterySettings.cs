/*
 * Maps a battery-setting JSON object whose keys are braced GUID strings onto named bool
 * properties, wrapped in an outer object under "LvfBatterySetting". The C# property names are the
 * only readable labels, and the keys are written exactly as spelled, letter case included.
 */
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace BrivoRix.PayloadTypes
{
    public class EvritraViewBatterySettings : Serialization<EvritraViewBatterySettings>
    {
        [JsonProperty("LvfBatterySetting")]
        public BatterySettings BatterySetting { get; set; }
    }

    public class BatterySettings : Serialization<BatterySettings>
    {
        /// <summary>
        /// A key missing from the input leaves its property at false, so an absent setting cannot
        /// be told apart from an explicit false.
        /// </summary>
        [JsonProperty("{8cc71746-c25b-40bf-bb64-c273d78ffcc7}")]
        public bool Global { get; set; }

        [JsonProperty("{AE0515B6-50EB-813D-5133-8E7BE0579603}")]
        public bool PrivacyGuard { get; set; }

        [JsonProperty("{56CCCBA7-4E62-CCC3-2AF2-CAB206DB1F1D}")]
        public bool PrivacyAlert { get; set; }

        [JsonProperty("{DD417F46-7763-33FB-3B2E-C94B674B5D08}")]
        public bool PostureWarning { get; set; }

        [JsonProperty("{E7AAA360-60BD-07D8-E135-40F724927839}")]
        public bool EyeCare { get; set; }

        [JsonProperty("{B8085719-8463-F9EB-7954-FD1610AF9C91}")]
        public bool VirtualPresenter { get; set; }

        [JsonProperty("{DC7F3C07-7278-E11A-0C66-9DC0538A0F33}")]
        public bool LowLightEnhancer { get; set; }

        [JsonProperty("{4DDD4FF2-E918-4BC2-B416-A4496F9DB618}")]
        public bool BackgroundBlur { get; set; }

        [JsonProperty("{E8EB9F2A-173A-4CC4-B8A8-8BF900437AF0}")]
        public bool AutoFraming { get; set; }
    }
}
