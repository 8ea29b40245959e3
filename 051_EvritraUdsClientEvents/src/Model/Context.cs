using System;
using System.Text.Json.Serialization;

namespace Evritra.Uds.ClientEvents.Model;

/// <summary>
/// Context related to a client event.</br>
/// Not all attributes are required for all endpoints.</br>
/// See API documentation for more information.
/// </summary>
public class Context
{
    /// <summary>
    /// Describes information about the device that the product and client event was related to.
    /// </summary>
    [JsonPropertyName("device")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public DeviceContext? Device { get; set; }

    /// <summary>
    /// Describes information about the user that the product and client event was related to.
    /// </summary>
    [JsonPropertyName("user")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public UserContext? User { get; set; }

    /// <summary>
    /// Describes information about the product that the client event was related to.
    /// </summary>
    [JsonPropertyName("product")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public ProductContext? Product { get; set; }

    /// <summary>
    /// Describes information about the environment that the product was running in when the event was generated.
    /// </summary>
    [JsonPropertyName("environment")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public EnvironmentContext? Environment { get; set; }

    /// <summary>
    /// Product with a non-blank ProductId and ProductVersion is the only required part; Device,
    /// User and Environment may be null.
    /// </summary>
    public static bool Validate(Context context, bool throwIfInvalid = true)
    {
        if (context == null)
        {
            if (!throwIfInvalid)
            {
                return false;
            }

            throw new ArgumentNullException(nameof(context));

        }

        if (context.Product == null)
        {
            if (!throwIfInvalid)
            {
                return false;
            }

            throw new ArgumentNullException(nameof(context.Product));
        }

        if (string.IsNullOrWhiteSpace(context.Product.ProductId))
        {
            if (!throwIfInvalid)
            {
                return false;
            }

            throw new ArgumentNullException(nameof(context.Product.ProductId));
        }

        if (string.IsNullOrWhiteSpace(context.Product.ProductVersion))
        {
            if (!throwIfInvalid)
            {
                return false;
            }

            throw new ArgumentNullException(nameof(context.Product.ProductVersion));
        }

        return true;
    }
}
