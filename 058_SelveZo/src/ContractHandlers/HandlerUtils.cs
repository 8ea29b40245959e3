/*
 * Every handler uses this to build its success response: ErrorCode 0, empty ErrorDesc, Regular
 * type, and the given JSON as Payload, which may be null.
 */
using System;
using Evritra.VantageService.Utilities.Contract;

namespace SelveZo.ContractHandlers
{
    static class HandlerUtils
    {
        public static Response MakeCommonReponse(string json)
        {
            return new Response()
            {
                ErrorCode = 0,
                ErrorDesc = string.Empty,
                Payload = json,
                Type = ResponseType.Regular
            };
        }
    }
}
