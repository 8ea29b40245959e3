/*
 * Wraps the context shared by a set of stored events, together with those events, in the shape
 * sent to the server. Each stored record is converted into a UdsEvent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;
using Evritra.Uds.ClientEvents.Model;
using Evritra.Uds.ClientEvents.Services.Repositories;

namespace Evritra.Uds.ClientEvents.Services.Endpoints;

public class UdsBundle
{
    public UdsBundle(BundledEventRecord bundle)
    {
        if (bundle is null)
        {
            throw new ArgumentNullException(nameof(bundle));
        }

        Context = bundle.Context;
        // Select is lazy, so the conversion to UdsEvent reruns each time Events is enumerated.
        Events = bundle.Events.Select(e => new UdsEvent(e));
    }

    public UdsBundle() { }

    [JsonPropertyName("context")]
    public Context Context { get; set; }

    [JsonPropertyName("events")]
    public IEnumerable<UdsEvent> Events { get; set; }
}
