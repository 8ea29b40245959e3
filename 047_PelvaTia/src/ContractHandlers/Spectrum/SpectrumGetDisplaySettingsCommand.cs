/*
 * Answers the Get-DisplaySettings command with the settings agent's current display settings as
 * JSON. A null result from the agent and any exception are reported the same way: empty payload,
 * error code 1 and the description "Error". The incoming payload and the progress callback are
 * ignored, so the call is a plain read.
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
    public class SpectrumGetDisplaySettingsCommand
    {
        public static Response Handler(string payload, Action<Response> progressCallback = null)
        {
            Response res = new Response();
            try
            {
                var response = SpectrumSettingsAgent.GetDisplaySettings();
                if (response != null)
                {
                    res.Payload = response.ToJson();
                }
                else
                {
                    res.Payload = string.Empty;
                    res.ErrorCode = 1;
                    res.ErrorDesc = "Error";
                }

            }
            catch (Exception)
            {
                res.Payload = string.Empty;
                res.ErrorCode = 1;
                res.ErrorDesc = "Error";
            }
            return res;
        }
        public static readonly CommandHandler Handle = Handler;
    }
}
