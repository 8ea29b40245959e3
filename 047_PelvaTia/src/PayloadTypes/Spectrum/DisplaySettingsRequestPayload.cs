/*
 * JSON body for set requests, with display settings under "SettingList" and display modes under
 * "ModeList"; the on-change command also reads its duration setting from this type.
 */
using Evritra.VantageService.Utilities.LogUtil;
using Evritra.VantageService.Utilities.SerializeUtil;
using Spectrum.Contract;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace PelvaTia.PayloadTypes.Spectrum
{
    public class DisplaySettingsRequestPayload : Serialization<DisplaySettingsRequestPayload>
    {
        [JsonProperty("SettingList")]
        public SettingList List { get; set; }

        [JsonProperty("ModeList")]
        public DisplayModeList ModeList { get; set; }
    }
}
