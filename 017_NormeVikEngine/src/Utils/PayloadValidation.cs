namespace NormeVik.Engine.Utils
{
    using System;
    using System.Text;
    using NJsonSchema;
    using NJsonSchema.NewtonsoftJson.Generation;

    /// <summary>
    /// Class to validate a json payload.
    /// </summary>
    public class PayloadValidation
    {
        /// <summary>
        /// Validates the json against the provided type and throw an exception if invalid.
        /// </summary>
        /// <typeparam name="T">Type that the json is expected to deserialize to.</typeparam>
        /// <param name="payload">Json String.</param>
        /// <param name="allowAdditionalFields">Allow fields in payload that are not specified in T.</param>
        /// <exception cref="Exception">Thrown when the payload is invalid.</exception>
        public static void ThrowIfNotValid<T>(string payload, bool allowAdditionalFields = false)
        {
            var errors = new StringBuilder();
            var settings = new NewtonsoftJsonSchemaGeneratorSettings()
            {
                FlattenInheritanceHierarchy = true,
                AlwaysAllowAdditionalObjectProperties = allowAdditionalFields,
            };
            // The schema is rebuilt from T on every call, so changes to T apply at once, at the
            // cost of regenerating it per validation.
            var schema = JsonSchema.FromType<T>(settings);

            // Every schema error is gathered before throwing, so one exception lists all problems
            // rather than only the first.
            var validationErrors = schema.Validate(payload);
            foreach (var validationError in validationErrors)
            {
                errors.AppendLine(validationError.ToString());
            }

            if (errors.Length > 0)
            {
                // The raw payload is embedded in the message, so anything sent in it ends up
                // wherever this exception is logged.
                throw new Exception($"Invalid JSON payload: {payload} sent by experience. \nErrors: {errors}");
            }
        }
    }
}
