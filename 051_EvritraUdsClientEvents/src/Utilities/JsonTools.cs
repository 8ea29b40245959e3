using System;
using System.Text.Json;

namespace Evritra.Uds.ClientEvents.Utilities
{
    /// <summary>
    /// Contains methods for serializing and deserializing.
    /// </summary>
    public class JsonTools
    {
        /// <summary>
        /// Deserialize the specific json into specific object type. Throws exceptions
        /// if failures occur.
        /// </summary>
        /// <typeparam name="T">Type of structure to decode.</typeparam>
        /// <param name="json">Serialized json to decode.</param>
        /// <returns>Deserialized object.</returns>
        public static T Deserialize<T>(string json)
        {
            // A null json makes JsonSerializer throw ArgumentNullException; any malformed input
            // throws JsonException.
            return JsonSerializer.Deserialize<T>(json);
        }

        /// <summary>
        /// Deserialize the specific json into specific object type. No exceptions thrown.
        /// </summary>
        /// <typeparam name="T">Type of structure to decode.</typeparam>
        /// <param name="json">Serialized json to decode.</param>
        /// <returns>Default value if failure, otherwise the deserialized object.</returns>
        public static T TryDeserialize<T>(string json)
        {
            try
            {
                // Any failure, including null input, gives default(T), so a null result can mean
                // either failure or a JSON "null".
                return Deserialize<T>(json);
            }
#pragma warning disable CA1031 // Do not catch general exception types
            catch (Exception)
            {
                // Eat this exception
            }
#pragma warning restore CA1031 // Do not catch general exception types

            return default;
        }

        /// <summary>
        /// Serializes a structure into a minimized cjson.
        /// </summary>
        /// <typeparam name="T">Type of structure to deserialize.</typeparam>
        /// <param name="source">Instance of structure to be serialized.</param>
        /// <returns>A string containing a json decoded structure.</returns>
        public static string Serialize<T>(T source)
        {
            return Serialize(source, false);
        }

        /// <summary>
        /// Serializes a structure into a cjson.
        /// </summary>
        /// <typeparam name="T">Type of structure to deserialize.</typeparam>
        /// <param name="source">Instance of structure to be serialized.</param>
        /// <param name="pretty">Indicates if the output should be pretty printed.</param>
        /// <returns>A string containing a json decoded structure.</returns>
        public static string Serialize<T>(T source, bool pretty)
        {
            // New options are built on every call, so no cache is shared between calls; the UTC
            // converter applies to every DateTime member.
            var options = new JsonSerializerOptions { WriteIndented = pretty };
            options.Converters.Add(new UtcDateTimeConverter()); // Tell json serializer to user our model for all times.

            return JsonSerializer.Serialize(source, options);
        }

        /// <summary>
        /// Serializes a structure into a minimized cjson.
        /// No exceptions are thrown and null is returned when errors occur.
        /// </summary>
        /// <typeparam name="T">Type of structure to deserialize.</typeparam>
        /// <param name="source">Instance of structure to be serialized.</param>
        /// <returns>A string containing a json decoded structure or NULL when failure.</returns>
        public static string TrySerialize<T>(T source)
        {
            try
            {
                // Returns null on failure; the only time this differs from a successful result is
                // when the value itself serialises to "null".
                return Serialize(source);
            }
#pragma warning disable CA1031 // Do not catch general exception types
            catch (Exception)
            {
                // Eat
            }
#pragma warning restore CA1031 // Do not catch general exception types

            return null;
        }
    }
}
