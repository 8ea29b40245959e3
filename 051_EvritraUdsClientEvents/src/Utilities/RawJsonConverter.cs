using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Evritra.Uds.ClientEvents.Utilities
{
    /// <summary>
    /// Tells the json serializer how to handle System.Text.Json.JsonDocument decoding and encoding..
    /// </summary>
    public class RawJsonConverter : JsonConverter<string>
    {
        /// <summary>
        /// Reads a string value from the json packet being deserialized.
        /// </summary>
        /// <param name="reader">Reader to read from.</param>
        /// <param name="typeToConvert">The TYPE we are decoding.</param>
        /// <param name="options">The options specified in the deserialize/serialize options.</param>
        /// <returns>The string at this location. Might be another serialied JSONformat string.</returns>
        public override string Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            // String and null tokens are read as strings; other tokens, such as objects or numbers,
            // are read back as their raw json text.
            if (reader.TokenType == JsonTokenType.String || reader.TokenType == JsonTokenType.Null)
            {
                return reader.GetString();
            }

            using (JsonDocument document = JsonDocument.ParseValue(ref reader))
            {
                return document.RootElement.GetRawText();
            }
        }

        /// <summary>
        /// Aids in the writing of the string as raw json.
        /// </summary>
        /// <param name="writer">Writer stream to write output.</param>
        /// <param name="value">Input value to write.</param>
        /// <param name="options">The options specified in the deserialize/serialize options.</param>
        public override void Write(Utf8JsonWriter writer, string value, JsonSerializerOptions options)
        {
            // We need to ensure the contents are valid json.
            // Since the raw socket extension may in part populate this instance,
            // it could have already been serialized.

#pragma warning disable CA1031 // Do not catch general exception types
            try
            {
                // Try creating a new json document and writing it.
                if (!string.IsNullOrEmpty(value))
                {
                    // The value is written as nested JSON, not as an escaped string, so
                    // "{\"a\":1}" comes out as an object.
                    using (JsonDocument document = JsonDocument.Parse(value))
                    {
                        document.WriteTo(writer);
                    }
                }
                else
                {
                    // Write null value
                    writer.WriteNullValue();
                }
            }
            catch (Exception)
            {
                // Write document indicating it's not valid json
                using (JsonDocument document = JsonDocument.Parse("{\"invalidJson\": true }"))
                {
                    // Invalid content is swapped for a marker object, not thrown, so a single bad
                    // field does not stop the whole payload from serialising.
                    document.WriteTo(writer);
                }
            }
#pragma warning restore CA1031 // Do not catch general exception types
        }
    }
}
