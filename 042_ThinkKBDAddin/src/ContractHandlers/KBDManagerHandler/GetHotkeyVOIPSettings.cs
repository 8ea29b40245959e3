using System;
using Evritra.VantageService.Utilities.Contract;
using Newtonsoft.Json;
using ThinkKBDAddin.PayloadTypes;
using ThinkKBDAddin.Entry.Agents;

namespace ThinkKBDAddin.ContractHandlers.KBDManagerHandler
{
    class GetHotkeyVOIPSettings
    {
        /// <summary>
        /// Whether the keyboard has the calling keys, its version, and the calling apps installed.
        /// The payload ErrorCode is -1 when the keyboard has no calling keys.
        /// </summary>
        public static Response Handle(string payload, Action<Response> progressCallback = null)
        {
            HotkeyVOIPSettingsResponse response = new HotkeyVOIPSettingsResponse();
            int kbdVersion = -1;
            bool capability = SetHotkeyVOIPSettings.GetVoipCapabilty(ref kbdVersion);

            response.ErrorCode = capability ? 0 : -1;
            response.Capability = capability;
            response.KeyboardVersion = kbdVersion;
            response.Items.AddRange(new HotkeyVOIPAgent().GetVOIPSettings());

            return new Response() { Type = ResponseType.RESPONSE, Payload = JsonConvert.SerializeObject(response), ErrorCode = 0, ErrorDesc = "Success" };
        }
    }
}
