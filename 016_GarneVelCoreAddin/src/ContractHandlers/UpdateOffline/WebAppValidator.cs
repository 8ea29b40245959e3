using System;
using System.IO;
using System.Linq;
using Evritra.VantageService.Utilities;

namespace GarneVel.CoreAddin.ContractHandlers.UpdateOffline
{
    /// <summary>
    /// The UI web app of each client lies in version folders under
    /// %ProgramData%\Evritra\Vantage\UI\&lt;client&gt;\&lt;version&gt;; a folder is usable when it holds
    /// ui-Versions.json, which lists its packages (wui-&lt;name&gt;.zip).
    /// </summary>
    public static class WebAppValidator
    {
        public static string UiRoot { get; set; } = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Evritra", "Vantage", "UI");

        public static bool IsValidFolder(string folder) => File.Exists(Path.Combine(folder, "ui-Versions.json"));

        public static string[] InstalledClients() =>
            Directory.Exists(UiRoot) ? Directory.GetDirectories(UiRoot).Select(Path.GetFileName).ToArray() : new string[0];

        /// <summary>
        /// Highest version folder of the client that is valid, or null.
        /// </summary>
        public static string GetLatestValidFolder(string client)
        {
            var clientFolder = Path.Combine(UiRoot, client ?? string.Empty);
            if (string.IsNullOrEmpty(client) || !Directory.Exists(clientFolder)) return null;
            return Directory.GetDirectories(clientFolder)
                .Select(f => new { Folder = f, Version = Version.TryParse(Path.GetFileName(f), out var v) ? v : null })
                .Where(f => f.Version != null && IsValidFolder(f.Folder))
                .OrderByDescending(f => f.Version)
                .Select(f => f.Folder)
                .FirstOrDefault();
        }

        public static void ValidateAllFoldersForInstalledClients()
        {
            try
            {
                foreach (var client in InstalledClients())
                {
                    foreach (var folder in Directory.GetDirectories(Path.Combine(UiRoot, client)).Where(f => !IsValidFolder(f)))
                    {
                        LogUtil.Logger.Warn($"UI folder without ui-Versions.json is not used: {folder}");
                    }
                }
            }
            catch (Exception e)
            {
                LogUtil.Logger.Warn(e.Message);
            }
        }
    }
}
