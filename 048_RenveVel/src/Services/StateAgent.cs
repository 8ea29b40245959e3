/*
 * Tracks several registry-backed on/off settings for the plugin and raises an event when one of
 * them changes. The single instance, created through Instance, reads each setting once as a
 * baseline and then starts one background thread per watched key. Each thread waits on a Win32
 * change notification and calls a Notify method, which rereads the setting, compares it with the
 * stored baseline, updates the baseline and fires the matching event. Location-consent keys are
 * watched only on Windows build 25976 or later. Dispose sets a shared ManualResetEvent that every
 * monitor thread checks, so all of them stop together.
 */
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.LogUtil;
using Evritra.VantageService.Utilities.RegistryUtil;
using RenveVel.Utilities;
using Microsoft.Win32;
using System;
using System.Linq;
using System.Reflection;
using System.Security;
using System.Threading;
using System.Threading.Tasks;

namespace RenveVel.Services
{
    public class StateAgent : IStateAgent, IUserPreferenceAgent, IEnabledAgent, IPolicyAgent, ILocationServiceStateAgent, ISwitchStatusAgent, IDisposable
    {
        /// <summary>
        /// Baselines the Notify methods compare against. Each is written by the constructor and
        /// then only by the notifier for its key, and events carry the old and new values.
        /// </summary>
        private bool _oldUserPreference;
        private bool _oldEnabled;
        private bool _oldPolicy;
        /// <summary>
        /// Assigned only when IsWindowsOSRequired is true, which is the same case in which the
        /// location monitors that compare against it are started.
        /// </summary>
        private LocationServiceState _oldLocationServiceState;
        private bool _oldSwitchStatus;

        /// <summary>
        /// Shared exit signal for every monitor thread. Dispose sets it, and each thread checks it
        /// at the top of its loop and while waiting for a change.
        /// </summary>
        private ManualResetEvent _monitorTerminalEvent;
        private bool _disposed;

        /// <summary>
        /// RegistryHive values equal the Win32 predefined HKEY handles, and RegistryView.Registry64
        /// equals 256 (KEY_WOW64_64KEY). That is why the constructor can cast them straight into
        /// RegOpenKeyEx arguments.
        /// </summary>
        private static RegistryHive REGHIVE_ADDIN_DATA = RegistryHive.CurrentUser;
        private static RegistryView REGVIEW_ADDIN_DATA = RegistryView.Registry64;
        private static string REGKEY_ADDIN_DATA_PARENT = $@"Software\Evritra\";
        private static string ADDIN_NAME = Assembly.GetExecutingAssembly().GetName().Name;
        /// <summary>
        /// UserPreference, the enabled value and the switch status read or written by
        /// SetSwitchStatus all live in this one key, so the single monitor on it covers all three.
        /// </summary>
        private static string REGKEY_ADDIN_DATA = $@"Software\Evritra\{Assembly.GetExecutingAssembly().GetName().Name}";
        /// <summary>
        /// Second place UserPreference is read from. It counts toward GetHasEverUsed and is used
        /// when the add-in key has no value, but no monitor watches it.
        /// </summary>
        private static string REGKEY_PLUGIN_DATA = @"Software\Evritra\ImController\PluginData\EvritraWiFiSecurityPlugin";
        private static string REGVAL_USER_PREFERENCE = "UserPreference";
        private static string REGVAL_ENABLED = "ImController.Privilege.ReceiveEvents";
        private static string REGVAL_SWITCH_STATUS = "SwitchStatus";

