/*
 * Applies Fn key settings and user-defined key types from a KBDManagerSettingsRequest. Handle
 * walks only the first setting list and sends each known key to a helper that builds its own
 * BaseUtilityAgent. It then hands the first UDK type list to UserDefinedKeyAgent when that list
 * has items. The shared reboot flag goes by ref to the helpers, and the CommonResponse payload
 * carries it with ErrorCode always "0".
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
    class SetKBDManagerSettings
    {
        /// <summary>
        /// Applies each known Fn setting in list order and ignores unknown keys. The reboot flag is
        /// whatever the last setter left it at, and a later Fn sticky or Fn lock setting keeps a
        /// reboot request from an earlier one.
        /// </summary>
        public static Response Handle(string payload, Action<Response> progressCallback = null)
        {
            int errCode = 0;
            bool rebootRequired = false;

            // Nothing is caught here. A payload that fails to parse throws out of Handle, and so
            // does a List with no first entry.
            KBDManagerSettingsRequest kbdMgrSettings = JsonConvert.DeserializeObject<KBDManagerSettingsRequest>(payload);

            foreach (Setting setting in kbdMgrSettings.List[0].Items)
            {
                if (setting.key == KBDManagerContractConstants.Get.PrimaryFunction)
                {
                    SetPrimaryFunction(setting.value, ref rebootRequired);
                }
                else if (setting.key == KBDManagerContractConstants.Get.FnStickKey)
                {
                    SetFnStickKey(setting.value, ref rebootRequired);
                }
                else if (setting.key == KBDManagerContractConstants.Get.FnLock)
                {
                    SetFnLock(setting.value, ref rebootRequired);
                }
                else if (setting.key == KBDManagerContractConstants.Get.FnCtrlSwap)
                {
                    SetFnKeyLocation(setting.value, ref rebootRequired);
                }
                else if (setting.key == KBDManagerContractConstants.Get.FnAsCtrl)
                {
                    SetFnAsCtrl(setting.value, ref rebootRequired);
                }
                else
                {
                    continue;
                }
            }

            // Only the first UDK type list is applied, and only when it holds at least one item.
            if (kbdMgrSettings.UDKTypeList != null && kbdMgrSettings.UDKTypeList[0].Items.Count > 0)
            {
                SetUDKTypeList(kbdMgrSettings.UDKTypeList[0]);
            }

            CommonResponse responseData = new CommonResponse();
            responseData.ErrorCode = errCode.ToString();
            responseData.RebootRequired = rebootRequired;
            responseData.Result = string.Empty;

            return new Response() { Type = ResponseType.RESPONSE, Payload = responseData.ToJson(), ErrorCode = 0, ErrorDesc = "Success" };
        }

        private static void SetPrimaryFunction(string SetValue, ref bool bRebootRequired)
        {
            // Only a case-sensitive exact match with the Select constant turns function mode on.
            // Any other text, empty included, turns it off, and a null value throws.
            bool bFunctionMode = SetValue.Equals(KBDManagerContractConstants.Get.Select) ? true : false;

            BaseUtilityAgent agent = new BaseUtilityAgent();
            agent.SelectPrimaryFunction(bFunctionMode, ref bRebootRequired);
        }

        private static void SetFnStickKey(string setValue, ref bool bRebootRequired)
        {
            BaseUtilityAgent agent = new BaseUtilityAgent();
            // Only the exact text "True" enables. "true", "1" or an empty string all give false.
            bool bFnStick = setValue == "True" ? true : false;

            agent.EnableFnSticky(bFnStick);

            // This setting never needs a reboot, so it leaves any earlier flag as it is.
        }

        private static void SetFnLock(string setValue, ref bool bRebootRequired)
        {
            BaseUtilityAgent agent = new BaseUtilityAgent();
            // Same rule as Fn sticky: only "True" locks, and any other text unlocks.
            bool bFnLock = setValue == "True" ? true : false;

            agent.LockFnLock(bFnLock);

            // This also leaves the reboot flag as it is, like Fn sticky does.
        }

        private static void SetFnKeyLocation(string setValue, ref bool bRebootRequired)
        {
            // Only "True" requests the swap. Like SelectPrimaryFunction, the agent call below gets
            // the reboot flag by ref and so may set it.
            bool bFnCtrlSwap = setValue == "True" ? true : false;

            BaseUtilityAgent agent = new BaseUtilityAgent();
            agent.SetFnKeyLocation(bFnCtrlSwap, ref bRebootRequired);
        }

        private static void SetFnAsCtrl(string setValue, ref bool bRebootRequired)
        {
            BaseUtilityAgent agent = new BaseUtilityAgent();
            // Convert.ToUInt32 gives 0 for null text. Negative text such as "-1" throws
            // OverflowException and non-numeric text throws FormatException, both out of Handle.
            // The reboot flag is not passed on.
            agent.SetFnAsCtrlSetting(Convert.ToUInt32(setValue));
        }

        private static void SetUDKTypeList(UDKTypeList udkTypeList)
        {
            // No selected-file info goes with this update.
            UserDefinedKeyAgent.Instance.UpdateUDKTypeList(udkTypeList, null);
        }
    }
}
