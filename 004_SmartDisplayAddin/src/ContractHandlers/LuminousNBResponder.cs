/*
 * Answers lighting and keyboard contract requests by passing each payload to the LuminousNBAgent
 * singleton under a fixed command name and returning the reply string as the Payload of a success
 * Response. Every handler logs the request name with its payload, then logs the reply. GetAbility
 * alone looks inside the reply: it parses it as JSON and, when light_effect is 1, reports "1",
 * sets up the add-in environment and asks it to keep the add-in alive. ErrorCode, ErrorDesc and
 * Type are fixed at success in all handlers, so any failure can only be read from the agent's
 * reply.
 */
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.LogUtil;
using Newtonsoft.Json.Linq;
using System;
using Evritra.VantageService.Utilities.Addin;

namespace SmartDisplayAddin.ContractHandlers
{
    class LuminousNBResponder
    {
        public static Response GetAbility(string payload, Action<Response> reportProgress)
        {
            Logger.Info("GetAbility" + payload);
            // Payload starts as "0" and stays "0" for an empty agent reply, for a reply without
            // light_effect, and for any light_effect other than 1.
            Response response = new Response
            {
                ErrorCode = 0,
                ErrorDesc = "Succeed",
                Payload = "0",
                Type = ResponseType.Success
            };

            string strValue = LuminousNBAgent.GetInstance().CallMethod("Get-GetAbility", payload);
            if(strValue.Length > 0)
            {
                // An empty reply skips parsing. A non-empty reply must be a JSON object, because
                // JObject.Parse throws for anything else and the exception leaves this method.
                JObject jobj = JObject.Parse(strValue);
                if( jobj.Property("light_effect") != null && jobj.Property("light_effect").ToString() != "")
                {
                    // Example: {"light_effect":1} gives ret 1 and Payload "1"; {"light_effect":0}
                    // leaves Payload "0" and makes no keep-alive request.
                    int ret = jobj["light_effect"].Value<int>();
                    if (ret == 1)
                    {
                        response.Payload = "1";
                        // Setup runs before RequestKeepAlive on this path. The keep-alive result
                        // is only logged and does not change the response.
                        AddinEnvironment.Setup("SmartDisplayAddin");

                        bool keepaliveresult = AddinEnvironment.RequestKeepAlive();
                        Logger.Info("Lighting RequestKeepAlive " + keepaliveresult);
                    }
                }
            } 

            Logger.Info(response.Payload);
            return response;
        }
        
        /// <summary>
        /// Sends the command name GetLightingSyncAbility, which lacks the hyphenated Get- prefix
        /// used by most commands here. The agent's reply is returned unchanged.
        /// </summary>
        public static Response GetLightingSyncAbility(string payload, Action<Response> reportProgress)
        {
            Logger.Info("GetLightingSyncAbility" + payload);
            Response response = new Response
            {
                ErrorCode = 0,
                ErrorDesc = "Succeed",
                Payload = LuminousNBAgent.GetInstance().CallMethod("GetLightingSyncAbility", payload),
                Type = ResponseType.Success
            };
            Logger.Info(response.Payload);
            return response;

        }

        /// <summary>
        /// Sends the command name SetLightingSync, also without a hyphenated prefix. The reply
        /// string is passed through as Payload.
        /// </summary>
        public static Response SetLightingSync(string payload, Action<Response> reportProgress)
        {
            Logger.Info("SetLightingSync" + payload);
            Response response = new Response
            {
                ErrorCode = 0,
                ErrorDesc = "Succeed",
                Payload= LuminousNBAgent.GetInstance().CallMethod("SetLightingSync", payload),
                Type = ResponseType.Success
            };
            Logger.Info(response.Payload);
            return response;
        }
        /// <summary>
        /// Passes the payload to the agent's GetPower command and returns its reply as is.
        /// </summary>
        public static Response GetPower(string payload, Action<Response> reportProgress)
        {
            Logger.Info("GetPower" + payload);
            Response response = new Response
            {
                ErrorCode = 0,
                ErrorDesc = "Succeed",
                Payload = LuminousNBAgent.GetInstance().CallMethod("GetPower", payload),
                Type = ResponseType.Success
            };
            Logger.Info(response.Payload);
            return response;
        }

