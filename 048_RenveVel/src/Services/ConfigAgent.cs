/*
 * Fetches this add-in's online configuration when a hypothesis setting enables it. GetConfig
 * parses the setting into sampling and expiry values and collects device id, geography and
 * language. It passes them, with the add-in name and version, to an OnlineConfiger aimed at a URL
 * built by GetServerUrl. GetServerUrl picks a server environment named in a downloaded JSON file,
 * or uses a locally set server for every environment. Failures are logged and swallowed.
 */
using RenveVel.Utilities;
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.Addin;
using System;
using System.Collections.Generic;
using System.Net;
using GetConfig;
using Newtonsoft.Json.Linq;

namespace RenveVel.Services
{
    public class ConfigAgent
    {
        private static string HypothesisSettingKey = "SecurityAddinOnlineConfig";

        public static void GetConfig()
        {
            try
            {
                int rateNumerator, rateDenominator, expiredMinutes;
                // Uses the same parsing rules as the launch-event agent under its own key. Without
                // the setting, no request is made.
                if (ParseHypothesisSetting(out rateNumerator, out rateDenominator, out expiredMinutes))
                {
                    JObject deviceInfo = DeviceInfoUtil.GetDeviceInfo();
                    // The int values are cast to uint unchecked, so a negative number parsed from
                    // the setting wraps to a large value. A key missing from deviceInfo makes
                    // ToString throw, and the outer catch logs it.
                    ConfigOptions configOptions = new ConfigOptions()
                    {
                        Name = "RenveVel",
                        Version = typeof(WiFiSecurityAgent).Assembly?.GetName()?.Version?.ToString(),
                        Category = "Addin",
                        DeviceId = deviceInfo["d_id"].ToString(),
                        Geo = deviceInfo["d_geo"].ToString(),
                        Locale = deviceInfo["d_lang"].ToString(),
                        ExpiredMinutes = (uint)expiredMinutes,
                        RateNumerator = (uint)rateNumerator,
                        RateDenominator = (uint)rateDenominator
                    };

                    // GetServerUrl strips trailing slashes, so this path joins with exactly one
                    // slash.
                    OnlineConfiger onlineConfiger = new OnlineConfiger(GetServerUrl() + "/v1/config/wifi-security/default/", configOptions);
                    onlineConfiger.GetConfig();
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error($"Got exception:" + ex.Message);
            }
        }

        private static bool ParseHypothesisSetting(out int rateNumerator, out int rateDenominator, out int expiredMinutes)
        {
            bool ret = false;
            rateNumerator = 0;
            rateDenominator = 0;
            expiredMinutes = 1 * 24 * 60;
            string hypothesisSetting = HyperthesisHelper.GetHypothesisSetting(HypothesisSettingKey);
            if (!string.IsNullOrEmpty(hypothesisSetting))
            {
                ret = true;
                LogUtil.Logger.Info($"Get hypothesis setting for online config:{hypothesisSetting}");
                string[] splitStrings = hypothesisSetting.Split(new char[] { '_' });
                if (splitStrings != null && splitStrings.Length == 3)
                {
                    rateNumerator = int.TryParse(splitStrings[0], out int temp) ? temp : 0;
                    rateDenominator = int.TryParse(splitStrings[1], out temp) ? temp : 0;
                    expiredMinutes = (int.TryParse(splitStrings[2].Substring(0, splitStrings[2].Length - 1), out temp) ? temp : 24) * 60;
                }
            }
            return ret;
        }

        internal static string GetServerUrl()
        {
            // A setting may point every config address at another server (e.g. one on this machine).
            string localServer = AddinSetting.CurrentUser.Read("OnlineConfigServerUrl")?.TrimEnd('/');
            // When a local server is set, every entry maps to it, so the server name in the
            // downloaded file no longer changes the result.
            Dictionary<string, string> servers = new Dictionary<string, string>
            {
                { "sit", localServer ?? "https://sit.config-service.example" },
                { "stage", localServer ?? "https://stage.config-service.example" },
                { "prod", localServer ?? "https://prod.config-service.example" }
            };
            // Production is the fallback when the download, the parse or the lookup fails.
            string serverUrl = localServer ?? "https://prod.config-service.example";
            try
            {
                using (WebClient client = new WebClient())
                {
                    // The selector file also comes from the local server when one is set.
                    string json = client.DownloadString((localServer ?? "https://downloads.file-service.example") + "/SecurityAddin/config.json");
                    if (!string.IsNullOrEmpty(json))
                    {
                        JObject configObj = JObject.Parse(json);
                        string serverName = "prod";
                        serverName = configObj["server"].ToString();
                        // An unknown or empty name keeps the fallback. A JSON without a "server"
                        // property throws at the line above and is caught below.
                        if (!string.IsNullOrEmpty(serverName) && servers.ContainsKey(serverName))
                        {
                            serverUrl = servers[serverName];
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                LogUtil.Logger.Error($"Got exception {ex.Message}");
            }
            return serverUrl;
        }
    }
}
