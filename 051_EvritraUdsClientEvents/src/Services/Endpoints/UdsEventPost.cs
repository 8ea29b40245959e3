/*
 * Top-level request body, a list of bundles under the key "bundles", with a summary that is safe
 * to log.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime;
using System.Text.Json.Serialization;

namespace Evritra.Uds.ClientEvents.Services.Endpoints;

public class UdsEventPost
{
    public UdsEventPost() { }
    public UdsEventPost(IEnumerable<UdsBundle> bundles)
    {
        if (bundles is null)
        {
            throw new ArgumentNullException(nameof(bundles));
        }

        Bundles = bundles;
    }

    [JsonPropertyName("bundles")]
    public IEnumerable<UdsBundle> Bundles { get; set; }

    public string GetSafeDescription()
    {
        // Reports counts only, never event content. A null Bundles yields empty values, and null
        // bundles or event lists add nothing to the sum.
        return $"Bundles: {Bundles?.Count()}. Events: {Bundles?.Sum(x => x?.Events?.Count())}";
    }
}
