/*
 * Asks the BaseContract singleton for the devices that can have bad sectors recovered. The call
 * returns a status plus one string that holds either the device data or an error message. That
 * pair becomes an error response or a plain response whose payload is the device string.
 */
using Evritra.VantageService.Utilities.Contract;
using NormeVik.Engine.Modules;
using NormeVik.Utils;
using System;

namespace NormeVik.ContractHandlers.Legacy.GetDevicesRecoverBadSectors
{
    public static class GetDevicesRecoverBadSectorsCommand
    {
        public static Response Handle(string payload, Action<Response> progressCallback = null)
        {
            try
            {
                // The tuple is deconstructed so that one string can serve both outcomes; only the
                // status decides which of the two it holds.
                var (status, devicesOrError) = BaseContract.Instance.GetDevicesRecoverBadSectors();

                // Status 1 means devicesOrError holds an error message, which becomes an error response.
                // Any other status is treated as success.
                if(status == 1)
                {
                    // Wrapping the message in a new Exception sends the reported failure through
                    // the same factory as thrown errors.
                    return ResponseUtilities.ExceptionMessageFactory(new Exception(devicesOrError));
                }

                return new Response()
                {
                    Payload = devicesOrError
                };
            }
            catch (Exception e)
            {
                return ResponseUtilities.ExceptionMessageFactory(e);
            }
        }
    }
}
