/*
 * Turns a change-server-mode request into a switch of the server mode. The JSON payload is read,
 * ServerInitModeService picks the next mode for the calling client, and LdeApiManager applies it.
 * Any exception along the way comes back as an error response instead of being thrown.
 */
using Evritra.VantageService.Utilities.Contract;
using NormeVik.Core.DataTypes.ChangeServerMode;
using NormeVik.LdeApi.LdeApiManager;
using NormeVik.Services;
using NormeVik.Utils;
using Evritra.VantageService.Utilities.SerializeUtil;
using System;

namespace NormeVik.ContractHandlers.ChangeServerMode
{
    public static class ChangeServerModeCommand
    {
        public static Response Handle(Request req, Action<Response> progressCallback = null)
        {
            try
            {
                // A null payload becomes an empty string before parsing. If parsing yields no
                // object, a null mode is passed on together with req.ClientId.
                var changeServerModeRequest = Serialization<ChangeServerModeRequest>.FromJson(req.Payload ?? string.Empty);
                var nextServerInitMode = ServerInitModeService.GetInstance().NextServerInitMode(
                    changeServerModeRequest?.NextServerInitMode,
                    req.ClientId);
                // Success is reported only after this call returns.
                LdeApiManager.GetInstance().ChangeServerMode(nextServerInitMode);
                var response = new ChangeServerModeResponse
                {
                    Success = true
                };
                return new Response
                {
                    Type = ResponseType.Success,
                    Payload = response.ToJson(),
                    ErrorDesc = "Success"
                };
            }
            catch (Exception ex)
            {
                return ResponseUtilities.ExceptionMessageFactory(ex);
            }
        }
    }
}
