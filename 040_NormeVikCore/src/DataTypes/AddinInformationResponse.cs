/*
 * Response payload with the server init mode and the add-in version, written by Newtonsoft under
 * the serverMode and addinVersion keys.
 */
using Newtonsoft.Json;
using Evritra.VantageService.Utilities.SerializeUtil;

namespace NormeVik.Core.DataTypes
{
	[JsonObject]
	public class AddinInformationResponse : Serialization<AddinInformationResponse>
	{
		[JsonProperty("serverMode")]
		public ServerInitModeType ServerMode { get; set; }

		[JsonProperty("addinVersion")]
		public string AddinVersion { get; set; }
	}
}
