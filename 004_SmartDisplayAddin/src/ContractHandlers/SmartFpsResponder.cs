/*
 * Answers the initialize command with a fixed success response whose payload is "1"; the incoming
 * payload is only logged, and the SmartFpsAgent singleton is fetched along the way.
 */
using Evritra.VantageService.Utilities.Addin;
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.LogUtil;
using Evritra.VantageService.Utilities;
using System;
using SmartDisplayAddin.AddinStatusMgrHandlers;

namespace SmartDisplayAddin.ContractHandlers
{
    class SmartFpsResponder
    {
        //initializeAddin
        public static Response Initialize(string payload, Action<Response> reportProgress)
        {
            LogUtil.Logger.Info("GetAbility" + payload);
            Response response = new Response()
            {
                ErrorCode = 0, // succeed
                ErrorDesc = "Succeed",
                Payload = "1",
                Type = ResponseType.Success
            };
            // Creates the agent on first use only; its constructor is empty, so native init and
            // the registry check in SmartFpsAgent.Initialize don't run here.
            SmartFpsAgent smartfpamanger = SmartFpsAgent.GetInstance();
            LogUtil.Logger.Info(response.Payload);
            return response;
        }

    }
}
