/*
 * Passes the raw payload to the BaseContract singleton's status call and returns its Result as a
 * success response with ErrorDesc "Success". Any exception is turned into an error response by the
 * shared factory.
 */
using Evritra.VantageService.Utilities.Contract;
using NormeVik.Engine.Modules;
using NormeVik.Utils;
using System;

namespace NormeVik.ContractHandlers.Legacy.GetStatus
{
    public static class GetStatusCommand
    {
        public static Response Handle(string payload, Action<Response> progressCallback = null)
        {
            try
            {
                var response = BaseContract.Instance.GetStatus(payload);
                return new Response()
                {
                    Type = ResponseType.Success,
                    Payload = response.Result,
                    ErrorDesc = "Success"
                };
            }
            catch (Exception e)
            {
                return ResponseUtilities.ExceptionMessageFactory(e);
            }
        }
    }
}
