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
