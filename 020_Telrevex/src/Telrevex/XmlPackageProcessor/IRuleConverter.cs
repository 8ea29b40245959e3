using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Reflection;

namespace Telrevex.XmlPackageProcessor
{
    /// <summary>
    /// Writes a rule as {"Type": assembly-qualified name, "Data": {public properties}} so it can be
    /// read back as its concrete class.
    /// </summary>
    public class IRuleConverter : JsonConverter<IRule>
    {
        public override void WriteJson(JsonWriter writer, IRule value, JsonSerializer serializer)
        {
            if (value == null)
            {
                writer.WriteNull();
                return;
            }

            writer.WriteStartObject();
            writer.WritePropertyName("Type");
            // The full assembly-qualified name is stored so Type.GetType can resolve it on read
            // even from another assembly.
            writer.WriteValue(value.GetType().AssemblyQualifiedName);
            writer.WritePropertyName("Data");
            writer.WriteStartObject();

            // Serializa cada propiedad dentro de data en vez del objeto completo
            foreach (var prop in value.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                writer.WritePropertyName(prop.Name);
                var propValue = prop.GetValue(value);
                serializer.Serialize(writer, propValue);
            }

            writer.WriteEndObject();
            writer.WriteEndObject();
        }


        public override IRule ReadJson(JsonReader reader, Type objectType, IRule existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
                return null;

            // Expects the object written by WriteJson; Type and Data must both be present or
            // reading fails.
            JObject jo = JObject.Load(reader);
            string typeName = jo["Type"]?.ToString();

            if (string.IsNullOrEmpty(typeName))
                throw new JsonSerializationException("Missing type information for IRule.");

            Type implementationType = Type.GetType(typeName);
            // Rejects names that do not resolve to a type implementing IRule.
            if (implementationType == null || !typeof(IRule).IsAssignableFrom(implementationType))
                throw new JsonSerializationException("Unable to find type: " + typeName);

            // Create the instance using its default constructor
            object instance = Activator.CreateInstance(implementationType);
            if (instance == null)
                throw new JsonSerializationException("Unable to create an instance of type: " + typeName);

            // Retrieve the object 'data'
            var dataToken = jo["Data"] as JObject;
            if (dataToken == null)
                throw new JsonSerializationException("Missing data for IRule.");

            // For each public property in the instance implementasion, we assigna new value from the token data
            foreach (var prop in implementationType.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                // Read-only properties and keys missing from Data are skipped and keep their
                // constructor values.
                if (prop.CanWrite && dataToken.TryGetValue(prop.Name, out JToken token))
                {
                    // If we convert info Json to de proper type of the property, then we assign to the property
                    object val = token.ToObject(prop.PropertyType, serializer);

                    prop.SetValue(instance, val);
                }
            }

            return (IRule)instance;
        }
    }
}
