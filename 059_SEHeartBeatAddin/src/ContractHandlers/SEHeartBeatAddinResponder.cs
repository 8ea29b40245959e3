/*
 * Builds the heartbeat metrics response for the host. GetSEHeartBeatMetricsCommand first checks
 * two installation signals: packages found through the Windows PackageManager, and uninstall keys
 * in the registry. It then collects the merged metrics map from SEHeartBeatAgent and passes
 * everything to AdjustJsonFormat. AdjustJsonFormat copies each metric into the list once per
 * detected product, tags it with a Source value, and serializes the result as indented JSON. That
 * JSON becomes the payload of a successful JSON Response.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using GarneVel;
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.Contract;
using Newtonsoft.Json;
using Windows.Management.Deployment;
using Microsoft.Win32;

namespace SEHeartBeatAddin.ContractHandlers
{
    /// <summary>
    /// One serialized metric entry. Key and Value come straight from the metrics map, and Source
    /// records which detected product the copy was made for.
    /// </summary>
    public class Item
    {
        public string Key { get; set; }
        public string Value { get; set; }
        public string Source { get; set; }
    }
    /// <summary>
    /// Root object of the payload. Newtonsoft writes property names as declared, so the JSON key is
    /// the lowercase-first "settingList".
    /// </summary>
    public class Wrapper
    {
        public List<Item> settingList { get; set; }
    }

    public class SEHeartBeatAddinResponder
    {
        /// <summary>
        /// Always returns ErrorCode 0 with the JSON payload, and reportProgress is never invoked.
        /// The call blocks while SEHeartBeatAgent waits on its feature agents, for up to its
        /// 15-second limit. Exceptions thrown here are turned into error responses by
        /// RequestDispatcher.
        /// </summary>
        public static Response GetSEHeartBeatMetricsCommand(Request payload, Action<Response> reportProgress)
        {
            LogUtil.Logger.Info(" ------------> GetSEHeartBeatMetricsCommand start <----------");

            Stopwatch totalWatch = new Stopwatch();
            totalWatch.Start();
            var bIfVanInstalled = CheckIfVantageInstalled();
            var bIfBaiYingInstalled = CheckIfBaiYingInstalled();
            LogUtil.Logger.Info(string.Format("==> bIfVanInstalled: {0}", bIfVanInstalled));
            LogUtil.Logger.Info(string.Format("==> bIfBaiYingInstalled: {0}", bIfBaiYingInstalled));
            var retPayload = AdjustJsonFormat(SEHeartBeatAgent.GetInstance().GetSEHeartBeatMetricsMap(), bIfVanInstalled, bIfBaiYingInstalled);
            LogUtil.Logger.Info("Final Payload: " + retPayload);
            LogUtil.Logger.Info(retPayload);
            Response r = new Response();
            r.ErrorCode = 0;
            r.ErrorDesc = "Succeed";
            r.Payload = string.Empty;
            r.Type = ResponseType.JSON;
            r.Payload = retPayload;

            totalWatch.Stop();
            // Integer division truncates the elapsed time, so a 2500 ms run is logged as 2 seconds
            // and anything under 1000 ms as 0.
            LogUtil.Logger.Info(string.Format("----------> GetSEHeartBeatMetricsCommand end, Cost Time: {0} seconds", totalWatch.ElapsedMilliseconds / 1000));
            return r;
        }

        /// <summary>
        /// Entries are ordered by key, with the "SE" copy before the "Baiying" copy. For example, a
        /// 3-key map gives 6 items when both flags are true and 3 when only one is true. When both
        /// flags are false the list is empty and the output is a settingList holding an empty
        /// array.
        /// </summary>
        public static string AdjustJsonFormat(Dictionary<string, string> map, bool VanInstalled, bool BaiYingInstalled)
        {
            List<Item> list = new List<Item>();
            foreach (KeyValuePair<string, string> keyValue in map)
            {
                if (VanInstalled)
                {
                    Item item = new Item() { Key = keyValue.Key, Value = keyValue.Value, Source = "SE" };
                    list.Add(item);
                }
                if (BaiYingInstalled)
                {
                    Item item2 = new Item() { Key = keyValue.Key, Value = keyValue.Value, Source = "Baiying" };
                    list.Add(item2);
                }
            }
            Wrapper wrapper = new Wrapper
            {
                settingList = list
            };
            return JsonConvert.SerializeObject(wrapper, Formatting.Indented);
        }

        /// <summary>
        /// An empty userSecurityId makes FindPackagesForUser search the current user's packages.
        /// All three family-name queries run before any result is checked.
        /// </summary>
        public static bool CheckIfVantageInstalled()
        {
            var vanFamilyName = "E046963F.EvritraCompanion_k1h2ywk1493x8";
            var vanBetaFamilyName = "E046963F.EvritraCompanionBeta_k1h2ywk1493x8";
            var settingsForEnterpriseFamiliyName = "E046963F.EvritraSettingsforEnterprise_k1h2ywk1493x8";
            var pm = new PackageManager();
            var vanFamilyNamePackages = pm.FindPackagesForUser(String.Empty, vanFamilyName);
            var vanBetaFamilyNamePackages = pm.FindPackagesForUser(String.Empty, vanBetaFamilyName);
            var settingsForEnterpriseFamiliyNamePackages = pm.FindPackagesForUser(String.Empty, settingsForEnterpriseFamiliyName);

            // The checks run in a fixed order, and each foreach returns on its first element. So
            // at most one package is logged, and a later family is inspected only when the earlier
            // ones matched nothing.
            if (vanFamilyNamePackages.Any())
            {
                foreach (var package in vanFamilyNamePackages)
                {
                    LogUtil.Logger.Info("vanFamilyNamePackage：" + package.Id.FamilyName);
                    return true;
                }
            }
            if (vanBetaFamilyNamePackages.Any())
            {
                foreach (var package in vanBetaFamilyNamePackages)
                {
                    LogUtil.Logger.Info("vanBeatFamilyNamePackage：" + package.Id.FamilyName);
                    return true;
                }
            }
            if (settingsForEnterpriseFamiliyNamePackages.Any())
            {
                foreach (var package in settingsForEnterpriseFamiliyNamePackages)
                {
                    LogUtil.Logger.Info("settingsForEnterpriseFamiliyNamePackage：" + package.Id.FamilyName);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// OpenSubKey returns null for a key that does not exist, so any one of the four uninstall
        /// keys under HKLM's WOW6432Node view counts as installed. Exceptions from OpenSubKey, such
        /// as missing access rights, are not caught here.
        /// </summary>
        public static bool CheckIfBaiYingInstalled()
        {
            string keyPath_Dass = @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall\{8465B8DC-186B-4A1E-BFE2-AECE1E9BB001}_is1";
            string keyPath_OfficalWebsite = @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall\{8465B8DC-186B-4A1E-BFE2-AECE1E9BB5A9}_is1";
            string keyPath_Preload = @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall\{8465B8DC-186B-4A1E-BFE2-AECE1E9BB000}_is1";
            string keyPath_Mobile = @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall\{8465B8DC-186B-4A1E-BFE2-AECE1E9BB002}_is1";

            RegistryKey keyDass = null;
            RegistryKey keyOfficalWebsite = null;
            RegistryKey keyPreload = null;
            RegistryKey keyMobile = null;

            try
            {
                keyDass = Registry.LocalMachine.OpenSubKey(keyPath_Dass);
                keyOfficalWebsite = Registry.LocalMachine.OpenSubKey(keyPath_OfficalWebsite);
                keyPreload = Registry.LocalMachine.OpenSubKey(keyPath_Preload);
                keyMobile = Registry.LocalMachine.OpenSubKey(keyPath_Mobile);

                bool bISInstalled = false;
                if (keyDass != null || keyOfficalWebsite != null || keyPreload != null || keyMobile != null)
                {
                    // A key that was not opened is null, and string.Format renders it as an empty
                    // string, so the log shows which of the four keys exist.
                    LogUtil.Logger.Info(string.Format("keyDass: {0}", keyDass));
                    LogUtil.Logger.Info(string.Format("keyOfficalWebsite: {0}", keyOfficalWebsite));
                    LogUtil.Logger.Info(string.Format("keyPreload: {0}", keyPreload));
                    LogUtil.Logger.Info(string.Format("keyMobile: {0}", keyMobile));
                    bISInstalled = true;
                }
                if (bISInstalled == true)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            finally
            {
                // The finally block disposes whichever keys were opened, both on return and when a
                // later OpenSubKey throws.
                keyDass?.Dispose();
                keyOfficalWebsite?.Dispose();
                keyPreload?.Dispose();
                keyMobile?.Dispose();
            }

        }
    }
}
