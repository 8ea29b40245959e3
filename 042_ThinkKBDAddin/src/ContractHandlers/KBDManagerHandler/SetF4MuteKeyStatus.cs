/*
 * Passes the raw payload string, not parsed JSON, to the shared F4MuteAgent instance as the new
 * mic mute type. The MicMuteSettingsResponse payload carries ErrorCode 0 and Result true when
 * UpdateMicMuteType succeeds, or -1 and false when it fails. The outer Response reports success
 * either way.
 */
using System;
using Evritra.VantageService.Utilities.Contract;
using Newtonsoft.Json;
using Evritra.VantageService.Utilities.LogUtil;
using ThinkKBDAddin.PayloadTypes;
using ThinkKBDAddin.Entry.Agents;

namespace ThinkKBDAddin.ContractHandlers.KBDManagerHandler
{
    class SetF4MuteKeyStatus
    {
        public static Response Handle(string payload, Action<Response> progressCallback = null)
        {
            bool setResult = SetMicMute(payload);

            MicMuteSettingsResponse micMuteSettingsResponse = new MicMuteSettingsResponse();
            micMuteSettingsResponse.ErrorCode = setResult ? 0 : -1;
            micMuteSettingsResponse.Result = setResult;

            return new Response() { Type = ResponseType.RESPONSE, Payload = JsonConvert.SerializeObject(micMuteSettingsResponse), ErrorCode = 0, ErrorDesc = "Success" };
        }

        private static bool SetMicMute(string setValue)
        {
            return F4MuteAgent.Instance.UpdateMicMuteType(setValue);
        }
    }
}
