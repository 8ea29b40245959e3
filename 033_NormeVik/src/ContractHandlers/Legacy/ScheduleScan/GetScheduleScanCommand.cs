/*
 * Looks up scheduled-scan information for the raw payload through ScheduleScanService and returns
 * that string as a success payload. Any exception goes to the shared factory together with its
 * HResult, as in the create and delete schedule handlers.
 */
using Evritra.VantageService.Utilities.Contract;
using NormeVik.Engine.Services;
using NormeVik.Utils;
using System;

namespace NormeVik.ContractHandlers.Legacy.ScheduleScan
{
    public class GetScheduleScanCommand
    {
        public static Response Handle(string payload, Action<Response> progressCallback = null)
        {
            try
            {
                string scheduleScanInfo = new ScheduleScanService().GetScheduleScanInfo(payload);
                return new Response
                {
                    Type = ResponseType.Success,
                    Payload = scheduleScanInfo,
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
