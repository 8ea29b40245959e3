/*
 * Holds an integer ITS mode as a payload type that gets its serialization helpers from
 * Serialization<OcEventArgs>.
 */
namespace SmartDisplayAddin.Entry.Dispatcher
{
    using Evritra.VantageService.Utilities.SerializeUtil;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;
    using System.Runtime.CompilerServices;

    public class OcEventArgs : Serialization<OcEventArgs>
    {
        [JsonProperty(ItemConverterType=typeof(StringEnumConverter))]
        public int ItsMode { get; set; }
    }
}
