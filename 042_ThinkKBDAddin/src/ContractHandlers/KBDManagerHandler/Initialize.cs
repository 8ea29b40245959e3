/*
 * Runs UserDefinedKeyAgent.Initialize and reports the result in a CommonResponse payload. A failed
 * Initialize gives payload ErrorCode "1" and success gives "0". RebootRequired is always false.
 * The outer Response always says 0 and "Success", so callers must read the payload's ErrorCode.
 */
using System;
using Evritra.VantageService.Utilities.Contract;
using Newtonsoft.Json;
using Evritra.VantageService.Utilities.LogUtil;
using ThinkKBDAddin.PayloadTypes;
using ThinkKBDAddin.Entry.Agents;

namespace ThinkKBDAddin.ContractHandlers.KBDManagerHandler
{
    class Initialize
    {
        public static Response Handle(string payload, Action<Response> progressCallback = null)
        {
            int errCode = 0;
            bool rebootRequired = false;

            if (!UserDefinedKeyAgent.Instance.Initialize())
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
