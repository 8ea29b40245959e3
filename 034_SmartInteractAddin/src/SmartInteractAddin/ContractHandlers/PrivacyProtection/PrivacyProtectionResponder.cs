/*
 * Handles the privacy protection contract. "Get-AllSettings" returns the current feature
 * capability and status as a list of key/value settings. "Set-Settings" applies each requested
 * setting through PrivacyProtectionAgent and then returns the same list read back afterwards. Any
 * other command gets CommandNotSupported with an empty payload. Both paths build their reply with
 * the same rules: the full list only when the feature reports supported as 1, and just the
 * supported flag when it reports 0.
 */
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.SerializeUtil;
using System;


using Evritra.VantageService.Utilities;
using System.ComponentModel.Composition;
using Evritra.ImController.Contracts.SystemManagement;
using Evritra.VantageService.Utilities.LogUtil;
using Evritra.VantageService.Utilities.Addin;
using Newtonsoft.Json;
using SmartInteractAddin.PayloadTypes.PrivacyProtection;

namespace SmartInteractAddin.ContractHandlers.PrivacyProtection
{
    public class PrivacyProtectionResponder
    {
        public static Response HandleCommand(Request request, Action<Response> reportProgress)
        {
            Logger.Info("Privacy Protection handle command " + request.Command);

            // The default is a finished success with an empty payload; each branch overwrites only
            // the fields it needs.
            Response res = new Response()
            {
                ErrorCode = ((int)ResponseError.Succeed),
                ErrorDesc = "Succeed",
                Payload = String.Empty,
                Type = ResponseType.Finished
            };

            // Nothing here catches exceptions, so a failure in the agent or in JSON parsing
            // propagates out to whoever called HandleCommand.
            switch (request.Command)
            {
                case "Get-AllSettings":
                    {
                        res.Payload = GetAllSettings().ToJson();
                        res.ErrorCode = ((int)ResponseError.Succeed);
                        // The description here is "Success", while the default response uses
                        // "Succeed".
                        res.ErrorDesc = "Success";
                        break;
                    }
                case "Set-Settings":
                    {
                        res.Payload = SetSettings(request.Payload).ToJson();
                        res.ErrorCode = ((int)ResponseError.Succeed);
                        res.ErrorDesc = "Success";
                        break;
                    }
                default:
                    {
                        res.ErrorCode = ((int)ResponseError.CommandNotSupported);
                        res.ErrorDesc = "CommandNotSupported";
                        break;
                    }
            }

            return res;
        }

        /// <summary>
        /// Starts every value at 0 and lets the agent overwrite them through ref parameters.
        /// </summary>
        private static PrivacyProtectionResponse GetAllSettings()
        {
            PrivacyProtectionResponse responsePayload = new PrivacyProtectionResponse();
            int privacyProtectionSupported = 0;
            int privacyProtectionStatus = 0;
            int antiPeepingStatus = 0;
            int privacyAlertStatus = 0;
            int privacyAlertSnooze = 0;
            int screenBlurStatus = 0;
            int privateLoginStatus = 0;
            int privacyProtectionCVSP = 0;

            PrivacyProtectionAgent.GetInstance().GetFeatureCapabilityAndStatus(ref privacyProtectionSupported, ref privacyProtectionStatus, ref antiPeepingStatus, ref privacyAlertStatus, ref privacyAlertSnooze, ref screenBlurStatus, ref privateLoginStatus, ref privacyProtectionCVSP);

            // Supported equal to 1 yields eight settings, or nine when the CV shutter status is
            // added. Supported equal to 0 yields a single setting. Any other value yields an empty
            // list.
            if (privacyProtectionSupported == 1)
            {
                responsePayload.SettingList.Add(new Setting() { Key = PrivacyProtectionContractConstants.key_PrivacyProtectionSupported, Value = privacyProtectionSupported });
                responsePayload.SettingList.Add(new Setting() { Key = PrivacyProtectionContractConstants.key_PrivacyProtectionStatus, Value = privacyProtectionStatus });
                responsePayload.SettingList.Add(new Setting() { Key = PrivacyProtectionContractConstants.key_AntiPeepingStatus, Value = antiPeepingStatus });
                responsePayload.SettingList.Add(new Setting() { Key = PrivacyProtectionContractConstants.key_PrivacyAlertStatus, Value = privacyAlertStatus });
                responsePayload.SettingList.Add(new Setting() { Key = PrivacyProtectionContractConstants.key_ScreenBlurStatus, Value = screenBlurStatus });
                responsePayload.SettingList.Add(new Setting() { Key = PrivacyProtectionContractConstants.key_PrivacyAlertSnooze, Value = privacyAlertSnooze });
                responsePayload.SettingList.Add(new Setting() { Key = PrivacyProtectionContractConstants.key_PrivateLoginStatus, Value = privateLoginStatus });
                responsePayload.SettingList.Add(new Setting() { Key = PrivacyProtectionContractConstants.key_IsCVDSP, Value = privacyProtectionCVSP });
                // The shutter status is queried separately, and only when the IsCVDSP value is 1.
                if (privacyProtectionCVSP == 1)
                {
                    responsePayload.SettingList.Add(new Setting() { Key = PrivacyProtectionContractConstants.key_CVShutterStatus, Value = PrivacyProtectionAgent.GetInstance().GetCVShutterStatus() });
                }
            }
            else if (privacyProtectionSupported == 0)
            {
                responsePayload.SettingList.Add(new Setting() { Key = PrivacyProtectionContractConstants.key_PrivacyProtectionSupported, Value = privacyProtectionSupported });
            }
            return responsePayload;
        }

