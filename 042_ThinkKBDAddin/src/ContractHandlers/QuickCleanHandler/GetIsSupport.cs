using System;
using Evritra.VantageService.Utilities.Contract;
using Newtonsoft.Json;
using ThinkKBDAddin.PayloadTypes.QuickClean;
using ThinkKBDAddin.Entry.Agents;

namespace ThinkKBDAddin.ContractHandlers.QuickCleanHandler
{
    class GetIsSupport
    {
        /// <summary>
        /// Whether the keyboard driver supports Quick Clean.
        /// </summary>
        public static Response Handle(string payload, Action<Response> progressCallback = null)
        {
            QuickCleanResponse response = new QuickCleanResponse { IsSupport = new QuickCleanAgent().IsSupport() };

            return new Response() { Type = ResponseType.RESPONSE, Payload = JsonConvert.SerializeObject(response), ErrorCode = 0, ErrorDesc = "Success" };
        }
    }
}
