/*
 * Routes one command request to the ZeroTouchAgent singleton and builds a single final response.
 * The response starts as code 0, "Succeed" and an empty payload, and each command fills the
 * payload and may override the error fields. Settings and HPD status go to typed agent methods.
 * The remaining HPD commands are wrapped as InternalRequest JSON for HandleRequest, and the fields
 * of the InternalResponse it returns are copied back. Unknown commands get code 404.
 */
using System;
using System.Collections.Generic;
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.LogUtil;
using SmartInteractAddin.ContractHandlers.ZeroTouch;
using SmartInteractAddin.PayloadTypes.ZeroTouch;
using Newtonsoft.Json;
using Evritra.VantageService.Utilities;

namespace SmartInteractAddin.ContractHandlers.ZeroTouch
{
    public static class ZeroTouchResponder
    {
        public static Response HandleCommand(Request request, Action<Response> reportProgress)
        {
            Logger.Info("ZeroTouch handle command " + request.Command);
            var resp = new Response
            {
                ErrorCode = 0,
                ErrorDesc = "Succeed",
                Payload = string.Empty,
                Type = ResponseType.Final
            };

            switch (request.Command)
            {
                case "Get-Settings":
                    resp.Payload = ZeroTouchAgent.GetInstance().GetSettings();
                    break;
                case "Set-Settings":
                    // If the payload deserializes to null, the response stays at success with an
                    // empty payload.
                    var setReq = JsonConvert.DeserializeObject<GetSettingsResponse>(request.Payload);
                    if (setReq != null)
                    {
                        // Holds the first nonzero SetSettings result, so a later key written
                        // does not hide an earlier one that failed.
                        long ret = 0;
                        foreach (var setting in setReq.SettingList)
                        {
                            var setRet = ZeroTouchAgent.GetInstance().SetSettings(setting.Key, setting.Value);
                            // Example: results 0, 5, -255 make ret 5 at the second key; the third
                            // stops the loop with ErrorCode -1 and a description naming that key,
                            // and the payload becomes "false".
                            ret = ret == 0 ? setRet : ret;
                            // Only -255 stops the loop and sets the error fields; other nonzero
                            // results let the remaining keys be written.
                            if (setRet == -255)
                            {
                                //failed
                                resp.ErrorCode = -1;
                                resp.ErrorDesc = "SetSettings:" + setting.Key + " - " + setting.Value;
                                break;
                            }
                        }
                        // "true" only when every key attempted returned 0.
                        resp.Payload = ret == 0 ? "true" : "false";
                    }
                    break;
                case "Get-HPDStatus":
                    resp.Payload = ZeroTouchAgent.GetInstance().GetHPDStatus(request.Payload);
                    break;
                case "Get-PresenceLeaveWaitTimeVal":
                case "Get-ExtendCapabilities":
                case "Set-HPDStatus":
                    // A null payload is replaced with an empty string, so the internal request
                    // always carries a string.
                    if (request.Payload == null)
                        request.Payload = string.Empty;
                    var setHpdReq = new InternalRequest()
                    {
                        Command = request.Command,
                        Payload = request.Payload
                    };
                    var setHpdRet = ZeroTouchAgent.GetInstance().HandleRequest(setHpdReq.ToJson());
                    // A null reply from the agent leaves the default success response with an
                    // empty payload.
                    if (setHpdRet != null)
                    {
                        var setHpdResp = Evritra.VantageService.Utilities.SerializeUtil.Serialization<InternalResponse>.FromJson(setHpdRet);
                        resp.ErrorCode = setHpdResp.ErrorCode;
                        resp.ErrorDesc = setHpdResp.ErrorDesc;
                        resp.Payload = setHpdResp.Payload;
                    }
                    break;
                case "Get-HPDDistanceDefinition":
                    // Issues two internal requests, with payloads "Approach" and then "Leave".
                    // Each dictionary is filled only when its call returns code 0, and the object
                    // is serialized even when both calls fail, leaving those fields at their
                    // defaults.
                    var approachMinMax = new HPDDistanceDefiniation();
                    var getMinMaxReq = new InternalRequest()
                    {
                        Command = request.Command,
                        Payload = "Approach"
                    };
                    var appMinMaxRet = ZeroTouchAgent.GetInstance().HandleRequest(getMinMaxReq.ToJson());
                    if (appMinMaxRet != null)
                    {
                        var appMinMaxResp = Evritra.VantageService.Utilities.SerializeUtil.Serialization<InternalResponse>.FromJson(appMinMaxRet);
                        if (appMinMaxResp.ErrorCode == 0)
                            approachMinMax.approach = JsonConvert.DeserializeObject<Dictionary<string, string>>(appMinMaxResp.Payload);
                        resp.ErrorCode = appMinMaxResp.ErrorCode;
                        resp.ErrorDesc = appMinMaxResp.ErrorDesc;
                    }
                    getMinMaxReq = new InternalRequest()
                    {
                        Command = request.Command,
                        Payload = "Leave"
                    };
                    var levMinMaxRet = ZeroTouchAgent.GetInstance().HandleRequest(getMinMaxReq.ToJson());
                    if (levMinMaxRet != null)
                    {
                        var levMinMaxResp = Evritra.VantageService.Utilities.SerializeUtil.Serialization<InternalResponse>.FromJson(levMinMaxRet);
                        if (levMinMaxResp.ErrorCode == 0)
                            approachMinMax.leave = JsonConvert.DeserializeObject<Dictionary<string, string>>(levMinMaxResp.Payload);
                        // The "Leave" result fills the error fields only when the "Approach" call
                        // succeeded, so an approach error is kept.
                        if (resp.ErrorCode == 0)
                        {
                            resp.ErrorCode = levMinMaxResp.ErrorCode;
                            resp.ErrorDesc = levMinMaxResp.ErrorDesc;
                        }
                    }
                    resp.Payload = JsonConvert.SerializeObject(approachMinMax);
                    break;
                default:
                    // Commands not listed above get 404 with an empty payload.
                    resp.ErrorCode = 404;
                    resp.ErrorDesc = "CommandNotSupported";
                    break;
            }
            return resp;
        }
    }
}
