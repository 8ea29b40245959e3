/*
 * Asks a new FnStateAgent to restart the machine and wraps the outcome in a CommonResponse
 * payload. The payload ErrorCode is "1" when RestartMachine returns false and "0" otherwise.
 * RebootRequired is always false and Result is empty. The outer Response reports code 0 and
 * "Success" in every case, so a failure shows only inside the payload.
 */
using System;
using System.ComponentModel.Composition;
using Evritra.VantageService.Utilities.Contract;
using Newtonsoft.Json;
using Evritra.VantageService.Utilities.LogUtil;
using ThinkKBDAddin.PayloadTypes;
using ThinkKBDAddin.Entry.Agents;

namespace ThinkKBDAddin.ContractHandlers.KBDManagerHandler
{
    class RestartMachine
    {
        public static Response Handle(string payload, Action<Response> progressCallback = null)
        {
            bool rebootRequired = false;
            int errCode = 0;

            FnStateAgent fnAgent = new FnStateAgent();
            if (!fnAgent.RestartMachine())
            {
                errCode = 1;
            }
            else
            {
                errCode = 0;
            }

            CommonResponse responseData = new CommonResponse();
            responseData.ErrorCode = errCode.ToString();
            responseData.RebootRequired = rebootRequired;
            responseData.Result = string.Empty;

            return new Response() { Type = ResponseType.RESPONSE, Payload = responseData.ToJson(), ErrorCode = 0, ErrorDesc = "Success" };
        }
    }
}
