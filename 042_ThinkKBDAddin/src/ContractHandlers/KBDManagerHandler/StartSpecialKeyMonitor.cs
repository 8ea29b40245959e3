/*
 * Points the shared SpecialKeyHelperAgent at the directory named in the request, then starts its
 * monitor if it is not already running. The directory is updated even when a monitor is running.
 * The CommonResponse payload always carries ErrorCode "0" and no reboot request.
 */
using System;
using Evritra.VantageService.Utilities.Contract;
using Newtonsoft.Json;
using Evritra.VantageService.Utilities.LogUtil;
using ThinkKBDAddin.PayloadTypes;
using ThinkKBDAddin.Entry.Agents;

namespace ThinkKBDAddin.ContractHandlers.KBDManagerHandler
{
    class StartSpecialKeyMonitor
    {
        public static Response Handle(string payload, Action<Response> progressCallback = null)
        {
            int errCode = 0;

            bool rebootRequired = false;

            StartSpecialKeyMonitorRequest req = JsonConvert.DeserializeObject<StartSpecialKeyMonitorRequest>(payload);
            SpecialKeyHelperAgent.Instance.SpecialKeyFileDirectory = req.Path;

            if(!SpecialKeyHelperAgent.Instance.IsMonitorRunning())
            {
                // Repeat calls find the monitor running and skip this, so only one start happens
                // while it runs.
                SpecialKeyHelperAgent.Instance.StartMonitor();
            }

            CommonResponse responseData = new CommonResponse();
            responseData.ErrorCode = errCode.ToString();
            responseData.RebootRequired = rebootRequired;
            responseData.Result = string.Empty;

            return new Response() { Type = ResponseType.RESPONSE, Payload = responseData.ToJson(), ErrorCode = 0, ErrorDesc = "Success" };
        }
    }
}
