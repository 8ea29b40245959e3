using System.Collections.Generic;
using Newtonsoft.Json;

namespace Evritra.Modern.Contracts.Keyboard
{
    public class SettingList
    {
        [JsonProperty("Items")]
        public List<Setting> Items { get; set; } = new List<Setting>();
    }
}
