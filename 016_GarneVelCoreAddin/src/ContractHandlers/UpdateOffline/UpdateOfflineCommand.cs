using System;
using GarneVel.CoreAddin.ContractHandlers.UpdateOffline.Utilities;
using Evritra.VantageService.Utilities.Contract;
using Newtonsoft.Json.Linq;

namespace GarneVel.CoreAddin.ContractHandlers.UpdateOffline
{
    /// <summary>
    /// "TriggerUpdate": runs the update pass now and answers the calling client's latest folder.
    /// </summary>
    public static class UpdateOfflineCommand
    {
        public static Response Handle(Request req, Action<Response> progressCallback = null)
        {
            UpdateScheduler.Trigger();
            var client = GetLatestFolderCommand.ClientOf(req);
            return new Response { ErrorCode = 0, Payload = new JObject { ["latestFolder"] = LinkFileHelper.ReadLinkFile(client) }.ToString(Newtonsoft.Json.Formatting.None) };
        }
    }
}
