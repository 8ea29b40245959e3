using System;
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.Messaging;

namespace GarneVel.CoreAddin.ContractHandlers.BiosAssistant
{
    /// <summary>
    /// Asks the BIOS assistant add-in (contract "Bios.Assistant") through the host which BIOS
    /// functions this device supports, and passes its answer on.
    /// </summary>
    public static class BiosAssistantHandler
    {
        public static IRpcClientWrapper RpcClient { get; set; } = new RpcClientWrapper();

        public static Response GetBiosCapability(string payload, Action<Response> progressCallback = null)
        {
            return RpcClient.SendRequest("Bios.Assistant", "Get-SupportFunction", payload);
        }
    }
}
