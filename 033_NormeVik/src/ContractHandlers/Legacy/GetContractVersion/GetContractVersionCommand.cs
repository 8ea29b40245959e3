/*
 * Returns the contract version reported by the BaseContract singleton as the payload of a
 * response. Type and ErrorDesc are left at their defaults. Any exception from the singleton is
 * turned into an error response by the shared factory.
 */
using Evritra.VantageService.Utilities.Contract;
using NormeVik.Engine.Modules;
using NormeVik.Utils;
using System;

namespace NormeVik.ContractHandlers.Legacy.GetContractVersion
{
    public static class GetContractVersionCommand
    {
        public static Response Handle(string payload, Action<Response> progressCallback = null)
        {
            try
            {
                var contractVersion = BaseContract.Instance.GetContractVersion();
                return new Response()
                {
                    Payload = contractVersion,
                };
            }
            catch (Exception ex)
            {
                return ResponseUtilities.ExceptionMessageFactory(ex);
            }
        }
    }
}
