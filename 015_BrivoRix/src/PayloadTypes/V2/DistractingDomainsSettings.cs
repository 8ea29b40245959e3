/*
 * Wraps the V1 BlockedDomain list under "blockedDomains"; the list starts empty, so null or
 * missing input leaves it empty.
 */
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace BrivoRix.PayloadTypes.V2
{
    public class DistractingDomainsSettings : Serialization<DistractingDomainsSettings>
    {
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "blockedDomains")]
        public IList<BlockedDomain> Domains { get; set; } = new List<BlockedDomain>();
    }
}
