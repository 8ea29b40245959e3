using System;
using Evritra.VantageService.Utilities.Contract;
using Newtonsoft.Json;
using ThinkKBDAddin.PayloadTypes.QuickClean;
using ThinkKBDAddin.Entry.Agents;

namespace ThinkKBDAddin.ContractHandlers.QuickCleanHandler
{
    class GetTimeRemaining
    {
        /// <summary>
        /// Seconds left of the cleaning lock, 0 when unlocked.
        /// </summary>
        public static Response Handle(string payload, Action<Response> progressCallback = null)
        {
            QuickCleanResponse response = new QuickCleanResponse { TimeRemaining = new QuickCleanAgent().GetTimeRemaining() };

            return new Response() { Type = ResponseType.RESPONSE, Payload = JsonConvert.SerializeObject(response), ErrorCode = 0, ErrorDesc = "Success" };
        }
    }
}
