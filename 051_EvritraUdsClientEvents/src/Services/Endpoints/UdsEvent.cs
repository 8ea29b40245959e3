/*
 * Flattens a stored event record into the per-event JSON shape sent to the server. It copies the
 * record's aggregation and the event's action, name, timestamp and data text.
 */
using Evritra.Uds.ClientEvents.Model;
using Evritra.Uds.ClientEvents.Services.Repositories;
using Evritra.Uds.ClientEvents.Utilities;
using System;
using System.Text.Json.Serialization;

namespace Evritra.Uds.ClientEvents.Services.Endpoints;

public class UdsEvent
{
    public UdsEvent(EventRecord eventRecord)
    {
        if (eventRecord is null)
        {
            throw new ArgumentNullException(nameof(eventRecord));
        }

        // eventRecord.Event is used without a check, so a record whose Event is null throws
        // NullReferenceException here.
        this.Aggregation = eventRecord.Aggregation;
        this.Action = eventRecord.Event.Action;
        // Interaction and Action both receive the event's Action, so the payload carries that
        // value under two keys.
        this.Interaction = eventRecord.Event.Action;
        this.Name = eventRecord.Event.Name;
        this.Timestamp = eventRecord.Event.Timestamp;
        this.Data = eventRecord.Event.DataJson;
    }

    public UdsEvent()
    {
    }

    [JsonPropertyName("interaction")]
    public string Interaction { get; set; }

    [JsonPropertyName("action")]
    public string Action { get; set; }

    [JsonPropertyName("name")]
    public string Name { get; set; }

    [JsonPropertyName("timestamp")]
    public DateTime Timestamp { get; set; }

    [JsonPropertyName("aggregation")]
    public Aggregation Aggregation { get; set; }

    /// <summary>
    /// Holds the event's JSON text. The key is left out when the value is null; otherwise
    /// RawJsonConverter writes it.
    /// </summary>
    [JsonPropertyName("data")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    [JsonConverter(typeof(RawJsonConverter))]
    public string Data { get; set; }
}
