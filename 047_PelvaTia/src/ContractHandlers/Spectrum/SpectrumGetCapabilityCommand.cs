/*
 * Answers the Get-Capability command by asking the settings agent for the capability list, a call
 * that also starts its monitoring, and returning that list as JSON. A null result gives an empty
 * payload with no error. Any exception gives an empty payload, error code 1 and the full exception
 * text.
 */
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.LogUtil;
using Evritra.VantageService.Utilities.SerializeUtil;
using PelvaTia.ContractHandlers.Spectrum.Agents;
using PelvaTia.Entry.Dispatcher;
using PelvaTia.PayloadTypes.Spectrum;
using System;

namespace PelvaTia.ContractHandlers.Spectrum
{
    public static class SpectrumGetCapabilityCommand
    {
        public static Response Handler(string payload, Action<Response> progressCallback = null)
        {
            Response res = new Response();
            try
            {
                CapabilityResponsePayload response = SpectrumSettingsAgent.GetCapabilityAndStartMonitor();
                res.Payload = response != null ? response.ToJson() : string.Empty;
            }
            catch (Exception e)
            {
                res.Payload = string.Empty;
                res.ErrorCode = 1;
                res.ErrorDesc = e.ToString();
            }
            return res;
        }
        public static readonly CommandHandler Handle = Handler;
    }
}
