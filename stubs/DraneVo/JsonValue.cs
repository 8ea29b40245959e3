// Stand-in for the Windows Runtime type Windows.Data.Json.JsonValue (Windows only), used by 028_DraneVo.
// Holds a string, number, boolean or null; its JSON text is written by Newtonsoft.Json.
using System;
using Newtonsoft.Json;

namespace Windows.Data.Json
{
    public sealed class JsonValue : IJsonValue
    {
        private readonly object _value;

        private JsonValue(object value, JsonValueType type)
        {
            _value = value;
            ValueType = type;
        }

        public JsonValueType ValueType { get; }

        public static JsonValue CreateStringValue(string value) => new JsonValue(value, JsonValueType.String);

        public static JsonValue CreateNumberValue(double value) => new JsonValue(value, JsonValueType.Number);

        public static JsonValue CreateBooleanValue(bool value) => new JsonValue(value, JsonValueType.Boolean);

        public static JsonValue CreateNullValue() => new JsonValue(null, JsonValueType.Null);

        public string GetString()
        {
            if (ValueType != JsonValueType.String)
            {
                throw new InvalidOperationException("The JSON value is not a string.");
            }
            return (string)_value;
        }

        public string Stringify() => JsonConvert.SerializeObject(_value);

        public override string ToString() => Stringify();

        internal static IJsonValue FromToken(Newtonsoft.Json.Linq.JToken token)
        {
            switch (token.Type)
            {
                case Newtonsoft.Json.Linq.JTokenType.Object: return JsonObject.FromToken((Newtonsoft.Json.Linq.JObject)token);
                case Newtonsoft.Json.Linq.JTokenType.Array: return JsonArray.FromToken((Newtonsoft.Json.Linq.JArray)token);
                case Newtonsoft.Json.Linq.JTokenType.String: return CreateStringValue((string)token);
                case Newtonsoft.Json.Linq.JTokenType.Integer:
                case Newtonsoft.Json.Linq.JTokenType.Float: return CreateNumberValue((double)token);
                case Newtonsoft.Json.Linq.JTokenType.Boolean: return CreateBooleanValue((bool)token);
                default: return CreateNullValue();
            }
        }
    }
}
