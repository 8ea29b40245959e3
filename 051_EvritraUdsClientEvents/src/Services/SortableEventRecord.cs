using Evritra.Uds.ClientEvents.Model;
using Evritra.Uds.ClientEvents.Services.Repositories;
using Evritra.Uds.ClientEvents.Utilities;
using System.Text;

namespace Evritra.Uds.ClientEvents.Services;

public class SortableEventRecord : EventRecord
{
    // These are read-only properties used to more easily access data used for fingerprints used in consolidation/bundling

    /// <summary>
    /// Property for a common fingerprint of the event (used for grouping)
    /// </summary>
    public string FingerprintActionAndName => $"{FingerprintDay}-{Event?.Action}+{Event?.Name}";
    /// <summary>
    /// Property for a common fingerprint for event action (used for grouping)
    /// </summary>
    public string FingerprintAction => $"{FingerprintDay}-{Event?.Action}";
    /// <summary>
    /// Property for a common fingerprint for component (used for grouping)
    /// </summary>
    public string FingerprintComponent => $"{FingerprintDay}-{Context?.Product?.ComponentId}+{Context?.Product?.ComponentVersion}";
    /// <summary>
    /// Property for a common fingerprint for product (used for grouping)
    /// </summary>
    public string FingerprintProduct => $"{FingerprintDay}-{Context?.Product?.ProductId}+{Context?.Product?.ProductVersion}";
    /// <summary>
    /// Service property for our distinct grouping of identities
    /// </summary>
    public int FingerprintDay => Event.Timestamp.Year * 1000 + Event.Timestamp.DayOfYear;

    /// <summary>
    /// Gets a consistent fingerprint for grouping event records with similar context
    /// </summary>
    /// <returns>A string representing a unique group of values from an event context</returns>
    public string GetContextFingerprint()
    {
        return GetContextFingerprint(Context);
    }

    /// <summary>
    /// Gets a consistent fingerprint for an event's context. Used for bundling.
    /// </summary>
    /// <param name="context"></param>
    /// <returns>Hash of the context properties</returns>
    public static string GetContextFingerprint(Context context)
    {
        if (context == null)
        {
            // A null context gives an empty fingerprint, so every context-less event falls into
            // one group.
            return string.Empty;
        }

        // The order device, environment, product, user must stay fixed, or equal contexts would
        // hash differently.
        var result = new StringBuilder();
        AppendFingerprint(result, context.Device);
        result.Append('|');
        AppendFingerprint(result, context.Environment);
        result.Append('|');
        AppendFingerprint(result, context.Product);
        result.Append('|');
        AppendFingerprint(result, context.User);
        result.Append('|');

        return StringUtility.GetSha256hash(result.ToString());
    }

    /// <summary>
    /// Consistently creates a string from device context properties
    /// </summary>
    /// <param name="sb">StringBuilder to append to</param>
    /// <param name="context">Context to append</param>
    private static void AppendFingerprint(StringBuilder sb, DeviceContext context)
    {
        if (context == null || sb == null)
        {
            return;
        }
        // Model is left out, so devices differing only in model share a fingerprint.
        AppendField(sb, context.DeviceType);
        AppendField(sb, context.AnonymousDeviceIdv1);
        AppendField(sb, context.Manufacturer);
        AppendField(sb, context.ProductName);
    }

    /// <summary>
    /// Consistently creates a string from environment context properties
    /// </summary>
    /// <param name="sb">StringBuilder to append to</param>
    /// <param name="context">Context to append</param>
    private static void AppendFingerprint(StringBuilder sb, EnvironmentContext context)
    {
        if (context == null || sb == null)
        {
            return;
        }
        AppendField(sb, context.Os);
        AppendField(sb, context.OsVersion);
        AppendField(sb, context.Geo);
        AppendField(sb, context.Locale);
        // Including SessionID makes each session its own bundle.
        AppendField(sb, context.SessionID);
    }

    /// <summary>
    /// Consistently creates a string from product context properties
    /// </summary>
    /// <param name="sb">StringBuilder to append to</param>
    /// <param name="context">Context to append</param>
    private static void AppendFingerprint(StringBuilder sb, ProductContext context)
    {
        if (context == null || sb == null)
        {
            return;
        }
        AppendField(sb, context.ProductId);
        AppendField(sb, context.ProductVersion);
        AppendField(sb, context.ComponentId);
        AppendField(sb, context.ComponentVersion);
    }

    /// <summary>
    /// Consistently creates a string from user context properties
    /// </summary>
    /// <param name="sb">StringBuilder to append to</param>
    /// <param name="context">Context to append</param>
    private static void AppendFingerprint(StringBuilder sb, UserContext context)
    {
        if (context == null || sb == null)
        {
            return;
        }
        // Only the hashed account id counts; GeneratedAnonymousUserId does not split bundles.
        AppendField(sb, context.UserAccountIdHashed);
    }

    /// <summary>
    /// Appends a value prefixed by its length so adjacent fields stay distinct
    /// </summary>
    /// <param name="sb">StringBuilder to append to</param>
    /// <param name="value">Value to append</param>
    private static void AppendField(StringBuilder sb, object value)
    {
        var text = System.Convert.ToString(value) ?? string.Empty;
        sb.Append(text.Length).Append(':').Append(text);
    }

    /// <summary>
    /// Creates a SortableEventRecord wrapper from existing EventRecord
    /// </summary>
    /// <param name="original">Existing event record to wrap</param>
    public SortableEventRecord(EventRecord original)
    {
        // Event and Context are assigned by reference, so aggregation edits reach the wrapped
        // record's objects.
        Event = original.Event;
        Context = original.Context;
        RecordedAt = original.RecordedAt;
        InternalId = original.InternalId;
    }
}
