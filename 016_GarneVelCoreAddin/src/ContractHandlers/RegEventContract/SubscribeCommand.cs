using System;
using GarneVel.CoreAddin.ContractHandlers.RegEventContract.Service;
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.SerializeUtil;

namespace GarneVel.CoreAddin.ContractHandlers.RegEventContract
{
    /// <summary>
    /// Starts watching one registry value ({keyPath, valueName, is32BitView}); each change fires the
    /// custom event "RegistryChangeEvent". The payload holds the monitor's subscriber count.
    /// </summary>
    public static class SubscribeCommand
    {
        public static Response Handle(string payload, Action<Response> progressCallback = null)
        {
            var request = Serialization<RegSubscribeRequest>.FromJson(payload);
            var count = RegMonitorManager.GetInstance(request.KeyPath, request.Is32BitView).Subscribe(request.ValueName ?? string.Empty);
            return new Response { ErrorCode = 0, Payload = count.ToString() };
        }
    }
}
