using System.Collections.Generic;
using Evritra.Uds.ClientEvents.Services.Repositories;

namespace Evritra.Uds.ClientEvents.Model;

/// <summary>
/// Represents a bundle of client events and the context they are associated with.
/// </summary>
public class BundledEventRecord
{
    public BundledEventRecord() { }

    /// <summary>
    /// Stores the given references as they are; no null checks, so UdsBundle construction throws
    /// later on null Events.
    /// </summary>
    public BundledEventRecord(Context Context, IEnumerable<EventRecord> Events)
    {
        this.Context = Context;
        this.Events = Events;
    }

    /// <summary>
    /// The context data for all the supplied events.
    /// </summary>
    public Context Context { get; set; }

    /// <summary>
    /// The list of client events to be uploaded.
    /// </summary>
    public IEnumerable<EventRecord> Events { get; set; }
}