        // Companion key schemas and values
        private static RegistryHive REGHIVE_VANTAGE_POLICY = RegistryHive.LocalMachine;
        private static RegistryView REGVIEW_VANTAGE_POLICY = RegistryView.Registry64;
        private static string REGKEY_COMPANION_POLICY = @"Software\Policies\Evritra\E046963F.EvritraCompanion_k1h2ywk1493x8";
        private static string REGVAL_WIFI_SECURITY_POLICY = "6F486CF5-5D51-4AE8-ABA9-089B5CB96420";
        /// <summary>
        /// GetPolicy reads this LE policy pair whenever the consumer check fails, and GetLEPolicy
        /// reads it too. It is not monitored, so only changes under REGKEY_COMPANION_POLICY trigger
        /// NotifyIfPolicyChanged.
        /// </summary>
        private static RegistryHive REGHIVE_VANTAGE_LE_POLICY = RegistryHive.LocalMachine;
        private static RegistryView REGVIEW_VANTAGE_LE_POLICY = RegistryView.Registry64;
        private static string REGKEY_COMPANION_LE_POLICY = @"Software\Policies\Evritra\Commercial Vantage";
        private static string REGVAL_WIFI_SECURITY_LE_POLICY = "page.wifiSecurity";

        private static StateAgent gStateAgent = null;
        private static object gLockObj = new object();
        /// <summary>
        /// Serialises NotifyIfLocationServiceStateChanged, which up to five location monitor
        /// threads can call at the same time.
        /// </summary>
        private readonly object _locationStateLock = new object();

        private RegistryHelper registryHelper = new RegistryHelper();

        /// <summary>
        /// Baselines are read before any monitor starts, so the first notification compares against
        /// the state at construction rather than against defaults. Each StartRegistryMonitor call
        /// returns as soon as its thread has started.
        /// </summary>
        private StateAgent()
        {
            _oldUserPreference = GetUserPreference();
            _oldEnabled = GetEnabled();
            _oldPolicy = GetPolicy();
            _oldSwitchStatus = GetSwitchStatus();

            _monitorTerminalEvent = new ManualResetEvent(false);
            // One callback handles user preference, the enabled flag and the switch status,
            // because a value change to any of them signals this key's monitor.
            StartRegistryMonitor(
                (IntPtr)(int)REGHIVE_ADDIN_DATA, $@"{REGKEY_ADDIN_DATA_PARENT}{ADDIN_NAME}", (int)REGVIEW_ADDIN_DATA,
                _monitorTerminalEvent, NotifyIfUserPreferenceOrEnabledChanged);

            StartRegistryMonitor(
                (IntPtr)(int)REGHIVE_VANTAGE_POLICY, REGKEY_COMPANION_POLICY, (int)REGVIEW_VANTAGE_POLICY,
                _monitorTerminalEvent, NotifyIfPolicyChanged);

            // The location monitors pass 256 (KEY_WOW64_64KEY) directly. Notifications are
            // registered without watching subtrees, so every subkey that GetLocationServiceState
            // reads (HKLM location, HKCU location, NonPackaged and the per-app keys) needs its own
            // monitor.
            if (IsWindowsOSRequired())
            {
                LogUtil.Logger.Info("OS version greater than 25976.");
                // Baseline taken before any location monitor starts; all of those monitors call
                // the same notifier.
                _oldLocationServiceState = GetLocationServiceState();
                StartRegistryMonitor(
                    (IntPtr)(int)RegistryHive.LocalMachine, @"SOFTWARE\Microsoft\Windows\CurrentVersion\CapabilityAccessManager\ConsentStore\location", 256,
                    _monitorTerminalEvent, NotifyIfLocationServiceStateChanged);
                StartRegistryMonitor(
                    (IntPtr)(int)RegistryHive.CurrentUser, @"SOFTWARE\Microsoft\Windows\CurrentVersion\CapabilityAccessManager\ConsentStore\location", 256,
                    _monitorTerminalEvent, NotifyIfLocationServiceStateChanged);
                StartRegistryMonitor(
                    (IntPtr)(int)RegistryHive.CurrentUser, @"SOFTWARE\Microsoft\Windows\CurrentVersion\CapabilityAccessManager\ConsentStore\location\NonPackaged", 256,
                    _monitorTerminalEvent, NotifyIfLocationServiceStateChanged);
                // Per-app keys are watched only for apps installed when the instance is built. An
                // app installed later is not watched by this instance.
                if (VantageInstallationChecker.IsConsumerVantageInstalled())
                {
                    StartRegistryMonitor(
                        (IntPtr)(int)RegistryHive.CurrentUser, $@"SOFTWARE\Microsoft\Windows\CurrentVersion\CapabilityAccessManager\ConsentStore\location\{PluginConstants.Get.VantageFamilyName}", 256,
                        _monitorTerminalEvent, NotifyIfLocationServiceStateChanged);
                }
                if (VantageInstallationChecker.IsLEVantageInstalled())
                {
                    StartRegistryMonitor(
                        (IntPtr)(int)RegistryHive.CurrentUser, $@"SOFTWARE\Microsoft\Windows\CurrentVersion\CapabilityAccessManager\ConsentStore\location\{PluginConstants.Get.VantageLeFamilyName}", 256,
                        _monitorTerminalEvent, NotifyIfLocationServiceStateChanged);
                }
            }
            else
            {
                LogUtil.Logger.Info("OS version less than 25976.");
            }
        }

