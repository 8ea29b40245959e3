using System;
using Evritra.VantageService.Utilities.Contract;
using Newtonsoft.Json.Linq;

namespace GarneVel.CoreAddin.ContractHandlers.UpdateOffline
{
    /// <summary>
    /// "GetLatestFolder": the path of the latest valid UI folder of the client named in the payload
    /// ({"client": ...}) or, without one, of the calling client; the client's link now points at it.
    /// </summary>
    public static class GetLatestFolderCommand
    {
        public static Response Handle(Request req, Action<Response> progressCallback = null)
        {
            var latest = Utilities.LinkFileHelper.UpdateLinkFile(ClientOf(req));
            return latest == null
                ? new Response { ErrorCode = 404, ErrorDesc = "No valid UI folder" }
                : new Response { ErrorCode = 0, Payload = latest };
        }

        internal static string ClientOf(Request req)
        {
            var client = string.IsNullOrEmpty(req.Payload) ? null : (string)JObject.Parse(req.Payload)["client"];
            return client ?? req.ClientId;
        }
    }
}
