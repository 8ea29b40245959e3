/*
 * Dispatches smart-gesture requests by command name. Get-AllSettings reads capability and on/off
 * status for the touchpad, touchscreen and air gesture features from the SmartGestureAgent
 * singleton. Set-Settings parses a JSON list of key/value settings and forwards each recognised
 * one to the agent. Both paths put a serialized SGSettingsResponse in the reply payload, and any
 * other command gets error code 404.
 */
using Evritra.ImController.Contracts.SystemManagement.SmartGesture;
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.Contract;
using System;

namespace SmartInteractAddin.ContractHandlers.SmartGesture
{
    public class SmartGestureResponder
    {
        /// <summary>
        /// Handle smart gesture command and build the response
        /// </summary>
        public static Response HandleCommand(Request request, Action<Response> reportProgress)
        {
            LogUtil.Logger.Info("SG handle command " + request.Command);
            // The reply starts as a success with an empty payload. Only the default branch changes
            // the error code, so Set-Settings still reports ErrorCode 0 when its payload could not
            // be parsed.
            Response response = new Response()
            {
                ErrorCode = 0,
                ErrorDesc = "Succeed",
                Payload = string.Empty,
                Type = ResponseType.Success
            };

            switch (request.Command)
            {
                case "Get-AllSettings":
                    response.Payload = GetAllSettings().ToJson();
                    // ErrorDesc is read from the agent after GetAllSettings has queried it, while
                    // ErrorCode stays 0.
                    response.ErrorDesc = SmartGestureAgent.GetInstance().ErrorDescription;
                    break;
                case "Set-Settings":
                    response.Payload = SetSettings(request.Payload).ToJson();
                    break;
                default:
                    // Type stays Success even though ErrorCode becomes 404.
                    response.ErrorCode = 404;
                    response.ErrorDesc = "CommandNotSupported";
                    break;
            }

            return response;
        }

        /// <summary>
        /// Get All Settings
        /// </summary>
        /// <returns>SGSettingsResponse object</returns>
        private static SGSettingsResponse GetAllSettings()
        {
            SGSettingsResponse sGSettingsResponse = new SGSettingsResponse();
            int cap_transform_touchpad = 0;
            int cap_transform_touchscreen = 0;
            int sg_air = 0;
            // The touch statuses start at 1 and the rest start at 0. If the agent leaves a ref
            // argument unchanged, these starting values are what the reply reports.
            int status_transform_touchpad = 1;
            int status_transform_touchscreen = 1;
            int status_air = 0;

            //query capability and status
            SmartGestureAgent.GetInstance().GetFeatureStatus(ref cap_transform_touchpad, ref cap_transform_touchscreen, ref sg_air, 
                ref status_transform_touchpad, ref status_transform_touchscreen, ref status_air);

            // The reply carries seven entries in this order: ErrorCode fixed at 0, then a
            // status/supported pair for each of the three features.
            sGSettingsResponse.SettingList.Add(new Setting() { Key = "ErrorCode", Value = 0 });
            sGSettingsResponse.SettingList.Add(new Setting() { Key = "Touchpad", Value = status_transform_touchpad });
            sGSettingsResponse.SettingList.Add(new Setting() { Key = "TouchpadSupported", Value = cap_transform_touchpad });
            sGSettingsResponse.SettingList.Add(new Setting() { Key = "Touchscreen", Value = status_transform_touchscreen });
            sGSettingsResponse.SettingList.Add(new Setting() { Key = "TouchscreenSupported", Value = cap_transform_touchscreen });
            sGSettingsResponse.SettingList.Add(new Setting() { Key = "AirGesture", Value = status_air });
            sGSettingsResponse.SettingList.Add(new Setting() { Key = "AirGestureSupported", Value = sg_air });

            return sGSettingsResponse;
        }

        /// <summary>
        /// Set SG settings
        /// </summary>
        /// <returns>SGSettingsResponse object</returns>
        private static SGSettingsResponse SetSettings(string payload)
        {
            SGSettingsResponse sGSettingsResponse = new SGSettingsResponse();
            // A null or malformed payload yields a reply without the ErrorCode setting, since the
            // request could not be parsed.
            SGSettingsRequest sGSettingsRequest = null;
            try
            {
                sGSettingsRequest = Newtonsoft.Json.JsonConvert.DeserializeObject<SGSettingsRequest>(payload);
            }
            catch (ArgumentNullException)
            {
            }
            catch (Newtonsoft.Json.JsonException)
            {
            }

            // A payload of the JSON literal null deserializes to null without throwing, so this
            // check also catches that case.
            if (sGSettingsRequest == null || sGSettingsRequest.SettingList == null)
            {
                LogUtil.Logger.Info("SG settings payload could not be parsed");
                return sGSettingsResponse;
            }

            for (int i = 0; i < sGSettingsRequest.SettingList.Count; i++)
            {
                // Null entries, as from the JSON array [null, {...}], are skipped so the remaining
                // settings are still applied.
                if (sGSettingsRequest.SettingList[i] == null)
                {
                    continue;
                }
                switch (sGSettingsRequest.SettingList[i].Key)
                {
                    case "Touchpad":
                        // Touchpad, Touchscreen and AirGesture map to feature codes 1, 2 and 3,
                        // the numbering the native setting call's doc comment gives. Value is
                        // forwarded here without any range check.
                        SmartGestureAgent.GetInstance().SetFeatureStatus(1, sGSettingsRequest.SettingList[i].Value);
                        break;
                    case "Touchscreen":
                        SmartGestureAgent.GetInstance().SetFeatureStatus(2, sGSettingsRequest.SettingList[i].Value);
                        break;
                    case "AirGesture":
                        SmartGestureAgent.GetInstance().SetFeatureStatus(3, sGSettingsRequest.SettingList[i].Value);
                        break;
                    // Unrecognised keys, including ErrorCode and the ...Supported keys that
                    // Get-AllSettings returns, are ignored. The string match is case-sensitive.
                    default:
                        break;
                }
            }

            // ErrorCode 0 is added after every entry has been forwarded. It does not reflect the
            // results of the individual SetFeatureStatus calls, which are not checked.
            sGSettingsResponse.SettingList.Add(new Setting() { Key = "ErrorCode", Value = 0 });
            return sGSettingsResponse;
        }
    }
}
