using System.Collections.Generic;
using Evritra.VantageService.Utilities.LogUtil;
using Microsoft.Win32;
using Newtonsoft.Json;

namespace MultimediaAddin.ContractHandlers.AppScenario
{
    /// <summary>
    /// Keeps the on/off state of each app scenario feature under HKCU; while any feature is on the
    /// add-in asks to be kept alive.
    /// </summary>
    public class AppScenarioAgent
    {
        public const string RegPath = @"Software\Evritra\VantageService\AddinData\MultimediaAddin\AppScenario";

        private static readonly AppScenarioAgent _instance = new AppScenarioAgent();

        public static AppScenarioAgent GetInstance()
        {
            return _instance;
        }

        public static bool GetAliveStatus()
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RegPath))
            {
                if (key == null)
                {
                    return false;
                }
                foreach (string name in key.GetValueNames())
                {
                    if (CommonRequest.ReadRegBool(RegPath, name))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Payload {"FeatureName": "..."}; answers {"FeatureName": "...", "Status": true|false}.
        /// </summary>
        public string GetFeatureStatus(string payload)
        {
            var request = JsonConvert.DeserializeObject<Dictionary<string, object>>(payload);
            string name = request["FeatureName"].ToString();
            return JsonConvert.SerializeObject(new Dictionary<string, object> { { "FeatureName", name }, { "Status", CommonRequest.ReadRegBool(RegPath, name) } });
        }

        /// <summary>
        /// Payload {"FeatureName": "...", "Status": true|false}; stores it and answers the stored state.
        /// </summary>
        public string SetFeatureStatus(string payload)
        {
            var request = JsonConvert.DeserializeObject<Dictionary<string, object>>(payload);
            string name = request["FeatureName"].ToString();
            CommonRequest.WriteRegBool(RegPath, name, System.Convert.ToBoolean(request["Status"]));
            CommonRequest.RequestKeepAlive();
            return GetFeatureStatus(payload);
        }

        /// <summary>
        /// On uninstall every feature goes back to off; on exit the states stay for the next start.
        /// </summary>
        public void RestoreStatus(int mode)
        {
            LogUtil.Logger.Info("AppScenario RestoreStatus: " + (FNMode)mode);
            if (mode == (int)FNMode.AppUninstall)
            {
                Registry.CurrentUser.DeleteSubKeyTree(RegPath, false);
            }
            CommonRequest.RequestKeepAlive();
        }
    }
}
