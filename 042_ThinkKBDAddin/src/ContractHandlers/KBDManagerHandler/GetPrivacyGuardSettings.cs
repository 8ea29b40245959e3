/*
 * Returns the current privacy guard settings as a JSON setting list. Handle hands an empty list to
 * AddPrivacySettings. That helper adds the privacy guard and privacy guard on password values only
 * when PrivacyGuardAgent.GetPrivacyGuardSettings returns true. The outer Response reports success
 * either way.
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
    class GetPrivacyGuardSettings
    {
        public static Response Handle(string payload, Action<Response> progressCallback = null)
        {
            SettingList ActiveSettingList = new SettingList();

            // The helper's bool result is dropped, so a failed read reaches the caller only as a
            // list with no items.
            AddPrivacySettings(ref ActiveSettingList);

            PrivacyGuardSettingsResponse settingsResponse = new PrivacyGuardSettingsResponse();
            settingsResponse.List = ActiveSettingList;

            return new Response() { Type = ResponseType.RESPONSE, Payload = JsonConvert.SerializeObject(settingsResponse), ErrorCode = 0, ErrorDesc = "Success" };
        }

        /// <summary>
        /// Adds both items or neither, and returns true only when both were added.
        /// </summary>
        private static bool AddPrivacySettings(ref SettingList slist)
        {
            bool bSuccess = false;
            PrivacyGuardAgent pgAgent = new PrivacyGuardAgent();

            if (pgAgent.GetPrivacyGuardSettings())
            {
                Setting settingItem = new Setting();
                settingItem.key = KBDManagerContractConstants.Get.PrivacyGuard;
                settingItem.value = pgAgent.PrivacyGuard.ToString();

                Setting settingItemOnPwd = new Setting();
                settingItemOnPwd.key = KBDManagerContractConstants.Get.PrivacyGuardOnPassword;
                // For a bool this text is "True" or "False", the same text that
                // SetPrivacyGuardSettings compares with setValue == "True".
                settingItemOnPwd.value = pgAgent.PrivacyGuardOnPassword.ToString();

                slist.Items.Add(settingItem);
                slist.Items.Add(settingItemOnPwd);
                bSuccess = true;
            }

            return bSuccess;
        }
    }
}
