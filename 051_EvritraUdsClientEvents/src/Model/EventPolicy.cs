/*
 * The root of the policy JSON, a list of per-product policies under "products".
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Evritra.Uds.ClientEvents.Model
{
    public class EventPolicy
    {
        [JsonPropertyName("products")]
        public IEnumerable<ProductPolicy> Products { get; set; }
    }
}
