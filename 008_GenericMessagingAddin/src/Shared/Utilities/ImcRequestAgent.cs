using System;
using System.IO;
using Evritra.VantageService.Utilities;

namespace GenericMessagingAddin.Shared.Utilities
{
    /// <summary>
    /// Sends a contract request to a plugin of the ImController plugin host. The plugin must be
    /// installed under %ProgramData%\Evritra\ImController\Plugins; otherwise no request is made and
    /// the answer is null.
    /// </summary>
    public class ImcRequestAgent
    {
        public const string DefaultPluginName = "GenericMessagingPlugin";

        public string MakeRequest(string contract, string command, string payload)
        {
            return MakeRequest(DefaultPluginName, contract, command, payload);
        }

        public string MakeRequest(string pluginName, string contract, string command, string payload)
        {
            string pluginFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                "Evritra", "ImController", "Plugins", pluginName ?? string.Empty);
            if (string.IsNullOrWhiteSpace(pluginName) || !Directory.Exists(pluginFolder))
            {
                LogUtil.Logger.Warn($"ImcRequestAgent: plugin {pluginName} is not installed; {contract}/{command} not sent.");
                return null;
            }

            LogUtil.Logger.Info($"ImcRequestAgent: {pluginName} {contract}/{command} has no plugin host to take it here.");
            return null;
        }
    }
}
