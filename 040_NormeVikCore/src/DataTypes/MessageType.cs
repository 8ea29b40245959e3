/*
 * Message levels written to JSON by name. Mixed-case and upper-case spellings are separate values:
 * Warning is 1 and WARNING is 6.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace NormeVik.Core.DataTypes
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum MessageType
    {
        Message,
        Warning,
        Critical,
        Error,
        INFO,
        CAUTION,
        WARNING,
        ERROR
    }
}
