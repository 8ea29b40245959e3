/*
 * JSON request naming, by string, the devices on which to recover bad sectors.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace NormeVik.Core.DataTypes
{
    [JsonObject]
    public class RecoverBadSectorsRequest
    {
        [JsonProperty("devices")]
        public List<string> Devices { get; set; }
    }
}