        ~StateAgent()
        {
            Dispose(false);
        }

        /// <summary>
        /// Raised on a monitor thread, not the subscriber's thread, with the old and new value; the
        /// same holds for the other events here.
        /// </summary>
        public event EventHandler<UserPreferenceEventArgs> UserPreferenceChanged;

        /// <summary>
        /// True when a UserPreference DWORD exists in either the add-in key or the plugin data key,
        /// whatever its number, so a stored 0 still counts as used.
        /// </summary>
        public bool GetHasEverUsed()
        {
            int? userPreferenceInHive = ReadDwordRegistryValue(REGHIVE_ADDIN_DATA, REGKEY_ADDIN_DATA,
                REGVAL_USER_PREFERENCE, REGVIEW_ADDIN_DATA);
            int? userPreferenceInPlugin = ReadDwordRegistryValue(REGHIVE_ADDIN_DATA, REGKEY_PLUGIN_DATA,
                REGVAL_USER_PREFERENCE, REGVIEW_ADDIN_DATA);
            return userPreferenceInHive != null || userPreferenceInPlugin != null;
        }

        public bool GetUserPreference()
        {
            // Used when no choice is stored in either key. An installed LE app
            // (IsLEVantageInstalled) then turns it off; otherwise it stays on.
            bool userPreference = true;
            int? userPreferenceInHive = ReadDwordRegistryValue(REGHIVE_ADDIN_DATA, REGKEY_ADDIN_DATA,
                REGVAL_USER_PREFERENCE, REGVIEW_ADDIN_DATA);
            int? userPreferenceInPlugin = ReadDwordRegistryValue(REGHIVE_ADDIN_DATA, REGKEY_PLUGIN_DATA,
                REGVAL_USER_PREFERENCE, REGVIEW_ADDIN_DATA);

            if (!GetHasEverUsed())
            {
                if (VantageInstallationChecker.IsLEVantageInstalled())
                {
                    userPreference = false;
                }
            }
            else if (userPreferenceInHive != null)
            {
                userPreference = userPreferenceInHive.Value > 0;
            }
            else if (userPreferenceInPlugin != null)
            {
                userPreference = userPreferenceInPlugin.Value > 0;
            }
            return userPreference;
        }

