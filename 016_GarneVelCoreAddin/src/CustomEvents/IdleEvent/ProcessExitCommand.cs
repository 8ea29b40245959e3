using System;
using Evritra.VantageService.Utilities.Contract;

namespace GarneVel.CoreAddin.CustomEvents.IdleEvent
{
    /// <summary>
    /// "NotifyIdle": the calling client is idle or exiting.
    /// </summary>
    public static class ProcessExitCommand
    {
        public static Response Handle(Request req, Action<Response> progressCallback = null)
        {
            IdleMonitor.NotifyIdle(req.ClientId);
            return new Response { ErrorCode = 0 };
        }
    }
}
