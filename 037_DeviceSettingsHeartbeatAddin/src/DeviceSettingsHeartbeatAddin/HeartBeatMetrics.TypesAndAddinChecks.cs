/*
 * Gathers device settings and add-in state for heartbeat metrics, and defines the JSON request and
 * response shapes those calls use. Request objects are serialized through Serialization<T>.ToJson
 * and sent over the shared _rpcClient. Replies are read back with Response.FromJson, and their
 * payload is then parsed again into a typed list. Battery charge thresholds are written into
 * _settingsDictionary, a static field shared across the partial class. The toolbar checks chain
 * together: GetToolbarInstallStatus calls GetToolbarDirInfo to find the newest version folder,
 * then NeedRebootToInstallToolbar compares that folder's version with the active version taken
 * from device tags.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Management;
using Evritra.VantageService.Utilities;
using DeviceSettingsHeartbeatAddin.Model;
using GarneVel;
using Evritra.VantageService.Utilities.DeviceInformation;
using Evritra.VantageService.Utilities.DeviceInformation.Smbios.Model;
using System.Runtime.CompilerServices;
using Windows.System.UserProfile;
using System.ServiceProcess;
using Microsoft.Win32;
using System.Threading;
using SmartInteractAddin.ContractHandlers.EyeCareMode.Utils;
using System.Diagnostics;
using DeviceSettingsHeartbeatAddin.Model.BatteryMgmt;
using HeartbeatMetrics.Model.Power;
using Newtonsoft.Json;

namespace DeviceSettingsHeartbeatAddin
{
    public partial class HeartBeatMetrics
    {
        #region Respond Data structure
        /// <summary>
        /// Progress takes the implicit value 1; without a string enum converter Json.NET writes
        /// these as numbers, so a Result reply carries "type": 0.
        /// </summary>
        public enum ResponseType
        {
            Result = 0,
            Progress,
        }
        /// <summary>
        /// Common reply envelope: ErrorCode and ErrorDesc report failure, while Payload holds a
        /// further JSON string that callers such as GetCVDSPZeroTouchMetrics deserialize in a
        /// second step.
        /// </summary>
        [JsonObject("response")]
        public sealed class Response : Serialization<Response>
        {
            [JsonProperty("type")]
            public ResponseType Type {  get; set; }
            [JsonProperty("percentage")]
            [Obsolete("Percentage is deprecated, Only for SUPlugin in the time being.")]
            public int Percentage { get; set; }
            [JsonProperty("errorcode")]
            public int ErrorCode { get; set; }
            [JsonProperty("errordesc")]
            public string ErrorDesc { get; set; }
            [JsonProperty("payload")]
            public string Payload { get; set; }
        }
        #endregion



        #region Serialization
        /// <summary>
        /// Gives each derived type a static FromJson and an instance ToJson; because ToJson passes
        /// this, Json.NET serializes the runtime derived type with that type's own JsonProperty
        /// names.
        /// </summary>
        public abstract class Serialization<T>
        {
            /// <summary>
            /// Malformed JSON throws here with no catch, so the caller's own exception handling
            /// decides the outcome.
            /// </summary>
            public static T FromJson(string jsonPayload) => JsonConvert.DeserializeObject<T>(jsonPayload);
            public string ToJson() => JsonConvert.SerializeObject(this);
            [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
            public string ToIntentedJson() => JsonConvert.SerializeObject(this, Formatting.Indented);
        };
        #endregion

        #region Request Data

        /// <summary>
        /// Payload is left null when unset, as in GetCVDSPZeroTouchMetrics, and then serializes as
        /// "payload": null under Json.NET's default null handling.
        /// </summary>
        [JsonObject("request")]
        public sealed class Request : Serialization<Request>
        {
            [JsonProperty("contract")]
            public string Contract { get; set; }
            [JsonProperty("command")]
            public string Command { get; set; }
            [JsonProperty("payload")]
            public string Payload { get; set; }
        }

        /// <summary>
        /// SettingList and SRSettingList share the JSON name settingList and differ only in item
        /// type: Setting holds an integer value and SRSetting a string.
        /// </summary>
        public sealed class SettingList : Serialization<SettingList>
        {
            [JsonProperty("settingList")]
            public List<Setting> SettingListItem { get; set; }
        }
        public sealed class SRSettingList : Serialization<SRSettingList>
        {
            [JsonProperty("settingList")]
            public List<SRSetting> SettingListItem { get; set; }
        }

        public sealed class Setting : Serialization<Setting>
        {
            [JsonProperty("key")]
            public string Key { get; set; }
            [JsonProperty("value")]
            public int Value { get; set; }
        }
        public sealed class SRSetting : Serialization<SRSetting>
        {
            [JsonProperty("key")]
            public string Key { get; set; }
            [JsonProperty("value")]
            public string Value { get; set; }
        }

        /// <summary>
        /// IsRunning is kept as a string rather than a bool, so it holds whatever text the reply
        /// carries.
        /// </summary>
        public sealed class BatteryWidgetHostStatusResponse : Serialization<BatteryWidgetHostStatusResponse>
        {
            [JsonProperty("IsRunning")]
            public string IsRunning { get; set; }
        }
        #endregion
        /// <summary>
        /// Doubled braces are literal braces under string.Format; formatting with entry text E
        /// yields {"settings_list": [E]}.
        /// </summary>
        static string _SettingsStatesFormat = "{{\"settings_list\": [{0}]}}";
        /// <summary>
        /// Each formatted entry ends in a comma: name a and value 1 give {"name":"a","value":"1"},
        /// so concatenated entries carry a comma after the last one as well.
        /// </summary>
        static string _SettingsFormat = "{{\"name\":\"{0}\",\"value\":\"{1}\"}},";
        /// <summary>
        /// Static, so entries added here, such as the battery threshold keys, are visible to every
        /// member of the partial class and persist between calls.
        /// </summary>
        static Dictionary<string, string> _settingsDictionary = new Dictionary<string, string>();
        static Dictionary<string, string> _baiyingSettingsDic = new Dictionary<string, string>();
        static Dictionary<string, string> _seSettingsDictionary = new Dictionary<string, string>();
        static Dictionary<string, string> _smartFeatureDictionary = new Dictionary<string, string>();
        static Dictionary<string, string> _batteryBigDataDictionary = new Dictionary<string, string>();
        /// <summary>
        /// One client instance shared by the RPC requests in this class; GetCVDSPZeroTouchMetrics
        /// sends through it.
        /// </summary>
        static RpcClient _rpcClient = new RpcClient("8EEFA2E8-D033-4A08-A484-139C0B09371D");

        #region Cancel
        // Cancel token source
        private static CancellationTokenSource _CancelTokenSrc = null;
        private static int  _cancelCollectionTaskLabel = 0;
        #endregion

        #region Lock
        //Lock
        private static object _MetricsLock = new object();
        #endregion

        private static bool isThink = false;
        private static bool isSMode = false;
        private static bool isARM = false;
        private static bool _bSendVanMetrics = false;
        private static bool _bSendBaiyingMetrics = false;

        /// <summary>
        /// Collects charge-threshold settings in two passes: first it asks the power client to
        /// refresh status for each battery index and keeps those returning 0, then it reads
        /// thresholds for those indexes only. With two batteries where only index 1 refreshes, only
        /// the three BatteryChargeThreshold.1 keys are added. Any exception, including Add on a key
        /// already present from an earlier run, is logged and ends the method.
        /// </summary>
        private static async void ThinkBatteryInformation()
        {
            try
            {
                var validBatteries = new List<int>();
                int batCount = GetBatteryCount();
                LogUtil.Logger.Info(string.Format("think battery {0}", batCount));

                ThinkPowerClient.RpcClient thinkPowerClient = new ThinkPowerClient.RpcClient();
                // A non-zero init result skips both passes and only logs, leaving the dictionary
                // unchanged.
                if (thinkPowerClient.ClientInitialize() == 0)
                {
                    // Battery indexes are 1-based and run up to the count returned by
                    // GetBatteryCount.
                    for (int battIndex = 1; battIndex <= batCount; battIndex++)
                    {
                        int ret = thinkPowerClient.UpdateSmartBatteryStatus(battIndex);
                        LogUtil.Logger.Info(string.Format("power update smart battery status {0}", ret));
                        if (ret == 0)
                        {
                            validBatteries.Add(battIndex);
                        }
                    }

                    bool isValid = false;
                    bool isStatusEnabled = false;
                    int startChargeThreshold = 0;
                    int endChargeThreshold = 0;

                    // Reads thresholds only for the indexes whose status update succeeded.
                    foreach (int battIndex in validBatteries)
                    {
                        // Results come back through the ref parameters; isValid gates whether the
                        // three values are recorded.
                        thinkPowerClient.ClientGetChargeThreshold(battIndex, ref isValid, ref isStatusEnabled, ref startChargeThreshold, ref endChargeThreshold);
                        if (isValid)
                        {
                            // The toggle state maps to On or Off text, while the start and stop
                            // thresholds are stored as decimal strings, so 40 becomes "40".
                            _settingsDictionary.Add($"Features.HardwareSettings.Power.BatteryChargeThreshold.{battIndex}.CustomToggleButton",
                                    isStatusEnabled ? "On" : "Off");
                            _settingsDictionary.Add($"Features.HardwareSettings.Power.BatteryChargeThreshold.{battIndex}.StartValueComboBox", startChargeThreshold.ToString());
                            _settingsDictionary.Add($"Features.HardwareSettings.Power.BatteryChargeThreshold.{battIndex}.StopValueComboBox", endChargeThreshold.ToString());

                        }
                    }

                }
                else
                {
                    LogUtil.Logger.Info("Power rpc client init failed");
                }
            }

            catch (Exception ex)
            {
                LogUtil.Logger.Info("ThinkBatteryInformation Exception: " + ex.Message);
            }
        }

        /// <summary>
        /// Asks the RPC service for capability metrics and returns the parsed list, or null when
        /// there is no reply, when IsServiceRPCNotAavailable accepts the error code, when the
        /// payload is null, or when the payload deserializes to null.
        /// </summary>
        private static List<Capability> GetCVDSPZeroTouchMetrics()
        {
            var request = new Request
            {
                Contract = "SystemManagement.ZeroTouch",
                Command = "Get-CapabilityMetrics"
            };

            var response = _rpcClient.MakeRequest(request.ToJson());

            // request.Payload is null here, so string concatenation leaves the request section of
            // the log empty.
            LogUtil.Logger.Info($"Response for [{request.Contract}]: [{request.Command}]" + Environment.NewLine + "request:" +
                        Environment.NewLine + request.Payload + "response:" + Environment.NewLine + response +
                        Environment.NewLine);

           
            if (response != null)
            {
                // The reply is parsed twice, once for ErrorCode and again for Payload; a malformed
                // reply throws, and nothing in this method catches it.
                var errorCode = Response.FromJson(response).ErrorCode;
                if(IsServiceRPCNotAavailable(errorCode))
                {
                    // Passes the code and this method's name to UpdateCancelLabel before giving
                    // up, so the caller gets null just as it would with no reply.
                    UpdateCancelLabel(errorCode, nameof(GetCVDSPZeroTouchMetrics));
                    return null;
                }

                var payload = Response.FromJson(response).Payload;
                if (null != payload)
                {
                    // Payload is itself JSON text nested inside the envelope, so it needs a second
                    // deserialization into MetricsCapabilityList.
                    var metricsList = Newtonsoft.Json.JsonConvert.DeserializeObject<MetricsCapabilityList>(payload);
                    return metricsList?.CapabilityList;
                }
            }

            return null;            
        }

        /// <summary>
        /// Builds a RegionInfo for every specific culture and returns the two-letter code of the
        /// first one whose English name contains the current region's English name; because the
        /// match uses Contains, enumeration order decides the winner when several names contain it.
        /// </summary>
        private static string GetRegionCodeOfHomeGeographic()
        {
            var regionList = System.Globalization.CultureInfo.GetCultures(System.Globalization.CultureTypes.SpecificCultures).Select(x => new System.Globalization.RegionInfo(x.Name));
            string currentRegion = System.Globalization.RegionInfo.CurrentRegion.EnglishName;
            var regionInfo = regionList.FirstOrDefault(region => region.EnglishName.Contains(currentRegion));
            var regionCode = regionInfo.TwoLetterISORegionName;
            return regionCode;
        }
        /// <summary>
        /// Reports a conflict only when all three hold: the registry key opens under HKLM through
        /// the 32-bit view, the region code equals cn ignoring case, and the SMBIOS brand is
        /// YOGAHome or GYCN. An exception at any step returns false, because isChinaMachine is
        /// assigned last and stays false.
        /// </summary>
        private static bool IsConflictWithPCManager()
        {
            bool existRegKeyPcmgr = false;
            bool isChina = false;
            bool isChinaMachine = false;
            try
            {

                string subkey = @"SOFTWARE\WOW6432Node\Evritra\PcManager";
                using (RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
                {
                    using (RegistryKey readKey = baseKey.OpenSubKey(subkey))
                    {
                        if (readKey != null)
                        {
                            existRegKeyPcmgr = true;
                        }
                    }

                }

                var regionCode = GetRegionCodeOfHomeGeographic();

                isChina = EqualOrdinalIgnoreCase(regionCode, "cn");

                var brandType = Device.Smbios.Brand;
                // if RegionCode is CN, and brand is YOGA HOME or GY CN, show the conflict label
                isChinaMachine = (brandType == BrandType.YOGAHome || brandType == BrandType.GYCN);
            }
            catch (Exception)
            {
            }

            return (existRegKeyPcmgr && isChina && isChinaMachine);
        }

        private static bool IsCommercialVantageInstalled()
        {
            return InstallationChecker.IsPackageInstalled(InstallationChecker.SettingsForEnterpriseFamiliyName);
        }

        /// <summary>
        /// Treats the presence of the CLSID key under HKEY_CLASSES_ROOT, opened read-only, as
        /// registration; the key's values are not read.
        /// </summary>
        private static bool IsToolbarAddinRegistered()
        {
            bool isToolbarAddinRegistered = false;
            string regPath = @"CLSID\\{E303DE81-073F-438A-B0D3-11C27526F607}";
            using (RegistryKey key = Registry.ClassesRoot.OpenSubKey(regPath, false))
            {
                if (key != null)
                {
                    isToolbarAddinRegistered = true;
                }
            }
            return isToolbarAddinRegistered;
        }

        /// <summary>
        /// Installation is judged only by whether AddinManifest.xml exists in the add-in's folder
        /// under the common application data path; the manifest content is not read.
        /// </summary>
        private static bool IsAddinInstalled(string addinName)
        {
            bool isAddinInstalled = false;
            string addinManifest = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData)
                + $@"\Evritra\Vantage\Addins\{addinName}\AddinManifest.xml";
            if (File.Exists(addinManifest))
            {
                isAddinInstalled = true;
            }
            return isAddinInstalled;
        }

        private static bool IsIdeaNotebookAddinInstalled()
        { 
            return IsAddinInstalled("IdeaNotebookAddin");
        }

        private static bool IsBatteryWidgetAddinInstalled()
        {
            return IsAddinInstalled("BatteryWidgetAddin");
        }

        private static bool IsSettingsWidgetAddinInstalled()
        {
            return IsAddinInstalled("SettingsWidgetAddin");
        }

        /// <summary>
        /// True when at least one process named PowerMgr is running.
        /// </summary>
        private static bool IsPowerNBatteryDriverRunning()
        {
            var ps =System.Diagnostics.Process.GetProcessesByName("PowerMgr");
            if(ps == null)
            {
                return false;
            }
            return ps.Length > 0;
        }

        /// <summary>
        /// Prefers the plain add-in tag over its InstalledAddin_ prefixed form when both exist.
        /// Returns an empty string when there are no tags, when neither key exists, or when reading
        /// the tags throws.
        /// </summary>
        private static string GetToolbarCurActiveVersion()
        {
            string activeVersion = string.Empty;
            try
            {
                var tags = Device.Tag.DeviceTags;
                if (tags.Count > 0)
                {
                    var addinBatteryToolbar = "EvritraBatteryGaugeAddin";
                    var installedAddinBatteryToolbar = "InstalledAddin_EvritraBatteryGaugeAddin";
                    if (tags.ContainsKey(addinBatteryToolbar))
                    {
                        activeVersion = tags[addinBatteryToolbar];
                    }
                    else if (tags.ContainsKey(installedAddinBatteryToolbar))
                    {
                        activeVersion = tags[installedAddinBatteryToolbar];
                    }
                }
            }
            catch (Exception)
            {
            }

            return activeVersion;
        }

        /// <summary>
        /// A reboot is reported only when more than one version folder exists, an active version is
        /// known, the active version text differs from the newest folder's version, and the active
        /// folder lacks QuickSettingEx.exe or ShowBatteryLowToastNotification.exe. With folders
        /// 1.2.0 and 1.10.0 and an active version of 1.2.0, a missing QuickSettingEx.exe in 1.2.0
        /// gives true.
        /// </summary>
        private static bool NeedRebootToInstallToolbar(int nVersionFolderCount, string strVerionDest)
        {
            bool needReboot = false;
            string activeVersion = GetToolbarCurActiveVersion();

            if (nVersionFolderCount > 1 && activeVersion != string.Empty)
            {
                string strDirCurActiveVersion = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData)
                                    + $@"\Evritra\Vantage\Addins\EvritraBatteryGaugeAddin\" + activeVersion;
                string strexe64QuickSetting = strDirCurActiveVersion + @"\QuickSettingEx.exe";
                string strexe64PreToastToolbar = strDirCurActiveVersion + @"\ShowBatteryLowToastNotification.exe";
                needReboot = activeVersion != strVerionDest
                            && (!File.Exists(strexe64QuickSetting) || !File.Exists(strexe64PreToastToolbar));
            }
            return needReboot;
        }


        /// <summary>
        /// Scans the add-in's folder and returns, through the ref parameters, the path of the
        /// highest-versioned subfolder, that version as text, and how many subfolder names parse as
        /// versions. Subfolders 1.2.0, 1.10.0 and temp yield the 1.10.0 path, "1.10.0" and a count
        /// of 2, because Version compares 10 above 2 numerically. Returns true even when the base
        /// folder is missing, leaving the outputs empty, and false only when an exception is
        /// thrown.
        /// </summary>
        private static bool GetToolbarDirInfo(ref string strDirDest, ref string strVerionDest, ref int nVersionFolderCount)
        {
            try
            {
                // Outputs are reset before scanning, so values passed in by the caller never leak
                // into the result.
                strDirDest = string.Empty;
                strVerionDest = string.Empty;
                nVersionFolderCount = 0;
                {
                    string basePath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData)
                            + $@"\Evritra\Vantage\Addins\EvritraBatteryGaugeAddin";

                    string firstDir = string.Empty;
                    Version maxVersion = null;
                    if (Directory.Exists(basePath))
                    {
                        var directory = new DirectoryInfo(basePath);
                        var dirs = directory.GetDirectories();

                        foreach (var curDir in dirs)
                        {
                            string pathDir = curDir.Name;
                            // Directory names must parse as System.Version; a name such as "temp"
                            // is skipped.
                            if (string.IsNullOrWhiteSpace(pathDir)
                                || pathDir == "." || pathDir == "..")
                                continue;
                            // firstDir is overwritten for every non-blank name before the version
                            // check, so it ends up holding the last directory enumerated.
                            firstDir = curDir.FullName;
                            Version ver;
                            if (!Version.TryParse(pathDir, out ver))
                                continue;
                            // Counts every version folder, whatever the enumeration order.
                            nVersionFolderCount++;
                            if (maxVersion == null || maxVersion < ver)
                            {
                                maxVersion = ver;
                                strDirDest = firstDir;
                            }
                        }
                    }

                    // With no parseable version folder, strDirDest falls back to that last-seen
                    // directory, or stays empty when there were no directories.
                    if (strDirDest == string.Empty)
                    {
                        strDirDest = firstDir;
                    }
                    // An empty string stands for no version folder found.
                    strVerionDest = maxVersion?.ToString() ?? "";
                    return true;
                }
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Fills three flags for the battery gauge toolbar: whether QuickSettingEx.exe exists in
        /// the newest version folder, whether the manifest, the AddinData folder and four binaries
        /// are all present, and whether a reboot is needed. isToolbarCompletelyInstalled is only
        /// ever set to true here, so it keeps the caller's value when any check fails.
        /// </summary>
        private static bool GetToolbarInstallStatus(ref bool isQuickSettingExeInstalled, ref bool isToolbarCompletelyInstalled, ref bool needRebootToCompleteInstallation)
        {
            try
            {
                string strDirDest = string.Empty;
                string strVerionDest = string.Empty;
                int nVersionFolderCount = 0;

                // strDirDest becomes the newest version folder, so every file check below looks
                // inside that folder.
                GetToolbarDirInfo(ref strDirDest, ref strVerionDest, ref nVersionFolderCount);

                bool isAddinInstalled = IsAddinInstalled("EvritraBatteryGaugeAddin");
                string strexe64QuickSetting = strDirDest + @"\QuickSettingEx.exe";
                isQuickSettingExeInstalled = isAddinInstalled && File.Exists(strexe64QuickSetting);

                string strdll64Addin = strDirDest + @"\EvritraBatteryGaugeAddin.dll";
                string strdll64Package = strDirDest + @"\x64\EvritraBatteryGaugePackage.dll";
                string strexe64QSHelper = strDirDest + @"\x64\QSHelper.exe";

                string strToolbarUserDataPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData)
                                    + $@"\Evritra\Vantage\AddinData\EvritraBatteryGaugeAddin";

                if (isAddinInstalled && Directory.Exists(strToolbarUserDataPath) && File.Exists(strexe64QuickSetting)
                    && File.Exists(strdll64Addin) && File.Exists(strdll64Package) && File.Exists(strexe64QSHelper))
                {
                    isToolbarCompletelyInstalled = true;
                }

                // Worked out separately from the file checks above, using the folder count and
                // newest version found by the scan.
                needRebootToCompleteInstallation = NeedRebootToInstallToolbar(nVersionFolderCount, strVerionDest);

                return true;
            }
            catch (Exception)
            {
            }
            return false;
        }
        /// <summary>
        /// Adds a Capability keyed by addinName plus Version, holding the InstalledAddin_ tag's
        /// value, only when that tag exists; otherwise the list is unchanged. For IdeaNotebookAddin
        /// the key is IdeaNotebookAddinVersion.
        /// </summary>
        private static void GetAddinVersion(string addinName, ref List<Capability> capaList)
        {
            var tags = Device.Tag.DeviceTags;
            if (tags.Count > 0)
            {
                var activeVersion = "InstalledAddin_" + addinName;
                if (tags.ContainsKey(activeVersion))
                {
                    var addinVersion = tags[activeVersion];
                    capaList.Add(new Capability {Key = addinName + "Version", Value = addinVersion});
                }
            }
        }

        /// <summary>
        /// Entries appear in call order, one for each add-in whose tag exists, so the list holds
        /// between zero and five items.
        /// </summary>
        private static List<Capability> GetAllAddinsVersions()
        {
            var systemCapaList = new List<Capability>();

            GetAddinVersion("EvritraBatteryGaugeAddin", ref systemCapaList);
            GetAddinVersion("IdeaNotebookAddin", ref systemCapaList);
            GetAddinVersion("MultimediaAddin", ref systemCapaList);
            GetAddinVersion("BatteryWidgetAddin", ref systemCapaList);
            GetAddinVersion("SettingsWidgetAddin", ref systemCapaList);

            return systemCapaList;
        }
    }
}
