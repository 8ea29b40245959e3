using System;
using System.IO;
using Evritra.VantageService.Utilities;

namespace GarneVel.CoreAddin.ContractHandlers.UpdateOffline.Utilities
{
    /// <summary>
    /// Each client folder holds "latest.link", a text file with the path of its latest valid UI
    /// folder, which the client's shell opens.
    /// </summary>
    public static class LinkFileHelper
    {
        public const string LinkFileName = "latest.link";

        public static void InitLinkFiles()
        {
            try
            {
                foreach (var client in WebAppValidator.InstalledClients())
                {
                    UpdateLinkFile(client);
                }
            }
            catch (Exception e)
            {
                LogUtil.Logger.Warn(e.Message);
            }
        }

        /// <summary>
        /// Points the link at the latest valid folder; returns it (null leaves the link as it was).
        /// </summary>
        public static string UpdateLinkFile(string client)
        {
            var latest = WebAppValidator.GetLatestValidFolder(client);
            if (latest != null)
            {
                File.WriteAllText(Path.Combine(WebAppValidator.UiRoot, client, LinkFileName), latest);
            }
            return latest;
        }

        public static string ReadLinkFile(string client)
        {
            var path = Path.Combine(WebAppValidator.UiRoot, client ?? string.Empty, LinkFileName);
            return File.Exists(path) ? File.ReadAllText(path).Trim() : null;
        }
    }
}
