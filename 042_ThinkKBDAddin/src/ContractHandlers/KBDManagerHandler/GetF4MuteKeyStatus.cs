using System;
using Evritra.VantageService.Utilities.Contract;
using Newtonsoft.Json;
using ThinkKBDAddin.PayloadTypes;
using ThinkKBDAddin.Entry.Agents;

namespace ThinkKBDAddin.ContractHandlers.KBDManagerHandler
{
    class GetF4MuteKeyStatus
    {
        /// <summary>
        /// Result is true when Fn+F4 mutes all microphones (mode 1). The payload ErrorCode is -1
        /// when the mode could not be read or the keyboard is not supported.
        /// </summary>
        public static Response Handle(string payload, Action<Response> progressCallback = null)
        {
            int actionType = -1;
            bool available = F4MuteAgent.Instance.Initialize(ref actionType);

            MicMuteSettingsResponse micMuteSettingsResponse = new MicMuteSettingsResponse();
            micMuteSettingsResponse.ErrorCode = available ? 0 : -1;
            micMuteSettingsResponse.Result = available && actionType == (int)MicMuteOptionEnum.ALL;

            return new Response() { Type = ResponseType.RESPONSE, Payload = JsonConvert.SerializeObject(micMuteSettingsResponse), ErrorCode = 0, ErrorDesc = "Success" };
        }
    }
}
