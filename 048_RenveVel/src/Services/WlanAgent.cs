/*
 * Fetches the WLAN adapters and their visible networks over RPC on a thread-pool thread.
 * GetWlanResultAsync sends a Get-WlanBSSList request with an empty payload and parses the reply
 * payload as a JSON array of WlanAdapter. It then copies each adapter's Id onto its connection
 * info and onto each of its networks.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using RenveVel.PayloadTypes;
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.LogUtil;
using Evritra.VantageService.Utilities.Messaging;
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json.Linq;

namespace RenveVel.Services
{
    public class WlanAgent : IWlanAgent
    {
        public Task<List<WlanAdapter>> GetWlanResultAsync()
        {
            return Task.Run(() =>
            {
                List<WlanAdapter> adapters = new List<WlanAdapter>();
                RpcClientWrapper rpcClientWrapper = new RpcClientWrapper();

                // Build WLAN Scan request
                Request wlanRequest = new Request()
                {
                    Contract = "System.Utilities.CoreWlan",
                    Command = "Get-WlanBSSList",
                    Payload = string.Empty
                };

                try
                {
                    LogUtil.Logger.Info($"Request:{wlanRequest.ToIntentedJson()}");
                    Response wlanResult = rpcClientWrapper.SendRequest(wlanRequest);
                    LogUtil.Logger.Info($"Received response!");

                    // A payload of "[]" gives an empty list; a null or non-array payload throws
                    // and is logged below.
                    adapters = JArray.Parse(wlanResult.Payload).ToObject<List<WlanAdapter>>() ?? new List<WlanAdapter>();

                    // Assign interface guid into value set
                    foreach (WlanAdapter adapter in adapters)
                    {
                        // Stamping lets a connection or network be traced back to its adapter once
                        // it is handled apart from the list.
                        if (adapter.ConnectionInfo != null)
                        {
                            adapter.ConnectionInfo.InterfaceGuid = adapter.Id;
                        }
                        if (adapter.AvailableNetworks != null)
                        {
                            foreach (WlanNetwork network in adapter.AvailableNetworks)
                            {
                                network.InterfaceGuid = adapter.Id;
                            }
                        }
                    }

                    return adapters;
                }
                catch (Exception ex)
                {
                    LogUtil.Logger.Error(ex.Message);
                }
                // Errors inside the try are logged and the task still completes with a list. It is
                // empty when the request or the parse failed, or holds the parsed adapters stamped
                // so far if the loop threw.
                return adapters;
            });
        }
    }
}
