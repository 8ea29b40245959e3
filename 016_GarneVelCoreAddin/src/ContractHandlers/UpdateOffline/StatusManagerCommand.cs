using System;
using System.IO;
using Evritra.VantageService.Utilities.Contract;
using Newtonsoft.Json.Linq;

namespace GarneVel.CoreAddin.ContractHandlers.UpdateOffline
{
    /// <summary>
    /// "NeedRefresh": "true" when the client's latest valid UI folder is not the one it shows
    /// ({"client": ..., "currentFolder": ...}; without a current folder, the one its link points at).
    /// </summary>
    public static class StatusManagerCommand
    {
        public static Response Handle(Request req, Action<Response> progressCallback = null)
        {
            var client = GetLatestFolderCommand.ClientOf(req);
            var current = (string.IsNullOrEmpty(req.Payload) ? null : (string)JObject.Parse(req.Payload)["currentFolder"]) ?? Utilities.LinkFileHelper.ReadLinkFile(client);
            var latest = WebAppValidator.GetLatestValidFolder(client);
            var needRefresh = latest != null && (current == null ||
                !string.Equals(Path.GetFullPath(current).TrimEnd(Path.DirectorySeparatorChar), Path.GetFullPath(latest).TrimEnd(Path.DirectorySeparatorChar), StringComparison.OrdinalIgnoreCase));
            return new Response { ErrorCode = 0, Payload = needRefresh ? "true" : "false" };
        }
    }
}
