using System;
using Evritra.VantageService.Utilities.Contract;
using Newtonsoft.Json;
using ThinkKBDAddin.PayloadTypes.QuickClean;
using ThinkKBDAddin.Entry.Agents;

namespace ThinkKBDAddin.ContractHandlers.QuickCleanHandler
{
    class SetLockTime
    {
        /// <summary>
        /// Locks the keyboard for LockTime seconds from now (0 ends the lock).
        /// </summary>
        public static Response Handle(string payload, Action<Response> progressCallback = null)
        {
            SetLockTimeRequest req = JsonConvert.DeserializeObject<SetLockTimeRequest>(payload);
            new QuickCleanAgent().SetLockTime(req.LockTime);
            QuickCleanResponse response = new QuickCleanResponse { Result = true };

            return new Response() { Type = ResponseType.RESPONSE, Payload = JsonConvert.SerializeObject(response), ErrorCode = 0, ErrorDesc = "Success" };
        }
    }
}
