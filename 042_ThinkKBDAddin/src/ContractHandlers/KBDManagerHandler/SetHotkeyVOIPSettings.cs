/*
 * Checks that a hotkey VOIP request parses and holds at least one item. It then replies with the
 * keyboard's VOIP capability, the keyboard version and the current supported-app settings, each
 * read through a new HotkeyVOIPAgent. Nothing from the request item goes into the reply beyond the
 * logged app name. A payload that fails to parse, or one with no items, makes Handle return null
 * instead of a Response.
 */
using System;
using System.Collections.Generic;
using Evritra.VantageService.Utilities.Contract;
using Newtonsoft.Json;
using Evritra.VantageService.Utilities.LogUtil;
using ThinkKBDAddin.PayloadTypes;
using ThinkKBDAddin.Entry.Agents;
using System.Linq;

namespace ThinkKBDAddin.ContractHandlers.KBDManagerHandler
{
    class SetHotkeyVOIPSettings
    {
        public static Response Handle(string payload, Action<Response> progressCallback = null)
        {
            HotkeyVOIPSettingsRequest req = null;

            try
            {
                // A parse failure is caught below and leaves req null, and a payload of the JSON
                // literal null also gives null. The start line is logged only after a successful
                // parse, so a failed parse leaves just the warning.
                req = JsonConvert.DeserializeObject<HotkeyVOIPSettingsRequest>(payload);
                Logger.Info($"SetHotkeyVOIPSettings start {payload}");
            }
            catch (Exception ex)
            {
                Logger.Warn($"SetHotkeyVOIPSettings error {ex.Message}");
            }

            // Only the first item is looked at. An empty Items list yields null.
            var item = req?.Items?.FirstOrDefault();
            Logger.Info(string.Format("SetHotkeyVOIPSettings  req: {0}, AppName: {1}", req?.Items?.Count(), item?.AppName));
            if (null == item)
            {
                return null;
            }

            HotkeyVOIPSettingsResponse response = new HotkeyVOIPSettingsResponse();
            // -1 is sent as KeyboardVersion if GetCapabilty leaves the ref value unchanged.
            int kbdVersion = -1;
            var capability = GetVoipCapabilty(ref kbdVersion);
            var settings = GetHotkeyVOIPSettings();

            // ErrorCode follows the capability result alone: -1 when the keyboard lacks VOIP
            // capability, even if settings were read.
            response.ErrorCode = capability ? 0 : -1;
            response.Capability = capability;
            response.KeyboardVersion = kbdVersion;
            // A null settings list from the agent means no entries are added to Items here.
            if (null != settings)
            {
                response.Items.AddRange(settings);
            }

            return new Response() { Type = ResponseType.RESPONSE, Payload = JsonConvert.SerializeObject(response), ErrorCode = 0, ErrorDesc = "Success" };
        }

        public static bool GetVoipCapabilty(ref int kbdVersion)
        {
            HotkeyVOIPAgent agent = new HotkeyVOIPAgent();
            return agent.GetCapabilty(ref kbdVersion);
        }

        private static List<SupportedApp> GetHotkeyVOIPSettings()
        {
            HotkeyVOIPAgent agent = new HotkeyVOIPAgent();
            return agent.GetVOIPSettings();
        }

    }
}
