using System;
using Evritra.Modern.Contracts.AppScenario;
using Evritra.VantageService.Utilities.Contract;

namespace MultimediaAddin.ContractHandlers.AppScenario
{
    public static class AppScenarioResponder
    {
        public static Response HandleCommand(Request request, Action<Response> reportProgress = null)
        {
            string payload = request.Command == AppScenarioContractConstants.Get.CommandNameSetFeatureStatus
                ? AppScenarioAgent.GetInstance().SetFeatureStatus(request.Payload)
                : AppScenarioAgent.GetInstance().GetFeatureStatus(request.Payload);
            return new Response { ErrorCode = 0, ErrorDesc = "Succeed", Payload = payload, Type = ResponseType.Result };
        }
    }
}
