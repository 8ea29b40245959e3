using System;
using Evritra.VantageService.Utilities.Contract;
using Newtonsoft.Json;
using ThinkKBDAddin.PayloadTypes;
using ThinkKBDAddin.Entry.Agents;

namespace ThinkKBDAddin.ContractHandlers.KBDManagerHandler
{
    class GetKBDCapability
    {
        /// <summary>
        /// Lists each keyboard feature with "True" or "False"; a feature the driver could not be
        /// asked about is left out.
        /// </summary>
        public static Response Handle(string payload, Action<Response> progressCallback = null)
        {
            CapabilityList capabilityList = new CapabilityList();

            FnStateAgent fnAgent = new FnStateAgent();
            if (fnAgent.GetFnCapability())
            {
                Add(capabilityList, KBDManagerContractConstants.Get.PrimaryFunction, fnAgent.FnPrimaryFunctionCapability);
                Add(capabilityList, KBDManagerContractConstants.Get.FnStickKey, fnAgent.FnStickKeyCapability);
                Add(capabilityList, KBDManagerContractConstants.Get.FnLock, fnAgent.FnLockCapability);
            }

            bool swapped = false;
            Add(capabilityList, KBDManagerContractConstants.Get.FnCtrlSwap, new FnCtrlAgent().GetFnKeyLocation(ref swapped));

            uint fnAsCtrl = 0;
            Add(capabilityList, KBDManagerContractConstants.Get.FnAsCtrl, new BaseUtilityAgent().GetFnAsCtrlSetting(ref fnAsCtrl));

            KbdCapabilityAgent kbdAgent = new KbdCapabilityAgent();
            Add(capabilityList, KBDManagerContractConstants.Get.UserDefinedKey, kbdAgent.IsSupportKeyboardID());
            Add(capabilityList, KBDManagerContractConstants.Get.KeyboardMap, kbdAgent.IsSupportKeyboardMap());

            CapabilityResponse response = new CapabilityResponse();
            response.List = capabilityList;

            return new Response() { Type = ResponseType.RESPONSE, Payload = JsonConvert.SerializeObject(response), ErrorCode = 0, ErrorDesc = "Success" };
        }

        private static void Add(CapabilityList list, string key, bool capable)
        {
            list.Items.Add(new Capability { key = key, value = capable.ToString() });
        }
    }
}
