/*
 * Answers the Set-DisplaySettings command: the JSON payload becomes a
 * DisplaySettingsRequestPayload, which is passed to the settings agent, and the agent's reply is
 * returned as JSON.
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
    public class SpectrumSetDisplaySettingsCommand
    {
        public static Response Handler(string payload, Action<Response> progressCallback = null)
        {
            Response res = new Response();
            try
            {
                // A null or empty payload gets error code 1 at once, with no payload text.
                if (string.IsNullOrEmpty(payload))
                {
                    res.ErrorCode = 1;
                    return res;
                }
                var request = Serialization<DisplaySettingsRequestPayload>.FromJson(payload);
                // If deserialization yields null, the default Response is returned untouched;
                // exceptions map to error code 1 and an empty payload.
                if (request != null)
                {
                    var response = SpectrumSettingsAgent.SetDisplaySettings(request);
                    res.Payload = response.ToJson();
                }
            }
            catch (Exception)
            {
                res.ErrorCode = 1;
                res.Payload = string.Empty;
            }
            return res;
        }
        public static readonly CommandHandler Handle = Handler;
    }
}
