using System;
using Evritra.VantageService.Utilities.Contract;
using ThinkKBDAddin.PayloadTypes;
using ThinkKBDAddin.Entry.Agents;

namespace ThinkKBDAddin.ContractHandlers.KBDManagerHandler
{
    class EndSpecialKeyMonitor
    {
        /// <summary>
        /// Stops the special key monitor if it runs.
        /// </summary>
        public static Response Handle(string payload, Action<Response> progressCallback = null)
        {
            SpecialKeyHelperAgent.Instance.EndMonitor();

            CommonResponse responseData = new CommonResponse();
            responseData.ErrorCode = "0";
            responseData.RebootRequired = false;
            responseData.Result = string.Empty;

            return new Response() { Type = ResponseType.RESPONSE, Payload = responseData.ToJson(), ErrorCode = 0, ErrorDesc = "Success" };
        }
    }
}
