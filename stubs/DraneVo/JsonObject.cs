// Stand-in for the Windows Runtime type Windows.Data.Json.JsonObject (Windows only), used by 028_DraneVo.
// A dictionary of JSON values; Parse and TryParse read JSON text with Newtonsoft.Json.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Windows.Data.Json
{
    public sealed class JsonObject : Dictionary<string, IJsonValue>, IJsonValue
    {
        public JsonValueType ValueType => JsonValueType.Object;

        public string GetString() => throw new InvalidOperationException("The JSON value is not a string.");

        public string Stringify() =>
            "{" + string.Join(",", this.Select(p => Newtonsoft.Json.JsonConvert.SerializeObject(p.Key) + ":" + (p.Value?.Stringify() ?? "null"))) + "}";

        public override string ToString() => Stringify();

        public static JsonObject Parse(string input) => FromToken(JObject.Parse(input));

        public static bool TryParse(string input, out JsonObject result)
        {
            try
            {
                result = Parse(input);
                return true;
            }
            catch (Exception)
            {
                result = null;
                return false;
            }
        }

        internal static JsonObject FromToken(JObject token)
        {
            var result = new JsonObject();
            foreach (var property in token.Properties())
            {
                result[property.Name] = JsonValue.FromToken(property.Value);
            }
            return result;
        }
    }
}
