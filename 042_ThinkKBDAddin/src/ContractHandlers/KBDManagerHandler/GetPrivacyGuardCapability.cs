/*
 * Reports the two privacy guard capabilities as a JSON capability list. One PrivacyGuardAgent is
 * asked for its capability. Its two capability properties are then turned into text for two
 * key/value items: privacy guard first, then privacy guard on password. The payload and progress
 * callback are not used, and the outer Response always carries error code 0 and "Success".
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
    class GetPrivacyGuardCapability
    {
        public static Response Handle(string payload, Action<Response> progressCallback = null)
        {
            CapabilityList capabilityList = new CapabilityList();

            PrivacyGuardAgent privacyAgent = new PrivacyGuardAgent();
            // The two capability properties are read from this same instance right after this
            // call, and any return value of the call is ignored.
            privacyAgent.GetPrivacyGuardCapability();

            Capability capItem = new Capability();
            capItem.key = KBDManagerContractConstants.Get.PrivacyGuard;
            capItem.value = Convert.ToString(privacyAgent.PrivacyGuardCapability);

            Capability capItemOnPwd = new Capability();
            capItemOnPwd.key = KBDManagerContractConstants.Get.PrivacyGuardOnPassword;
            capItemOnPwd.value = Convert.ToString(privacyAgent.PrivacyGuardOnPasswordCapability);

            capabilityList.Items.Add(capItem);
            capabilityList.Items.Add(capItemOnPwd);

            CapabilityResponse response = new CapabilityResponse();
            response.List = capabilityList;

            return new Response() { Type = ResponseType.RESPONSE, Payload = JsonConvert.SerializeObject(response), ErrorCode = 0, ErrorDesc = "Success" };
        }
    }
}
