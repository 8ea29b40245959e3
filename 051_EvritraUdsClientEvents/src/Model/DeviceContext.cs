using System.Text.Json.Serialization;

namespace Evritra.Uds.ClientEvents.Model;

/// <summary>
/// Describes information about the device that the product and client event was related to.
/// </summary>
public class DeviceContext
{
    /// <summary>
    /// Describes the type of device. Ex: "Laptop"
    /// </summary>
    [JsonPropertyName("deviceType")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string DeviceType { get; set; }

    /// <summary>
    /// Represents a unique id for a system that is constructed by SHA256 hashing a variety of bios and hardware information together.
    /// </summary>
    [JsonPropertyName("anonymousDeviceIdv1")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string AnonymousDeviceIdv1 { get; set; }

    /// <summary>
    /// Represents the manufacturer of the device. Ex: "Evritra"
    /// </summary>
    [JsonPropertyName("manufacturer")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string Manufacturer { get; set; }

    /// <summary>
    /// Represents the model name of the device.
    /// </summary>
    [JsonPropertyName("model")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string Model { get; set; }

    /// <summary>
    /// Represents the product name of the device.
    /// </summary>
    [JsonPropertyName("productName")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string ProductName { get; set; }
}
