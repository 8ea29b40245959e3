/*
 * Passes the raw payload to the BaseContract singleton's pre-scan information call and returns the
 * Result of what it gives back as the payload, with ErrorDesc "Success". Any exception is turned
 * into an error response by the shared factory.
 */
using Evritra.VantageService.Utilities.Contract;
using NormeVik.Engine.Modules;
using NormeVik.Utils;
using System;

namespace NormeVik.ContractHandlers.Legacy.GetPreScanInformation
{
    public static class GetPreScanInformationCommand
    {
        public static Response Handle(string payload, Action<Response> progressCallback = null)
        {
            try
            {
                var response = BaseContract.Instance.GetPreScanInformation(payload);
                return new Response()
                {
                    ErrorDesc = "Success",
                    Payload = response.Result
                };
            }
            catch (Exception e)
            {
                return ResponseUtilities.ExceptionMessageFactory(e);
            }
        }
    }
}
