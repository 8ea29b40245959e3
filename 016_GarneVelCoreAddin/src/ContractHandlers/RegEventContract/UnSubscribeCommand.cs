using System;
using GarneVel.CoreAddin.ContractHandlers.RegEventContract.Service;
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.SerializeUtil;

namespace GarneVel.CoreAddin.ContractHandlers.RegEventContract
{
    /// <summary>
    /// Drops one subscription made by SubscribeCommand; the watch stops with the last one.
    /// </summary>
    public static class UnSubscribeCommand
    {
        public static Response Handle(string payload, Action<Response> progressCallback = null)
        {
            var request = Serialization<RegSubscribeRequest>.FromJson(payload);
            var count = RegMonitorManager.GetInstance(request.KeyPath, request.Is32BitView).Unsubscribe(request.ValueName ?? string.Empty);
            return new Response { ErrorCode = 0, Payload = count.ToString() };
        }
    }
}
