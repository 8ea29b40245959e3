/*
 * Stops the remote desktop session through Rescue.StopSession. The call's outcome is not
 * inspected, so the reply, including its StopSessionResponse payload, is always Success.
 */
using Evritra.VantageService.Utilities.Contract;
using System;
using GarneVel.VirtualExpertAddin.RemoteDesktop;
using GarneVel.VirtualExpertAddin.Common;
using Evritra.VantageService.Utilities;

namespace GarneVel.VirtualExpertAddin.RemoteDesktopContract
{
    public static class StopSessionCommand
    {
        public static Response Handle(string payload, Action<Response> progressCallback = null)
        {
            LogUtil.Logger.Trace("StopSessionCommand handle()");

            var rescue = new Rescue();
            rescue.StopSession();

            return new Response
            {
                ErrorCode = (int)ErrorCode.Success,
                ErrorDesc = ErrorUtils.ToMessage(ErrorCode.Success),
                Payload = new StopSessionResponse { LastError = (int)ErrorCode.Success, LastErrorMessage = ErrorUtils.ToMessage(ErrorCode.Success) }.ToJson(),
                Type = ResponseType.complete
            };
        }
    }
}
