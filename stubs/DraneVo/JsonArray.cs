// Stand-in for the Windows Runtime type Windows.Data.Json.JsonArray (Windows only), used by 028_DraneVo.
// A list of JSON values.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Windows.Data.Json
{
    public sealed class JsonArray : List<IJsonValue>, IJsonValue
    {
        public JsonValueType ValueType => JsonValueType.Array;

        public string GetString() => throw new InvalidOperationException("The JSON value is not a string.");

        public string Stringify() => "[" + string.Join(",", this.Select(v => v?.Stringify() ?? "null")) + "]";

        public override string ToString() => Stringify();

        public static bool TryParse(string input, out JsonArray result)
        {
            try
            {
                result = FromToken(JArray.Parse(input));
                return true;
            }
            catch (Exception)
            {
                result = null;
                return false;
            }
        }

        internal static JsonArray FromToken(JArray token)
        {
            var result = new JsonArray();
            result.AddRange(token.Select(JsonValue.FromToken));
            return result;
        }
    }
}
