/*
 * Sealed string key/value pair, written as the key and value JSON properties.
 */
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace NormeVik.Core.DataTypes
{
	[JsonObject]
	public sealed class Data : Serialization<Data>
	{
		[JsonProperty("key")]
		public string Key { get; set; }

		[JsonProperty("value")]
		public string Value { get; set; }
	}
}
