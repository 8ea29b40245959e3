using System;
using Evritra.VantageService.Utilities.Contract;
using Newtonsoft.Json;
using ThinkKBDAddin.PayloadTypes;
using ThinkKBDAddin.Entry.Agents;

namespace ThinkKBDAddin.ContractHandlers.KBDManagerHandler
{
    class GetF4MuteKeyCapability
    {
        /// <summary>
        /// Result is true when the mute mode is set (0 or 1) and the keyboard is a known one.
        /// </summary>
        public static Response Handle(string payload, Action<Response> progressCallback = null)
        {
            int actionType = -1;
            MicMuteSettingsResponse micMuteSettingsResponse = new MicMuteSettingsResponse();
            micMuteSettingsResponse.ErrorCode = 0;
            micMuteSettingsResponse.Result = F4MuteAgent.Instance.Initialize(ref actionType);

            return new Response() { Type = ResponseType.RESPONSE, Payload = JsonConvert.SerializeObject(micMuteSettingsResponse), ErrorCode = 0, ErrorDesc = "Success" };
        }
    }
}
