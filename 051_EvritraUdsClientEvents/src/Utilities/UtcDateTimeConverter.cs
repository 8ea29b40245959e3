using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Evritra.Uds.ClientEvents.Utilities
{
    /// <summary>
    /// Tells the json serializer how to handle datetime decoding and encoding.
    /// </summary>
    public class UtcDateTimeConverter : JsonConverter<DateTime>
    {
        /// <summary>
        /// Reads a datetime value from the json packet being deserialized.
        /// </summary>
        /// <param name="reader">Reader to read from.</param>
        /// <param name="typeToConvert">The TYPE we are decoding.</param>
        /// <param name="options">The options specified in the deserialize/serialize options.</param>
        /// <returns>The data.</returns>
        public override DateTime Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            // The parsing rules and the handling of null are those of TimeTools.FromString.
            return TimeTools.FromString(reader.GetString());
        }

        /// <summary>
        /// Aids in the writing of the datatime into the expected format.
        /// </summary>
        /// <param name="writer">Writer stream to write output.</param>
        /// <param name="value">Input value to write.</param>
        /// <param name="options">The options specified in the deserialize/serialize options.</param>
        public override void Write(Utf8JsonWriter writer, DateTime value, JsonSerializerOptions options)
        {
            // Writes with TimeTools.ToString so that reading and writing use the same format.
            writer.WriteStringValue(TimeTools.ToString(value));
        }
    }
}