        /// <summary>
        /// Reads the sync setting through the agent's GetLightingSync command. The reply is not
        /// parsed here.
        /// </summary>
        public static Response GetLightingSync(string payload, Action<Response> reportProgress)
        {
            Logger.Info("GetLightingSync" + payload);
            Response response = new Response
            {
                ErrorCode = 0,
                ErrorDesc = "Succeed",
                Payload = LuminousNBAgent.GetInstance().CallMethod("GetLightingSync", payload),
                Type = ResponseType.Success
            };
            Logger.Info(response.Payload);
            return response;
        }
        /// <summary>
        /// The contract name GetKbdBasicInfo maps to the agent command Get-KbdBasicInfo.
        /// </summary>
        public static Response GetKbdBasicInfo(string payload, Action<Response> reportProgress)
        {
            Logger.Info("GetKbdBasicInfo" + payload);
            Response response = new Response
            {
                ErrorCode = 0,
                ErrorDesc = "Succeed",
                Payload = LuminousNBAgent.GetInstance().CallMethod("Get-KbdBasicInfo", payload),
                Type = ResponseType.Success
            };
            Logger.Info(response.Payload);
            return response;
        }
        /// <summary>
        /// Profile info maps to the agent command Get-LightingProfileDetails, not to a name
        /// containing ProfileInfo.
        /// </summary>
        public static Response GetProfileInfo(string payload, Action<Response> reportProgress)
        {
            Logger.Info("GetProfileInfo" + payload);
            Response response = new Response
            {
                ErrorCode = 0,
                ErrorDesc = "Succeed",
                Payload = LuminousNBAgent.GetInstance().CallMethod("Get-LightingProfileDetails", payload),
                Type = ResponseType.Success
            };
            Logger.Info(response.Payload);
            return response;
        }
        /// <summary>
        /// Writes profile details through Set-LightingProfileDetails. The payload is passed on
        /// without being read here, and the agent's reply becomes the Payload.
        /// </summary>
        public static Response SetProfileInfo(string payload, Action<Response> reportProgress)
        {
            Logger.Info("SetProfileInfo" + payload);
            Response response = new Response
            {
                ErrorCode = 0,
                ErrorDesc = "Succeed",
                Payload = LuminousNBAgent.GetInstance().CallMethod("Set-LightingProfileDetails", payload),
                Type = ResponseType.Success
            };
            Logger.Info(response.Payload);
            return response;
        }
        /// <summary>
        /// Reads the profile index through the agent command Get-LightingProfileIndex.
        /// </summary>
        public static Response GetProfileIndex(string payload, Action<Response> reportProgress)
        {
            Logger.Info("GetProfileIndex" + payload);
            Response response = new Response
            {
                ErrorCode = 0,
                ErrorDesc = "Succeed",
                Payload = LuminousNBAgent.GetInstance().CallMethod("Get-LightingProfileIndex", payload),
                Type = ResponseType.Success
            };
            Logger.Info(response.Payload);
            return response;
        }
        /// <summary>
        /// Sets the profile index through Set-LightingProfileIndex. The index value travels only
        /// inside the payload string.
        /// </summary>
        public static Response SetProfileIndex(string payload, Action<Response> reportProgress)
        {
            Logger.Info("SetProfileIndex" + payload);
            Response response = new Response
            {
                ErrorCode = 0,
                ErrorDesc = "Succeed",
                Payload = LuminousNBAgent.GetInstance().CallMethod("Set-LightingProfileIndex", payload),
                Type = ResponseType.Success
            };
            Logger.Info(response.Payload);
            return response;
        }
        /// <summary>
        /// Maps to Set-ResetLightingProfile. Which profile is reset is decided by the payload and
        /// the agent, not by this method.
        /// </summary>
        public static Response ResetProfile(string payload, Action<Response> reportProgress)
        {
            Logger.Info("ResetProfile" + payload);
            Response response = new Response
            {
                ErrorCode = 0,
                ErrorDesc = "Succeed",
                Payload = LuminousNBAgent.GetInstance().CallMethod("Set-ResetLightingProfile", payload),
                Type = ResponseType.Success
            };
            Logger.Info(response.Payload);
            return response;
        }

        /// <summary>
        /// Maps to Get-BrightnessLevel and returns the agent's reply unchanged.
        /// </summary>
        public static Response GetBrightnessLevel(string payload, Action<Response> reportProgress)
        {
            Logger.Info("GetBrightnessLevel" + payload);
            Response response = new Response
            {
                ErrorCode = 0,
                ErrorDesc = "Succeed",
                Payload = LuminousNBAgent.GetInstance().CallMethod("Get-BrightnessLevel", payload),
                Type = ResponseType.Success
            };
            Logger.Info(response.Payload);
            return response;
        }
        /// <summary>
        /// Maps to Set-BrightnessLevel. The level reaches the agent inside the payload and is not
        /// read here.
        /// </summary>
        public static Response SetBrightnessLevel(string payload, Action<Response> reportProgress)
        {
            Logger.Info("SetBrightnessLevel" + payload);
            Response response = new Response
            {
                ErrorCode = 0,
                ErrorDesc = "Succeed",
                Payload = LuminousNBAgent.GetInstance().CallMethod("Set-BrightnessLevel", payload),
                Type = ResponseType.Success
            };
            Logger.Info(response.Payload);
            return response;
        }
        /// <summary>
        /// Sends Set-StartCurKeysColorCallback and returns the agent's immediate reply once the
        /// start command has been sent.
        /// </summary>
        public static Response StartColosCallback(string payload, Action<Response> reportProgress)
        {
            Logger.Info("StartColosCallback" + payload);
            Response response = new Response
            {
                ErrorCode = 0,
                ErrorDesc = "Succeed",
                Payload = LuminousNBAgent.GetInstance().CallMethod("Set-StartCurKeysColorCallback", payload),
                Type = ResponseType.Success
            };

            Logger.Info(response.Payload);

            return response;
        }
        /// <summary>
        /// Pairs with StartColosCallback by sending Set-StopCurKeysColorCallback to the agent.
        /// </summary>
        public static Response StopColosCallback(string payload, Action<Response> reportProgress)
        {
            Logger.Info("StopColosCallback" + payload);
            Response response = new Response
            {
                ErrorCode = 0,
                ErrorDesc = "Succeed",
                Payload = LuminousNBAgent.GetInstance().CallMethod("Set-StopCurKeysColorCallback", payload),
                Type = ResponseType.Success
            };

            Logger.Info(response.Payload);
            return response;
        }
        /// <summary>
        /// Maps to Get-YLogoStatus. The reply is returned as Payload without parsing.
        /// </summary>
        public static Response GetYLogoStatus(string payload, Action<Response> reportProgress)
        {
            Logger.Info("GetYLogoStatus" + payload);
            Response response = new Response
            {
                ErrorCode = 0,
                ErrorDesc = "Succeed",
                Payload = LuminousNBAgent.GetInstance().CallMethod("Get-YLogoStatus", payload),
                Type = ResponseType.Success
            };

            Logger.Info(response.Payload);
            return response;
        }

    }
}