        /// <summary>
        /// The payload must be JSON carrying a SettingList. A null payload or a missing list
        /// throws, because neither is checked here.
        /// </summary>
        private static PrivacyProtectionResponse SetSettings(string payload)
        {
            PrivacyProtectionResponse responsePayload = new PrivacyProtectionResponse();
            PrivacyProtectionRequest request = JsonConvert.DeserializeObject<PrivacyProtectionRequest>(payload);

            // Settings are applied in list order, so if the same key appears twice, both calls are
            // made and the later value is applied last.
            for (int i = 0; i < request.SettingList.Count; i++)
            {
                // The keys accepted here are the feature names, not the ...Status keys used in
                // replies. Any key not listed below is skipped without error.
                switch (request.SettingList[i].Key)
                {
                    case PrivacyProtectionContractConstants.key_PrivacyProtection:
                        {
                            PrivacyProtectionAgent.GetInstance().SetFeatureStatus(PrivacyProtectionContractConstants.PRIVACY_PROTECTION_COMMAND.PrivacyProtection, request.SettingList[i].Value);
                            break;
                        }
                    case PrivacyProtectionContractConstants.key_AntiPeeping:
                        {
                            PrivacyProtectionAgent.GetInstance().SetFeatureStatus(PrivacyProtectionContractConstants.PRIVACY_PROTECTION_COMMAND.AntiPeeping, request.SettingList[i].Value);
                            break;
                        }
                    case PrivacyProtectionContractConstants.key_PrivacyAlert:
                        {
                            PrivacyProtectionAgent.GetInstance().SetFeatureStatus(PrivacyProtectionContractConstants.PRIVACY_PROTECTION_COMMAND.PrivacyAlert, request.SettingList[i].Value);
                            break;
                        }
                    case PrivacyProtectionContractConstants.key_ScreenBlur:
                        {
                            PrivacyProtectionAgent.GetInstance().SetFeatureStatus(PrivacyProtectionContractConstants.PRIVACY_PROTECTION_COMMAND.ScreenBlur, request.SettingList[i].Value);
                            break;
                        }
                    case PrivacyProtectionContractConstants.key_PrivacyAlertSnooze:
                        {
                            PrivacyProtectionAgent.GetInstance().SetFeatureStatus(PrivacyProtectionContractConstants.PRIVACY_PROTECTION_COMMAND.PrivacyAlertSnooze, request.SettingList[i].Value);
                            break;
                        }
                    case PrivacyProtectionContractConstants.key_PrivateLogin:
                        {
                            PrivacyProtectionAgent.GetInstance().SetFeatureStatus(PrivacyProtectionContractConstants.PRIVACY_PROTECTION_COMMAND.PrivateLogin, request.SettingList[i].Value);
                            break;
                        }
                }
            }

            // After applying the changes, the state is read back so the reply shows what the agent
            // now reports, not just what was requested.
            int privacyProtectionSupported = 0;
            int privacyProtectionStatus = 0;
            int antiPeepingStatus = 0;
            int privacyAlertStatus = 0;
            int privacyAlertSnooze = 0;
            int screenBlurStatus = 0;
            int privateLoginStatus = 0;
            int privacyProtectionCVSP = 0;

            // The same reply rules as GetAllSettings apply here, so the two commands return
            // payloads of the same shape.
            PrivacyProtectionAgent.GetInstance().GetFeatureCapabilityAndStatus(ref privacyProtectionSupported, ref privacyProtectionStatus, ref antiPeepingStatus, ref privacyAlertStatus, ref privacyAlertSnooze, ref screenBlurStatus, ref privateLoginStatus, ref privacyProtectionCVSP);
            if (privacyProtectionSupported == 1)
            {
                responsePayload.SettingList.Add(new Setting() { Key = PrivacyProtectionContractConstants.key_PrivacyProtectionSupported, Value = privacyProtectionSupported });
                responsePayload.SettingList.Add(new Setting() { Key = PrivacyProtectionContractConstants.key_PrivacyProtectionStatus, Value = privacyProtectionStatus });
                responsePayload.SettingList.Add(new Setting() { Key = PrivacyProtectionContractConstants.key_AntiPeepingStatus, Value = antiPeepingStatus });
                responsePayload.SettingList.Add(new Setting() { Key = PrivacyProtectionContractConstants.key_PrivacyAlertStatus, Value = privacyAlertStatus });
                responsePayload.SettingList.Add(new Setting() { Key = PrivacyProtectionContractConstants.key_ScreenBlurStatus, Value = screenBlurStatus });
                responsePayload.SettingList.Add(new Setting() { Key = PrivacyProtectionContractConstants.key_PrivacyAlertSnooze, Value = privacyAlertSnooze });
                responsePayload.SettingList.Add(new Setting() { Key = PrivacyProtectionContractConstants.key_PrivateLoginStatus, Value = privateLoginStatus });
                responsePayload.SettingList.Add(new Setting() { Key = PrivacyProtectionContractConstants.key_IsCVDSP, Value = privacyProtectionCVSP });
                if (privacyProtectionCVSP == 1)
                {
                    responsePayload.SettingList.Add(new Setting() { Key = PrivacyProtectionContractConstants.key_CVShutterStatus, Value = PrivacyProtectionAgent.GetInstance().GetCVShutterStatus() });
                }
            }
            else if (privacyProtectionSupported == 0)
            {
                responsePayload.SettingList.Add(new Setting() { Key = PrivacyProtectionContractConstants.key_PrivacyProtectionSupported, Value = privacyProtectionSupported });
            }
            return responsePayload;
        }
    }
}
