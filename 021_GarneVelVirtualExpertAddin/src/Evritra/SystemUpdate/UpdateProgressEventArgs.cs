/*
 * Event data for update progress: a Stage value plus unsigned 64-bit byte totals, with JSON
 * conversion inherited from Serialization.
 */
using Evritra.VantageService.Utilities.EventHub.EventArgs;
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using System;

namespace Evritra.SystemUpdate
{
	public class UpdateProgressEventArgs : Serialization<UpdateProgressEventArgs>
	{
		[JsonProperty(ItemConverterType = typeof(StringEnumConverter))]
		public Stage UpdateStage
		{
			get; set;
		}

		public UInt64 TotalBytesToDownload
		{
			get; set;
		}

		public UInt64 TotalBytesDownloaded
		{
			get; set;
		}
	}
}
