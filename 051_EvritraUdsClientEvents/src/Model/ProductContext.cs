/*
 * Identifies the product, and optionally the component and SDK versions, with every null field
 * left out when written to JSON. The constructors fill only the product and component fields, so
 * the two SDK versions must be set through their properties afterwards. GetSafeDescription joins
 * all six values into one line of text.
 */
using System.Text.Json.Serialization;

namespace Evritra.Uds.ClientEvents.Model
{
    public class ProductContext
    {
        /// <summary>
        /// This public parameterless constructor lets the JSON deserializer create the object and
        /// then set its properties.
        /// </summary>
        public ProductContext()
        {
        }

        /// <summary>
        /// Leaves ComponentId and ComponentVersion null, so they are dropped when the object is
        /// written.
        /// </summary>
        public ProductContext(string productId, string productVersion)
            : this(productId, productVersion, null, null)
        {
        }

        public ProductContext(string productId, string productVersion,
                              string componentId, string componentVersion)
        {
            ProductId = productId;
            ProductVersion = productVersion;
            ComponentId = componentId;
            ComponentVersion = componentVersion;
        }

        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        [JsonPropertyName("productId")]
        public string ProductId { get; set; }

        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        [JsonPropertyName("productVersion")]
        public string ProductVersion { get; set; }

        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        [JsonPropertyName("componentId")]
        public string ComponentId { get; set; }

        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        [JsonPropertyName("componentVersion")]
        public string ComponentVersion { get; set; }

        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        [JsonPropertyName("collectSdkVersion")]
        public string CollectSdkVersion { get; set; }

        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        [JsonPropertyName("syncSdkVersion")]
        public string SyncSdkVersion { get; set; }

        /// <summary>
        /// Null values turn into empty text, so product app at 1.0 with nothing else set gives
        /// "P:app,1.0. C:,. SDK: ,".
        /// </summary>
        public string GetSafeDescription()
        {
            return "P:" + ProductId + "," + ProductVersion + ". C:" + ComponentId + "," + ComponentVersion
                + ". SDK: " + CollectSdkVersion + "," + SyncSdkVersion;
        }
    }
}
