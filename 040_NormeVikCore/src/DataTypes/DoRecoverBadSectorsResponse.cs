/*
 * JSON reply of a bad-sector recovery, with one RecoverBadSectorsResponse per device. The list is
 * null until it is set.
 */
using System.Collections.Generic;
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace NormeVik.Core.DataTypes
{
    [JsonObject]
    public class DoRecoverBadSectorsResponse : Serialization<DoRecoverBadSectorsResponse>
    {
        [JsonProperty("devices")]
        public List<RecoverBadSectorsResponse> Devices { get; set; }
    }
}