        /// <summary>
        /// Writes only into an add-in key that already exists. If the hive or key cannot be opened
        /// it logs and returns without creating anything. Only SecurityException is caught, so
        /// other registry errors reach the caller.
        /// </summary>
        public void SetUserPreference(bool preference)
        {
            RegistryKey hKeyAddInData = null;
            RegistryKey hKeyAddInDataKey = null;
            try
            {
                hKeyAddInData = RegistryKey.OpenBaseKey(REGHIVE_ADDIN_DATA, REGVIEW_ADDIN_DATA);
                if (hKeyAddInData != null)
                {
                    hKeyAddInDataKey = hKeyAddInData.OpenSubKey(REGKEY_ADDIN_DATA, true);
                    if (hKeyAddInDataKey != null)
                    {
                        // Finds the value name case-insensitively, as the registry matches names,
                        // and removes a UserPreference of any non-DWORD kind. The value written
                        // below is then a DWORD that ReadDwordRegistryValue can cast to int.
                        string keyName = hKeyAddInDataKey.GetValueNames().FirstOrDefault(x => string.Equals(x, REGVAL_USER_PREFERENCE, StringComparison.OrdinalIgnoreCase));
                        if (keyName != null && hKeyAddInDataKey.GetValueKind(keyName) != RegistryValueKind.DWord)
                        {
                            hKeyAddInDataKey.DeleteValue(keyName);
                        }

                        // Turning on writes 1 to both UserPreference and the enabled value;
                        // turning off writes 0 and deletes the enabled value.
                        if (preference)
                        {
                            hKeyAddInDataKey.SetValue(REGVAL_USER_PREFERENCE, 1);
                            object oldValue = hKeyAddInDataKey.GetValue(REGVAL_ENABLED);
                            if (oldValue == null || oldValue != (object)1)
                            {
                                hKeyAddInDataKey.SetValue(REGVAL_ENABLED, 1);
                            }
                        }
                        else
                        {
                            hKeyAddInDataKey.SetValue(REGVAL_USER_PREFERENCE, 0);
                            if (hKeyAddInDataKey.GetValue(REGVAL_ENABLED) != null)
                            {
                                hKeyAddInDataKey.DeleteValue(REGVAL_ENABLED);
                            }
                        }
                        hKeyAddInDataKey.Close();
                        hKeyAddInDataKey = hKeyAddInData.OpenSubKey(REGKEY_ADDIN_DATA, true);
                    }
                    else
                    {
                        LogUtil.Logger.Warn("Fail to open registry key " + hKeyAddInData.Name + "\\" + REGKEY_ADDIN_DATA + "!");
                    }
                }
                else
                {
                    LogUtil.Logger.Warn($"Fail to open registry hive, {REGHIVE_ADDIN_DATA}!");
                }
            }
            catch (SecurityException se)
            {
                LogUtil.Logger.Info($"Got exception:{se.Message}. Don't have permissions to {REGHIVE_ADDIN_DATA}\\{REGKEY_ADDIN_DATA}\\{REGVAL_USER_PREFERENCE}");
            }
            finally
            {
                // Both handles are closed here whether the method returned early, caught
                // SecurityException or finished normally.
                hKeyAddInData?.Close();
                hKeyAddInDataKey?.Close();
            }
        }

        public event EventHandler<EnabledEventArgs> EnabledChanged;

        /// <summary>
        /// A missing value or any positive DWORD means enabled; only 0 or a negative number gives
        /// false.
        /// </summary>
        public bool GetEnabled()
        {
            int? value = ReadDwordRegistryValue(REGHIVE_ADDIN_DATA, REGKEY_ADDIN_DATA,
                REGVAL_ENABLED, REGVIEW_ADDIN_DATA);
            if (value == null || (value != null && value is int p && p > 0))
            {
                return true;
            }

            return false;
        }

        public event EventHandler<PolicyEventArgs> PolicyChanged;

        /// <summary>
        /// The two policy keys use opposite numbers for allowed: the consumer key allows on 1 and
        /// the LE key allows on 0. A missing value allows in both, so consumer 0 or LE 1 gives
        /// false. The LE key is read whenever IsConsumerVantageInstalled is false, whether or not
        /// the LE app is installed.
        /// </summary>
        public bool GetPolicy()
        {
            if (VantageInstallationChecker.IsConsumerVantageInstalled())
            {
                var value = ReadDwordRegistryValue(REGHIVE_VANTAGE_POLICY, REGKEY_COMPANION_POLICY,
                    REGVAL_WIFI_SECURITY_POLICY, REGVIEW_VANTAGE_POLICY);
                return value == null || value.Value == 1;
            }
            else
            {
                var value = ReadDwordRegistryValue(REGHIVE_VANTAGE_LE_POLICY, REGKEY_COMPANION_LE_POLICY,
                    REGVAL_WIFI_SECURITY_LE_POLICY, REGVIEW_VANTAGE_LE_POLICY);
                return value == null || value.Value == 0;
            }
        }

