using System;
using Evritra.VantageService.Utilities.Contract;
using Newtonsoft.Json;
using ThinkKBDAddin.PayloadTypes.QuickClean;
using ThinkKBDAddin.Entry.Agents;

namespace ThinkKBDAddin.ContractHandlers.QuickCleanHandler
{
    class GetLockState
    {
        /// <summary>
        /// Whether the keyboard is locked for cleaning now.
        /// </summary>
        public static Response Handle(string payload, Action<Response> progressCallback = null)
        {
            QuickCleanResponse response = new QuickCleanResponse { IsLocked = new QuickCleanAgent().IsLocked() };

            return new Response() { Type = ResponseType.RESPONSE, Payload = JsonConvert.SerializeObject(response), ErrorCode = 0, ErrorDesc = "Success" };
        }
    }
}
