/*
 * Loads an allowlist of message IDs from the "NoNeedQueueMessageFilter" cloud setting when the
 * singleton is first created, and IsAllowed answers whether an ID is on it. If the JSON has no
 * MessageIdsAllowed, every ID is allowed. If the setting is missing, blank or fails to load,
 * _filter stays null, the read in IsAllowed throws and is caught, and every ID is refused.
 */
using System;
using System.Linq;
using GenericMessagingAddin.Model;
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.Addin;
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace GenericMessagingAddin.Utilities
{
	public class TiggerMessageSettings
	{
		public static TiggerMessageSettings Instance { get; } = new TiggerMessageSettings();

		private TriigerMessageFilter _filter;
		private TiggerMessageSettings()
		{
			Initialize();
		}

		public bool IsAllowed(Guid msgId)
		{
			try
			{
				// Example: for [A], A returns true and B returns false. An empty array refuses
				// every ID.
				if (_filter.MessageIdsAllowed == null || _filter.MessageIdsAllowed.Any(x => x == msgId))
				{
					return true;
				}
			}
			catch (Exception e)
			{
                LogUtil.Logger.Error($"TriigerMessageFilter: GetSettingInAddinManifest for key NoNeedQueueMessageFilter failed for exception: {e.Message}");
			}

			return false;
		}

		private void Initialize()
		{
			try
			{
				if(AddinEnvironment.CloudSettings == null)
				{
					AddinEnvironment.Setup("GenericMessagingAddin");
				}

				if (AddinEnvironment.CloudSettings != null)
				{
					var noNeedQueueMessageFilterStr = AddinEnvironment.CloudSettings["NoNeedQueueMessageFilter"];
					if (!string.IsNullOrWhiteSpace(noNeedQueueMessageFilterStr))
					{
						_filter = Serialization<TriigerMessageFilter>.FromJson(noNeedQueueMessageFilterStr);
                        LogUtil.Logger.Info($"TriigerMessageFilter: filter created: {_filter.ToIntentedJson()}");
					}
				}

			}
			catch (Exception e)
			{
				LogUtil.Logger.Error($"TriigerMessageFilter: GetSettingInAddinManifest for key NoNeedQueueMessageFilter failed for exception: {e.Message}");
			}
        }

		private class TriigerMessageFilter : Serialization<TriigerMessageFilter>
		{
			[JsonProperty("MessageIdsAllowed")]
			public Guid[] MessageIdsAllowed { get; private set; }
		}
	}
}