        /// <summary>
        /// Unlike GetPolicy, this ignores the consumer key. It returns true unless the LE app is
        /// installed and its policy value is non-zero.
        /// </summary>
        public bool GetLEPolicy()
        {
            bool isAllowWifiCheck = true;
            if (VantageInstallationChecker.IsLEVantageInstalled())
            {
                var value = ReadDwordRegistryValue(REGHIVE_VANTAGE_LE_POLICY, REGKEY_COMPANION_LE_POLICY,
                    REGVAL_WIFI_SECURITY_LE_POLICY, REGVIEW_VANTAGE_LE_POLICY);
                isAllowWifiCheck = value == null || value.Value == 0;
            }

            return isAllowWifiCheck;
        }

        /// <summary>
        /// Exceptions from disposal are logged here instead of being thrown to the caller.
        /// </summary>
        public void Dispose()
        {
            try
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }
            catch (Exception dispose_ex)
            {
                LogUtil.Logger.Info("dispose StateAgent exception: " + dispose_ex.Message);
            }
        }

        /// <summary>
        /// Only the first call has effect. Setting the exit event makes every monitor thread leave
        /// its loop: one waiting for a change wakes at once, while one sleeping in a 5-second retry
        /// leaves after the delay. The finalizer passes false and does not set it.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }
            if (disposing)
            {
                _monitorTerminalEvent.Set();
            }
            _disposed = true;
        }


        public event EventHandler<LocationServiceStateChangedEventArgs> LocationServiceStateChanged;

        /// <summary>
        /// Each registry string becomes true only when it equals "Allow" exactly; any other text,
        /// an empty string or a missing value gives false.
        /// </summary>
        public LocationServiceState GetLocationServiceState()
        {
            string locationServiceState = registryHelper.QueryValue(@"HKLM\SOFTWARE\Microsoft\Windows\CurrentVersion\CapabilityAccessManager\ConsentStore\location", "Value", true);
            string appsAccessLocation = registryHelper.QueryValue(@"HKCU\SOFTWARE\Microsoft\Windows\CurrentVersion\CapabilityAccessManager\ConsentStore\location", "Value", true);
            string desktopAppsAccessLocation = registryHelper.QueryValue(@"HKCU\SOFTWARE\Microsoft\Windows\CurrentVersion\CapabilityAccessManager\ConsentStore\location\NonPackaged", "Value", true);
            string vantageAppsAccessLocation = string.Empty;
            string vantageLeAppsAccessLocation = string.Empty;
            if (VantageInstallationChecker.IsConsumerVantageInstalled())
            {
                vantageAppsAccessLocation = registryHelper.QueryValue($@"HKCU\SOFTWARE\Microsoft\Windows\CurrentVersion\CapabilityAccessManager\ConsentStore\location\{PluginConstants.Get.VantageFamilyName}", "Value", true);
            }
            if (VantageInstallationChecker.IsLEVantageInstalled())
            {
                vantageLeAppsAccessLocation = registryHelper.QueryValue($@"HKCU\SOFTWARE\Microsoft\Windows\CurrentVersion\CapabilityAccessManager\ConsentStore\location\{PluginConstants.Get.VantageLeFamilyName}", "Value", true);
            }

            // The per-app flag stays true when neither per-app value was read, for example when
            // neither app is installed. When both exist, the preload tag picks the winner:
            // Commercial prefers the LE value, any other tag the consumer value. With tag
            // Commercial, LE "Deny" and consumer "Allow" give false; with LE empty the result is
            // true.
            bool vantageVal = true;
            PreloadTag preloadTagUsage = PreloadTagHelper.GetPreloadTag();
            LogUtil.Logger.Info($"PreloadTag is {preloadTagUsage}");

            if (preloadTagUsage == PreloadTag.Commercial)
            {
                if (!string.IsNullOrEmpty(vantageLeAppsAccessLocation))
                {
                    vantageVal = vantageLeAppsAccessLocation == "Allow";
                }
                else if (!string.IsNullOrEmpty(vantageAppsAccessLocation))
                {
                    vantageVal = vantageAppsAccessLocation == "Allow";
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(vantageAppsAccessLocation))
                {
                    vantageVal = vantageAppsAccessLocation == "Allow";
                }
                else if (!string.IsNullOrEmpty(vantageLeAppsAccessLocation))
                {
                    vantageVal = vantageLeAppsAccessLocation == "Allow";
                }
            }
            
            LocationServiceState state = new LocationServiceState()
            {
                LocationService = locationServiceState == "Allow",
                AppsAccessLocation = appsAccessLocation == "Allow",
                DesktopAppsAccessLocation = desktopAppsAccessLocation == "Allow",
                VantageAppsAccessLocation = vantageVal
            };
            return state;
        }

        /// <summary>
        /// Compares versions field by field, major first: 10.0.26100.1 passes and 10.0.22631.4000
        /// fails. A string that Version cannot parse throws here, and this runs inside the
        /// constructor.
        /// </summary>
        public bool IsWindowsOSRequired()
        {
            var version = Evritra.VantageService.Utilities.DeviceInformation.Device.Os.OsFullVersion;
            Version osVersion = new Version(version);
            Version minOSVersion = new Version(10, 0, 25976, 0);
            return osVersion >= minOSVersion;
        }

        public event EventHandler<SwitchStatusChangedEventArgs> SwitchStatusChanged;

        /// <summary>
        /// The value is stored as text and parsed with bool.TryParse, which accepts "True" or
        /// "false" in any letter case. A missing value, an empty string or other text such as "1"
        /// gives false.
        /// </summary>
        public bool GetSwitchStatus()
        {
            string status = registryHelper.QueryValue(@"HKCU\" + REGKEY_ADDIN_DATA, REGVAL_SWITCH_STATUS, REGVIEW_ADDIN_DATA == RegistryView.Registry64);
            if (string.IsNullOrEmpty(status))
            {
                return false;
            }

            bool enable;
            bool parsed = bool.TryParse(status, out enable);
            if (parsed)
            {
                return enable;
            }

            return false;
        }

        /// <summary>
        /// Writes under the same HKCU add-in key that the first monitor watches, so a change made
        /// here is picked up there and raised as SwitchStatusChanged. The result is whatever
        /// WriteValue returns.
        /// </summary>
        public bool SetSwitchStatus(bool isEnable)
        {
            return registryHelper.WriteValue(@"HKCU\" + REGKEY_ADDIN_DATA, REGVAL_SWITCH_STATUS, isEnable, REGVIEW_ADDIN_DATA == RegistryView.Registry64, RegistryValueType.String);
        }

        #region Private Methods
        /// <summary>
        /// Returns null and logs which step failed when the hive, key or value is missing, or when
        /// SecurityException is thrown. A value of a non-DWORD kind fails the (int) cast with
        /// InvalidCastException, which is not caught here and reaches the caller.
        /// </summary>
        private int? ReadDwordRegistryValue(RegistryHive hive, string key, string value, RegistryView view)
        {
            int? resultInt = null;
            RegistryKey hKeyHive = null;
            RegistryKey hkeyValueKey = null;
            try
            {
                hKeyHive = RegistryKey.OpenBaseKey(hive, view);
                if (hKeyHive != null)
                {
                    hkeyValueKey = hKeyHive.OpenSubKey(key);
                    if (hkeyValueKey != null)
                    {
                        object resultValue = hkeyValueKey.GetValue(value);
                        if (resultValue != null)
                        {
                            resultInt = (int)resultValue;
                        }
                        else
                        {
                            LogUtil.Logger.Warn("Registry value is null or not exist, " + hkeyValueKey.Name + "\\" + value + "!");
                        }
                    }
                    else
                    {
                        LogUtil.Logger.Warn("Fail to open registry key " + hKeyHive.Name + "\\" + key + "!");
                    }
                }
                else
                {
                    LogUtil.Logger.Warn($"Fail to open registry hive, {hive}!");
                }
            }
            catch (SecurityException se)
            {
                LogUtil.Logger.Info($"Got exception:{se.Message}. Don't have permissions to {hive}\\{key}\\{value}");
            }
            finally
            {
                hKeyHive?.Close();
                hkeyValueKey?.Close();
            }
            return resultInt;
        }

        /// <summary>
        /// Starts one thread that loops until exitEvent is set. Each pass opens the key, arms a
        /// one-shot RegNotifyChangeKeyValue on a fresh AutoResetEvent, and blocks until the key's
        /// values change or exitEvent is set. A change runs action; the pass then frees its key and
        /// event, and the next pass arms again. Failures wait 5 seconds and retry.
        /// </summary>
        private void StartRegistryMonitor(IntPtr hHive, string path, int samDesired, WaitHandle exitEvent, Action action)
        {
            new Thread(() =>
            {
                // Set after a failed open or a failed registration. The next successful
                // registration then runs action once before waiting, to report any change made
                // while no notification was armed. For example, if the key is missing at start and
                // created later, the pass that first opens it calls action at once.
                bool filterSignal = false;
                var handles = new WaitHandle[2];

                // handles[0] is always the exit event, so WaitAny returning 0 means stop and any
                // other index means a change.
                handles[0] = exitEvent;
                while (!handles[0].WaitOne(0, true))
                {
                    IntPtr hKey = IntPtr.Zero;
                    var changeEvent = new AutoResetEvent(false);
                    handles[1] = changeEvent;

                    bool refTaken = false;

                    try
                    {
                        // 0x0010 is KEY_NOTIFY
                        int keyFlag = 0x0010 | samDesired;
                        // samDesired adds the view flag, 256 in every call here. A return of 0 is
                        // ERROR_SUCCESS; any other code means the key could not be opened, for
                        // example because it does not exist yet.
                        if (PInvokeHelperNativeMethods.RegOpenKeyEx(hHive, path, 0, keyFlag, out hKey) == 0)
                        {
                            // Keeps the event's native handle from being released while the
                            // registry holds it for signalling; the reference is dropped in
                            // finally.
                            changeEvent.SafeWaitHandle.DangerousAddRef(ref refTaken);
                            if (refTaken)
                            {
                                int result = -1;
                                PInvokeHelperNativeMethods.REG_NOTIFY_CHANGE notify = PInvokeHelperNativeMethods.REG_NOTIFY_CHANGE.LAST_SET;
                                // watchSubtree false means only changes to this key's own values
                                // signal, not changes in subkeys. The final true makes the call
                                // return at once and signal changeEvent later.
                                result = PInvokeHelperNativeMethods.RegNotifyChangeKeyValue(
                                    hKey, false, notify, changeEvent.SafeWaitHandle.DangerousGetHandle(), true);
                                if (result == 0)
                                {
                                    if (filterSignal)
                                    {
                                        action();
                                    }
                                    filterSignal = false;

                                    // action runs on this thread, so handlers of the events it
                                    // raises run here too. A slow handler delays re-arming, and an
                                    // exception from one lands in the catch below.
                                    if (WaitHandle.WaitAny(handles) != 0)
                                    {
                                        action();
                                    }
                                    else
                                    {
                                        LogUtil.Logger.Info($"Registry monitor asked to stop, {hHive}\\{path}");
                                    }
                                }
                                else
                                {
                                    LogUtil.Logger.Info($"RegNotifyChangeKeyValue result: {result}, {hHive}\\{path}");
                                    filterSignal = true;
                                    // Task.Delay(...).Wait() blocks without watching exitEvent, so
                                    // a stop request can take up to 5 seconds to be seen.
                                    Task.Delay(5000).Wait();
                                }
                            }
                            else
                            {
                                LogUtil.Logger.Info($"Get handler reference failed!");
                                Task.Delay(5000).Wait();
                            }
                        }
                        else
                        {
                            filterSignal = true;
                            Task.Delay(5000).Wait();
                        }
                    }
                    catch (Exception e)
                    {
                        LogUtil.Logger.Warn($@"Exception:{e.Message}. Exception occured while monitoring registry, {hHive}\{path}");
                        Task.Delay(5000).Wait();
                    }
                    finally
                    {
                        if (refTaken)
                        {
                            changeEvent.SafeWaitHandle.DangerousRelease();
                        }

                        if (hKey != IntPtr.Zero)
                        {
                            PInvokeHelperNativeMethods.RegCloseKey(hKey);
                        }

                        changeEvent.Dispose();
                    }
                }

                LogUtil.Logger.Info($"Registry monitor closed, {hHive}\\{path}");

            }).Start();
        }

        /// <summary>
        /// Any value change in the add-in key runs all three comparisons, and each event fires only
        /// for a value whose result differs from its baseline. The baseline is updated before the
        /// event is raised, so a handler that throws does not make the same change fire again. It
        /// does skip the comparisons after it in this call.
        /// </summary>
        private void NotifyIfUserPreferenceOrEnabledChanged()
        {
            bool newUserPreference = GetUserPreference();
            if (_oldUserPreference != newUserPreference)
            {
                bool oldUserPreference = _oldUserPreference;
                _oldUserPreference = newUserPreference;
                LogUtil.Logger.Info($"UserPreference changed, oldState:{oldUserPreference} ; newState:{newUserPreference}");
                UserPreferenceChanged?.Invoke(this, new UserPreferenceEventArgs(oldUserPreference, newUserPreference));
            }
            bool newEnabled = GetEnabled();
            if (_oldEnabled != newEnabled)
            {
                bool oldEnabled = _oldEnabled;
                _oldEnabled = newEnabled;
                LogUtil.Logger.Info($"Enable changed, oldState:{oldEnabled} ; newState:{newEnabled}");
                EnabledChanged?.Invoke(this, new EnabledEventArgs(oldEnabled, newEnabled));
            }
            var newSwitchStatus = GetSwitchStatus();
            if (_oldSwitchStatus != newSwitchStatus)
            {
                var oldSwitchStatus = _oldSwitchStatus;
                _oldSwitchStatus = newSwitchStatus;
                LogUtil.Logger.Info($"SwitchStatus changed, oldState:{oldSwitchStatus} ; newState:{newSwitchStatus}");
                SwitchStatusChanged?.Invoke(this,
                    new SwitchStatusChangedEventArgs(oldSwitchStatus, newSwitchStatus));
            }
        }

        /// <summary>
        /// Rereads through GetPolicy, so the result follows whichever policy key GetPolicy picks at
        /// that moment, even though only the consumer policy key triggers this call.
        /// </summary>
        private void NotifyIfPolicyChanged()
        {
            bool newPolicy = GetPolicy();
            if (_oldPolicy != newPolicy)
            {
                bool oldPolicy = _oldPolicy;
                _oldPolicy = newPolicy;
                LogUtil.Logger.Info($"Policy changed, oldState:{oldPolicy} ; newState:{newPolicy}");
                PolicyChanged?.Invoke(this, new PolicyEventArgs(oldPolicy, newPolicy));
            }
        }

        /// <summary>
        /// The lock makes read, compare and update one step, so two monitors firing together cannot
        /// both report the same change or report changes in swapped order.
        /// </summary>
        private void NotifyIfLocationServiceStateChanged()
        {
            lock (_locationStateLock)
            {
                LocationServiceState newLocationServiceState = GetLocationServiceState();
                if (!_oldLocationServiceState.Equals(newLocationServiceState))
                {
                    LocationServiceState oldLocationServiceState = _oldLocationServiceState;
                    _oldLocationServiceState = newLocationServiceState;
                    LogUtil.Logger.Info($"Location service state changed, oldState:{oldLocationServiceState} ; newState:{newLocationServiceState}");
                    LocationServiceStateChanged?.Invoke(this,
                        new LocationServiceStateChangedEventArgs(oldLocationServiceState, newLocationServiceState));
                }
            }
        }
        #endregion

        #region Extensions
        /// <summary>
        /// Double-checked lock: the first caller builds the agent, which reads all baselines and
        /// starts the monitor threads. Later callers get the same instance without taking the lock.
        /// </summary>
        public static StateAgent Instance
        {
            get
            {
                if (gStateAgent == null)
                {
                    lock (gLockObj)
                    {
                        if (gStateAgent == null)
                        {
                            gStateAgent = new StateAgent();
                        }
                    }
                }
                return gStateAgent;
            }
        }
        #endregion
    }
}
