/*
 * Forwards a configure-addin request to ConfigureAddinService and wraps the Result of its reply in
 * a ConfigureAddinResponse, serialized as the payload. Exceptions become error responses.
 */
using Evritra.VantageService.Utilities.Contract;
using NormeVik.Core.DataTypes.ConfigureAddin;
using NormeVik.Core.Utils;
using NormeVik.Services;
using NormeVik.Utils;
using Newtonsoft.Json;
using System;

namespace NormeVik.ContractHandlers.ConfigureAddin
{
    public static class ConfigureAddinCommand
    {
        public static Response Handle(Request req, Action<Response> progressCallback = null)
        {
            try
            {
                // Line breaks are trimmed from the raw payload before Newtonsoft.Json deserializes
                // it into the request.
                var request = JsonConvert.DeserializeObject<ConfigureAddinRequest>(req.Payload.TrimLineBreak());
                var configureAddinService = ConfigureAddinService.GetInstance();
                var result = configureAddinService.Configure(request);
                // Only the Result value of the service reply is copied into the response.
                var response = new ConfigureAddinResponse
                {
                    Result = result.Result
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
