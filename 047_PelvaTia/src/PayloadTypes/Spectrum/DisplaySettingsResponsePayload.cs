/*
 * JSON reply holding the current display settings, written under the property name "SettingList".
 */
using Evritra.VantageService.Utilities.LogUtil;
using Evritra.VantageService.Utilities.SerializeUtil;
using Spectrum.Contract;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace PelvaTia.PayloadTypes.Spectrum
{
    public class DisplaySettingsResponsePayload : Serialization<DisplaySettingsResponsePayload>
    {
        [JsonProperty("SettingList")]
        public SettingList List { get; set; }
    }
}
