using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace Evritra.VantageService.Utilities.Addin
{
    /// <summary>
    /// What the host keeps for the running add-in: its name and the cloud settings it was given,
    /// read from cloudsettings.json in the add-in's folder under AddinConfigRoot; null until Setup.
    /// </summary>
    public static class AddinEnvironment
    {
        public static string AddinName { get; private set; }

        public static Dictionary<string, string> CloudSettings { get; private set; }

        private static int _keepAliveRequests;

        /// <summary>
        /// Raised when the add-in asks the service to unload it.
        /// </summary>
        public static event Action<string> ExitRequested;

        public static void Exit()
        {
            LogUtil.Logger.Info($"{AddinName} asks to be unloaded");
            ExitRequested?.Invoke(AddinName);
        }

        /// <summary>
        /// Whether the add-in asked the service to keep it loaded while it is idle.
        /// </summary>
        public static bool KeepAlive => _keepAliveRequests > 0;

        public static bool RequestKeepAlive()
        {
            System.Threading.Interlocked.Increment(ref _keepAliveRequests);
            return true;
        }

        /// <summary>
        /// Takes back one request; false when none was open.
        /// </summary>
        public static bool CancelKeepAlive()
        {
            int left = System.Threading.Interlocked.Decrement(ref _keepAliveRequests);
            if (left < 0)
            {
                System.Threading.Interlocked.Increment(ref _keepAliveRequests);
                return false;
            }
            return true;
        }

        public static void Setup(string addinName)
        {
            AddinName = addinName;
            LogUtil.Logger.Setup(addinName);
            string file = Path.Combine(VantageConfigUtil.AddinConfigRoot, addinName, "cloudsettings.json");
            try
            {
                CloudSettings = File.Exists(file)
                    ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(file)) ?? new Dictionary<string, string>()
                    : new Dictionary<string, string>();
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error($"cloud settings of {addinName} not read: {ex.Message}");
            }
        }
    }
}
