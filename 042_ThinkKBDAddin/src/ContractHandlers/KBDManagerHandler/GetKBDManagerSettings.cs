using System;
using Evritra.VantageService.Utilities.Contract;
using Newtonsoft.Json;
using ThinkKBDAddin.PayloadTypes;
using ThinkKBDAddin.Entry.Agents;

namespace ThinkKBDAddin.ContractHandlers.KBDManagerHandler
{
    class GetKBDManagerSettings
    {
        /// <summary>
        /// The current Fn settings, in the values SetKBDManagerSettings takes, and the user-defined
        /// keys with their launch files. A setting the driver could not read is left out.
        /// </summary>
        public static Response Handle(string payload, Action<Response> progressCallback = null)
        {
            SettingList settingList = new SettingList();

            FnStateAgent fnAgent = new FnStateAgent();
            if (fnAgent.GetFnState())
            {
                Add(settingList, KBDManagerContractConstants.Get.PrimaryFunction,
                    fnAgent.FnPrimaryFunction ? KBDManagerContractConstants.Get.Select : KBDManagerContractConstants.Get.Deselect);
                Add(settingList, KBDManagerContractConstants.Get.FnStickKey, fnAgent.FnStickKey.ToString());
                Add(settingList, KBDManagerContractConstants.Get.FnLock, fnAgent.FnLock.ToString());
            }

            bool swapped = false;
            if (new FnCtrlAgent().GetFnKeyLocation(ref swapped))
            {
                Add(settingList, KBDManagerContractConstants.Get.FnCtrlSwap, swapped.ToString());
            }

            uint fnAsCtrl = 0;
            if (new BaseUtilityAgent().GetFnAsCtrlSetting(ref fnAsCtrl))
            {
                Add(settingList, KBDManagerContractConstants.Get.FnAsCtrl, fnAsCtrl.ToString());
            }

            KBDManagerSettingsResponse response = new KBDManagerSettingsResponse();
            response.List = settingList;
            response.UDKTypeList = UserDefinedKeyAgent.Instance.GetUDKTypeList();

            return new Response() { Type = ResponseType.RESPONSE, Payload = JsonConvert.SerializeObject(response), ErrorCode = 0, ErrorDesc = "Success" };
        }

        private static void Add(SettingList list, string key, string value)
        {
            list.Items.Add(new Setting { key = key, value = value });
        }
    }
}
