using Newtonsoft.Json.Linq;

namespace Evritra.VantageService.Utilities.Jsonlogic
{
    public static class JTokenExtensions
    {
        /// <summary>
        /// JsonLogic's truth: null, false, 0, "" and [] are false, everything else true.
        /// </summary>
        public static bool IsTruthy(this JToken token)
        {
            switch (token?.Type)
            {
                case null:
                case JTokenType.Null:
                case JTokenType.Undefined:
                    return false;
                case JTokenType.Boolean:
                    return token.Value<bool>();
                case JTokenType.Integer:
                case JTokenType.Float:
                    return token.Value<double>() != 0;
                case JTokenType.String:
                    return token.Value<string>().Length > 0;
                case JTokenType.Array:
                    return token.HasValues;
                default:
                    return true;
            }
        }
    }
}
