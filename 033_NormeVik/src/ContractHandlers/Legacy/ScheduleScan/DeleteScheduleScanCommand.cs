/*
 * Deletes the scheduled scan described by the raw payload through ScheduleScanService, passing
 * true as the second argument, and returns the service's string as a success payload. Failures go
 * to the shared factory together with the exception's HResult.
 */
using Evritra.VantageService.Utilities.Contract;
using NormeVik.Engine.Services;
using NormeVik.Utils;
using System;

namespace NormeVik.ContractHandlers.Legacy.ScheduleScan
{
    public class DeleteScheduleScanCommand
    {
        public static Response Handle(string payload, Action<Response> progressCallback = null)
        {
            try
            {
                string deleteResponse = new ScheduleScanService().DeleteScheduleScan(payload, true);
                return new Response
                {
                    Type = ResponseType.Success,
                    Payload = deleteResponse,
                    ErrorDesc = "Success"
                };
            }
            catch (Exception ex)
            {
                return ResponseUtilities.ExceptionMessageFactory(ex, ex.HResult);
            }
        }
    }
}
