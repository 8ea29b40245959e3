using System;
using System.IO;
using System.Linq;
using System.Net;
using Evritra.VantageService.Utilities.Addin;
using Evritra.VantageService.Utilities.Contract;
using Newtonsoft.Json.Linq;

namespace GarneVel.CoreAddin.ContractHandlers.UpdateOffline
{
    /// <summary>
    /// "TriggerUpdate": fetches the UI package from the server that the cloud setting
    /// WebUIUpdateServer names (its ui-Versions.json and each wui-&lt;name&gt;widget.zip it lists) into
    /// the calling client's folder named for the highest version listed, and answers that folder.
    /// The list is written last, so a folder fetched part way is not valid.
    /// </summary>
    public static class UpdateOfflineCommand
    {
        public static Response Handle(Request req, Action<Response> progressCallback = null)
        {
            var client = GetLatestFolderCommand.ClientOf(req);
            string server = null;
            if (string.IsNullOrEmpty(client) || AddinEnvironment.CloudSettings?.TryGetValue("WebUIUpdateServer", out server) != true)
            {
                return new Response { ErrorCode = 404, ErrorDesc = "No client or no UI update server" };
            }
            using (var web = new WebClient { BaseAddress = server.TrimEnd('/') + "/" })
            {
                var versions = web.DownloadString("ui-Versions.json");
                var items = JObject.Parse(versions).Properties().ToList();
                var folder = Path.Combine(WebAppValidator.UiRoot, client, items.Max(p => Version.Parse((string)p.Value)).ToString());
                Directory.CreateDirectory(folder);
                foreach (var name in items.Select(p => p.Name.EndsWith("widget") ? p.Name : p.Name + "widget"))
                {
                    web.DownloadFile("wui-" + name + ".zip", Path.Combine(folder, "wui-" + name + ".zip"));
                }
                File.WriteAllText(Path.Combine(folder, "ui-Versions.json"), versions);
                return new Response { ErrorCode = 0, Payload = folder };
            }
        }
    }
}
