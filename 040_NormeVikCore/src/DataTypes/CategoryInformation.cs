using System.Collections.Generic;
using Evritra.LdeApi.Core.Enums;
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace NormeVik.Core.DataTypes
{
    /// <summary>
    /// One scannable module as the front end lists it: its texts, how the engine loaded it, and its
    /// devices (groups) with their tests.
    /// </summary>
    [JsonObject]
    public class CategoryInformation : Serialization<CategoryInformation>
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("version")]
        public string Version { get; set; }

        [JsonProperty("imageData")]
        public string ImageData { get; set; }

        [JsonProperty("module")]
        public string Module { get; set; }

        [JsonProperty("loadingStatus")]
        public ModuleLoadingStatus LoadingStatus { get; set; }

        [JsonProperty("loadingErrorMessage")]
        public string LoadingErrorMessage { get; set; }

        [JsonProperty("groupList")]
        public List<Group> Groups { get; set; } = new List<Group>();
    }
}
