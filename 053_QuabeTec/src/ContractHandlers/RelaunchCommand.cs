/*
 * Restarts the widget host by running the disable handler and then the enable handler with empty
 * payloads, so the host starts with the default entry. The returned response always has ErrorCode
 * 0, whatever those handlers return.
 */
using System;
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.LogUtil;

namespace QuabeTec.ContractHandlers
{
    public class RelaunchCommand
    {
        public static Response Handle(string payload, Action<Response> progressCallback = null)
        {
            try
            {
                Logger.Info("Relaunch command received.");
                DisableCommand.Handle(string.Empty);
                EnableCommand.Handle(string.Empty);
            }
            catch (Exception e)
            {
                Logger.Error("Exception while handling relaunch command. ErrMsg: " + e.Message);
            }

            return new Response
            {
                ErrorCode = 0,
                Type = ResponseType.Immediate,
                Payload = string.Empty
            };
        }
    }
}
