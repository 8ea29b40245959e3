/*
 * Defines the raw event a client logs and the checks it must pass before logging. Every
 * constructor that takes arguments stamps Timestamp with the current UTC time, and those that take
 * a dictionary serialize it into DataJson. The single-event Validate runs its checks in a fixed
 * order and stops at the first failure, either throwing or returning false. The collection
 * overload caps the count and then validates each item, always throwing.
 */
using Evritra.Uds.ClientEvents.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Json.Serialization;

namespace Evritra.Uds.ClientEvents.Model;

/// <summary>
/// Raw client event format as defined by API documentation
/// </summary>
public class ClientEvent
{
    /// <summary>
    /// Leaves every string null and Timestamp at DateTime.MinValue.
    /// </summary>
    public ClientEvent() { }

    public ClientEvent(
        string action,
        string name)
    {
        Action = action;
        Name = name;

        // DateTime normalized to UTC
        Timestamp = DateTime.UtcNow;
    }

    public ClientEvent(string action, string name, string group)
    {
        Action = action;
        Name = name;
        Group = group;

        // DateTime normalized to UTC
        Timestamp = DateTime.UtcNow;
    }
    public ClientEvent(
        string action,
        string name,
        Dictionary<string, string> data) : this(action, name)
    {
        // The dictionary is stored already serialized, so Validate measures its size as a string.
        DataJson = JsonTools.Serialize(data);
    }

    public ClientEvent(
        string action,
        string name,
        string group,
        Dictionary<string, string> data) : this(action, name, group)
    {
        DataJson = JsonTools.Serialize(data);
    }

    [JsonPropertyName("action")]
    public string Action { get; set; }

    [JsonPropertyName("name")]
    public string Name { get; set; }

    [JsonPropertyName("group")]
    public string Group { get; set; }

    [JsonPropertyName("timestamp")]
    public DateTime Timestamp { get; set; }

    [JsonPropertyName("dataJson")]
    public string? DataJson { get; set; }

    public static bool Validate(ClientEvent item, bool throwIfInvalid = true)
    {
        if (item == null)
        {
            if (!throwIfInvalid)
            {
                return false;
            }

            throw new ArgumentNullException(nameof(item));
        }

        // Action and Name are required: null and empty both fail, but a whitespace-only value
        // passes.
        if (string.IsNullOrEmpty(item.Action))
        {
            if (!throwIfInvalid)
            {
                return false;
            }

            throw new ArgumentNullException(nameof(item.Action));
        }

        if (string.IsNullOrEmpty(item.Name))
        {
            if (!throwIfInvalid)
            {
                return false;
            }

            throw new ArgumentNullException(nameof(item.Name));
        }

        if (item.Action.Length > Constants.MaxEventPropertyCharLength)
        {
            if (!throwIfInvalid)
            {
                return false;
            }

            throw new ArgumentOutOfRangeException($"Provided action type exceeds the maximum length of {Constants.MaxEventPropertyCharLength} characters.");
        }

        if (item.Name.Length > Constants.MaxEventPropertyCharLength)
        {
            if (!throwIfInvalid)
            {
                return false;
            }
            throw new ArgumentOutOfRangeException($"Provided name exceeds the maximum length of {Constants.MaxEventPropertyCharLength} characters.");
        }

        // Group is optional, so null, empty or whitespace skips the length check.
        if (!string.IsNullOrWhiteSpace(item.Group) && item.Group.Length > Constants.MaxEventPropertyCharLength)
        {
            if (!throwIfInvalid)
            {
                return false;
            }
            throw new ArgumentOutOfRangeException($"Provided group name exceeds the maximum length of {Constants.MaxEventPropertyCharLength} characters.");
        }

        if (!string.IsNullOrWhiteSpace(item.DataJson))
        {
            // Counted as UTF-16 bytes, two per character for most text, so the 9-character JSON
            // {"k":"v"} counts as 18 bytes against the limit.
            var dataBytes = Encoding.Unicode.GetByteCount(item.DataJson);
            if (dataBytes > Constants.MaxEventDataSizeInBytes)
            {
                if (!throwIfInvalid)
                {
                    return false;
                }
                throw new ArgumentOutOfRangeException($"Provided data size exceeds the maximum limit of {Constants.MaxEventDataSizeInBytes} bytes.");
            }
        }

        return true;
    }

    /// <summary>
    /// Unlike the single-event overload, this one has no non-throwing mode. It stops at the first
    /// bad item, and a null item throws ArgumentNullException.
    /// </summary>
    public static void Validate(IEnumerable<ClientEvent> items)
    {
        if (items is null)
        {
            throw new ArgumentNullException(nameof(items));
        }

        // Count() walks the whole sequence before the foreach walks it again, so a lazily built
        // sequence is evaluated twice.
        if (items.Count() > Constants.MaxEventsToLogAtOneTime)
        {
            throw new ArgumentOutOfRangeException($"Too many events to log at one time. Max is {Constants.MaxEventsToLogAtOneTime}");
        }

        foreach (var item in items)
        {
            ClientEvent.Validate(item);
        }
    }
}
