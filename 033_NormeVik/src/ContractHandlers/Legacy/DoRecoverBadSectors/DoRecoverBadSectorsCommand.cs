/*
 * Starts bad-sector recovery through BaseContract.Instance, passing both the raw payload and the
 * progress callback. The operation's Result is returned as the payload, and exceptions become
 * error responses.
 */
using Evritra.VantageService.Utilities.Contract;
using NormeVik.Engine.Modules;
using NormeVik.Utils;
using System;

namespace NormeVik.ContractHandlers.Legacy.DoRecoverBadSectors
{
    public static class DoRecoverBadSectorsCommand
    {
        public static Response Handle(string payload, Action<Response> progressCallback = null)
        {
            try
            {
                var result = BaseContract.Instance.DoRecoverBadSectors(payload, progressCallback);

                // Type is left at the Response default; only ErrorDesc and Payload are filled.
                return new Response
                {
                    ErrorDesc = "Success",
                    Payload = result.Result
                };
            }
            catch (Exception ex)
            {
                return ResponseUtilities.ExceptionMessageFactory(ex);
            }
        }
    }
}
