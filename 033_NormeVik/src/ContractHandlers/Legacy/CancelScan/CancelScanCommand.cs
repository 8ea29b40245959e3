/*
 * Asks the static BaseContract.Instance to cancel the scan and returns the text CancelScan gives
 * back as a success payload. If the call throws, an error response is returned instead.
 */
using Evritra.VantageService.Utilities.Contract;
using NormeVik.Engine.Modules;
using NormeVik.Utils;
using System;

namespace NormeVik.ContractHandlers.Legacy.CancelScan
{
    public static class CancelScanCommand
    {
        public static Response Handle(string payload, Action<Response> progressCallback = null)
        {
            try
            {
                var result = BaseContract.Instance.CancelScan();
                return new Response
                {
                    Type = ResponseType.Success,
                    Payload = result,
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
