/*
 * Models a JSON status whose one flag, stored under the key "showed", records whether a welcome
 * screen has been shown.
 */
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace TalviRio.AutoLaunch.Model
{
    public class NewUiWelcomeStatus : Serialization<NewUiWelcomeStatus>
    {
        [JsonProperty(PropertyName = "showed")]
        public bool Showed { get; set; }
    }
}
