/*
 * Creates a scheduled scan from the raw payload through ScheduleScanService, passing true as the
 * service's second argument. It returns the service's string as the payload of a success response.
 * Handle and HandleV2 both route to the same private method, so the two contract versions behave
 * identically.
 */
using Evritra.VantageService.Utilities.Contract;
using NormeVik.Engine.Services;
using NormeVik.Utils;
using System;

namespace NormeVik.ContractHandlers.Legacy.ScheduleScan
{
    public class CreateScheduleScanCommand
    {
        private static Response HandleCreateScheduleScan(string payload)
        {
            try
            {
                string scheduleScan = new ScheduleScanService().CreateScheduleScan(payload, true);
                return new Response
                {
                    Type = ResponseType.Success,
                    Payload = scheduleScan,
                    ErrorDesc = "Success"
                };
            }
            catch (Exception ex)
            {
                // The factory also receives the exception's HResult, as it does in the delete and
                // get schedule handlers.
                return ResponseUtilities.ExceptionMessageFactory(ex, ex.HResult);
            }
        }

        public static Response Handle(string payload, Action<Response> progressCallback)
        {
            return HandleCreateScheduleScan(payload);
        }

        public static Response HandleV2(string payload, Action<Response> progressCallback)
        {
            return HandleCreateScheduleScan(payload);
        }
    }
}
