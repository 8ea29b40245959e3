/*
 * Serves the "AdaptiveModes.All" contract with one command, Refresh-States, which asks the battery
 * widget to reload its UI by sending a ReloadUI request over an RPC client. A failure to build or
 * send the request is only logged, and the caller gets an empty Response either way.
 */
using BrivoRix.Common;
using GarneVel;
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.LogUtil;
using System;

namespace BrivoRix.ContractHandlers
{
    public class ModesContract : BaseContract
    {
        public ModesContract() : base(AdaptiveMode.All)
        {
            Register("Refresh-States", RefreshModesStates);
        }

        public Response RefreshModesStates(string payload, string clientId, Action<Response> action, ref bool stopDefaultScan)
        {
            try
            {
                var reloadWidgetRequest = new Request()
                {
                    Contract = "BatteryWidget",
                    Command = "ReloadUI",
                    ClientId = "SmartModesAddin"
                };

                var vantageRpClient = new RpcClient("8EEFA2E8-D033-4A08-A484-139C0B09371D");
                // The request is sent as JSON and any reply from MakeRequest is discarded.
                vantageRpClient.MakeRequest(reloadWidgetRequest.ToJson());
            }
            catch (Exception ex)
            {
                Logger.Error("reload widget fail: " + ex.Message);
            }

            return new Response();
        }
    }
}
