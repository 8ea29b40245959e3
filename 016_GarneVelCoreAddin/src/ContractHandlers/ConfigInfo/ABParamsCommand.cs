using System;
using Evritra.VantageService.Utilities.Addin;
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.DeviceInformation;
using Newtonsoft.Json.Linq;

namespace GarneVel.CoreAddin.ContractHandlers.ConfigInfo
{
    /// <summary>
    /// Builds the A/B test parameters (the X-Ab-Params header of the config service) for the
    /// calling app ({appName, appVersion, category}): a per-user id kept in the add-in settings, the
    /// device id, geo and language.
    /// </summary>
    public static class ABParamsCommand
    {
        public static Response Handle(string payload, Action<Response> progressCallback = null)
        {
            var app = string.IsNullOrEmpty(payload) ? new JObject() : JObject.Parse(payload);
            var uuid = AddinSetting.CurrentUser.Read("OnlineConfig_Uuid");
            if (string.IsNullOrEmpty(uuid))
            {
                uuid = Guid.NewGuid().ToString();
                AddinSetting.CurrentUser.Write("OnlineConfig_Uuid", uuid);
            }
            var abParams = new JObject
            {
                ["u_uid"] = uuid,
                ["d_id"] = Device.Smbios.EvritraDeviceId,
                ["d_geo"] = Device.Os.CurrentGeo,
                ["d_lang"] = Device.Os.CurrentLocale,
                ["a_name"] = app["appName"],
                ["a_ver"] = app["appVersion"],
                ["a_category"] = app["category"],
            };
            return new Response { ErrorCode = 0, Payload = abParams.ToString(Newtonsoft.Json.Formatting.None) };
        }
    }
}
