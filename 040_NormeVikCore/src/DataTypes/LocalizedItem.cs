/*
 * A key and value pair of localized text, written to JSON as key and value. The empty constructor
 * lets it be built before its properties are set.
 */
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace NormeVik.Core.DataTypes
{
    [JsonObject]
    public class LocalizedItem : Serialization<LocalizedItem>
    {
        public LocalizedItem() { }

        public LocalizedItem(string key, string value)
        {
            Key = key;
            Value = value;
        }

        [JsonProperty("key")]
        public string Key { get; set; }
        [JsonProperty("value")]
        public string Value { get; set; }
    }
}
