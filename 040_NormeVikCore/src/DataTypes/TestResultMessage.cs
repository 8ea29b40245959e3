/*
 * One message of a test result: a type string and a value string.
 */
using Newtonsoft.Json;

namespace NormeVik.Core.DataTypes
{
	[JsonObject]
	public class TestResultMessage
	{
		[JsonProperty("type")]
		public string Type { get; set; }

		[JsonProperty("value")]
		public string Value { get; set; }
	}
}
