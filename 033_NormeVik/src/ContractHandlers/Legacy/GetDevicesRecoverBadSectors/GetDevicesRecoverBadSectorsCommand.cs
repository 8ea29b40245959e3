using Evritra.VantageService.Utilities.Contract;
using NormeVik.Engine.Modules;
using NormeVik.Utils;
using System;

namespace NormeVik.ContractHandlers.Legacy.GetDevicesRecoverBadSectors
{
    /// <summary>
    /// Lists devices eligible for bad-sector recovery; the tuple carries a status and either data
    /// or an error text.
    /// </summary>
    public static class GetDevicesRecoverBadSectorsCommand
    {
        public static Response Handle(string payload, Action<Response> progressCallback = null)
        {
            try
            {
                var (item1, item2) = BaseContract.Instance.GetDevicesRecoverBadSectors();

                // Status 1 means item2 holds an error message, which becomes an error response.
                // Any other status is treated as success.
                if(item1 == 1)
                {
                    return ResponseUtilities.ExceptionMessageFactory(new Exception(item2));
                }

                return new Response()
                {
                    Payload = item2
                };
            }
            catch (Exception e)
            {
                return ResponseUtilities.ExceptionMessageFactory(e);
            }
        }
    }
}
