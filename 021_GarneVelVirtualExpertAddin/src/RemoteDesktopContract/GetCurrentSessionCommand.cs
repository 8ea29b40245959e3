/*
 * Reports the process id of the current remote desktop session, as found by Rescue. The reply is
 * always Success; whether a session exists shows only in the Pid field.
 */
using Evritra.VantageService.Utilities.Contract;
using System;
using GarneVel.VirtualExpertAddin.RemoteDesktop;
using GarneVel.VirtualExpertAddin.Common;
using Evritra.VantageService.Utilities;

namespace GarneVel.VirtualExpertAddin.RemoteDesktopContract
{
    public static class GetCurrentSessionCommand
    {
        public static Response Handle(string payload, Action<Response> progressCallback = null)
        {
            LogUtil.Logger.Trace("GetCurrentSessionCommand handle()");

            var rescue = new Rescue();
            int pid = rescue.GetCurrentSession();
            // A negative value means no current session, and it is sent as an empty string rather
            // than as an error. For example, -1 becomes "".
            string pidStr = pid < 0 ? "" : pid.ToString();

            return new Response
            {
                ErrorCode = (int)ErrorCode.Success,
                ErrorDesc = ErrorUtils.ToMessage(ErrorCode.Success),
                Payload = new GetCurrentSessionResponse { LastError = (int)ErrorCode.Success, LastErrorMessage = ErrorUtils.ToMessage(ErrorCode.Success), Pid = pidStr }.ToJson(),
                Type = ResponseType.complete
            };
        }
    }
}
