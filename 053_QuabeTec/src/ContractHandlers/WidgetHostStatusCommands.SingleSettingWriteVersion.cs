using QuabeTec.PayloadTypes;
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.Contract;
using QuabeTec.Model;
using System;
using Evritra.VantageService.Utilities.Addin;

namespace QuabeTec.ContractHandlers
{
	class WidgetHostStatusCommands
	{
		/// <summary>
		/// read Widget capability
		/// </summary>
		/// <param name="payload"></param>
		/// <returns></returns>
		public static Response ReadHandle(string payload, Action<Response> progressCallback)
		{
			try
			{
				// The payload is parsed as a list of keys; an invalid or empty payload produces an
				// empty settings list.
				WidgetWidgetStatusSettingRequest widgetWidgetStatusSettingRequest = WidgetWidgetStatusSettingRequest.FromJson(payload);
				LogUtil.Logger.Info($"BatteryWidgetAddin.Entry:Widget Agent WidgetHostStatus [{ widgetWidgetStatusSettingRequest?.ToJson()}]");

				var getResponse = new WidgetWidgetStatusSettingResponse();
				var keys = widgetWidgetStatusSettingRequest?.Keys;
				IAddinSetting storeManager = AddinSetting.CurrentUser;
				// A null key list makes the comparison false, so the loop is skipped.
				for (int i = 0; i < keys?.Count; i++)
				{
					// Keys with no stored value are still returned, with whatever Read gives for
					// them.
					var value = storeManager.Read(keys[i]);
					getResponse.Settings.Add(new WidgetWidgetStatusSetting()
					{
						Key = keys[i],
						Value = value
					});
				}
				return new Response()
				{
					Payload = getResponse.ToJson()
				};
			}
			catch (System.Exception ex)
			{
				// The read path logs and returns the same "Set" failure text as the write path.
				LogUtil.Logger.Error($"Set the local storage failed. Caused by {ex.Message}");
				return new Response
				{
					ErrorCode = -1,
					ErrorDesc = "Set the local storage failed"
				};
			}
		}

		/// <summary>
		/// Write capability by registry
		/// </summary>
		/// <param name="payload"></param>
		/// <returns></returns>
		public static Response WriteHandle(string payload, Action<Response> progressCallback)
		{
			try
			{
				WidgetWidgetStatusSetting setting = WidgetWidgetStatusSetting.FromJson(payload);
				LogUtil.Logger.Info($"BatteryWidgetAddin.Entry:Widget Agent WidgetHostStatusWrite [{ setting?.ToJson()}]");

				IAddinSetting storeManager = AddinSetting.CurrentUser;
				// A null setting passes null key and value on to the store; any exception that
				// causes is caught below.
				storeManager.Write(setting?.Key, setting?.Value);
				return new Response()
				{
				};
			}
			catch (System.Exception ex)
			{
				LogUtil.Logger.Error($"Set the local storage failed. Caused by {ex.Message}");
				return new Response
				{
					ErrorCode = -1,
					ErrorDesc = "Set the local storage failed"
				};
			}
		}

	}
}
