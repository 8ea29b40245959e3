/*
 * Answers the Reset-DisplaySettings command by having the settings agent reset the display
 * settings and returning its result as JSON. When the agent returns null, the default Response
 * goes back unchanged. An exception yields an empty payload with error code 1 and no description.
 * The request payload is not read.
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
    public class SpectrumResetDisplaySettingsCommand
    {
        public static Response Handler(string payload, Action<Response> progressCallback = null)
        {
            Response res = new Response();
            try
            {
                var response = SpectrumSettingsAgent.ResetDisplaySettings();
                if (response != null)
                {
                    res.Payload = response.ToJson();
                }
            }
            catch (Exception)
            {
                res.Payload = string.Empty;
                res.ErrorCode = 1;
            }
            return res;
        }
        public static readonly CommandHandler Handle = Handler;
    }
}
