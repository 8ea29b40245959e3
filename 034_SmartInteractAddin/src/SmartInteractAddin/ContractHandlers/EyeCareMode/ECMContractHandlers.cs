/*
 * Serves the eye care mode contract. The get handler reads option items from the request's setting
 * list to choose between a capability query and a current-settings read. The set handler passes
 * the request's list straight to NightLight to apply it. Both handlers wrap the resulting list in
 * a CTempSettingsResponse, serialize it to JSON and return it in a Response marked as success with
 * error code 0.
 */
using System;
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities;
using SmartInteractAddin.ContractHandlers.EyeCareMode.Utils;
using SmartInteractAddin.MetricsCapability;
using SmartInteractAddin.PayloadTypes.EyeCareMode;
using Newtonsoft.Json;
using System.ComponentModel.Composition;

namespace SmartInteractAddin.ContractHandlers.EyeCareMode
{
    public class ECMContractHandlers
    {
        /// <summary>
        /// Shared by both handlers and overwritten from NightLight.Instance at the start of every
        /// call, so it carries nothing between requests.
        /// </summary>
        private static NightLight nightLightInstance;

        /// <summary>
        /// With an ApiCapability item, an uppercased value containing TRUE asks for capabilities
        /// and one containing FALSE asks for current settings. Without that item, current settings
        /// are read. TRUE is tested first, so a value containing both words takes the capability
        /// path.
        /// </summary>
        public static Response GetAllECMSettingsHandleCommand(Request request, Action<Response> reportProgress)
        {
            nightLightInstance = NightLight.Instance;

            CTempSettingsRequest jsonMsg = JsonConvert.DeserializeObject<CTempSettingsRequest>(request.Payload);
            CTempSettingsResponse jsoncTempSettingsResponse = new CTempSettingsResponse();

            // A null List or a failing NightLight call lands in the catch below, which still
            // produces a success response with an empty list.
            try
            {
                bool enable = true;
                VERSION version = VERSION.VERSION3;

                if (jsonMsg.List.Items != null)
                {
                    int index = jsonMsg.List.Items.FindIndex(o => o.Key == "ApiCapability");
                    if(index >= 0)
                    {
                        string value = jsonMsg.List.Items[index].Value.ToUpper();
                        // If the value contains neither TRUE nor FALSE, no branch assigns List,
                        // and the response keeps whatever the new CTempSettingsResponse holds.
                        if(value.Contains("TRUE"))
                        {
                            int idx = jsonMsg.List.Items.FindIndex(o => o.Key == "Source");
                            if (idx >= 0)
                            {
                                string source = jsonMsg.List.Items[idx].Value.ToUpper();
                                // Source is matched by substring on the uppercased value. For
                                // example, "bg-4.x" becomes "BG-4.X", which gives enable false and
                                // VERSION4.
                                if (source.Contains("BG"))
                                {
                                    enable = false;
                                }
                                if (source.Contains("3.X"))
                                {
                                    version = VERSION.VERSION3;
                                }
                                else if (source.ToUpper().Contains("4.X"))
                                {
                                    version = VERSION.VERSION4;
                                }
                            }
                            // The capability query takes only the enable flag, so the version
                            // parsed above is not used on this path.
                            jsoncTempSettingsResponse.List = nightLightInstance.GetApiCapability(enable);
                        }
                        else if (value.Contains("FALSE"))
                        {
                            int idx = jsonMsg.List.Items.FindIndex(o => o.Key == "Source");
                            if (idx >= 0)
                            {
                                string source = jsonMsg.List.Items[idx].Value.ToUpper();
                                if (source.Contains("BG"))
                                {
                                    enable = false;
                                }
                                if (source.Contains("3.X"))
                                {
                                    version = VERSION.VERSION3;
                                }
                                else if (source.ToUpper().Contains("4.X"))
                                {
                                    version = VERSION.VERSION4;
                                }
                            }
                            jsoncTempSettingsResponse.List = nightLightInstance.GetCurrentSettings(enable, version);
                        }
                    }
                    else
                    {
                        int idx = jsonMsg.List.Items.FindIndex(o => o.Key == "Source");
                        if (idx >= 0)
                        {
                            string source = jsonMsg.List.Items[idx].Value.ToUpper();
                            if (source.Contains("BG"))
                            {
                                enable = false;
                            }
                            // Unlike the branches above, these are separate ifs, so the last match
                            // wins: a Source containing both 4.X and 5.X ends as VERSION5. Only
                            // this path recognizes 5.X.
                            if (source.Contains("3.X"))
                            {
                                version = VERSION.VERSION3;
                            }
                            if (source.ToUpper().Contains("4.X"))
                            {
                                version = VERSION.VERSION4;
                            }
                            if (source.ToUpper().Contains("5.X"))
                            {
                                version = VERSION.VERSION5;
                            }
                        }
                        jsoncTempSettingsResponse.List = nightLightInstance.GetCurrentSettings(enable, version);
                    }
                                       
                }
                else
                {
                    jsoncTempSettingsResponse.List = new SettingList();
                }
            }
            catch
            {
                jsoncTempSettingsResponse.List = new SettingList();
            }
            // The error code and description are fixed, so callers cannot use these fields to tell
            // a caught failure from a real empty list.
            Response contract = new Response()
            {
                Type = ResponseType.Success,
                Payload = JsonConvert.SerializeObject(jsoncTempSettingsResponse),
                ErrorCode = 0,
                ErrorDesc = "Success"
            };
            return contract;
        }
        /// <summary>
        /// Returns the list that SetCurrentSettings gives back. There is no try block here, so a
        /// bad payload or a failing call throws to the caller instead of producing a response.
        /// </summary>
        public static Response SetECMSettingsCommand(Request request, Action<Response> reportProgress)
        {            
            nightLightInstance = NightLight.Instance;
            CTempSettingsRequest jsonMsg = JsonConvert.DeserializeObject<CTempSettingsRequest>(request.Payload);
            CTempSettingsResponse jsoncTempSettingsResponse = new CTempSettingsResponse();
            SettingList ctempList = jsonMsg.List;

            jsoncTempSettingsResponse.List = nightLightInstance.SetCurrentSettings(ctempList);

            Response contract = new Response()
            {
                Type = ResponseType.Success,
                Payload = JsonConvert.SerializeObject(jsoncTempSettingsResponse),
                ErrorCode = 0,
                ErrorDesc = "Success"
            };
            return contract;
        }
    }
}
