/*
 * Applies privacy guard settings from the first setting list of the request and replies with a
 * CommonResponse. The privacy guard value becomes a numeric shadow level for
 * BaseUtilityAgent.SetShadowLevel. The on-password value becomes a bool for EnablePasswordPrivacy.
 * Unknown keys are skipped, and the payload ErrorCode is always "0".
 */
using System;
using System.Collections.Generic;
using Evritra.VantageService.Utilities.Contract;
using Newtonsoft.Json;
using Evritra.VantageService.Utilities.LogUtil;
using ThinkKBDAddin.PayloadTypes;
using ThinkKBDAddin.Entry.Agents;

namespace ThinkKBDAddin.ContractHandlers.KBDManagerHandler
{
    class SetPrivacyGuardSettings
    {
        public static Response Handle(string payload, Action<Response> progressCallback = null)
        {
            int errCode = 0;
            bool rebootRequired = false;

            // Nothing is caught here. A parse failure, or a List with no first entry, throws out
            // of Handle.
            PrivacyGuardSettingsRequest pgSettings = JsonConvert.DeserializeObject<PrivacyGuardSettingsRequest>(payload);

            foreach (Setting setting in pgSettings.List[0].Items)
            { 
                if (setting.key == KBDManagerContractConstants.Get.PrivacyGuard)
                {
                    SetPrivacyGuard(setting.value, ref rebootRequired);
                }
                else if (setting.key == KBDManagerContractConstants.Get.PrivacyGuardOnPassword)
                {
                    SetPrivacyGuardOnPassword(setting.value, ref rebootRequired);
                }
                else
                {
                    continue;
                }
            }

            CommonResponse responseData = new CommonResponse();
            responseData.ErrorCode = errCode.ToString();
            responseData.RebootRequired = rebootRequired;
            responseData.Result = string.Empty;

            return new Response() { Type = ResponseType.RESPONSE, Payload = JsonConvert.SerializeObject(responseData), ErrorCode = 0, ErrorDesc = "Success" };
        }

        private static void SetPrivacyGuard(string setValue, ref bool bRebootRequired)
        {
            BaseUtilityAgent agent = new BaseUtilityAgent();

            // Null text gives level 0. Negative or non-numeric text throws before the reboot flag
            // is touched.
            agent.SetShadowLevel(Convert.ToUInt32(setValue));

            // The flag is set to false rather than left alone, so RebootRequired comes back false.
            bRebootRequired = false;
        }

        private static void SetPrivacyGuardOnPassword(string setValue, ref bool bRebootRequired)
        {
            BaseUtilityAgent agent = new BaseUtilityAgent();
            bool bPasswordPrivacy = setValue == "True" ? true : false;

            // The same bool fills both arguments: "True" passes (true, true), and any other text
            // passes (false, false).
            agent.EnablePasswordPrivacy(bPasswordPrivacy, bPasswordPrivacy);
        }
    }
}
