/*
 * Looks up the date of the last scan through a LastScanService built over a new
 * VantageServiceSettingsUtils and returns that string as the payload of a success response with
 * ErrorDesc "Success". Any exception, whether from building the service or from the lookup, is
 * turned into an error response by the shared factory.
 */
using Evritra.VantageService.Utilities.Contract;
using NormeVik.Core.Services;
using NormeVik.Engine.Services;
using NormeVik.Utils;
using System;

namespace NormeVik.ContractHandlers.GetLastScanDate
{
    public static class GetLastScanDateCommand
    {
        public static Response Handle(string payload, Action<Response> progressCallback = null)
        {
            try
            {
                string lastScanDate = new LastScanService(new VantageServiceSettingsUtils()).GetLastScanDate();
                return new Response()
                {
                    Type = ResponseType.Success,
                    ErrorDesc = "Success",
                    Payload = lastScanDate
                };
            }
            catch (Exception e)
            {
                return ResponseUtilities.ExceptionMessageFactory(e);
            }
        }
    }
}
