/*
 * Works out which device-settings menu pages have at least one supported feature, and records the
 * result in the current user's registry. CheckMenuStatus resets the shared menuList and reads
 * brand and platform flags from a device-info request. It then runs the probe methods in four
 * waves of parallel tasks, one wave after another. Each probe asks a service contract through the
 * shared _rpcClient, or uses a local client, WMI or the registry, and appends feature names to its
 * page's list. A probe stops early once its page already has an entry. Any response whose error
 * code falls in 1700–2000 sets _cancelMenuUpdateTaskLabel; this skips the remaining waves and the
 * final registry write, which otherwise stores a "1" or "0" per page and a timestamp.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;
using Newtonsoft.Json.Linq;
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.Contract;
using Evritra.Multimedia.PayloadTypes;
using Evritra.Multimedia.PayloadTypes.Dolby;
using DeviceSettingsHeartbeatAddin.Model;
using ThinkPowerClient;
using HeartbeatMetrics.Model.SmartGesture;
using DeviceSettingsHeartbeatAddin.Model.PrivacyProtection;
using HeartbeatMetrics.Model.Power;
using HeartbeatMetrics.Model.BatteryInformation;
using HeartbeatMetrics.Model.ThinkKBDManager;
using HeartbeatMetrics.Model.IdeaKBDManager;
using Evritra.Modern.Contracts.PowerProfile;
using Evritra.Modern.Contracts.SystemManagement.BatteryManagement;
using Evritra.Modern.Contracts.Battery.Common;
using Evritra.Modern.Contracts.Keyboard;
using Evritra.Modern.Contracts.SmartSense;
using Newtonsoft.Json;
using HeartbeatMetrics.Model.HotkeyOSD;
using Microsoft.Win32;
using Evritra.Modern.Contracts.BatteryManagement;
using SelveZo.PayloadTypes;
using Evritra.VantageService.Utilities.DeviceInformation.Smbios.Model;
using Evritra.VantageService.Utilities.DeviceInformation;
using System.Management;
using DeviceSettingsHeartbeatAddin.Model.PrecisionTouchPad;
using DeviceSettingsHeartbeatAddin.Model.IdeaFnCtrlSwap;
using DeviceSettingsHeartbeatAddin.Model.SEMetrics;

namespace DeviceSettingsHeartbeatAddin.Entry
{
    /// <summary>
    /// All state is static and InitMenuList clears it, so runs of CheckMenuStatus must not overlap.
    /// A second run would wipe menuList and reset the cancel label while the first run's probes are
    /// still writing to them.
    /// </summary>
    public class MenuUpdate
    {
        /// <summary>
        /// RpcClient instance for connecting with server
        /// </summary>
        static GarneVel.RpcClient _rpcClient = new GarneVel.RpcClient("8EEFA2E8-D033-4A08-A484-139C0B09371D");
        /// <summary>
        /// A fresh source with a 300-second timeout is assigned at the start of each
        /// CheckMenuStatus run. The using block there disposes it when the probe waves finish, and
        /// the field keeps the disposed instance after that.
        /// </summary>
        private static CancellationTokenSource _CancelMenuUpdateTokenSrc = null;

        /// <summary>
        /// Holds the feature names found in the current run, one list per page. InitMenuList
        /// rebuilds it with all eight pages, so each menuList[page] lookup afterwards finds a list.
        /// Probes on several threads write to it, some through AddMenuItem's lock and some
        /// directly. Only whether a list is empty reaches the registry and the smart-feature
        /// request. The names themselves are only logged, and duplicates change nothing.
        /// </summary>
        static Dictionary<MenuPage, List<string>> menuList = new Dictionary<MenuPage, List<string>>();
        /// <summary>
        /// Holds 0 while the run may continue and 1 once any probe has seen an error code in the
        /// unavailable range. CheckMenuStatus sets it to 0 with Interlocked.Exchange, and
        /// UpdateMenuCancelLabel is the only place that sets it to 1. CheckMenuStatus reads it
        /// before each wave and before the registry write.
        /// </summary>
        private static int _cancelMenuUpdateTaskLabel = 0;
        /// <summary>
        /// Guards AddMenuItem and the removal in InputMenuUpdateKeyboardBacklight. Probes that call
        /// menuList[page].Add directly do not take it.
        /// </summary>
        private static readonly object _menuListLock = new object();
        /// <summary>
        /// Each page name has three roles. It is the registry value name UpdateTag writes (through
        /// menuPageMap), the token BuildPageInfo joins into the smart-feature request, and the case
        /// label UpdateMenuFromSmartGestureResponse matches in the reply. Changing one of these
        /// strings changes all three at once.
        /// </summary>
        const string strPowerPage = "Power";
        const string strAudioPage = "Audio";
        const string strDisplayCameraPage = "DisplayCamera";
        const string strInputPage = "InputAccessories";
        const string strGesturesPage = "Gestures";
        const string strWidgetsPage = "Widgets";
        const string strPrivacyProtectionPage = "PrivacyProtection";
        const string strAdvancedDeviceSettingsPage = "AdvancedDeviceSettings";
        /// <summary>
        /// Builds a new dictionary on every read, so each lookup in UpdateTag allocates one. It
        /// holds the same page-to-name pairs as GetPageStrFromMenuPage, and an edit to one needs
        /// the same edit to the other. Otherwise the registry value names and the smart-feature
        /// tokens would no longer agree.
        /// </summary>
        public static Dictionary<MenuPage, string> menuPageMap
        {
            get
            {
                var dicPageLabelValue = new Dictionary<MenuPage, string>() {
                                                        {MenuPage.Power, strPowerPage },
                                                        {MenuPage.Audio, strAudioPage },
                                                        {MenuPage.Display, strDisplayCameraPage },
                                                        {MenuPage.Input, strInputPage },
                                                        {MenuPage.Gesture, strGesturesPage },
                                                        {MenuPage.Widget, strWidgetsPage },
                                                        {MenuPage.PrivacyProtection, strPrivacyProtectionPage },
                                                        {MenuPage.AdvancedSettings, strAdvancedDeviceSettingsPage }
                                                    };
                return dicPageLabelValue;
            }
        }

        /// <summary>
        /// InitMenuList seeds this entry into the Display list. No probe writes to Display, and the
        /// smart-feature reply is told to leave it alone. So this entry is what keeps Display
        /// non-empty: UpdateTag always writes "1" for it, and BuildPageInfo always includes
        /// DisplayCamera.
        /// </summary>
        private static string _displayMenuDefaultFeature = "BrightnessSettings";

        /// <summary>
        /// Matches the payload of the flip-to-boot Get-Capability response. The payload is a
        /// "settingList" array of key/value pairs with integer values, and
        /// PowerMenuUpdateFlipToBoot scans it for the "Supported" key.
        /// </summary>
        public sealed class SettingList : Evritra.VantageService.Utilities.SerializeUtil.Serialization<SettingList>
        {
            [JsonProperty("settingList")]
            public List<Setting> SettingListItem { get; set; }
        }

        /// <summary>
        /// Inner setting
        /// </summary>
        public sealed class Setting : Evritra.VantageService.Utilities.SerializeUtil.Serialization<Setting>
        {
            /// <summary>
            /// id for the feature to open
            /// </summary>
            [JsonProperty("key")]
            public string Key { get; set; }

            /// <summary>
            /// value for the feature
            /// </summary>
            [JsonProperty("value")]
            public int Value { get; set; }
        }

        /// <summary>
        /// GetDeviceInfoAndFilter fills these flags. They are not reset at the start of a run, so
        /// if the device-info call fails or returns no payload, the values from an earlier run in
        /// the same process stay in force; on the first run they are false. isThink makes the
        /// smart-engine performance probe return at once and keeps NoiseCancelling out of the Audio
        /// list.
        /// </summary>
        private static bool isThink = false;
        private static bool isSMode = false;
        private static bool isARM = false;

        /// <summary>
        /// Get device info from Vantage service
        /// </summary>
        private static void GetDeviceInfoAndFilter()
        {
            // Asks the device-info contract for its bios, os and cpu sections. CheckMenuStatus
            // calls this before any wave because later probes read isThink. A null response leaves
            // the flags unchanged. An error code in the unavailable range sets the cancel label,
            // so CheckMenuStatus then skips every wave and the registry write.
            var request = new Request()
            {
                Contract = "VantageService.DeviceInfo",
                Command = "Get-DeviceInfo",
                Payload = ""
            };
            string responseStr = _rpcClient.MakeRequest(request.ToJson(), null, null);
            LogUtil.Logger.Info("Response for [" + request.Contract + "]: [" + request.Command + "]" + Environment.NewLine
                                + "request:" + Environment.NewLine + request.Payload + "response:" + Environment.NewLine
                                + responseStr + Environment.NewLine);

            if (null != responseStr)
            {
                // Response.FromJson runs twice on the same string, once for the error code and
                // once for the payload. This method has no handler of its own, so a parse failure
                // here goes up to CheckMenuStatus, which logs it and still runs the waves.
                int iErrorCode = Response.FromJson(responseStr).ErrorCode;
                if (IsServiceRPCNotAavailable(iErrorCode))
                {
                    UpdateMenuCancelLabel(iErrorCode);
                    return;
                }
                string strPayload = Response.FromJson(responseStr).Payload;
                if (null != strPayload)
                {
                    // JObject.Parse throws on a payload that is not a JSON object. The "as
                    // JObject" casts and the ?. chains turn a missing or non-object section into
                    // null, so each flag then falls back to false.
                    var rawData = JObject.Parse(strPayload);
                    var biosObj = rawData["bios"] as JObject;
                    var brand = biosObj?["brand"]?.ToString();
                    // This is a whole-string comparison that ignores case: "Think" or "THINK" sets
                    // the flag, and a longer value such as "think2" does not. A null brand
                    // compares as less than "think", which also gives false.
                    isThink = string.Compare(brand, "think", true) == 0;
                    var osObj = rawData["os"] as JObject;
                    isSMode = osObj?["isSmode"]?.Value<bool>() ?? false;
                    var cpuObj = rawData["cpu"] as JObject;
                    // The CPU type is upper-cased and then compared ignoring case, so "arm64" and
                    // "Arm64" both set isARM, while "ARM" alone does not. A missing cpu section or
                    // type gives null and leaves isARM false.
                    var cpuType = cpuObj?["type"]?.ToString().ToUpper();
                    isARM = string.Compare(cpuType, "ARM64", true) == 0;
                    LogUtil.Logger.Info($"SMode: {isSMode}, ARMSystem: {isARM}");
                }
            }
        }

        #region Menu Update page json
        /// <summary>
        /// Init menu list
        /// </summary>
        internal static void InitMenuList()
        {
            // Clear followed by Add only works because the dictionary is empty after Clear; Add
            // would throw on a duplicate key. Every page gets a fresh list here, and the
            // IsXMenuHasValue checks and the menuList[page] lookups in all probes rely on that.
            menuList.Clear();
            menuList.Add(MenuPage.Power, new List<string>());
            menuList.Add(MenuPage.Audio, new List<string>());
            menuList.Add(MenuPage.Display, new List<string>() { _displayMenuDefaultFeature });
            menuList.Add(MenuPage.Input, new List<string>());
            menuList.Add(MenuPage.Gesture, new List<string>());
            menuList.Add(MenuPage.Widget, new List<string>());
            menuList.Add(MenuPage.PrivacyProtection, new List<string>());
            menuList.Add(MenuPage.AdvancedSettings, new List<string>());
        }

        #endregion

        /// <summary>
        /// Appends the item while holding _menuListLock. A list may end up with the same name more
        /// than once; for example, InputMenuUpdateThinkKBDManagerFunction can add "KeyboardTopRow"
        /// twice. Nothing later removes duplicates, because only the list count is used.
        /// </summary>
        private static void AddMenuItem(MenuPage page, string item)
        {
            lock (_menuListLock)
            {
                menuList[page].Add(item);
            }
        }

        /// <summary>
        /// Compares using the invariant culture and ignoring case. It is used for values such as
        /// "True" against bool.TrueString and for enum names. The static string.Equals treats two
        /// nulls as equal and a null against text as different, so it never throws.
        /// </summary>
        private static bool EqualCultureIgnoreCase(string a, string b)
        {
            return String.Equals(a, b, System.StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Compares ordinally, ignoring case. The microphone probe uses it for both the setting key
        /// and its "True" value.
        /// </summary>
        private static bool EqualOrdinalIgnoreCase(string a, string b)
        {
            return String.Equals(a, b, System.StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Returns true when some capability's key equals itemName exactly (case-sensitive ==) and
        /// its value is "True" in any case. An item with the right key but the value "1" does not
        /// count, and neither does one whose key differs only in case. The caller checks for null
        /// before passing the list.
        /// </summary>
        private static bool ThinkKBDManager_ExistItem(List<HeartbeatMetrics.Model.ThinkKBDManager.Capability> capabilityList, string itemName)
        {
            return capabilityList.Any(o => o.key == itemName && EqualCultureIgnoreCase(o.value, bool.TrueString));
        }

        /// <summary>
        /// Both ends of the range are included: 1700 and 2000 count as unavailable, 1699 and 2001
        /// do not. Every probe that uses _rpcClient calls this before reading its payload and
        /// returns at once on a match.
        /// </summary>
        private static bool IsServiceRPCNotAavailable(int errorcode)
        {
            return (errorcode >= 1700 && errorcode <= 2000);
        }

        /// <summary>
        /// When the caller leaves out functionName, [CallerMemberName] fills it with the calling
        /// member's name, so the log line shows which probe saw the error code.
        /// </summary>
        private static void UpdateMenuCancelLabel(int errorcode, [CallerMemberName]string functionName = "")
        {
            LogUtil.Logger.Info($"UpdateMenuCancelLabel -> Function Name: {functionName}, errorcode: {errorcode}");
            // This moves the label from 0 to 1 only if it is still 0, so concurrent callers all
            // end up with the value 1. CheckMenuStatus sets it back to 0 at the start of each
            // run, so one unavailable response affects only the current run.
            Interlocked.CompareExchange(ref _cancelMenuUpdateTaskLabel, 1, 0);
        }

        /// <summary>
        /// Writes one string value per page under the current user's Capability route key: "1" when
        /// the page's list is non-empty and "0" otherwise. CreateSubKey opens the key, or creates
        /// it if it is missing. An exception part way through is logged, and the pages after it are
        /// not written. CheckMenuStatus still goes on to UpdateMenuUpdateTime afterwards.
        /// </summary>
        private static void UpdateTag()
        {
            try
            {
                using (RegistryKey CapabilityKey = Registry.CurrentUser.CreateSubKey("Software\\Evritra\\VantageService\\Routes\\Capability\\rainbow"))
                {
                    if (null != CapabilityKey)
                    {
                        // Walks the pages in the order InitMenuList added them. menuPageMap covers
                        // the same eight pages, so each value-name lookup finds a name. Each
                        // non-empty page's feature names are also logged, joined with commas.
                        foreach (var menuItem in menuList)
                        {
                            if (menuItem.Value.Count > 0)
                            {
                                CapabilityKey.SetValue(menuPageMap[menuItem.Key], "1");
                                LogUtil.Logger.Info(menuPageMap[menuItem.Key] + ": " + String.Join(",", menuItem.Value.ToArray()));
                            }
                            else
                            {
                                CapabilityKey.SetValue(menuPageMap[menuItem.Key], "0");
                            }
                        }
                    }
                    else
                    {
                        LogUtil.Logger.Info($"RegistryKey is null");
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Info($"InnerException: {ex.Message}");
            }
        }

        /// <summary>
        /// Stores the run time as whole seconds since the Unix epoch, as a QWORD. DateTime.Now is
        /// local and the subtraction ignores Kind, so the count follows local wall-clock time.
        /// Ticks are 100 ns each, so dividing by 10,000,000 gives seconds: two days is
        /// 1,728,000,000,000 ticks, which becomes 172,800. This method has no try/catch, so a
        /// registry failure here goes up to CheckMenuStatus's caller.
        /// </summary>
        private static void UpdateMenuUpdateTime()
        {
            LogUtil.Logger.Info("Start UpdateMenuUpdateTime!");
            using (RegistryKey heartbeatKey = Registry.CurrentUser.CreateSubKey(Helper.REGKEY_HEARTBEAT_ADDIN))
            {
                if (null != heartbeatKey)
                {
                    heartbeatKey.SetValue(Helper.REGVAL_LAST_MENU_UPDATE_TIME, (DateTime.Now - new DateTime(1970, 1, 1)).Ticks / 10000000, RegistryValueKind.QWord);
                }
                else
                {
                    LogUtil.Logger.Info($"{nameof(Helper.REGVAL_LAST_MENU_UPDATE_TIME)} RegistryKey is null");
                }
            }
        }

        /// <summary>
        /// Asks the device-filter contract to evaluate one hypothesis variable, and treats its
        /// Result as a boolean string. A Result of "True" or "true" gives true; "False", any other
        /// string, or a null Result gives false. A Result that is not a string makes the cast
        /// throw. That exception, and a null deserialized response, both end in the catch, which
        /// returns false. This method does not check the unavailable error range.
        /// </summary>
        private static bool Productivity_GetAdvancesettingsHYP()
        {
            bool isSupportAdvancesettings = false;
            try
            {
                var devRequest = new Request()
                {
                    Contract = "Utilities.DeviceFilter",
                    Command = "calc",
                    Payload = "{\"var\": \"HypothesisGroups.AdvancedToolkit\"}"
                };
                string devRequestStr = _rpcClient.MakeRequest(devRequest.ToJson(), null, null);
                var devResponse = Evritra.VantageService.Utilities.SerializeUtil.Serialization<DevFilterResponse>.FromJson(Response.FromJson(devRequestStr).Payload);
                if(null != devResponse.Result)
                {
                    LogUtil.Logger.Info($"Menu Update - Response for Productivity_GetAdvancesettingsHYP: {devResponse.Result}");
                    Boolean.TryParse((string)devResponse.Result, out isSupportAdvancesettings);
                    if(isSupportAdvancesettings)
                    {
                        LogUtil.Logger.Info($"Menu Update - HYP_Productivity enable.");
                    }
                    else
                    {
                        LogUtil.Logger.Info($"Menu Update - HYP_Productivity disable.");
                    }
                }
                else
                {
                    LogUtil.Logger.Info($"Menu Update - HYP_Productivity failed.");
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Info("Productivity_GetAdvancesettingsHYP exception: " + ex.Message);

                return false;
            }

            return isSupportAdvancesettings;
        }

        /// <summary>
        /// Runs one detection pass. InitMenuList and the label reset come first so that probes
        /// start from empty lists and a clear label. Device info comes next because some probes
        /// read isThink. Each Task.WaitAll wave finishes before the label is checked again, so an
        /// unavailable error that appears in one wave stops only the waves after it. Later waves
        /// see what earlier waves added, and a page filled early makes its later probes return
        /// without a request.
        /// </summary>
        internal static void CheckMenuStatus()
        {
            InitMenuList();
            Interlocked.Exchange(ref _cancelMenuUpdateTaskLabel, 0);
            _CancelMenuUpdateTokenSrc = new CancellationTokenSource(TimeSpan.FromSeconds(300));

            using (_CancelMenuUpdateTokenSrc)
            {
                try
                {
                    // GetDeviceInfoAndFilter has no handler of its own, so the try here catches
                    // its exceptions. A parse or request exception is logged, and the run
                    // continues with the isThink value left from before.
                    GetDeviceInfoAndFilter();
                }
                catch (Exception ex)
                {
                    LogUtil.Logger.Info("GetDeviceInfoAndFilter Exception: " + ex.Message);
                }

                if (!_cancelMenuUpdateTaskLabel.Equals(1))
                {
                    // Wave 1 runs three tasks: the smart noise-cancelling and earphone audio
                    // probes, the advanced-settings gate with its BIOS probes, and the checks that
                    // use the registry or local clients instead of _rpcClient. Because these run
                    // first, their Power and Audio results take precedence. Power probes in waves
                    // 2 and 3, and the multimedia audio probes in wave 2, return early when their
                    // page already has an entry.
                    Task.WaitAll(
                        Task.Factory.StartNew(() => MenuUpdateSmartNoiseCancelledAddinTask()),
                        Task.Factory.StartNew(() => MenuUpdateSelveZoTask()),
                        Task.Factory.StartNew(() => MenuUpdateNotAddinTask())
                    );
                }
                if (!_cancelMenuUpdateTaskLabel.Equals(1))
                {
                    // Wave 2 runs three tasks: the notebook power and keyboard probes, the
                    // touchpad, gesture and privacy probes, and the multimedia audio probes. The
                    // Input probes in the first and second tasks both check that Input is empty
                    // before their request. The backlight probe may add its entry and then remove
                    // it again.
                    Task.WaitAll(
                        Task.Factory.StartNew(() => MenuUpdateIdeaNotebookAddinTask()),
                        Task.Factory.StartNew(() => MenuUpdateSmartInteractAddinTask()),
                        Task.Factory.StartNew(() => MenuUpdateMultimediaAddinTask())
                    );
                }

                if (!_cancelMenuUpdateTaskLabel.Equals(1))
                {
                    // Wave 3 runs five tasks: the keyboard-manager Input probes, flip-to-boot plus
                    // the Fn/Ctrl swap probe, the battery widget, the keyboard capability probe
                    // and smart-engine performance. Each Input and Power probe here returns early
                    // when an earlier wave already filled its page.
                    Task.WaitAll(
                        Task.Factory.StartNew(() => MenuUpdateIdeaKBDManagerAddinTask()),
                        Task.Factory.StartNew(() => MenuUpdateDeviceSettingsSystemAddinTask()),
                        Task.Factory.StartNew(() => MenuUpdateBatteryWidgetAddinTask()),
                        Task.Factory.StartNew(() => MenuUpdateThinkKBDAddinTask()),
                        Task.Factory.StartNew(() => MenuUpdateSmartPerformanceAddinTask())
                    );
                }

                if (!_cancelMenuUpdateTaskLabel.Equals(1))
                {
                    // Wave 4 runs alone and last. DoMenuUpdateSmartFeatureTask sends
                    // BuildPageInfo's summary of everything the earlier waves found, and adds its
                    // placeholder only to pages that are still empty. No other task is writing
                    // menuList while it runs.
                    Task.WaitAll(
                        Task.Factory.StartNew(() => MenuUpdateSmartFeatureTask())
                    );
                }
            }

            // The registry is written only when no probe set the label. Otherwise the values from
            // the previous complete run stay as they are, instead of being replaced by results
            // from a partial run.
            if (!_cancelMenuUpdateTaskLabel.Equals(1))
            {
                LogUtil.Logger.Info("Start UpdateTag");
                // UpdateTag catches its own exceptions, so the timestamp is written even when some
                // page values were not.
                UpdateTag();
                LogUtil.Logger.Info("Start Finish");
                UpdateMenuUpdateTime();
            }

            else
            {
                LogUtil.Logger.Info("Skip UpdateTag due to Vantage Service RPC is not available!");
            }
        }

        #region Detection task related functions
        /// <summary>
        /// Runs three checks one after another on one task thread: first the widget registry check,
        /// then the two Power probes. PowerMenuUpdateThinkBatteryInformation is async void but
        /// contains no await, so it runs to completion before PowerMenuUpdateThinkPowerPerformance
        /// starts. If it added any Power entry, including its brand fallback, the next probe
        /// returns at once.
        /// </summary>
        private static void MenuUpdateNotAddinTask()
        {
            WidgetMenuUpdatEvritraBatteryGauge();
            PowerMenuUpdateThinkBatteryInformation();
            PowerMenuUpdateThinkPowerPerformance();
        }


        /// <summary>
        /// Runs seven probes in a fixed order. Each Power probe returns early once Power has an
        /// entry, so the first one that succeeds decides the page. For example, a
        /// battery-information hit means the charge-mode, USB, cooling and night-charge requests
        /// are never sent. The two Input probes follow the same rule, but the backlight probe can
        /// add and then remove its entry, and in that case the top-row request is still made.
        /// </summary>
        private static void MenuUpdateIdeaNotebookAddinTask()
        {
            PowerMenuUpdateIdeaBatteryInformation();
            PowerMenuUpdateIdeaConservationModeNExpressCharge();
            PowerMenuUpdateAlwaysOnUSB();
            PowerMenuUpdateIdeaIntelligentCooling();
            PowerMenuUpdateIdeaBatteryNightCharge();
            InputMenuUpdateKeyboardBacklight();
            InputMenuUpdateIdeaKeyboardTopRow();
        }
        /// <summary>
        /// Runs the touchpad, gesture and privacy probes in that order. Each writes a different
        /// page, so none of them skips because of the others; only the Input check in the touchpad
        /// probe can see entries from the parallel keyboard probes.
        /// </summary>
        private static void MenuUpdateSmartInteractAddinTask()
        {
            InputMenuUpdatePrecisionTouchPad();
            GestureMenuUpdateIdeaSmartGesture();
            PrivacyProtectionMenuUpdatePrivacyProtection();
        }

        /// <summary>
        /// The Dolby probe runs first. When it adds an entry, the microphone probe returns at once,
        /// because Audio is no longer empty. Both probes also skip when wave 1 already found noise
        /// cancelling or earphone support.
        /// </summary>
        private static void MenuUpdateMultimediaAddinTask()
        {
            AudioMenuUpdateDolbySettings();
            AudioMenuUpdateMicrophoneSettings();
        }

        /// <summary>
        /// The user-defined-key probe runs before the OSD probe. If it adds UserDefinedKey, the OSD
        /// probe finds Input non-empty and sends no request.
        /// </summary>
        private static void MenuUpdateIdeaKBDManagerAddinTask()
        {
            InputMenuUpdateIdeaUserDefinedKey();
            InputMenuUpdateIdeaOsdIntegration();
        }

        /// <summary>
        /// Flip-to-boot writes Power and the Fn/Ctrl probe writes Input, so their early-exit checks
        /// do not interact; each one only looks at the results of earlier waves.
        /// </summary>
        private static void MenuUpdateDeviceSettingsSystemAddinTask()
        {
            PowerMenuUpdateFlipToBoot();
            InputMenuUpdateIdeaFnCtrlSwap();
        }

        /// <summary>
        /// This is the second widget check. It is skipped when the registry check in wave 1 already
        /// added "Toolbar".
        /// </summary>
        private static void MenuUpdateBatteryWidgetAddinTask()
        {
            WidgetMenuUpdatEvritraBatteryWidget();
        }

        private static void MenuUpdateThinkKBDAddinTask()
        {
            InputMenuUpdateThinkKBDManagerFunction();
        }

        private static void MenuUpdateSmartPerformanceAddinTask()
        {
            PowerMenuUpdateSmartEnginePerformance();
        }
        /// <summary>
        /// Noise cancelling runs first. If it adds NoiseCancelling, the earphone probe finds Audio
        /// non-empty and sends no request.
        /// </summary>
        private static void MenuUpdateSmartNoiseCancelledAddinTask()
        {
            AudioMenuUpdateSmartEngineNoiseCancelling();
            AudioMenuUpdateSmartEngineEarphoneTWS();
        }
        /// <summary>
        /// Runs the three advanced-settings probes only when the hypothesis check returns true. The
        /// BIOS-assistant probe runs first, and the GPU-mode and IO-control probes return early
        /// once AdvancedSettings is non-empty. So they are asked only when the BIOS probe added
        /// nothing. On false, the page's list is replaced with an empty one; no other wave-1 task
        /// writes this page.
        /// </summary>
        private static void MenuUpdateSelveZoTask()
        {
            if (Productivity_GetAdvancesettingsHYP())
            {
                LogUtil.Logger.Info($"MenuUpdateSelveZoTask - Support Productivity features.");
                AdvancedDeviceSettingsMenuUpdateProductivity_GetBIOSAssisFeature();
                AdvancedDeviceSettingsMenuUpdateProductivity_GetGPUMode();
                AdvancedDeviceSettingsMenuUpdateProductivity_GetIOControlStatus();
            }
            else
            {
                LogUtil.Logger.Info($"MenuUpdateSelveZoTask - Don't Support Productivity features.");
                menuList[MenuPage.AdvancedSettings] = new List<string>();
            }
        }

        /// <summary>
        /// This wrapper discards the bool result, so wave 4 waits on a task that returns nothing.
        /// </summary>
        private static void MenuUpdateSmartFeatureTask()
        {
            DoMenuUpdateSmartFeatureTask();
        }
        #endregion

        #region Check and update page menu
        /// <summary>
        /// This is the early-exit test that every Power probe uses. One entry is enough for
        /// UpdateTag to write "1", so later Power probes skip their requests. It reads Count
        /// without taking _menuListLock.
        /// </summary>
        private static bool IsPowerMenuHasValue()
        {
            return menuList[MenuPage.Power].Count > 0;
        }

        private static void PowerMenuUpdateIdeaBatteryInformation()
        {
            if (IsPowerMenuHasValue())
            {
                LogUtil.Logger.Info($"PowerMenuUpdateIdeaBatteryInformation -> Power Menu already has value, skip this calling!");
                return;
            }
            try
            {
                // Asks the battery-information contract and adds BatteryInformation when the
                // returned list holds at least one battery. A payload without
                // BatteryInformationList makes the .Length read throw. The catch logs it and adds
                // nothing.
                var batteryInformationRequest = new Request()
                {
                    Contract = "SystemInformation.Battery",
                    Command = "Get-BatteryInformation",
                    Payload = ""
                };

                string batteryInformationResponse = _rpcClient.MakeRequest(batteryInformationRequest.ToJson(), null, null);
                LogUtil.Logger.Info("PowerMenuUpdateIdeaBatteryInformation Response for [" + batteryInformationRequest.Contract + "]: [" + batteryInformationRequest.Command + "]" + Environment.NewLine
                    + "request:" + Environment.NewLine + batteryInformationRequest.Payload + "response:" + Environment.NewLine
                    + batteryInformationResponse + Environment.NewLine);

                if (null != batteryInformationResponse)
                {
                    int iErrorCode = Response.FromJson(batteryInformationResponse).ErrorCode;
                    if (IsServiceRPCNotAavailable(iErrorCode))
                    {
                        UpdateMenuCancelLabel(iErrorCode);
                        return;
                    }

                    LogUtil.Logger.Info($"AudioMenuUpdateSmartEngineNoiseCancelling -> IdeaNotebookAddin being called!");

                    string batteryInformationResponsePayload = Response.FromJson(batteryInformationResponse).Payload;
                    if (null != batteryInformationResponsePayload)
                    {
                        var batteryInformationResponseDS = JsonConvert.DeserializeObject<BatteryInformationResponse>(batteryInformationResponsePayload);
                        if ((batteryInformationResponseDS != null) && (batteryInformationResponseDS.BatteryInformationList.Length != 0))
                        {
                            menuList[MenuPage.Power].Add("BatteryInformation");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Info("PowerMenuUpdateIdeaBatteryInformation Exception: " + ex.Message);
            }
            return;
        }

        private static void PowerMenuUpdateIdeaConservationModeNExpressCharge()
        {
            if (IsPowerMenuHasValue())
            {
                LogUtil.Logger.Info($"PowerMenuUpdateIdeaConservationModeNExpressCharge -> Power Menu already has value, skip this calling!");
                return;
            }
            try
            {
                // Asks for the battery charge modes. Power may gain two entries from this single
                // call, because both checks below run after the single early-exit test.
                var batteryChargeModeRequest = new Request()
                {
                    Contract = "SystemManagement.BatteryMgmt",
                    Command = "Get-BatteryChargeMode",
                    Payload = ""
                };

                string batteryChargeModeResponse = _rpcClient.MakeRequest(batteryChargeModeRequest.ToJson(), null, null);
                LogUtil.Logger.Info("PowerMenuUpdateIdeaConservationModeNExpressCharge Response for [" + batteryChargeModeRequest.Contract + "]: [" + batteryChargeModeRequest.Command + "]" + Environment.NewLine
                    + "request:" + Environment.NewLine + batteryChargeModeRequest.Payload + "response:" + Environment.NewLine
                    + batteryChargeModeResponse + Environment.NewLine);

                if (null != batteryChargeModeResponse)
                {
                    int iErrorCode = Response.FromJson(batteryChargeModeResponse).ErrorCode;
                    if (IsServiceRPCNotAavailable(iErrorCode))
                    {
                        UpdateMenuCancelLabel(iErrorCode);
                        return;
                    }

                    LogUtil.Logger.Info($"PowerMenuUpdateIdeaConservationModeNExpressCharge -> IdeaNotebookAddin being called!");

                    string batteryChargeModeResponsePayload = Response.FromJson(batteryChargeModeResponse).Payload;
                    if (null != batteryChargeModeResponsePayload)
                    {
                        var batteryMgmtDS = JsonConvert.DeserializeObject<Evritra.Modern.Contracts.SystemManagement.BatteryManagement.BatteryMgmtResponse>(batteryChargeModeResponsePayload);
                        if ((batteryMgmtDS != null) && (batteryMgmtDS.SettingList != null))
                        {
                            Evritra.Modern.Contracts.Battery.Common.Setting mysetting = batteryMgmtDS.SettingList.FirstOrDefault(o => o.Key == "Supported-BatteryChargeMode");

                            if (mysetting != null)
                            {
                                bool storageSettings = false;
                                bool quickSettings = false;
                                // The Supported-BatteryChargeMode value is a comma-separated list
                                // compared with enum member names. For example, "Storage,Quick"
                                // adds ConservationMode and then RapidCharge, while "Quick" adds
                                // only RapidCharge. Items are not trimmed, so "Storage, Quick"
                                // matches Storage but not " Quick". A null Value throws into the
                                // catch.
                                string[] mySettingItems = mysetting.Value.Split(',');

                                if (mySettingItems.Any(o => EqualCultureIgnoreCase(o, Evritra.Modern.Contracts.SystemManagement.BatteryManagement.BatteryChargeMode.Storage.ToString())))
                                {
                                    storageSettings = true;
                                    menuList[MenuPage.Power].Add("ConservationMode");
                                }

                                if (mySettingItems.Any(o => EqualCultureIgnoreCase(o, Evritra.Modern.Contracts.SystemManagement.BatteryManagement.BatteryChargeMode.Quick.ToString())))
                                {
                                    quickSettings = true;
                                    menuList[MenuPage.Power].Add("RapidCharge");
                                }
                            }

                            LogUtil.Logger.Info("PowerMenuUpdateIdeaConservationModeNExpressCharge BatteryChargeMode: Deserialize success");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Info("PowerMenuUpdateIdeaConservationModeNExpressCharge Exception: " + ex.Message);
            }
        }

        private static void PowerMenuUpdateAlwaysOnUSB()
        {
            if (IsPowerMenuHasValue())
            {
                LogUtil.Logger.Info($"PowerMenuUpdateAlwaysOnUSB -> Power Menu already has value, skip this calling!");
                return;
            }
            try
            {
                var alwaysOnUSBRequest = new Request()
                {
                    Contract = Evritra.Modern.Contracts.PowerProfile.ContractConstants.Get.ContractName,
                    Command = Evritra.Modern.Contracts.PowerProfile.ContractConstants.Get.CommandNameGetUSBChargingMode,
                    Payload = ""
                };

                string alwaysOnUSBResponse = _rpcClient.MakeRequest(alwaysOnUSBRequest.ToJson(), null, null);
                LogUtil.Logger.Info("PowerMenuUpdateAlwaysOnUSB Response for [" + alwaysOnUSBRequest.Contract + "]: [" + alwaysOnUSBRequest.Command + "]" + Environment.NewLine
                    + "request:" + Environment.NewLine + alwaysOnUSBRequest.Payload + "response:" + Environment.NewLine
                    + alwaysOnUSBResponse + Environment.NewLine);

                if (null != alwaysOnUSBResponse)
                {
                    int iErrorCode = Response.FromJson(alwaysOnUSBResponse).ErrorCode;
                    if (IsServiceRPCNotAavailable(iErrorCode))
                    {
                        UpdateMenuCancelLabel(iErrorCode);
                        return;
                    }

                    LogUtil.Logger.Info($"PowerMenuUpdateAlwaysOnUSB -> IdeaNotebookAddin being called!");

                    string alwaysOnUSBResponsePayload = Response.FromJson(alwaysOnUSBResponse).Payload;
                    if (null != alwaysOnUSBResponsePayload)
                    {
                        PowerProfileResponse powerProfileDS = JsonConvert.DeserializeObject<PowerProfileResponse>(alwaysOnUSBResponsePayload);
                        if (powerProfileDS != null)
                        {
                            // Any non-null USBChargingModeStatus adds AlwaysOnUSB, whatever its
                            // value. Only a missing status leaves the page unchanged.
                            if (powerProfileDS.USBChargingModeStatus != null)
                            {
                                menuList[MenuPage.Power].Add("AlwaysOnUSB");

                                LogUtil.Logger.Info("PowerMenuUpdateAlwaysOnUSB: Deserialize success");
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Info("PowerMenuUpdateAlwaysOnUSB Exception: " + ex.Message);
            }
            return;
        }

        private static void PowerMenuUpdateIdeaIntelligentCooling()
        {
            if (IsPowerMenuHasValue())
            {
                LogUtil.Logger.Info($"PowerMenuUpdateIdeaIntelligentCooling -> Power Menu already has value, skip this calling!");
                return;
            }
            try
            {
                var itsRequest = new Request()
                {
                    Contract = HeartbeatMetrics.Model.Power.ContractConstants.Get.ContractName,
                    Command = HeartbeatMetrics.Model.Power.ContractConstants.Get.CommandNameGetITSMode,
                    Payload = @"{""settingList"":[{""key"":""UISupportGeekMode"",""value"":""True""}]}"
                };

                string itsResponse = _rpcClient.MakeRequest(itsRequest.ToJson(), null, null);
                LogUtil.Logger.Info("PowerMenuUpdateIdeaIntelligentCooling Response for [" + itsRequest.Contract + "]: [" + itsRequest.Command + "]" + Environment.NewLine
                    + "request:" + Environment.NewLine + itsRequest.Payload + "response:" + Environment.NewLine
                    + itsResponse + Environment.NewLine);

                if (null != itsResponse)
                {
                    int iErrorCode = Response.FromJson(itsResponse).ErrorCode;
                    if (IsServiceRPCNotAavailable(iErrorCode))
                    {
                        UpdateMenuCancelLabel(iErrorCode);
                        return;
                    }

                    LogUtil.Logger.Info($"PowerMenuUpdateIdeaIntelligentCooling -> IdeaNotebookAddin being called!");

                    string itsResponsePayload = Response.FromJson(itsResponse).Payload;
                    if (null != itsResponsePayload)
                    {
                        var myPowerSettings = JsonConvert.DeserializeObject<PowerSettingsResponse>(itsResponsePayload);
                        if (myPowerSettings != null)
                        {
                            // magicValue starts at 255 so that a payload without ErrorCode fails
                            // the == 0 test below. Only an explicit ErrorCode of 0 can lead to the
                            // entry being added.
                            int magicValue = 255;
                            int ITSVersion = 0;
                            bool IsDispatcher = false;
                            if (myPowerSettings.ErrorCode != null)
                            {
                                magicValue = myPowerSettings.ErrorCode.Value;
                            }
                            if (myPowerSettings.IsDispatcher != null)
                            {
                                IsDispatcher = myPowerSettings.IsDispatcher.Value;
                            }
                            if (myPowerSettings.ITSVersion != null)
                            {
                                ITSVersion = myPowerSettings.ITSVersion.Value;
                            }

                            // For example: ErrorCode 0, IsDispatcher false, ITSVersion 2 adds
                            // SmartPower. ErrorCode 0, IsDispatcher false and no ITSVersion leaves
                            // ITSVersion at 0, so nothing is added. ErrorCode 1 never adds the
                            // entry, whatever the other fields say.
                            if ((magicValue == 0) && ((true == IsDispatcher) || (ITSVersion > 0)))
                            {
                                menuList[MenuPage.Power].Add("SmartPower");
                            }

                            LogUtil.Logger.Info("PowerMenuUpdateIdeaIntelligentCooling idea intelligent cooling: Deserialize success");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Info("PowerMenuUpdateIdeaIntelligentCooling Exception: " + ex.Message);
            }
            return;
        }

        private static void PowerMenuUpdateIdeaBatteryNightCharge()
        {
            if (IsPowerMenuHasValue())
            {
                LogUtil.Logger.Info($"PowerMenuUpdateIdeaBatteryNightCharge -> Power Menu already has value, skip this calling!");
                return;
            }
            try
            {
                var batteryChargeModeRequest = new Request()
                {
                    Contract = "SystemManagement.BatteryMgmt",
                    Command = "Get-BatteryNightChargeMode",
                    Payload = ""
                };

                string batteryChargeModeResponse = _rpcClient.MakeRequest(batteryChargeModeRequest.ToJson(), null, null);
                LogUtil.Logger.Info("PowerMenuUpdateIdeaBatteryNightCharge Response for [" + batteryChargeModeRequest.Contract + "]: [" + batteryChargeModeRequest.Command + "]" + Environment.NewLine
                    + "request:" + Environment.NewLine + batteryChargeModeRequest.Payload + "response:" + Environment.NewLine
                    + batteryChargeModeResponse + Environment.NewLine);

                if (null != batteryChargeModeResponse)
                {
                    int iErrorCode = Response.FromJson(batteryChargeModeResponse).ErrorCode;
                    if (IsServiceRPCNotAavailable(iErrorCode))
                    {
                        UpdateMenuCancelLabel(iErrorCode);
                        return;
                    }

                    LogUtil.Logger.Info($"PowerMenuUpdateIdeaBatteryNightCharge -> IdeaNotebookAddin being called!");

                    string batteryChargeModeResponsePayload = Response.FromJson(batteryChargeModeResponse).Payload;
                    if (null != batteryChargeModeResponsePayload)
                    {
                        var batteryMgmtDS = JsonConvert.DeserializeObject<Evritra.Modern.Contracts.BatteryManagement.BatteryMgmtResponse>(batteryChargeModeResponsePayload);
                        if ((batteryMgmtDS != null) && (batteryMgmtDS.BatteryNightChargeMode != null))
                        {
                            // NotSupported returns at once. On and Off both add the same entry, so
                            // only the mode being one of those two matters, not its state. Any
                            // other value adds nothing but still logs success.
                            if (batteryMgmtDS.BatteryNightChargeMode == BatteryNightChargeModeType.NotSupported)
                            {
                                return;
                            }

                            if (batteryMgmtDS.BatteryNightChargeMode == BatteryNightChargeModeType.On)
                            {
                                menuList[MenuPage.Power].Add("BatteryNightCharge");
                            }
                            else if (batteryMgmtDS.BatteryNightChargeMode == BatteryNightChargeModeType.Off)
                            {
                                menuList[MenuPage.Power].Add("BatteryNightCharge");
                            }

                            LogUtil.Logger.Info("PowerMenuUpdateIdeaBatteryNightCharge BatteryNightChargeMode: Deserialize success");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Info("PowerMenuUpdateIdeaBatteryNightCharge Exception: " + ex.Message);
            }
            return;
        }

        private static void PowerMenuUpdateFlipToBoot()
        {
            if (IsPowerMenuHasValue())
            {
                LogUtil.Logger.Info($"PowerMenuUpdateFlipToBoot -> Power Menu already has value, skip this calling!");
                return;
            }
            try
            {
                var flipRequest = new Request()
                {
                    Contract = "SystemManagement.FlipToBoot",
                    Command = "Get-Capability",
                    Payload = ""
                };
                bool supportCheckValue = false;

                // The response here is not logged, unlike in most other probes. The
                // unavailable-range check and the payload handling match the others.
                string flipResponse = _rpcClient.MakeRequest(flipRequest.ToJson(), null, null);
                if (null != flipResponse)
                {
                    int iErrorCode = Response.FromJson(flipResponse).ErrorCode;
                    if (IsServiceRPCNotAavailable(iErrorCode))
                    {
                        UpdateMenuCancelLabel(iErrorCode);
                        return;
                    }

                    LogUtil.Logger.Info($"PowerMenuUpdateFlipToBoot -> DeviceSettingsSystemAddin being called!");

                    string flipResponsePayload = Response.FromJson(flipResponse).Payload;
                    if (null != flipResponsePayload)
                    {
                        // The payload is deserialized with this class's SettingList/Setting types,
                        // whose Value is an int. A null result or a null SettingListItem makes the
                        // Count read throw into the catch. Every "Supported" entry with value 1
                        // adds FlipToBoot, so repeated keys give repeated entries.
                        var flipSetting = Evritra.VantageService.Utilities.SerializeUtil.Serialization<SettingList>.FromJson(flipResponsePayload);
                        var myFlipSetting = flipSetting.SettingListItem;

                        for (int i = 0; i < myFlipSetting.Count; i++)
                        {
                            if (myFlipSetting[i].Key == "Supported")
                            {
                                supportCheckValue = (myFlipSetting[i].Value == 1) ? true : false;
                                if (supportCheckValue)
                                {
                                    AddMenuItem(MenuPage.Power, "FlipToBoot");
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Info("PowerMenuUpdateFlipToBoot Exception: " + ex.Message);
            }
        }

        /// <summary>
        /// Counts Win32_Battery instances through WMI and disposes each object as it is counted. A
        /// machine with no batteries gives 0, and the caller's status loop then does nothing. WMI
        /// exceptions go up to the caller's catch.
        /// </summary>
        private static int GetBatteryCount()
        {
            int iCount = 0;
            string WMIPath = "Select * from Win32_Battery";
            using (ManagementObjectSearcher MOS = new ManagementObjectSearcher(WMIPath))
            {
                using (ManagementObjectCollection moc = MOS.Get())
                {
                    foreach (ManagementObject mo in moc)
                    {
                        iCount += 1;
                        mo.Dispose();
                    }
                }
            }
            return iCount;
        }

        private static async void PowerMenuUpdateThinkBatteryInformation()
        {
            if (IsPowerMenuHasValue())
            {
                LogUtil.Logger.Info($"PowerMenuUpdateThinkBatteryInformation -> Power Menu already has value, skip this calling!");
                return;
            }
            try
            {
                // The client's battery indices start at 1 and run up to the WMI count. An index is
                // kept when UpdateSmartBatteryStatus returns 0. For example, a count of 2 with
                // statuses 0 and 5 gives foundIndices [1], and BatteryInformation is added once.
                var foundIndices = new List<int>();
                var batteryCount = GetBatteryCount();
                LogUtil.Logger.Info($"PowerMenuUpdateThinkBatteryInformation think battery {batteryCount}");
                var rpcClient = new ThinkPowerClient.RpcClient();
                // The probe continues only when ClientInitialize returns 0. Any other value skips
                // the status and threshold calls, leaving only the brand fallback in finally.
                if (rpcClient.ClientInitialize() == 0)
                {
                    for (int i = 1; i <= batteryCount; i++)
                    {
                        int iret = rpcClient.UpdateSmartBatteryStatus(i);
                        LogUtil.Logger.Info($"power update smart battery status {iret}");

                        if (iret == 0)
                        {
                            foundIndices.Add(i);
                        }
                    }

                    if (foundIndices.Count > 0)
                    {
                        menuList[MenuPage.Power].Add("BatteryInformation");
                    }

                    // These are declared once and passed by ref to every ClientGetChargeThreshold
                    // call. They are not reset between batteries, so each iteration starts from
                    // the values the previous call left.
                    bool support_rapid = false;
                    bool support_conservation = false;
                    int max_battery = 0;
                    int min_battery = 0;

                    // The loop covers the indices of the batteries that answered.
                    // Each battery that reports rapid charge adds another BatteryChargingThreshold
                    // entry. Repeated entries still only count as "page non-empty".
                    foreach (int i in foundIndices)
                    {
                        rpcClient.ClientGetChargeThreshold(i, ref support_rapid, ref support_conservation, ref max_battery, ref min_battery);
                        if (support_rapid)
                        {
                            menuList[MenuPage.Power].Add("BatteryChargingThreshold");
                        }
                    }
                }
                else
                {
                    LogUtil.Logger.Info($"PowerMenuUpdateThinkBatteryInformation Power rpc client init failed");
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Info($"PowerMenuUpdateThinkBatteryInformation Exception: {ex.Message}");
            }
            finally
            {
                // As a fallback, if no probe added any Power entry, Evritra-branded laptops and
                // tablets still get BatteryInformation. This check also runs after exceptions or a
                // failed client initialisation.
                if ((menuList[MenuPage.Power].Count == 0)
                    && (Evritra.VantageService.Utilities.DeviceInformation.Device.Smbios.Brand == BrandType.EVRITRA)
                    && ((Evritra.VantageService.Utilities.DeviceInformation.Device.Smbios.EvritraEnclosureType == EnclosureType.Laptop)
                    || (Evritra.VantageService.Utilities.DeviceInformation.Device.Smbios.EvritraEnclosureType == EnclosureType.Tablet)))
                {
                    menuList[MenuPage.Power].Add("BatteryInformation");
                }
            }
        }

        private static void PowerMenuUpdateSmartEnginePerformance()
        {
            if (IsPowerMenuHasValue())
            {
                LogUtil.Logger.Info($"PowerMenuUpdateSmartEnginePerformance -> Power Menu already has value, skip this calling!");
                return;
            }

            // When isThink is set, this probe returns before sending its request. That makes the
            // order of GetDeviceInfoAndFilter before the waves matter here.
            if (isThink)
            {
                LogUtil.Logger.Info($"PowerMenuUpdateSmartEnginePerformance -> Think Machine, skip this calling!");
                return;
            }
            try
            {
                var ssepRequest = new Request()
                {
                    Contract = "Vantage.SmartEnginePerformance",
                    Command = "GetAbility",
                    Payload = ""
                };

                string ssepResponse = _rpcClient.MakeRequest(ssepRequest.ToJson(), null, null);
                LogUtil.Logger.Info("PowerMenuUpdateSmartEnginePerformance Response for [" + ssepRequest.Contract + "]: [" + ssepRequest.Command + "]" + Environment.NewLine
                    + "request:" + Environment.NewLine + ssepRequest.Payload + "response:" + Environment.NewLine
                    + ssepResponse + Environment.NewLine);

                if (null != ssepResponse)
                {
                    int iErrorCode = Response.FromJson(ssepResponse).ErrorCode;
                    if (IsServiceRPCNotAavailable(iErrorCode))
                    {
                        UpdateMenuCancelLabel(iErrorCode);
                        return;
                    }

                    LogUtil.Logger.Info($"WidgetMenuUpdatEvritraBatteryWidget -> SmartPerformanceAddin being called!");

                    string ssepResponsePayload = Response.FromJson(ssepResponse).Payload;
                    if (null != ssepResponsePayload)
                    {
                        // Missing fields default to 0, and a non-integer value makes Value<int>
                        // throw into the catch. XPower is added when F1003 is non-zero or isPower
                        // is exactly 1. For example, isPower 1 with F1003 0 adds it, isPower 2
                        // with F1003 0 does not, and isPower 0 with F1003 -1 adds it.
                        JObject ssepItem = JObject.Parse(ssepResponsePayload);
                        int isPower = (ssepItem["isPower"] != null) ? ssepItem["isPower"].Value<int>() : 0;
                        int F1003 = (ssepItem["F1003"] != null) ? ssepItem["F1003"].Value<int>() : 0;
                        int F2007 = (ssepItem["F2007"] != null) ? ssepItem["F2007"].Value<int>() : 0;
                        int F2008 = (ssepItem["F2008"] != null) ? ssepItem["F2008"].Value<int>() : 0;

                        if ((F1003 != 0) || (isPower == 1))
                        {
                            AddMenuItem(MenuPage.Power, "XPower");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Info("PowerMenuUpdateSmartEnginePerformance Exception: " + ex.Message);
            }
        }

        private static void PowerMenuUpdateThinkPowerPerformance()
        {
            if (IsPowerMenuHasValue())
            {
                LogUtil.Logger.Info($"PowerMenuUpdateThinkPowerPerformance -> Power Menu already has value, skip this calling!");
                return;
            }
            try
            {
                var smartStandbyClent = new global::SmartStandbyClient.RpcClient();
                // Uses two local clients instead of _rpcClient, so no error code is checked and
                // this probe can never set the cancel label. A successful SmartStandby
                // initialization on its own counts as support. The Power check runs only once at
                // the top, so SmartStandby and AlwaysOnUSB can both be added in one call.
                if (0 == smartStandbyClent.SmartStandbyClientInitialize())
                {
                    menuList[MenuPage.Power].Add("SmartStandby");
                }
                var powerClient = new ThinkPowerClient.RpcClient();
                if (powerClient.ClientInitialize() == 0)
                {
                    bool isSvalbardCapable;
                    // The out flag reports whether always-on USB is available. This is only asked
                    // when the power client initializes with 0.
                    powerClient.ClientIsAlwaysOnUsbCapable(out isSvalbardCapable);
                    if (isSvalbardCapable)
                    {
                        menuList[MenuPage.Power].Add("AlwaysOnUSB");
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Info("PowerMenuUpdateThinkPowerPerformance Exception: " + ex.Message);
            }
        }
        /// <summary>
        /// This is the early-exit test for all four Audio probes across waves 1 and 2.
        /// </summary>
        private static bool IsAudioMenuHasValue()
        {
            return menuList[MenuPage.Audio].Count > 0;
        }
        private static void AudioMenuUpdateDolbySettings()
        {
            if (IsAudioMenuHasValue())
            {
                LogUtil.Logger.Info($"AudioMenuUpdateDolbySettings -> Audio Menu already has value, skip this calling!");
                return;
            }
            try
            {
                // Get Dolby capability from service
                Evritra.Multimedia.PayloadTypes.Setting MySetting = new Evritra.Multimedia.PayloadTypes.Setting()
                {
                    Key = "APIFirst",
                    Value = "True"
                };
                // The request payload is an AudioProfileStateRequest. It holds one setting list
                // with a single APIFirst=True setting and is serialized with Json.NET.
                Evritra.Multimedia.PayloadTypes.SettingList MySettingList = new Evritra.Multimedia.PayloadTypes.SettingList();
                MySettingList.Setting.Add(MySetting);

                AudioProfileStateRequest Requ = new AudioProfileStateRequest();
                Requ.SettingList.Add(MySettingList);
                var appVersionRequest = new Request()
                {
                    Contract = "SystemManagement.AudioProfile",
                    Command = "Get-Capability",
                    Payload = Newtonsoft.Json.JsonConvert.SerializeObject(Requ)
                };
                string appVersionResponse = _rpcClient.MakeRequest(appVersionRequest.ToJson(), null, null);

                LogUtil.Logger.Info("AudioMenuUpdateDolbySettings Response for [" + appVersionRequest.Contract + "]: [" + appVersionRequest.Command + "]" + Environment.NewLine
                    + "request:" + Environment.NewLine + appVersionRequest.Payload + "response:" + Environment.NewLine
                    + appVersionResponse + Environment.NewLine);

                if (null != appVersionResponse)
                {
                    int iErrorCode = Response.FromJson(appVersionResponse).ErrorCode;
                    if (IsServiceRPCNotAavailable(iErrorCode))
                    {
                        UpdateMenuCancelLabel(iErrorCode);
                        return;
                    }

                    LogUtil.Logger.Info($"AudioMenuUpdateDolbySettings -> MultimediaAddin being called!");

                    string appVersionResponsePayload = Response.FromJson(appVersionResponse).Payload;
                    if (null != appVersionResponsePayload)
                    {
                        Evritra.Multimedia.PayloadTypes.CapabilityResponse capabilityResponse = Newtonsoft.Json.JsonConvert.DeserializeObject<Evritra.Multimedia.PayloadTypes.CapabilityResponse>(appVersionResponsePayload);
                        // Only the first capability list is searched. The ?. makes a null response
                        // give a null count, so the comparison is false; a null CapabilityList,
                        // however, throws into the catch. The value is lower-cased before the
                        // match, so "True" and "TRUE" both count, and a null value throws.
                        if ((capabilityResponse?.CapabilityList.Count > 0) && (capabilityResponse.CapabilityList[0].Capability != null))
                        {
                            Evritra.Multimedia.PayloadTypes.Capability myDolby = capabilityResponse.CapabilityList[0].Capability.Find(i => i.Key == "IsDolbyAudioProfile");
                            if ((myDolby != null) && (myDolby.Value.ToLower() == "true"))
                            {
                                menuList[MenuPage.Audio].Add("Dolby");
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Info("AudioMenuUpdateDolbySettings Exception: " + ex.Message);
            }
            return;
        }

        private static void AudioMenuUpdateMicrophoneSettings()
        {
            if (IsAudioMenuHasValue())
            {
                LogUtil.Logger.Info($"AudioMenuUpdateMicrophoneSettings -> Audio Menu already has value, skip this calling!");
                return;
            }
            try
            {
                var appVersionRequest = new Request()
                {
                    Contract = "SystemManagement.Audio",
                    Command = "Get-MicrophoneSettings",
                    Payload = ""
                };
                string appVersionResponse = _rpcClient.MakeRequest(appVersionRequest.ToJson(), null, null);

                LogUtil.Logger.Info("AudioMenuUpdateMicrophoneSettings Response for [" + appVersionRequest.Contract + "]: [" + appVersionRequest.Command + "]" + Environment.NewLine
                    + "request:" + Environment.NewLine + appVersionRequest.Payload + "response:" + Environment.NewLine
                    + appVersionResponse + Environment.NewLine);

                if (null != appVersionResponse)
                {
                    int iErrorCode = Response.FromJson(appVersionResponse).ErrorCode;
                    if (IsServiceRPCNotAavailable(iErrorCode))
                    {
                        UpdateMenuCancelLabel(iErrorCode);
                        return;
                    }

                    LogUtil.Logger.Info($"AudioMenuUpdateMicrophoneSettings -> MultimediaAddin being called!");

                    string appVersionResponsePayload = Response.FromJson(appVersionResponse).Payload;
                    if (null != appVersionResponsePayload)
                    {
                        Evritra.Multimedia.PayloadTypes.Microphone.MicrophoneSettingsResponse microphoneSettingsResponse = JsonConvert.DeserializeObject<Evritra.Multimedia.PayloadTypes.Microphone.MicrophoneSettingsResponse>(appVersionResponsePayload);

                        if ((microphoneSettingsResponse != null) && (microphoneSettingsResponse.SettingList != null)
                            && (microphoneSettingsResponse.SettingList.Count > 0) && (microphoneSettingsResponse.SettingList[0].Setting != null))
                        {
                            // Scans only SettingList[0]. Every Microphone-Supported setting whose
                            // value is "true" in any case adds Microphone, so a repeated key adds
                            // a repeated entry.
                            foreach (var item in microphoneSettingsResponse.SettingList[0].Setting)
                            {
                                if (EqualOrdinalIgnoreCase(item.Key, "Microphone-Supported"))
                                {
                                    if (EqualOrdinalIgnoreCase(item.Value, bool.TrueString))
                                    {
                                        menuList[MenuPage.Audio].Add("Microphone");
                                    }
                                }
                            }

                            LogUtil.Logger.Info("AudioMenuUpdateMicrophoneSettings Microphone: Deserialize success");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Info("AudioMenuUpdateMicrophoneSettings Exception: " + ex.Message);
            }
            return;
        }

        private static void AudioMenuUpdateSmartEngineNoiseCancelling()
        {
            if (IsAudioMenuHasValue())
            {
                LogUtil.Logger.Info($"AudioMenuUpdateSmartEngineNoiseCancelling -> Audio Menu already has value, skip this calling!");
                return;
            }
            try
            {
                var ncRequest = new Request()
                {
                    Contract = "Vantage.SmartNoiseCancelledAddin",
                    Command = "GetNoiseCancelledAbility",
                    Payload = ""
                };

                string ncResponse = _rpcClient.MakeRequest(ncRequest.ToJson(), null, null);
                LogUtil.Logger.Info("AudioMenuUpdateSmartEngineNoiseCancelling Response for [" + ncRequest.Contract + "]: [" + ncRequest.Command + "]" + Environment.NewLine
                    + "request:" + Environment.NewLine + ncRequest.Payload + "response:" + Environment.NewLine
                    + ncResponse + Environment.NewLine);

                if (null != ncResponse)
                {
                    int iErrorCode = Response.FromJson(ncResponse).ErrorCode;
                    if (IsServiceRPCNotAavailable(iErrorCode))
                    {
                        UpdateMenuCancelLabel(iErrorCode);
                        return;
                    }

                    LogUtil.Logger.Info($"AudioMenuUpdateSmartEngineNoiseCancelling -> SmartNoiseCancelledAddin being called!");

                    string ncResponsePayload = Response.FromJson(ncResponse).Payload;
                    if (null != ncResponsePayload)
                    {
                        // The whole payload must be a boolean literal: "true" or "False" parse,
                        // while a JSON object or "1" makes bool.Parse throw into the catch. When
                        // isThink is set, the request is still sent but the entry is never added.
                        var myNC = bool.Parse(ncResponsePayload);
                        if (myNC && !isThink)
                        {
                            menuList[MenuPage.Audio].Add("NoiseCancelling");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Info("AudioMenuUpdateSmartEngineNoiseCancelling Exception: " + ex.Message);
            }
        }

        private static void AudioMenuUpdateSmartEngineEarphoneTWS()
        {
            if (IsAudioMenuHasValue())
            {
                LogUtil.Logger.Info($"AudioMenuUpdateSmartEngineEarphoneTWS -> Audio Menu already has value, skip this calling!");
                return;
            }
            try
            {
                var ncRequest = new Request()
                {
                    Contract = "Vantage.SmartEngine.EarphoneTWS",
                    Command = "GetStatus",
                    Payload = ""
                };

                string ncResponse = _rpcClient.MakeRequest(ncRequest.ToJson(), null, null);
                LogUtil.Logger.Info("AudioMenuUpdateSmartEngineEarphoneTWS Response for [" + ncRequest.Contract + "]: [" + ncRequest.Command + "]" + Environment.NewLine
                    + "request:" + Environment.NewLine + ncRequest.Payload + "response:" + Environment.NewLine
                    + ncResponse + Environment.NewLine);

                if (null != ncResponse)
                {
                    int iErrorCode = Response.FromJson(ncResponse).ErrorCode;
                    if (IsServiceRPCNotAavailable(iErrorCode))
                    {
                        UpdateMenuCancelLabel(iErrorCode);
                        return;
                    }

                    LogUtil.Logger.Info($"AudioMenuUpdateSmartEngineEarphoneTWS -> SmartNoiseCancelledAddin being called!");

                    string ncResponsePayload = Response.FromJson(ncResponse).Payload;
                    if (null != ncResponsePayload)
                    {
                        JObject ncItem = JObject.Parse(ncResponsePayload);
                        // show_tws must equal 2 for EarphoneTWS to be added. A missing field reads
                        // as 0, and 0 or 1 add nothing. A non-integer value makes Value<int> throw
                        // into the catch.
                        int earbudsSupportStatus = (ncItem["show_tws"] != null) ? ncItem["show_tws"].Value<int>() : 0;

                        if (earbudsSupportStatus == 2)
                        {
                            menuList[MenuPage.Audio].Add("EarphoneTWS");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Info("AudioMenuUpdateSmartEngineEarphoneTWS Exception: " + ex.Message);
            }
        }

        /// <summary>
        /// This is the early-exit test for the Input probes in waves 2 and 3.
        /// </summary>
        private static bool IsInputMenuHasValue()
        {
            return menuList[MenuPage.Input].Count > 0;
        }
        private static void InputMenuUpdateKeyboardBacklight()
        {
            if (IsInputMenuHasValue())
            {
                LogUtil.Logger.Info($"InputMenuUpdateKeyboardBacklight -> Input Menu already has value, skip this calling!");
                return;
            }
            try
            {
                var keyboardBacklightRequest = new Request()
                {
                    Contract = KeyboardContractConstants.Get.ContractName,
                    Command = KeyboardContractConstants.Get.CommandNameGetBacklight,
                    Payload = ""
                };

                string keyboardBacklightResponse = _rpcClient.MakeRequest(keyboardBacklightRequest.ToJson(), null, null);
                LogUtil.Logger.Info("InputMenuUpdateKeyboardBacklight Response for [" + keyboardBacklightRequest.Contract + "]: [" + keyboardBacklightRequest.Command + "]" + Environment.NewLine
                    + "request:" + Environment.NewLine + keyboardBacklightRequest.Payload + "response:" + Environment.NewLine
                    + keyboardBacklightResponse + Environment.NewLine);

                if (null != keyboardBacklightResponse)
                {
                    int iErrorCode = Response.FromJson(keyboardBacklightResponse).ErrorCode;
                    if (IsServiceRPCNotAavailable(iErrorCode))
                    {
                        UpdateMenuCancelLabel(iErrorCode);
                        return;
                    }

                    LogUtil.Logger.Info($"InputMenuUpdateKeyboardBacklight -> IdeaNotebookAddin being called!");

                    string keyboardBacklightResponsePayload = Response.FromJson(keyboardBacklightResponse).Payload;
                    if (null != keyboardBacklightResponsePayload)
                    {
                        var myKeyboardBacklight = JsonConvert.DeserializeObject<KeyboardSettingsResponse>(keyboardBacklightResponsePayload);
                        // The ?. chain turns a missing List, a missing Items or a missing
                        // backlight-level key into null. In any of those cases the probe ends
                        // without adding anything or making the second request.
                        var capabilityInfo = myKeyboardBacklight?.List?.Items?.FirstOrDefault(i => i.key == KeyboardContractConstants.Get.ValueKeyboardBacklightLevel);

                        if (capabilityInfo != null)
                        {
                            BacklightMaxLevelType enumValue = BacklightMaxLevelType.NoCapability;
                            // Enum.TryParse accepts a member name or a number. On failure it sets
                            // enumValue to 0, the enum's default, so a failed parse acts like
                            // level 0 and adds nothing.
                            Enum.TryParse<BacklightMaxLevelType>(capabilityInfo.value, out enumValue);

                            // The entry is added first and removed again if the smart-sense
                            // capabilities report automatic keyboard backlight control as "True".
                            // The result is that KeyboardBacklight stays only when a level is
                            // reported and auto control is absent or not true. If the second
                            // request returns an unavailable code, the entry stays, but the cancel
                            // label then prevents the registry write.
                            if (enumValue != 0)
                            {
                                AddMenuItem(MenuPage.Input, "KeyboardBacklight");

                                // smart sense check
                                var smartsenseRequest = new Request()
                                {
                                    Contract = SmartSenseContractConstants.Get.ContractName,
                                    Command = SmartSenseContractConstants.Get.CommnadGetCapabilityes,
                                    Payload = ""
                                };
                                string smartsenseResponse = _rpcClient.MakeRequest(smartsenseRequest.ToJson(), null, null);
                                LogUtil.Logger.Info("InputMenuUpdateKeyboardBacklight Response for [" + smartsenseRequest.Contract + "]: [" + smartsenseRequest.Command + "]" + Environment.NewLine
                                    + "request:" + Environment.NewLine + smartsenseRequest.Command + "response:" + Environment.NewLine
                                    + smartsenseResponse + Environment.NewLine);

                                if (null != smartsenseResponse)
                                {
                                    iErrorCode = Response.FromJson(smartsenseResponse).ErrorCode;
                                    if (IsServiceRPCNotAavailable(iErrorCode))
                                    {
                                        UpdateMenuCancelLabel(iErrorCode);
                                        return;
                                    }

                                    keyboardBacklightResponsePayload = Response.FromJson(smartsenseResponse).Payload;
                                    if (null != keyboardBacklightResponsePayload)
                                    {
                                        var mySmartSense = JsonConvert.DeserializeObject<Evritra.Modern.Contracts.SmartSense.CapabilityResponse>(keyboardBacklightResponsePayload);
                                        if (mySmartSense.CapabilityList != null)
                                        {
                                            if (mySmartSense.CapabilityList.Any(o => EqualCultureIgnoreCase(o.Key, SmartSenseContractConstants.Get.szAutoKeyboardBacklightControl) && EqualCultureIgnoreCase(o.Value, bool.TrueString)))
                                            {
                                                lock (_menuListLock)
                                                {
                                                    // Remove deletes only the first matching entry. This
                                                    // probe adds at most one, and only when Input was
                                                    // empty at its start.
                                                    menuList[MenuPage.Input].Remove("KeyboardBacklight");
                                                }
                                            }

                                            LogUtil.Logger.Info("InputMenuUpdateKeyboardBacklight smartsense: Deserialize success");
                                        }
                                    }
                                }
                            }
                            LogUtil.Logger.Info("InputMenuUpdateKeyboardBacklight backlight: Deserialize success");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Info("InputMenuUpdateKeyboardBacklight Exception: " + ex.Message);
            }
            return;
        }

        private static void InputMenuUpdateIdeaKeyboardTopRow()
        {
            if (IsInputMenuHasValue())
            {
                LogUtil.Logger.Info($"InputMenuUpdateIdeaKeyboardTopRow -> Input Menu already has value, skip this calling!");
                return;
            }
            try
            {
                var keyboardBacklightRequest = new Request()
                {
                    Contract = KeyboardContractConstants.Get.ContractName,
                    Command = KeyboardContractConstants.Get.CommandNameGetPrimeKey,
                    Payload = ""
                };

                string keyboardBacklightResponse = _rpcClient.MakeRequest(keyboardBacklightRequest.ToJson(), null, null);
                LogUtil.Logger.Info("InputMenuUpdateIdeaKeyboardTopRow Response for [" + keyboardBacklightRequest.Contract + "]: [" + keyboardBacklightRequest.Command + "]" + Environment.NewLine
                    + "request:" + Environment.NewLine + keyboardBacklightRequest.Payload + "response:" + Environment.NewLine
                    + keyboardBacklightResponse + Environment.NewLine);

                if (null != keyboardBacklightResponse)
                {
                    int iErrorCode = Response.FromJson(keyboardBacklightResponse).ErrorCode;
                    if (IsServiceRPCNotAavailable(iErrorCode))
                    {
                        UpdateMenuCancelLabel(iErrorCode);
                        return;
                    }

                    LogUtil.Logger.Info($"InputMenuUpdateIdeaKeyboardTopRow -> IdeaNotebookAddin being called!");

                    string keyboardBacklightResponsePayload = Response.FromJson(keyboardBacklightResponse).Payload;
                    if (null != keyboardBacklightResponsePayload)
                    {
                        KeyboardSettingsResponse myKeyboardTopRow = JsonConvert.DeserializeObject<KeyboardSettingsResponse>(keyboardBacklightResponsePayload);

                        if ((myKeyboardTopRow != null) && (myKeyboardTopRow.List != null) && (myKeyboardTopRow.List.Items != null))
                        {
                            Evritra.Modern.Contracts.Keyboard.Setting KeyboardTopRowItem = myKeyboardTopRow.List.Items.FirstOrDefault(i => i.key == KeyboardContractConstants.Get.ValuePrimeKey);
                            if (null != KeyboardTopRowItem)
                            {
                                // errorCode is nullable. A missing value and any non-zero value
                                // both leave TopRow out; only an explicit 0 adds it.
                                if (null != KeyboardTopRowItem.errorCode && (KeyboardTopRowItem.errorCode == 0))
                                {
                                    AddMenuItem(MenuPage.Input, "TopRow");
                                }
                            }

                            LogUtil.Logger.Info("InputMenuUpdateIdeaKeyboardTopRow PrimeKey: Deserialize success");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Info("InputMenuUpdateIdeaKeyboardTopRow Exception: " + ex.Message);
            }
            return;
        }

        private static void InputMenuUpdateIdeaUserDefinedKey()
        {
            if (IsInputMenuHasValue())
            {
                LogUtil.Logger.Info($"InputMenuUpdateIdeaUserDefinedKey -> Input Menu already has value, skip this calling!");
                return;
            }
            try
            {
                var request = new Request()
                {
                    Contract = "SystemUtilities.IdeaKBDManager.UserDefinedKey",
                    Command = "Get-UserDefinedKey",
                };

                string response = _rpcClient.MakeRequest(request.ToJson(), null, null);
                LogUtil.Logger.Info("InputMenuUpdateIdeaUserDefinedKey Response for [" + request.Contract + "]: [" + request.Command + "]" + Environment.NewLine
                    + "request:" + Environment.NewLine + request.Payload + "response:" + Environment.NewLine
                    + response + Environment.NewLine);

                if (null != response)
                {
                    int iErrorCode = Response.FromJson(response).ErrorCode;
                    if (IsServiceRPCNotAavailable(iErrorCode))
                    {
                        UpdateMenuCancelLabel(iErrorCode);
                        return;
                    }

                    LogUtil.Logger.Info($"InputMenuUpdateIdeaUserDefinedKey -> IdeaKBDManagerAddin being called!");
                    string userDefinedKeyResponsePayload = Response.FromJson(response).Payload;

                    if (null != userDefinedKeyResponsePayload)
                    {
                        var userDefinedKeyDS = JsonConvert.DeserializeObject<UserDefinedKeyResponse>(userDefinedKeyResponsePayload);
                        // Support is compared as a string, so only exactly "1" counts. Values such
                        // as "true" or " 1" add nothing.
                        if ((userDefinedKeyDS != null) && (userDefinedKeyDS.Support == "1"))
                        {
                            AddMenuItem(MenuPage.Input, "UserDefinedKey");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Info("InputMenuUpdateIdeaUserDefinedKey Exception: " + ex.Message);
            }
        }

        private static void InputMenuUpdateIdeaOsdIntegration()
        {
            if (IsInputMenuHasValue())
            {
                LogUtil.Logger.Info($"InputMenuUpdateIdeaOsdIntegration -> Input Menu already has value, skip this calling!");
                return;
            }
            try
            {
                var osdRequest = new Request()
                {
                    Contract = "SystemUtilities.IdeaKBDManager.HotkeyOSD",
                    Command = "Get-CapsNumLkOSDStatus",
                    Payload = ""
                };

                string osdResponse = _rpcClient.MakeRequest(osdRequest.ToJson(), null, null);
                LogUtil.Logger.Info("InputMenuUpdateIdeaOsdIntegration Response for [" + osdRequest.Contract + "]: [" + osdRequest.Command + "]" + Environment.NewLine
                    + "request:" + Environment.NewLine + osdRequest.Payload + "response:" + Environment.NewLine
                    + osdResponse + Environment.NewLine);

                if (null != osdResponse)
                {
                    int iErrorCode = Response.FromJson(osdResponse).ErrorCode;
                    if (IsServiceRPCNotAavailable(iErrorCode))
                    {
                        UpdateMenuCancelLabel(iErrorCode);
                        return;
                    }

                    LogUtil.Logger.Info($"InputMenuUpdateIdeaOsdIntegration -> IdeaKBDManagerAddin being called!");
                    string osdResponsePayload = Response.FromJson(osdResponse).Payload;
                    if (null != osdResponsePayload)
                    {
                        OSDStatusResponse osdDS = JsonConvert.DeserializeObject<OSDStatusResponse>(osdResponsePayload);
                        if ((osdDS != null) && (osdDS.OSDList != null))
                        {
                            foreach (OSDItem osdItem in osdDS.OSDList)
                            {
                                // Each item whose status is On or Off adds an entry for its type:
                                // CapsLk becomes CapsLkOSD and NumLk becomes NumLkOSD. Other
                                // statuses and other types are skipped. For example, CapsLk On
                                // with NumLk NotSupported adds only CapsLkOSD.
                                if (osdItem.Status != OSDStatusType.NotSupported)
                                {
                                    string status = string.Empty;
                                    if (osdItem.Status == OSDStatusType.On)
                                    {
                                        status = "On";
                                    }
                                    else if (osdItem.Status == OSDStatusType.Off)
                                    {
                                        status = "Off";
                                    }
                                    else
                                    {
                                        continue;
                                    }
                                    switch (osdItem.Type)
                                    {
                                        case OSDType.CapsLk:
                                            AddMenuItem(MenuPage.Input, "CapsLkOSD");
                                            break;

                                        case OSDType.NumLk:
                                            AddMenuItem(MenuPage.Input, "NumLkOSD");
                                            break;
                                    }
                                }
                            }

                            LogUtil.Logger.Info("InputMenuUpdateIdeaOsdIntegration CapsNumLk: Deserialize success");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Info("InputMenuUpdateIdeaOsdIntegration Exception: " + ex.Message);
            }
        }

        private static void InputMenuUpdatePrecisionTouchPad()
        {
            if (IsInputMenuHasValue())
            {
                LogUtil.Logger.Info($"InputMenuUpdatePrecisionTouchPad -> Input Menu already has value, skip this calling!");
                return;
            }
            try
            {
                var ptpRequest = new Request()
                {
                    Contract = "SystemManagement.PrecisionTouchPad",
                    Command = "Get-PrecisionTouchPad",
                    Payload = ""
                };

                string ptpResponse = _rpcClient.MakeRequest(ptpRequest.ToJson(), null, null);
                LogUtil.Logger.Info("InputMenuUpdatePrecisionTouchPad Response for [" + ptpRequest.Contract + "]: [" + ptpRequest.Command + "]" + Environment.NewLine
                    + "request:" + Environment.NewLine + ptpRequest.Payload + "response:" + Environment.NewLine
                    + ptpResponse + Environment.NewLine);
                if (null != ptpResponse)
                {
                    int iErrorCode = Response.FromJson(ptpResponse).ErrorCode;
                    if (IsServiceRPCNotAavailable(iErrorCode))
                    {
                        UpdateMenuCancelLabel(iErrorCode);
                        return;
                    }

                    LogUtil.Logger.Info($"InputMenuUpdatePrecisionTouchPad -> SmartInteractAddin being called!");

                    string ptpResponsePayload = Response.FromJson(ptpResponse).Payload;
                    // An empty payload ends the probe just as a null one does. A payload that
                    // deserializes to null, or one with Support false, adds nothing.
                    if (string.IsNullOrEmpty(ptpResponsePayload))
                    {
                        return;
                    }
                    var ptpSetting = JsonConvert.DeserializeObject<TouchPadResponse>(ptpResponsePayload);
                    if (ptpSetting == null || !ptpSetting.Support)
                    {
                        return;
                    }
                    AddMenuItem(MenuPage.Input, "PrecisionTouchPad");
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Info("InputMenuUpdatePrecisionTouchPad Exception: " + ex.Message);
            }
        }

        private static void InputMenuUpdateIdeaFnCtrlSwap()
        {
            if (IsInputMenuHasValue())
            {
                LogUtil.Logger.Info($"InputMenuUpdateIdeaFnCtrlSwap -> Input Menu already has value, skip this calling!");
                return;
            }
            try
            {
                var fnCtrlRequest = new Request()
                {
                    Contract = "SystemManagement.FnCtrlSwap",
                    Command = "Get-FnCtrlSwap",
                    Payload = ""
                };

                string fnCtrlResponse = _rpcClient.MakeRequest(fnCtrlRequest.ToJson(), null, null);
                LogUtil.Logger.Info("InputMenuUpdateIdeaFnCtrlSwap Response for [" + fnCtrlRequest.Contract + "]: [" + fnCtrlRequest.Command + "]" + Environment.NewLine
                    + "request:" + Environment.NewLine + fnCtrlRequest.Payload + "response:" + Environment.NewLine
                    + fnCtrlResponse + Environment.NewLine);
                if (null != fnCtrlResponse)
                {
                    int iErrorCode = Response.FromJson(fnCtrlResponse).ErrorCode;
                    if (IsServiceRPCNotAavailable(iErrorCode))
                    {
                        UpdateMenuCancelLabel(iErrorCode);
                        return;
                    }

                    LogUtil.Logger.Info($"InputMenuUpdateIdeaFnCtrlSwap -> DeviceSettingsSystemAddin being called!");

                    string fnCtrlResponsePayload = Response.FromJson(fnCtrlResponse).Payload;
                    if (null != fnCtrlResponsePayload)
                    {
                        var myFnCtrlSetting = JsonConvert.DeserializeObject<FnCtrlResponse>(fnCtrlResponsePayload);
                        // A null result or Support false returns before the add. Only a true
                        // Support adds IdeaFnCtrlSwap.
                        if (myFnCtrlSetting == null || !myFnCtrlSetting.Support)
                        {
                            return;
                        }
                        AddMenuItem(MenuPage.Input, "IdeaFnCtrlSwap");

                        LogUtil.Logger.Info("InputMenuUpdateIdeaFnCtrlSwap IdeaFnCtrlSwap: Deserialize success");
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Info("InputMenuUpdateIdeaFnCtrlSwap Exception: " + ex.Message);
            }
        }

        private static void InputMenuUpdateThinkKBDManagerFunction()
        {
            if (IsInputMenuHasValue())
            {
                LogUtil.Logger.Info($"InputMenuUpdateThinkKBDManagerFunction -> Input Menu already has value, skip this calling!");
                return;
            }
            try
            {
                bool supportPrimaryFunction = false;
                bool supportUserDefinedKey = false;
                bool supportFnStick = false;
                bool supportFnLock = false;
                bool supportFnCtrlSwap = false;
                bool supportKeyboardMap = false;
                var thinkKBDManagerRequest = new Request()
                {
                    Contract = KBDManagerContractConstants.Get.ContractName,
                    Command = KBDManagerContractConstants.Get.CommandNameGetCapabilities,
                    Payload = ""
                };

                string thinkKBDManagerResponse = _rpcClient.MakeRequest(thinkKBDManagerRequest.ToJson(), null, null);
                LogUtil.Logger.Info("InputMenuUpdateThinkKBDManagerFunction Response for [" + thinkKBDManagerRequest.Contract + "]: [" + thinkKBDManagerRequest.Command + "]" + Environment.NewLine
                    + "request:" + Environment.NewLine + thinkKBDManagerRequest.Payload + "response:" + Environment.NewLine
                    + thinkKBDManagerResponse + Environment.NewLine);

                if (null != thinkKBDManagerResponse)
                {
                    int iErrorCode = Response.FromJson(thinkKBDManagerResponse).ErrorCode;
                    if (IsServiceRPCNotAavailable(iErrorCode))
                    {
                        UpdateMenuCancelLabel(iErrorCode);
                        return;
                    }

                    LogUtil.Logger.Info($"WidgetMenuUpdatEvritraBatteryWidget -> ThinkKBDAddin being called!");

                    string thinkKBDManagerResponsePayload = Response.FromJson(thinkKBDManagerResponse).Payload;
                    if (null != thinkKBDManagerResponsePayload)
                    {
                        var thinkKBDManagerDS = JsonConvert.DeserializeObject<HeartbeatMetrics.Model.ThinkKBDManager.CapabilityResponse>(thinkKBDManagerResponsePayload);
                        if ((thinkKBDManagerDS != null) && (thinkKBDManagerDS.List != null) && (thinkKBDManagerDS.List.Items != null))
                        {
                            // Each flag is true when ThinkKBDManager_ExistItem finds its
                            // capability key with the value "True". If the payload has no List or
                            // Items, every flag stays false.
                            supportPrimaryFunction = ThinkKBDManager_ExistItem(thinkKBDManagerDS.List.Items, KBDManagerContractConstants.Get.PrimaryFunction);
                            supportUserDefinedKey = ThinkKBDManager_ExistItem(thinkKBDManagerDS.List.Items, KBDManagerContractConstants.Get.UserDefinedKey);
                            supportFnStick = ThinkKBDManager_ExistItem(thinkKBDManagerDS.List.Items, KBDManagerContractConstants.Get.FnStickKey);
                            supportFnLock = ThinkKBDManager_ExistItem(thinkKBDManagerDS.List.Items, KBDManagerContractConstants.Get.FnLock);
                            supportFnCtrlSwap = ThinkKBDManager_ExistItem(thinkKBDManagerDS.List.Items, KBDManagerContractConstants.Get.FnCtrlSwap);
                            supportKeyboardMap = ThinkKBDManager_ExistItem(thinkKBDManagerDS.List.Items, KBDManagerContractConstants.Get.KeyboardMap);
                        }

                        // These checks sit outside the null guard above, so they still run with
                        // all flags false and add nothing. Primary function and Fn-stick both map
                        // to KeyboardTopRow, so a keyboard with both capabilities adds it twice.
                        if (supportUserDefinedKey)
                        {
                            AddMenuItem(MenuPage.Input, "UserDefinedKey");
                        }
                        if (supportFnCtrlSwap)
                        {
                            AddMenuItem(MenuPage.Input, "FnCtrlSwap");
                        }

                        if (supportPrimaryFunction)
                        {
                            AddMenuItem(MenuPage.Input, "KeyboardTopRow");
                        }

                        if (supportFnStick)
                        {
                            AddMenuItem(MenuPage.Input, "KeyboardTopRow");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Info("InputMenuUpdateThinkKBDManagerFunction InnerException: " + ex.Message);
            }
        }
        /// <summary>
        /// This is the early-exit test for the smart-gesture probe; the smart-feature reply also
        /// uses it.
        /// </summary>
        private static bool IsGestureMenuHasValue()
        {
            return menuList[MenuPage.Gesture].Count > 0;
        }

        private static void GestureMenuUpdateIdeaSmartGesture()
        {
            if (IsGestureMenuHasValue())
            {
                LogUtil.Logger.Info($"GestureMenuUpdateIdeaSmartGesture -> Gesture Menu already has value, skip this calling!");
                return;
            }
            try
            {
                var sgRequest = new Request()
                {
                    Contract = "SystemManagement.SmartGesture",
                    Command = "Get-AllSettings",
                    Payload = ""
                };

                string sgResponse = _rpcClient.MakeRequest(sgRequest.ToJson(), null, null);
                LogUtil.Logger.Info("GestureMenuUpdateIdeaSmartGesture Response for [" + sgRequest.Contract + "]: [" + sgRequest.Command + "]" + Environment.NewLine
                    + "request:" + Environment.NewLine + sgRequest.Payload + "response:" + Environment.NewLine
                    + sgResponse + Environment.NewLine);

                if (null != sgResponse)
                {
                    int iErrorCode = Response.FromJson(sgResponse).ErrorCode;
                    if (IsServiceRPCNotAavailable(iErrorCode))
                    {
                        UpdateMenuCancelLabel(iErrorCode);
                        return;
                    }

                    LogUtil.Logger.Info($"GestureMenuUpdateIdeaSmartGesture -> SmartInteractAddin being called!");

                    string sgResponsePayload = Response.FromJson(sgResponse).Payload;
                    if (null != sgResponsePayload)
                    {
                        var sgSetting = JsonConvert.DeserializeObject<SGSettingsResponse>(sgResponsePayload);
                        if ((sgSetting != null) && (sgSetting.SettingList != null))
                        {
                            int touchpadSupported = 0;
                            int touchscreenSupported = 0;
                            int airGestureSupported = 0;
                            int touchpad = 0;
                            int touchscreen = 0;
                            int airGesture = 0;

                            // Only the three *Supported values decide which entries are added: one
                            // for each value equal to 1, in the order touchpad, touchscreen,
                            // airgesture. For example, TouchpadSupported 1 and AirGestureSupported
                            // 1 give ["touchpad", "airgesture"]. Unknown keys are ignored, and a
                            // repeated key keeps its last value.
                            foreach (var item in sgSetting.SettingList)
                            {
                                switch (item.Key)
                                {
                                    case "Touchpad":
                                        touchpad = item.Value;
                                        break;
                                    case "TouchpadSupported":
                                        touchpadSupported = item.Value;
                                        break;
                                    case "Touchscreen":
                                        touchscreen = item.Value;
                                        break;
                                    case "TouchscreenSupported":
                                        touchscreenSupported = item.Value;
                                        break;
                                    case "AirGesture":
                                        airGesture = item.Value;
                                        break;
                                    case "AirGestureSupported":
                                        airGestureSupported = item.Value;
                                        break;
                                }
                            }

                            if (touchpadSupported == 1)
                            {
                                menuList[MenuPage.Gesture].Add("touchpad");
                            }

                            if (touchscreenSupported == 1)
                            {
                                menuList[MenuPage.Gesture].Add("touchscreen");
                            }

                            if (airGestureSupported == 1)
                            {
                                menuList[MenuPage.Gesture].Add("airgesture");
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Info("GestureMenuUpdateIdeaSmartGesture Exception: " + ex.Message);
            }
        }

        /// <summary>
        /// This is the early-exit test shared by the registry-based and request-based widget
        /// probes.
        /// </summary>
        private static bool IsWidgetMenuHasValue()
        {
            return menuList[MenuPage.Widget].Count > 0;
        }
        private static void WidgetMenuUpdatEvritraBatteryGauge()
        {
            if (IsWidgetMenuHasValue())
            {
                LogUtil.Logger.Info($"WidgetMenuUpdatEvritraBatteryGauge -> Widget Menu already has value, skip this calling!");
                return;
            }
            // Support is judged only by whether this CLSID key exists under HKEY_CLASSES_ROOT; it
            // is opened read-only and its values are not read. The check never uses _rpcClient, so
            // it can never set the cancel label.
            const string batteryGaugeGuid = @"CLSID\" + "{E303DE81-073F-438A-B0D3-11C27526F607}";
            try
            {
                using (RegistryKey registryKey = Registry.ClassesRoot.OpenSubKey(batteryGaugeGuid, false))
                {
                    if (null != registryKey)
                    {
                        menuList[MenuPage.Widget].Add("Toolbar");
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Info("WidgetMenuUpdatEvritraBatteryGauge Exception: " + ex.Message);
            }
        }

        private static void WidgetMenuUpdatEvritraBatteryWidget()
        {
            if (IsWidgetMenuHasValue())
            {
                LogUtil.Logger.Info("WidgetMenuUpdatEvritraBatteryWidget -> Widget Menu already has value, skip this calling!");
                return;
            }
            try
            {
                var bwRequest = new Request()
                {
                    Contract = "BatteryWidget",
                    Command = "Get-BatteryWidgetStatus"
                };

                string bwResponse = _rpcClient.MakeRequest(bwRequest.ToJson(), null, null);
                LogUtil.Logger.Info("WidgetMenuUpdatEvritraBatteryWidget Response for [" + bwRequest.Contract + "]: [" + bwRequest.Command + "]" + Environment.NewLine
                    + "request:" + Environment.NewLine + bwRequest.Payload + "response:" + Environment.NewLine
                    + bwResponse + Environment.NewLine);

                if (null != bwResponse)
                {
                    int iErrorCode = Response.FromJson(bwResponse).ErrorCode;
                    if (IsServiceRPCNotAavailable(iErrorCode))
                    {
                        UpdateMenuCancelLabel(iErrorCode);
                        return;
                    }

                    LogUtil.Logger.Info($"WidgetMenuUpdatEvritraBatteryWidget -> BatteryWidgetAddin being called!");

                    string bwResponsePayload = Response.FromJson(bwResponse).Payload;
                    // Any non-null payload adds BatteryWidget and its content is not examined, so
                    // the response only needs a code outside the unavailable range and some
                    // payload.
                    if (null != bwResponsePayload)
                    {
                        menuList[MenuPage.Widget].Add("BatteryWidget");
                    }

                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Info("WidgetMenuUpdatEvritraBatteryWidget Exception: " + ex.Message);
            }
        }

        /// <summary>
        /// This is the early-exit test for the privacy probe; the smart-feature reply also uses it.
        /// </summary>
        private static bool IsPrivacyProtectionMenuHasValue()
        {
            return menuList[MenuPage.PrivacyProtection].Count > 0;
        }

        private static void PrivacyProtectionMenuUpdatePrivacyProtection()
        {
            if (IsPrivacyProtectionMenuHasValue())
            {
                LogUtil.Logger.Info($"PrivacyProtectionMenuUpdatePrivacyProtection -> PrivacyProtection Menu already has value, skip this calling!");
                return;
            }
            try
            {
                var PrivacyProtectionRequest = new Request()
                {
                    Contract = "SystemManagement.PrivacyProtection",
                    Command = "Get-AllSettings",
                    Payload = ""
                };

                string PrivacyProtectionResponse = _rpcClient.MakeRequest(PrivacyProtectionRequest.ToJson(), null, null);
                LogUtil.Logger.Info("Response for [" + PrivacyProtectionRequest.Contract + "]: [" + PrivacyProtectionRequest.Command + "]" + Environment.NewLine
                                    + "request:" + Environment.NewLine + PrivacyProtectionRequest.Payload + "response:" + Environment.NewLine
                                    + PrivacyProtectionResponse + Environment.NewLine);

                if (null != PrivacyProtectionResponse)
                {
                    int iErrorCode = Response.FromJson(PrivacyProtectionResponse).ErrorCode;
                    if (IsServiceRPCNotAavailable(iErrorCode))
                    {
                        UpdateMenuCancelLabel(iErrorCode);
                        return;
                    }

                    LogUtil.Logger.Info($"PrivacyProtectionMenuUpdatePrivacyProtection -> SmartInteractAddin being called!");

                    string PrivacyProtectionResponsePayload = Response.FromJson(PrivacyProtectionResponse).Payload;
                    if (null != PrivacyProtectionResponsePayload)
                    {
                        var myPrivacyProtectionSetting = JsonConvert.DeserializeObject<DeviceSettingsHeartbeatAddin.Model.PrivacyProtection.PrivacyProtectionResponse>(PrivacyProtectionResponsePayload);
                        if ((myPrivacyProtectionSetting != null) && (myPrivacyProtectionSetting.SettingList != null))
                        {
                            int PrivacyProtectionSupported = 0;
                            int touchpadSupported = 0;
                            int touchscreenSupported = 0;
                            int airGestureSupported = 0;
                            int touchpad = 0;
                            int touchscreen = 0;
                            int airGesture = 0;

                            // Only the PrivacyProtectionSupported key is read, and a repeated key
                            // keeps its last value. A value of 1 adds an entry named after the
                            // page constant itself.
                            foreach (var item in myPrivacyProtectionSetting.SettingList)
                            {
                                var key = item.Key;
                                switch (key)
                                {
                                    case "PrivacyProtectionSupported":
                                        PrivacyProtectionSupported = item.Value;
                                        break;
                                }
                            }

                            if (PrivacyProtectionSupported == 1)
                            {
                                menuList[MenuPage.PrivacyProtection].Add(strPrivacyProtectionPage);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Info("PrivacyProtectionMenuUpdatePrivacyProtection Exception: " + ex.Message);
            }
        }
        /// <summary>
        /// Three advanced-settings probes and the smart-feature reply use this check. Because those
        /// probes run one after another on a single task, any entry from the BIOS probe stops the
        /// other two.
        /// </summary>
        private static bool IsAdvancedDeviceSettingsMenuHasValue()
        {
            return menuList[MenuPage.AdvancedSettings].Count > 0;
        }

        private static void AdvancedDeviceSettingsMenuUpdateProductivity_GetBIOSAssisFeature()
        {
            if (IsAdvancedDeviceSettingsMenuHasValue())
            {
                LogUtil.Logger.Info($"AdvancedDeviceSettingsMenuUpdateProductivity_GetBIOSAssisFeature -> AdvancedDeviceSettings Menu already has value, skip this calling!");
                return;
            }
            try
            {
                var biosRequest = new Request()
                {
                    Contract = "Bios.Assistant",
                    Command = "Get-SupportFunction",
                    Payload = ""
                };

                string biosResponse = _rpcClient.MakeRequest(biosRequest.ToJson(), null, null);
                LogUtil.Logger.Info("AdvancedDeviceSettingsMenuUpdateProductivity_GetBIOSAssisFeature Response for [" + biosRequest.Contract + "]: [" + biosRequest.Command + "]" + Environment.NewLine
                    + "request:" + Environment.NewLine + biosRequest.Payload + "response:" + Environment.NewLine
                    + biosResponse + Environment.NewLine);

                if (null != biosResponse)
                {
                    int iErrorCode = Response.FromJson(biosResponse).ErrorCode;
                    if (IsServiceRPCNotAavailable(iErrorCode))
                    {
                        UpdateMenuCancelLabel(iErrorCode);
                        return;
                    }

                    LogUtil.Logger.Info($"AdvancedDeviceSettingsMenuUpdateProductivity_GetBIOSAssisFeature -> SelveZo being called!");

                    string biosResponsePayload = Response.FromJson(biosResponse).Payload;
                    if (null != biosResponsePayload)
                    {
                        // Each true flag adds its own entry, and BiosAssistant adds two:
                        // BiosAssistant and PCReset. For example, SecureWipe and LogoDIY true
                        // gives ["secureWipe", "LogoDIY"].
                        var biosFunction = JsonConvert.DeserializeObject<BiosFunction>(biosResponsePayload);
                        if (biosFunction != null)
                        {
                            // Menu update secureWipe
                            if (biosFunction.SecureWipe)
                            {
                                menuList[MenuPage.AdvancedSettings].Add("secureWipe");
                            }
                            // Menu update SetupUtility
                            if (biosFunction.SetupUtility)
                            {
                                menuList[MenuPage.AdvancedSettings].Add("SetupUtility");
                            }
                            // Menu update InterruptMenu
                            if (biosFunction.InterruptMenu)
                            {
                                menuList[MenuPage.AdvancedSettings].Add("InterruptMenu");
                            }
                            // Menu update BiosAssistant
                            if (biosFunction.BiosAssistant)
                            {
                                menuList[MenuPage.AdvancedSettings].Add("BiosAssistant");
                                menuList[MenuPage.AdvancedSettings].Add("PCReset");
                            }
                            // Menu update LogoDIY
                            if (biosFunction.LogoDIY)
                            {
                                menuList[MenuPage.AdvancedSettings].Add("LogoDIY");
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Info("AdvancedDeviceSettingsMenuUpdateProductivity_GetBIOSAssisFeature Exception: " + ex.Message);
            }
        }
        /// <summary>
        /// Returns true only when SupportGPUMode is 2 or 3. Any other value, a null response or
        /// payload, an unavailable code (which also sets the cancel label) or an exception returns
        /// false.
        /// </summary>
        private static bool Productivity_GetGPUModeCapability()
        {
            try
            {
                var biosRequest = new Request()
                {
                    Contract = "Bios.Assistant",
                    Command = "Get-BiosCapability",
                    Payload = ""
                };

                string biosResponse = _rpcClient.MakeRequest(biosRequest.ToJson(), null, null);
                LogUtil.Logger.Info("Productivity_GetGPUModeCapability Response for [" + biosRequest.Contract + "]: [" + biosRequest.Command + "]" + Environment.NewLine
                    + "request:" + Environment.NewLine + biosRequest.Payload + "response:" + Environment.NewLine
                    + biosResponse + Environment.NewLine);

                if (null != biosResponse)
                {
                    int iErrorCode = Response.FromJson(biosResponse).ErrorCode;
                    if (IsServiceRPCNotAavailable(iErrorCode))
                    {
                        UpdateMenuCancelLabel(iErrorCode);
                        return false;
                    }

                    LogUtil.Logger.Info($"Productivity_GetGPUModeCapability -> SelveZo being called!");

                    string biosResponsePayload = Response.FromJson(biosResponse).Payload;
                    if (null != biosResponsePayload)
                    {
                        var biosCapability = JsonConvert.DeserializeObject<BiosCapability>(biosResponsePayload);
                        if (biosCapability != null)
                        {
                            LogUtil.Logger.Info($"Get GPU Mode Caps: {biosCapability.SupportGPUMode}");
                            if ((biosCapability.SupportGPUMode == 2) || (biosCapability.SupportGPUMode == 3))
                            {
                                LogUtil.Logger.Info("Support GPU Mode wave1");
                                return true;
                            }
                            else
                            {
                                LogUtil.Logger.Info("Not for GPU Mode wave1");
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Info("Productivity_GetGPUModeCapability Exception: " + ex.Message);

                return false;
            }

            return false;
        }

        private static void AdvancedDeviceSettingsMenuUpdateProductivity_GetGPUMode()
        {
            if (IsAdvancedDeviceSettingsMenuHasValue())
            {
                LogUtil.Logger.Info($"AdvancedDeviceSettingsMenuUpdateProductivity_GetBIOSAssisFeature -> AdvancedDeviceSettings Menu already has value, skip this calling!");
                return;
            }
            try
            {
                // Productivity_GetGPUModeCapability already catches its own exceptions and returns
                // false. So the try here only covers the list add.
                if (Productivity_GetGPUModeCapability())
                {
                    menuList[MenuPage.AdvancedSettings].Add("GpuMode");
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Info("AdvancedDeviceSettingsMenuUpdateProductivity_GetBIOSAssisFeature Exception: " + ex.Message);
            }
        }

        private static void AdvancedDeviceSettingsMenuUpdateProductivity_GetIOControlStatus()
        {
            if (IsAdvancedDeviceSettingsMenuHasValue())
            {
                LogUtil.Logger.Info($"AdvancedDeviceSettingsMenuUpdateProductivity_GetIOControlStatus -> AdvancedDeviceSettings Menu already has value, skip this calling!");
                return;
            }
            try
            {
                var biosRequest = new Request()
                {
                    Contract = "Bios.Assistant",
                    Command = "Get-IOControl",
                    Payload = ""
                };

                string biosResponse = _rpcClient.MakeRequest(biosRequest.ToJson(), null, null);
                LogUtil.Logger.Info("AdvancedDeviceSettingsMenuUpdateProductivity_GetIOControlStatus Response for [" + biosRequest.Contract + "]: [" + biosRequest.Command + "]" + Environment.NewLine
                    + "request:" + Environment.NewLine + biosRequest.Payload + "response:" + Environment.NewLine
                    + biosResponse + Environment.NewLine);

                if (null != biosResponse)
                {
                    int iErrorCode = Response.FromJson(biosResponse).ErrorCode;
                    if (IsServiceRPCNotAavailable(iErrorCode))
                    {
                        UpdateMenuCancelLabel(iErrorCode);
                        return;
                    }

                    LogUtil.Logger.Info($"AdvancedDeviceSettingsMenuUpdateProductivity_GetIOControlStatus -> SelveZo being called!");

                    string biosResponsePayload = Response.FromJson(biosResponse).Payload;
                    if (null != biosResponsePayload)
                    {
                        var ioControl = JsonConvert.DeserializeObject<IOControlResponse>(biosResponsePayload);
                        if (ioControl != null)
                        {
                            // The ?. makes a missing IOControlItems array count as empty. One or
                            // more items add a single IOControl entry, whatever the count.
                            if (ioControl.IOControlItems?.Length > 0)
                            {
                                LogUtil.Logger.Info($"Has IOControl items: count = {ioControl.IOControlItems?.Length}");
                                menuList[MenuPage.AdvancedSettings].Add("IOControl");
                            }
                            else
                            {
                                LogUtil.Logger.Info($"No IOControl items");
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Info("AdvancedDeviceSettingsMenuUpdateProductivity_GetIOControlStatus Exception: " + ex.Message);
            }
        }

        /// <summary>
        /// Uses the same mapping as menuPageMap, without allocating a dictionary. A value not
        /// listed in the switch gives an empty string.
        /// </summary>
        private static string GetPageStrFromMenuPage(MenuPage page)
        {
            string strPage = string.Empty;
            switch (page)
            {
                case MenuPage.Power: strPage = strPowerPage; break;
                case MenuPage.Audio: strPage = strAudioPage; break;
                case MenuPage.Display: strPage = strDisplayCameraPage; break;
                case MenuPage.Input: strPage = strInputPage; break;
                case MenuPage.Gesture: strPage = strGesturesPage; break;
                case MenuPage.Widget: strPage = strWidgetsPage; break;
                case MenuPage.PrivacyProtection: strPage = strPrivacyProtectionPage; break;
                case MenuPage.AdvancedSettings: strPage = strAdvancedDeviceSettingsPage; break;
            }
            return strPage;
        }
        /// <summary>
        /// Joins the names of non-empty pages with "/", walking MenuPage values in the order
        /// Enum.GetValues returns them, which is by underlying value. Each name gets a trailing
        /// slash except AdvancedDeviceSettings, where the loop stops. For example, a run where only
        /// Display is non-empty sends "DisplayCamera/". When AdvancedSettings is non-empty, its
        /// name ends the string without a slash.
        /// </summary>
        private static string BuildPageInfo()
        {
            String strPageList = String.Empty;
            foreach (MenuPage page in Enum.GetValues(typeof(MenuPage)))
            {
                if (menuList[page].Count > 0)
                {
                    strPageList += GetPageStrFromMenuPage(page);
                    if (page == MenuPage.AdvancedSettings)
                    {
                        // The break also skips any MenuPage values that sort after
                        // AdvancedSettings.
                        break;
                    }
                    strPageList += "/";
                }
            }
            LogUtil.Logger.Info($"BuildPageInfo, page is: {strPageList}");
            return strPageList;
        }

        /// <summary>
        /// Adds a SmartFeature placeholder to the named page only when that page is still empty, so
        /// a page a probe already filled is left alone. Display is always skipped. Names are
        /// matched case-sensitively against the page constants. Unknown names, including the empty
        /// piece left by a trailing slash, match no case and change nothing.
        /// </summary>
        private static void UpdateMenuFromSmartGestureResponse(string page)
        {
            LogUtil.Logger.Info($"UpdateMenuFromSmartGestureResponse Entry, page is: {page}");
            switch (page)
            {
                case strPowerPage:
                    if (IsPowerMenuHasValue())
                    {
                        return;
                    }
                    else
                    {
                        menuList[MenuPage.Power].Add("SmartFeature");
                    }
                    break;
                case strAudioPage:
                    if (IsAudioMenuHasValue())
                    {
                        return;
                    }
                    else
                    {
                        menuList[MenuPage.Audio].Add("SmartFeature");
                    }
                    break;
                case strDisplayCameraPage:
                    return;
                case strInputPage:
                    if (IsInputMenuHasValue())
                    {
                        return;
                    }
                    else
                    {
                        menuList[MenuPage.Input].Add("SmartFeature");
                    }
                    break;
                case strGesturesPage:
                    if (IsGestureMenuHasValue())
                    {
                        return;
                    }
                    else
                    {
                        menuList[MenuPage.Gesture].Add("SmartFeature");
                    }
                    break;
                case strWidgetsPage:
                    if (IsWidgetMenuHasValue())
                    {
                        return;
                    }
                    else
                    {
                        menuList[MenuPage.Widget].Add("SmartFeature");
                    }
                    break;
                case strPrivacyProtectionPage:
                    if (IsPrivacyProtectionMenuHasValue())
                    {
                        return;
                    }
                    else
                    {
                        menuList[MenuPage.PrivacyProtection].Add("SmartFeature");
                    }
                    break;
                case strAdvancedDeviceSettingsPage:
                    if (IsAdvancedDeviceSettingsMenuHasValue())
                    {
                        return;
                    }
                    else
                    {
                        menuList[MenuPage.AdvancedSettings].Add("SmartFeature");
                    }
                    break;
            }
        }

        private static void ExtractPageInfoFromSmartFeatureResponse(string page)
        {
            // Split keeps empty pieces: "Power/DisplayCamera/" becomes ["Power", "DisplayCamera",
            // ""], and the empty piece matches no page. The caller passes only non-null values.
            string[] pages = page.Split('/');
            foreach (var p in pages)
            {
                UpdateMenuFromSmartGestureResponse(p);
            }
        }

        /// <summary>
        /// Sends the current page summary from BuildPageInfo as a single Page setting, then marks
        /// each page the reply lists. Every path returns false, including a successful run.
        /// </summary>
        private static bool DoMenuUpdateSmartFeatureTask()
        {
            try
            {
                LogUtil.Logger.Info("DoMenuUpdateSmartFeatureTask Entry");
                SmartFeatureRequest smartFeatureRequest = new SmartFeatureRequest()
                {
                    SettingList = new List<DeviceSettingsHeartbeatAddin.Model.SEMetrics.Setting>()
                    {
                        new DeviceSettingsHeartbeatAddin.Model.SEMetrics.Setting()
                        {
                            // The value is computed when the request is built, so it reflects all
                            // entries from waves 1–3.
                            Key = "Page",
                            Value = BuildPageInfo()
                        }
                    }
                };
                var smartFeatureIPCRequest = new Request()
                {
                    Contract = "SystemManagement.DetectionMenuUpdate",
                    Command = "Get-DetectionMenuUpdate",
                    Payload = Newtonsoft.Json.JsonConvert.SerializeObject(smartFeatureRequest)
                };

                string smartFeatureResponse = _rpcClient.MakeRequest(smartFeatureIPCRequest.ToJson(), null, null);
                LogUtil.Logger.Info("DoMenuUpdateSmartFeatureTask Response for [" + smartFeatureIPCRequest.Contract + "]: [" + smartFeatureIPCRequest.Command + "]" + Environment.NewLine
                    + "request:" + Environment.NewLine + smartFeatureIPCRequest.Payload + "response:" + Environment.NewLine
                    + smartFeatureResponse + Environment.NewLine);

                if (null != smartFeatureResponse)
                {
                    int iErrorCode = Response.FromJson(smartFeatureResponse).ErrorCode;
                    if (IsServiceRPCNotAavailable(iErrorCode))
                    {
                        UpdateMenuCancelLabel(iErrorCode);
                        return false;
                    }

                    LogUtil.Logger.Info($"DoMenuUpdateSmartFeatureTask -> SmartFeature related Addin being called!");

                    string smartFeatureResponsePayload = Response.FromJson(smartFeatureResponse).Payload;
                    if (null != smartFeatureResponsePayload)
                    {
                        var myRequestGetJson = JsonConvert.DeserializeObject<SmartFeatureResponse>(smartFeatureResponsePayload);
                        if (myRequestGetJson != null && myRequestGetJson.SettingList != null)
                        {
                            foreach (var item in myRequestGetJson.SettingList)
                            {
                                // Only reply entries whose Source is exactly "SmartFeature" and
                                // Key exactly "Page" (ordinal and case-sensitive) with a non-null
                                // Value are used. Several matching entries are each applied in
                                // turn.
                                if (string.Equals(item.Source, "SmartFeature", StringComparison.Ordinal)
                                    && string.Equals(item.Key, "Page", StringComparison.Ordinal)
                                    && item.Value != null)
                                {
                                    ExtractPageInfoFromSmartFeatureResponse(item.Value);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Info("Productivity_GetGPUModeCapability Exception: " + ex.Message);

                return false;
            }

            return false;
        }
        #endregion
    }
}
