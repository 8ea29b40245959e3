/*
 * Runs a single shared agent that follows the machine's Wi-Fi connection, asks the WLAN scanner
 * for assessments of nearby networks, turns them into assessment and history records, and drives
 * toasts and usage telemetry. Host callbacks enter through the public methods: connect,
 * disconnect, scan completion, notification clicks, login, unlock and power events. The scanning
 * paths first check AllowScanWifi, which combines the stored preference, policy, enabled flag, a
 * WMI adapter query and the location settings. The tracked connection lives in
 * _currentNetworkSsid, and a later scan result is accepted only for that SSID. State-agent change
 * events all reach HandleStateChangeEvent, which compares against the last snapshot before raising
 * events, and a timer schedules the promote toast for 11:00 or after a stored interval.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using RenveVel.Model;
using RenveVel.Model.MessageHistory;
using RenveVel.Model.NetworkHistory;
using RenveVel.PayloadTypes;
using RenveVel.Services;
using RenveVel.Utilities;
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.Addin;
using Microsoft.Win32;
using Network = RenveVel.Model.NetworkHistory.Network;
using NetworkHistory = RenveVel.PayloadTypes.NetworkHistory;

namespace RenveVel
{
    /// <summary>
    /// Built only through Instance, because the constructor is private. Most members read the state
    /// agent live rather than caching values, so two reads a moment apart can disagree.
    /// </summary>
    public class WiFiSecurityAgent
    {
        private IUserDataAgent _userDataAgent;
        /// <summary>
        /// Receives every connect, disconnect, assessment and session update from this class, and
        /// returns the filtered history that GetNetworkHistoryListAsync converts.
        /// </summary>
        private INotificationAndUserDataManager _notificationAndUserDataManager;
        private INotificationAgent _notificationAgent;
        private IStringResourceAgent _stringResourceAgent;
        private IStateAgent _stateAgent;
        private ISmartSwitchAgent _smartSwitchAgent;
        private static TimeSpan gMinTimeSpanToFilterOutUnstableConnection = TimeSpan.FromSeconds(3);
        /// <summary>
        /// The one power-event type that DeviceNotifyCallback acts on. Any other type is only
        /// logged.
        /// </summary>
        private const uint PowerBroadcastSuspend = 4;
        /// <summary>
        /// Passed as the first argument to PowerRegisterSuspendResumeNotification, together with
        /// the subscribe structure that holds the callback pointer.
        /// </summary>
        private const uint DeviceNotifyCallbackType = 2;
        public int KeepAliveInMinutes => 5;
        public event EventHandler<WiFiSecurityStateEventArgs> WiFiSecurityStateChanged;
        public event EventHandler WiFiHistoryChanged;
        public event EventHandler WiFiAssessmentChanged;
        public event EventHandler WlanScanningCompleted;
        public event EventHandler WlanDisConnected;
        /// <summary>
        /// Reads and writes go straight to the state agent on every access. A write is therefore
        /// visible to the next read without any local copy.
        /// </summary>
        private bool UserPreference
        {
            get => _stateAgent.GetUserPreference();
            set => _stateAgent.SetUserPreference(value);
        }

        private bool HasEverUsed => _stateAgent.GetHasEverUsed();

        private bool SystemPolicy => _stateAgent.GetPolicy();

        /// <summary>
        /// False when the state agent reports the OS check as not required. Otherwise it is true as
        /// soon as any one of the four location switches is off, for example when only desktop-app
        /// access is off.
        /// </summary>
        private bool RequireLocationPermission
        {
            get
            {
                if (!_stateAgent.IsWindowsOSRequired())
                {
                    return false;
                }

                var locationServiceState = _stateAgent.GetLocationServiceState();
                return !(locationServiceState.LocationService
                      && locationServiceState.AppsAccessLocation
                      && locationServiceState.DesktopAppsAccessLocation
                      && locationServiceState.VantageAppsAccessLocation);
            }
        }

        /// <summary>
        /// Runs a WMI query on every read, so callers that touch it often pay that cost each time.
        /// It is true when at least one adapter matches both filter values. Any exception, such as
        /// the namespace being unavailable, is logged and yields false.
        /// </summary>
        private bool IsSupported
        {
            get
            {
                bool res = false;
                try
                {
                    ManagementScope scope = new ManagementScope(@"\\.\ROOT\StandardCimv2");
                    ObjectQuery query = new ObjectQuery(
                                "SELECT * FROM MSFT_NetAdapter Where InterfaceType=71 and NdisPhysicalMedium=9");
                    using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, query))
                    {
                        using (ManagementObjectCollection objs = searcher.Get())
                        {
                            if (objs.Count > 0)
                            {
                                res = true;
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    LogUtil.Logger.Warn("query wmi wifi adapter error: " + e.Message);
                }

                return res;
            }
        }

        private bool IsEnabled => _stateAgent.GetEnabled();

        /// <summary>
        /// Evaluated left to right with short-circuiting, so the WMI query in IsSupported runs only
        /// when the preference and policy are both true. Every scan, connect and state-change path
        /// gates on this value, and it is recomputed on each access.
        /// </summary>
        private bool AllowScanWifi => UserPreference
                                   && SystemPolicy
                                   && IsSupported
                                   && IsEnabled
                                   && !RequireLocationPermission;

        /// <summary>
        /// Last state snapshot that HandleStateChangeEvent compared against.
        /// SetWiFiSecurityStateAsync also reads it as the "old" side of its telemetry. Writes
        /// happen under _lockObj_oldWiFiSecurityState.
        /// </summary>
        private WiFiSecurityState _oldWiFiSecurityState;
        private object _lockObj_oldWiFiSecurityState;
        private object _lockObj_operationCoronetSDK;
        /// <summary>
        /// Serializes GetWlanResult, so only one scan-and-handle pass runs at a time.
        /// </summary>
        private object _lockObj_handleWlanResult;
        private object _lockObj_currentNetworkSsid = new object();
        /// <summary>
        /// SSID of the connection this agent is tracking. An empty string means no tracked
        /// connection. Connect, disconnect, the state-change refresh and HandleWlanResult all read
        /// or write it.
        /// </summary>
        private string _currentNetworkSsid = string.Empty;
        private string _currentNetworkBssid = string.Empty;
        private NetworkAssessment _lastConnectedNetwork;
        private DateTime _lastConnectedNetworkUpdateTime;
        private DateTime _lastUnconnectedUpdateTime;
        /// <summary>
        /// Filled by PowerRegisterSuspendResumeNotification through the ref argument when
        /// registration succeeds.
        /// </summary>
        private IntPtr _registrationHandle;
        /// <summary>
        /// Created lazily by Instance under gLockObj.
        /// </summary>
        private static WiFiSecurityAgent gWifiSecurityAgent = null;
        private static object gLockObj = new object();
        /// <summary>
        /// Last network that HandleWlanResult accepted. Starts as an empty Network, so the first
        /// real result is compared against that placeholder.
        /// </summary>
        private Network _previousScannedNetwork = new Network();

        private PInvokeHelperNativeMethods.DEVICE_NOTIFY_SUBSCRIBE_PARAMETERS _recipient;
        /// <summary>
        /// The delegate is kept in a field so it stays reachable while the native side holds its
        /// function pointer. A delegate referenced only by a local could be collected while that
        /// pointer is still in use.
        /// </summary>
        private PInvokeHelperNativeMethods.DeviceNotifyCallbackRoutine _deviceNotifyCallback;

        /// <summary>
        /// Wires the dependencies, subscribes to the state events, takes the first state snapshot,
        /// ensures the registry key exists and registers for power notifications. Any failure after
        /// the argument checks is logged rather than thrown, so the instance can exist with later
        /// steps skipped.
        /// </summary>
        private WiFiSecurityAgent(IUserDataAgent userDataAgent,
            INotificationAndUserDataManager notificationAndUserDataManager,
            INotificationAgent notificationAgent,
            IStringResourceAgent stringResourceAgent,
            ISmartSwitchAgent smartSwitchAgent,
            IStateAgent stateAgent)
        {
            LogUtil.Logger.Info("WiFiSecurityAgent constructor start!");

            // Only these four arguments are checked. notificationAgent and smartSwitchAgent are
            // stored as given.
            if (userDataAgent == null)
            {
                LogUtil.Logger.Error("WiFiSecurityAgent constructor found userDataAgent is null");
                throw new ArgumentNullException(nameof(userDataAgent));
            }

            if (notificationAndUserDataManager == null)
            {
                LogUtil.Logger.Error("WiFiSecurityAgent constructor found notificationAndUserDataManager is null");
                throw new ArgumentNullException(nameof(notificationAndUserDataManager));
            }

            if (stringResourceAgent == null)
            {
                LogUtil.Logger.Error("WiFiSecurityAgent constructor found stringResourceAgent is null");
                throw new ArgumentNullException(nameof(stringResourceAgent));
            }

            if (stateAgent == null)
            {
                LogUtil.Logger.Error("WiFiSecurityAgent constructor found stateAgent is null");
                throw new ArgumentNullException(nameof(stateAgent));
            }

            try
            {
                _userDataAgent = userDataAgent;
                _notificationAndUserDataManager = notificationAndUserDataManager;
                _notificationAgent = notificationAgent;
                _stringResourceAgent = stringResourceAgent;
                _stateAgent = stateAgent;
                _smartSwitchAgent = smartSwitchAgent;
                _lockObj_oldWiFiSecurityState = new object();
                _lockObj_operationCoronetSDK = new object();
                _lockObj_handleWlanResult = new object();
                // Placeholder "connected" assessment with a Green level and empty texts, so the
                // field is never null.
                _lastConnectedNetwork = new NetworkAssessment(
                   string.Empty,
                   true,
                   new Tuple<AssessmentLevel, string>(AssessmentLevel.Green, string.Empty),
                   new List<Tuple<Explanation, string>>(),
                   string.Empty);
                _lastConnectedNetworkUpdateTime = DateTime.MinValue;
                _lastUnconnectedUpdateTime = DateTime.MinValue;
                // The folder is made only after the fields are set, so a failure here leaves no
                // field unset.
                if (!Directory.Exists(PluginConstants.Get.DataFolder))
                {
                    Directory.CreateDirectory(PluginConstants.Get.DataFolder);
                }
                // The five change events are subscribed before _oldWiFiSecurityState is assigned.
                // An event fired in that gap takes the null branch in HandleStateChangeEvent,
                // which treats it as a change.
                _stateAgent.UserPreferenceChanged += StateAgent_StateChanged;
                _stateAgent.EnabledChanged += StateAgent_StateChanged;
                _stateAgent.PolicyChanged += StateAgent_StateChanged;
                _stateAgent.LocationServiceStateChanged += StateAgent_StateChanged;
                _stateAgent.SwitchStatusChanged += StateAgent_StateChanged;
                // GetWiFiSecurityStateAsync returns an already completed task, so .Result does not
                // block here.
                _oldWiFiSecurityState = GetWiFiSecurityStateAsync().Result;
                // OpenSubKey returns null when the key is missing. The handles it and
                // CreateSubKey return are disposed.
                using (RegistryKey wifiSecurityKey = Registry.CurrentUser.OpenSubKey(PluginConstants.Get.WiFiSecurityRegistryKey))
                {
                    if (wifiSecurityKey == null)
                    {
                        Registry.CurrentUser.CreateSubKey(PluginConstants.Get.WiFiSecurityRegistryKey)?.Dispose();
                    }
                }

                LogUtil.Logger.Info($"Start register of Power Event notification");
                // Power suspend registration is skipped on ARM64, so DeviceNotifyCallback is never
                // wired there.
                if (!ArchitectureInfo.IsArm64())
                {
                    RegisterPowerNotificationEvent();
                }

                LogUtil.Logger.Info($"End register of Power Event notification");

                _notificationAndUserDataManager.NeedToPopupPromote2Toast += NotificationAndUserDataManager_NeedToPopupPromote2Toast;
                // The smart switch is marked usable, and its effective status is the stored switch
                // value only when scanning is allowed. For example, a stored switch of true with
                // location access off gives false.
                _smartSwitchAgent.SetEnableSwitch(true);
                _smartSwitchAgent.SetActualSwitchStatus(AllowScanWifi && _stateAgent.GetSwitchStatus());
            }
            catch (Exception e)
            {
                // Reached for any failure in the setup block above. Telemetry and the version
                // lookup below still run afterwards.
                LogUtil.Logger.Error("Initialize WiFiSecurityAgent got error: " + e.Message);
            }

            // Kept only when reading the assembly version throws. Otherwise it is replaced by the
            // version string.
            string version = "0.0.0.0";
            try
            {
                version = typeof(WiFiSecurityAgent).Assembly?.GetName()?.Version?.ToString();
            }
            catch (Exception e)
            {
                LogUtil.Logger.Info("exception:" + e.Message);
            }

            // The session tag is the first eight characters of a new GUID in upper case. A GUID
            // starting "3f2a9c1d-" gives "3F2A9C1D".
            UserEvent getenv_event = EventFactory.CreateGetEnvInfoEvent(version, Process.GetCurrentProcess().ProcessName, Guid.NewGuid().ToString().Substring(0, 8).ToUpper());
            EventLogger.Instance.Log(getenv_event);

            LogUtil.Logger.Info("WiFiSecurityAgent constructor finished!");
        }

        /// <summary>
        /// Set when a promote toast is clicked in HandleNotificationEvent. The next
        /// SetWiFiSecurityStateAsync call reports one of them as a telemetry tag and resets it to
        /// DateTime.MinValue.
        /// </summary>
        private DateTime _lastTimeClickPromoteToastContent = DateTime.MinValue;
        private DateTime _lastTimeClickPromoteToastOpenButton = DateTime.MinValue;
        private DateTime _lastTimeClickPromote2ToastContent = DateTime.MinValue;
        private DateTime _lastTimeClickPromote2ToastOpenButton = DateTime.MinValue;
        /// <summary>
        /// Replaced on every PopupPromoteToastIfNecessary call. TimerElapsed adjusts whatever
        /// instance the field holds at that moment.
        /// </summary>
        private System.Timers.Timer _promoteToastTimer;
        /// <summary>
        /// Incremented each time a connection is recorded. GetNetworkHistoryListAsync does its
        /// start-up connection check only while this is still zero.
        /// </summary>
        private int _wifiConnectionCheckCount = 0;

        /// <summary>
        /// Double-checked creation: the outer test avoids taking the lock once the instance exists,
        /// and the inner test stops a second thread that waited on the lock from building another
        /// instance.
        /// </summary>
        public static WiFiSecurityAgent Instance
        {
            get
            {
                if (gWifiSecurityAgent == null)
                {
                    lock (gLockObj)
                    {
                        if (gWifiSecurityAgent == null)
                        {
                            gWifiSecurityAgent = new WiFiSecurityAgent(UserDataAgent.Instance,
                                                                       NotificationAndUserDataManager.Instance,
                                                                       new NotificationAgent(),
                                                                       new PluginStringResourceAgent(),
                                                                       new SmartSwitchAgent(),
                                                                       StateAgent.Instance);
                        }
                    }
                }

                return gWifiSecurityAgent;
            }
        }

        /// <summary>
        /// Dispatches a toast click by notification ID, derives a "choice" from substrings of the
        /// argument string, and performs any side effect. It logs a Message-Clicked event for a
        /// recognized ID, then a Receive-MessageAction event for every call, including unknown IDs.
        /// Durations are the seconds since op_start.
        /// </summary>
        public void HandleNotificationEvent(NotificationAction action)
        {
            DateTime op_start = DateTime.Now;
            LogUtil.Logger.Info($"Received message id = [{action.NotificationID}] plugin = [{action.PluginName}] arg = [{action.NotificationArguments}]");

            if (action.NotificationID.GuidEquals(PluginConstants.Get.NotificationIDGreenNetworkConnected))
            {
                string choice = string.Empty;
                // Checks run in order and the first substring found wins. An argument containing
                // both "choice=content" and "choice=ok" is reported as "content".
                if (action.NotificationArguments.Contains("choice=content"))
                {
                    choice = "content";
                }
                else if (action.NotificationArguments.Contains("choice=ok"))
                {
                    choice = "ok";
                }

                UserEvent userAction = EventFactory.CreateTaskActionEvent(
                        "Message-Clicked",
                        "event",
                        action.NotificationID.ToString(),
                        choice,
                        0.ToString(),
                        String.Empty,
                        (DateTime.Now - op_start).TotalSeconds.ToString());
                EventLogger.Instance.Log(userAction);
            }
            else if (action.NotificationID.GuidEquals(PluginConstants.Get.NotificationIDYellowNetworkConnected))
            {
                string choice = String.Empty;
                if (action.NotificationArguments.Contains("choice=content"))
                {
                    // Both the content and change choices open the same URL protocol on a new
                    // thread, so Process.Start does not hold up the handler.
                    new Thread(
                        () =>
                        {
                            Process.Start(PluginConstants.Get.URLProtocolToChangeNetworkConnection);
                        }).Start();
                    choice = "content";
                }
                else if (action.NotificationArguments.Contains("choice=change"))
                {
                    new Thread(
                        () =>
                        {
                            Process.Start(PluginConstants.Get.URLProtocolToChangeNetworkConnection);
                        }).Start();
                    choice = "change";
                }
                else if (action.NotificationArguments.Contains("choice=cancel"))
                {
                    // A cancel on a yellow toast marks the newest yellow record for the named
                    // network as Ignore and saves the whole history back.
                    choice = "cancel";
                    // The greedy group takes everything between "network=" and the last
                    // "&plugin=RenveVel", so an SSID that itself contains '&' is still captured
                    // whole.
                    string ifOnTwoExpression = @"PARAM\?choice=cancel&network=(.+)&plugin=RenveVel";
                    Regex nameRegex = new Regex(ifOnTwoExpression);
                    MatchCollection ifOnTwoMatchList = nameRegex.Matches(action.NotificationArguments);
                    if (ifOnTwoMatchList.Count > 0)
                    {
                        if (ifOnTwoMatchList[0].Groups.Count == 2)
                        {
                            var wifiName = ifOnTwoMatchList[0].Groups[1].Value;
                            // The SSID from the arguments is matched with case-sensitive equality,
                            // so a differently cased name finds no history and nothing is saved.
                            var networkHistory = _userDataAgent.GetMessageHistory();
                            var messageHistory = networkHistory.Networks.FirstOrDefault(x => x.Ssid == wifiName);
                            if (messageHistory != null)
                            {
                                // Level.Value throws if a record has no level, because Level is
                                // read as a nullable value.
                                var yellowrecord = messageHistory.Records.FindAll(x => x.Level.Value == AssessmentLevel.Yellow);
                                if (yellowrecord != null)
                                {
                                    // Records without a number sort first and numbered records
                                    // sort ascending, so LastOrDefault() picks the highest-numbered
                                    // yellow record. It gives null when no yellow record exists,
                                    // because FindAll returns an empty list, never null.
                                    yellowrecord.Sort(delegate (MessageRecord x, MessageRecord y)
                                    {
                                        if (!x.No.HasValue && !y.No.HasValue)
                                        {
                                            return 0;
                                        }
                                        else if (!x.No.HasValue)
                                        {
                                            return -1;
                                        }
                                        else if (!y.No.HasValue)
                                        {
                                            return 1;
                                        }
                                        else
                                        {
                                            return x.No.Value.CompareTo(y.No.Value);
                                        }
                                    });
                                    var lastrecord = yellowrecord.LastOrDefault();
                                    if (lastrecord != null)
                                    {
                                        // Changes only the in-memory record, then persists the
                                        // full history object that was loaded above.
                                        lastrecord.Action = MessageAction.Ignore;
                                        _userDataAgent.SaveMessageHistory(networkHistory);
                                    }
                                }
                            }
                        }
                        else
                        {
                            LogUtil.Logger.Info("unexpected match result," + Environment.NewLine +
                                       "pattern [" + ifOnTwoExpression + "]" + Environment.NewLine +
                                       "input [" + action.NotificationArguments + "]");
                        }
                    }
                    else
                    {
                        LogUtil.Logger.Error("unexpected match result," + Environment.NewLine +
                                   "pattern [" + ifOnTwoExpression + "]" + Environment.NewLine +
                                   "input [" + action.NotificationArguments + "]");
                    }
                }

                UserEvent userAction = EventFactory.CreateTaskActionEvent(
                        "Message-Clicked",
                        "event",
                        action.NotificationID.ToString(),
                        choice,
                        0.ToString(),
                        String.Empty,
                        (DateTime.Now - op_start).TotalSeconds.ToString());
                EventLogger.Instance.Log(userAction);
            }
            else if (action.NotificationID.GuidEquals(PluginConstants.Get.NotificationIDRedNetworkConnected))
            {
                string choice = String.Empty;
                // A change choice is only recorded in telemetry. A trust choice marks the newest
                // red record for the network as Trust, in the same way as the yellow cancel path.
                if (action.NotificationArguments.Contains("choice=change"))
                {
                    choice = "change";
                }
                else if (action.NotificationArguments.Contains("choice=trust"))
                {
                    choice = "trust";
                    string ifOnTwoExpression = @"PARAM\?choice=trust&network=(.+)&plugin=RenveVel";
                    Regex nameRegex = new Regex(ifOnTwoExpression);
                    MatchCollection ifOnTwoMatchList = nameRegex.Matches(action.NotificationArguments);
                    if (ifOnTwoMatchList.Count > 0)
                    {
                        if (ifOnTwoMatchList[0].Groups.Count == 2)
                        {
                            var wifiName = ifOnTwoMatchList[0].Groups[1].Value;
                            var networkHistory = _userDataAgent.GetMessageHistory();
                            var messageHistory = networkHistory.Networks.FirstOrDefault(x => x.Ssid == wifiName);
                            if (messageHistory != null)
                            {
                                var redrecord = messageHistory.Records.FindAll(x => x.Level.Value == AssessmentLevel.Red);
                                if (redrecord != null)
                                {
                                    // The ordering is the same as for yellow. LastOrDefault() is
                                    // the highest-numbered red record, or null on an empty list.
                                    redrecord.Sort(delegate (MessageRecord x, MessageRecord y)
                                    {
                                        if (!x.No.HasValue && !y.No.HasValue)
                                        {
                                            return 0;
                                        }
                                        else if (!x.No.HasValue)
                                        {
                                            return -1;
                                        }
                                        else if (!y.No.HasValue)
                                        {
                                            return 1;
                                        }
                                        else
                                        {
                                            return x.No.Value.CompareTo(y.No.Value);
                                        }
                                    });
                                    var lastrecord = redrecord.LastOrDefault();
                                    if (lastrecord != null)
                                    {
                                        // The record found by the same sort as the yellow path has
                                        // its action overwritten and the full history is saved.
                                        lastrecord.Action = MessageAction.Trust;
                                        _userDataAgent.SaveMessageHistory(networkHistory);
                                    }
                                }
                            }
                        }
                        else
                        {
                            LogUtil.Logger.Info("unexpected match result," + Environment.NewLine +
                                       "pattern [" + ifOnTwoExpression + "]" + Environment.NewLine +
                                       "input [" + action.NotificationArguments + "]");
                        }
                    }
                    else
                    {
                        LogUtil.Logger.Error("unexpected match result," + Environment.NewLine +
                                   "pattern [" + ifOnTwoExpression + "]" + Environment.NewLine +
                                   "input [" + action.NotificationArguments + "]");
                    }
                }

                UserEvent userAction = EventFactory.CreateTaskActionEvent(
                        "Message-Clicked",
                        "event",
                        action.NotificationID.ToString(),
                        choice,
                        0.ToString(),
                        string.Empty,
                        (DateTime.Now - op_start).TotalSeconds.ToString());
                EventLogger.Instance.Log(userAction);
            }
            else if (action.NotificationID.GuidEquals(PluginConstants.Get.NotificationIDPromoteToEnable))
            {
                string choice = string.Empty;
                // Content and open clicks stamp the current time. SetWiFiSecurityStateAsync later
                // turns that time into a tag on its Set-State event.
                if (action.NotificationArguments.Contains("choice=content"))
                {
                    choice = "content";
                    _lastTimeClickPromoteToastContent = DateTime.Now;
                }
                else if (action.NotificationArguments.Contains("choice=open"))
                {
                    choice = "open";
                    _lastTimeClickPromoteToastOpenButton = DateTime.Now;
                }
                else if (action.NotificationArguments.Contains("choice=no"))
                {
                    choice = "no";
                }

                UserEvent userAction = EventFactory.CreateTaskActionEvent(
                        "Message-Clicked",
                        "event",
                        PluginConstants.Get.NotificationIDPromoteToEnable.ToString(),
                        choice,
                        0.ToString(),
                        String.Empty,
                        (DateTime.Now - op_start).TotalSeconds.ToString());
                EventLogger.Instance.Log(userAction);
            }
            else if (action.NotificationID.GuidEquals(PluginConstants.Get.NotificationIDPromoteToEnable2))
            {
                string choice = string.Empty;
                if (action.NotificationArguments.Contains("choice=content"))
                {
                    choice = "content";
                    _lastTimeClickPromote2ToastContent = DateTime.Now;
                }
                else if (action.NotificationArguments.Contains("choice=open"))
                {
                    choice = "open";
                    _lastTimeClickPromote2ToastOpenButton = DateTime.Now;
                }
                else if (action.NotificationArguments.Contains("choice=no"))
                {
                    choice = "no";
                }

                UserEvent userAction = EventFactory.CreateTaskActionEvent(
                        "Message-Clicked",
                        "event",
                        action.NotificationID.ToString(),
                        choice,
                        0.ToString(),
                        String.Empty,
                        (DateTime.Now - op_start).TotalSeconds.ToString());
                EventLogger.Instance.Log(userAction);
            }
            else if (action.NotificationID.GuidEquals(PluginConstants.Get.NotificationIDTurnedOffAlert))
            {
                string choice = string.Empty;
                // Content and reenable share one action: turn the preference on, then read back
                // what the state agent now reports.
                if (action.NotificationArguments.Contains("choice=content")
                        || action.NotificationArguments.Contains("choice=reenable"))
                {
                    if (action.NotificationArguments.Contains("choice=content"))
                    {
                        choice = "content";
                    }
                    else if (action.NotificationArguments.Contains("choice=reenable"))
                    {
                        choice = "reenable";
                    }

                    // SetWiFiSecurityStateAsync builds its result from the live UserPreference
                    // getter, so true here means the state agent really holds true. Anything else,
                    // such as policy blocking the write, falls through to opening the enable page.
                    if (SetWiFiSecurityStateAsync(new WiFiSecurityState() { UserPreference = true }).Result.UserPreference == true)
                    {
                        LogUtil.Logger.Info("successfully set WiFi security user preference to true and record turned off alter toast clicked metrics!");
                    }
                    else
                    {
                        Process.Start(PluginConstants.Get.URLProtocolToEnableWiFiSecurity);
                        LogUtil.Logger.Info("successfully navigate user to WiFi security enable page and record turned off alter toast clicked metrics!");
                    }
                }
                else if (action.NotificationArguments.Contains("choice=no"))
                {
                    choice = "no";
                }

                UserEvent userAction = EventFactory.CreateTaskActionEvent(
                        "Message-Clicked",
                        "event",
                        action.NotificationID.ToString(),
                        choice,
                        0.ToString(),
                        String.Empty,
                        (DateTime.Now - op_start).TotalSeconds.ToString());
                EventLogger.Instance.Log(userAction);
            }

            // Logged for every call, including notification IDs that match no branch above.
            UserEvent e = EventFactory.CreateTaskActionEvent(
                    "Receive-MessageAction",
                    "request",
                    string.Empty,
                    string.Empty,
                    0.ToString(),
                    string.Empty,
                    (DateTime.Now - op_start).TotalSeconds.ToString());
            EventLogger.Instance.Log(e);
        }

        /// <summary>
        /// Builds a snapshot from live reads, including the WMI-backed IsSupported, and wraps it in
        /// a completed task. The location-permission tuples are always filled with Allow, whatever
        /// the real settings are.
        /// </summary>
        public Task<WiFiSecurityState> GetWiFiSecurityStateAsync(string pfn = "")
        {
            DateTime op_start = DateTime.Now;

            return Task.FromResult<WiFiSecurityState>(new WiFiSecurityState()
            {
                UserPreference = UserPreference,
                HasEverUsed = HasEverUsed,
                SystemPolicy = SystemPolicy,
                IsSupported = IsSupported,
                IsEnabled = IsEnabled,
                RequireLocationPermission = RequireLocationPermission,
                SmartSwitch = _stateAgent.GetSwitchStatus(),
                LocationPermission = new Tuple<LocationPermission?, LocationPermission?, LocationPermission?, LocationPermission?, LocationPermission?>(
                LocationPermission.Allow,
                LocationPermission.Allow,
                LocationPermission.Allow,
                LocationPermission.Allow,
                LocationPermission.Allow),
                        LocationPermissionPerApp = new Tuple<LocationPermission?, LocationPermission?, LocationPermission?>(
                        LocationPermission.Allow,
                        LocationPermission.Allow,
                        LocationPermission.Allow),
            });

        }

        /// <summary>
        /// Writes only UserPreference and SmartSwitch. A null field leaves that setting unchanged.
        /// It then returns a fresh snapshot read back from the state agent and logs both old and
        /// new flags.
        /// </summary>
        public Task<WiFiSecurityState> SetWiFiSecurityStateAsync(WiFiSecurityState state, string pfn = "")
        {
            DateTime op_start = DateTime.Now;
            // The "old" side is the last snapshot seen by HandleStateChangeEvent, not a read taken
            // just before the writes below. With no snapshot yet, an empty state is used.
            WiFiSecurityState oldState = _oldWiFiSecurityState ?? new WiFiSecurityState();
            if (state.UserPreference != null)
            {
                UserPreference = (bool)(state.UserPreference);
            }

            if (state.SmartSwitch != null)
            {
                _stateAgent.SetSwitchStatus((bool)(state.SmartSwitch));
            }

            // Read after the writes, so this reflects what the state agent actually accepted.
            WiFiSecurityState newState = new WiFiSecurityState()
            {
                UserPreference = UserPreference,
                HasEverUsed = HasEverUsed,
                SystemPolicy = SystemPolicy,
                IsSupported = IsSupported,
                IsEnabled = IsEnabled,
                RequireLocationPermission = RequireLocationPermission,
                SmartSwitch = _stateAgent.GetSwitchStatus(),
                LocationPermission = new Tuple<LocationPermission?, LocationPermission?, LocationPermission?, LocationPermission?, LocationPermission?>(
                                    LocationPermission.Allow,
                                    LocationPermission.Allow,
                                    LocationPermission.Allow,
                                    LocationPermission.Allow,
                                    LocationPermission.Allow),
                        LocationPermissionPerApp = new Tuple<LocationPermission?, LocationPermission?, LocationPermission?>(
                            LocationPermission.Allow,
                            LocationPermission.Allow,
                            LocationPermission.Allow),
            };

            // Only the first stamped click in this order is reported and cleared. If a promote
            // content click and a promote2 open click are both pending, this call tags
            // "PromoteToastContentClick" and the next call tags "Promote2ToastOpenButtonClick".
            string promoteToastextra = String.Empty;
            if (_lastTimeClickPromoteToastContent != DateTime.MinValue)
            {
                promoteToastextra = "PromoteToastContentClick";
                _lastTimeClickPromoteToastContent = DateTime.MinValue;
            }
            else if (_lastTimeClickPromoteToastOpenButton != DateTime.MinValue)
            {
                promoteToastextra = "PromoteToastOpenButtonClick";
                _lastTimeClickPromoteToastOpenButton = DateTime.MinValue;
            }
            else if (_lastTimeClickPromote2ToastContent != DateTime.MinValue)
            {
                promoteToastextra = "Promote2ToastContentClick";
                _lastTimeClickPromote2ToastContent = DateTime.MinValue;
            }
            else if (_lastTimeClickPromote2ToastOpenButton != DateTime.MinValue)
            {
                promoteToastextra = "Promote2ToastOpenButtonClick";
                _lastTimeClickPromote2ToastOpenButton = DateTime.MinValue;
            }

            // state.UserPreference is logged as requested. For a null request it prints as an
            // empty string.
            UserEvent e = EventFactory.CreateTaskActionEvent(
                    "Set-State",
                    "request",
                    promoteToastextra,
                    state.UserPreference.ToString(),
                    0.ToString(),
                    string.Format(
                        EventFactory.Constants.TaskResultDescFormatForSetState,
                        oldState.UserPreference,
                        oldState.SystemPolicy,
                        oldState.IsSupported,
                        oldState.IsEnabled,
                        oldState.RequireLocationPermission,
                        oldState.SmartSwitch,
                        newState.UserPreference,
                        newState.SystemPolicy,
                        newState.IsSupported,
                        newState.IsEnabled,
                        newState.RequireLocationPermission,
                        newState.SmartSwitch),
                    (DateTime.Now - op_start).TotalSeconds.ToString());
            EventLogger.Instance.Log(e);
            return Task.FromResult<WiFiSecurityState>(newState);
        }

        /// <summary>
        /// Returns an empty list without scanning when AllowScanWifi is false. Telemetry is still
        /// logged, with the null connection fields formatted as empty values.
        /// </summary>
        public Task<List<NetworkAssessment>> GetNetworkAssessmentListAsync()
        {
            DateTime op_start = DateTime.Now;
            List<NetworkAssessment> networkAssessments = new List<NetworkAssessment>();
            WlanResult wlanResult = null;

            if (AllowScanWifi)
            {
                // Blocks on the scan task.
                wlanResult = WiFiManager.GetWlanResultAsync().Result;
                LogUtil.Logger.Info($"GetNetworkAssessmentListAsync: Get current connected WiFi is " + wlanResult?.Network?.Ssid);

                // If the WLAN result or its scan list is null, an empty sequence is used.
                foreach (var network in wlanResult?.ScanNetworks ?? Enumerable.Empty<Network>())
                {
                    // Connection is decided by SSID alone, so several scanned entries sharing the
                    // connected SSID are all marked connected.
                    bool isConnected = wlanResult?.Network?.Ssid == network.Ssid;
                    networkAssessments.Add(Network2NetworkAssessment(network, isConnected));
                }

                // Scores are filled only when the quality list has items. Otherwise each
                // assessment keeps its default score.
                var wifiquality = _smartSwitchAgent.GetWifiQuality();
                if (wifiquality?.WifiQualityItems != null && wifiquality.WifiQualityItems.Count > 0)
                {
                    foreach (NetworkAssessment assessment in networkAssessments)
                    {
                        // Names are matched case-insensitively. A network missing from the quality
                        // list gets score 0.
                        WifiQualityItem networkWithNotes = wifiquality.WifiQualityItems.FirstOrDefault(p => string.Equals(p.Name, assessment.WiFiName, StringComparison.OrdinalIgnoreCase));
                        assessment.Score = networkWithNotes?.Score ?? 0;
                    }
                }
            }

            string taskresulttext = string.Format(
                    EventFactory.Constants.TaskResultDescFormatForGetNetworkAssessmentList,
                    wlanResult?.Network != null,
                    wlanResult?.Network?.Ssid,
                    wlanResult?.ScanNetworks?.Count);
            UserEvent e = EventFactory.CreateTaskActionEvent(
                    "Get-WiFiAssessment",
                    "request",
                    string.Empty,
                    string.Empty,
                    0.ToString(),
                    taskresulttext,
                    (DateTime.Now - op_start).TotalSeconds.ToString());
            EventLogger.Instance.Log(e);
            return Task.FromResult(networkAssessments);
        }

        /// <summary>
        /// Before returning history it may record the current connection once, then converts the
        /// manager's filtered history and logs the filter and the result count.
        /// </summary>
        public Task<List<NetworkHistory>> GetNetworkHistoryListAsync(NetworkHistoryFilter filter)
        {

            if (AllowScanWifi && _wifiConnectionCheckCount == 0)
            {
                // check this in case the wifi was connected while evritra security service is not runnning
                WlanConnectionInfo currentWifi = WiFiNetworks.GetCurrentConnectedNetwork();

                // TrySetCurrentNetworkSsid runs last, so the tracked SSID changes only when the
                // other conditions hold. It also returns false when this SSID is already tracked,
                // which skips the re-record.
                if (SystemPolicy && currentWifi != null && TrySetCurrentNetworkSsid(currentWifi.Ssid))
                {
                    Assessment? assessment = null;
                    try
                    {
                        assessment = WiFiNetworks.GetCurrentNetworkAccessment(currentWifi);
                    }
                    catch
                    {
                        LogUtil.Logger.Info("Got exception when try to get assessment of current network");
                    }

                    // A failed assessment lookup leaves assessment null, and the connection is
                    // still recorded with no assessment.
                    _notificationAndUserDataManager.NetworkConnected(
                        currentWifi.Ssid,
                        assessment,
                        currentWifi.InterfaceGuid);
                    // After this increment, later calls skip the start-up check entirely.
                    Interlocked.Increment(ref _wifiConnectionCheckCount);
                }
            }

            // The timer starts here, so the start-up check above is not counted in the logged
            // duration.
            DateTime op_start = DateTime.Now;
            List<NetworkHistory> networkHistories = new List<NetworkHistory>();
            var networks = _notificationAndUserDataManager.GetNetworkHistory(filter);
            foreach (var network in networks)
            {
                networkHistories.Add(Network2NetworkHistory(network));
            }

            string taskresulttext = string.Format(
                    EventFactory.Constants.TaskResultDescFormatForGetNetworkHistoryList,
                    filter.PeriodType,
                    filter.PeriodNumber,
                    filter.RemoveDuplicate,
                    networkHistories.Count);
            UserEvent e = EventFactory.CreateTaskActionEvent(
                    "Get-WiFiHistory",
                    "request",
                    string.Empty,
                    string.Empty,
                    0.ToString(),
                    taskresulttext,
                    (DateTime.Now - op_start).TotalSeconds.ToString());
            EventLogger.Instance.Log(e);

            return Task.FromResult(networkHistories);
        }

        /// <summary>
        /// Handles a WLAN connect notification. It acts only when scanning is allowed and the SSID
        /// differs from the tracked one, so a repeated notice for the same network only logs
        /// telemetry.
        /// </summary>
        public void OnWlanMsmConnected()
        {
            DateTime op_start = DateTime.Now;
            if (AllowScanWifi)
            {
                WlanConnectionInfo currentWifi = WiFiNetworks.GetCurrentConnectedNetwork();

                if (SystemPolicy && currentWifi != null && TrySetCurrentNetworkSsid(currentWifi.Ssid))
                {
                    // Listeners hear of the assessment change before the connection is recorded.
                    // They hear of the history change after it.
                    WiFiAssessmentChanged?.Invoke(this, null);
                    Assessment? assessment = null;
                    try
                    {
                        assessment = WiFiNetworks.GetCurrentNetworkAccessment(currentWifi);
                    }
                    catch
                    {
                        LogUtil.Logger.Info("Got exception when try to get assessment of current network");
                    }

                    _notificationAndUserDataManager.NetworkConnected(
                        currentWifi.Ssid,
                        assessment,
                        currentWifi.InterfaceGuid);
                    Interlocked.Increment(ref _wifiConnectionCheckCount);
                    WiFiHistoryChanged?.Invoke(this, null);
                    // The scan runs on a thread-pool task because GetWlanResult blocks until the
                    // scan completes.
                    Task.Run(() => { GetWlanResult(); });
                }
            }

            UserEvent itemEvent = EventFactory.CreateTaskActionEvent(
                    "msm-Connected",
                    "event",
                    string.Empty,
                    string.Empty,
                    0.ToString(),
                    string.Empty,
                    (DateTime.Now - op_start).TotalSeconds.ToString());
            EventLogger.Instance.Log(itemEvent);
        }

        /// <summary>
        /// WlanDisConnected is raised on every call. The connection is closed out only when the
        /// policy holds and an SSID is being tracked.
        /// </summary>
        public void OnWlanMsmDisconnected()
        {
            DateTime op_start = DateTime.Now;
            WlanDisConnected?.Invoke(this, null);
            if (SystemPolicy && _currentNetworkSsid != string.Empty)
            {
                WiFiAssessmentChanged?.Invoke(this, null);
                _notificationAndUserDataManager.NetworkDisconnected(_currentNetworkSsid);
                // Clearing both fields lets the next connect to the same SSID pass
                // TrySetCurrentNetworkSsid again.
                _currentNetworkSsid = string.Empty;
                _currentNetworkBssid = string.Empty;
            }
            else
            {
                LogUtil.Logger.Info("current ssid is empty");
            }

            UserEvent itemEvent = EventFactory.CreateTaskActionEvent(
                    "msm-Disconnected",
                    "event",
                    string.Empty,
                    string.Empty,
                    0.ToString(),
                    string.Empty,
                    (DateTime.Now - op_start).TotalSeconds.ToString());
            EventLogger.Instance.Log(itemEvent);
        }

        /// <summary>
        /// Only logs. No action is taken on resume.
        /// </summary>
        public void OnPowerResumeAutomaticEvent()
        {
            LogUtil.Logger.Info("Send resume automatic event (18), check SDK running status");
        }

        /// <summary>
        /// Logs a login event carrying the current preference, policy, support, enabled and
        /// location flags. IsSupported runs its WMI query as part of building the event.
        /// </summary>
        public void OnSystemEventUserLogin()
        {
            DateTime op_start = DateTime.Now;
            LogUtil.Logger.Info("OnSystemEventUserLogin invoked");

            UserEvent itemEvent = EventFactory.CreateTaskActionEvent(
                    "User-login",
                    "event",
                    string.Empty,
                    string.Empty,
                    0.ToString(),
                    string.Format(
                        EventFactory.Constants.TaskResultDescFormatForUserLogin,
                        UserPreference,
                        SystemPolicy,
                        IsSupported,
                        IsEnabled,
                        RequireLocationPermission),
                    (DateTime.Now - op_start).TotalSeconds.ToString());
            EventLogger.Instance.Log(itemEvent);
        }

        /// <summary>
        /// Same flags and format as the login event, under a different event name.
        /// </summary>
        public void OnSystemEventSessionUnlock()
        {
            DateTime op_start = DateTime.Now;
            LogUtil.Logger.Info("OnSystemEventSessionUnlock invoked");

            UserEvent itemEvent = EventFactory.CreateTaskActionEvent(
                    "SessionUnlock",
                    "event",
                    string.Empty,
                    string.Empty,
                    0.ToString(),
                    string.Format(
                        EventFactory.Constants.TaskResultDescFormatForUserLogin,
                        UserPreference,
                        SystemPolicy,
                        IsSupported,
                        IsEnabled,
                        RequireLocationPermission),
                    (DateTime.Now - op_start).TotalSeconds.ToString());
            EventLogger.Instance.Log(itemEvent);
        }

        /// <summary>
        /// Decides whether to show the promote toast now and when the timer should next fire. If it
        /// is due before 11:00, the first fire is today at 11:00. Otherwise the toast shows now if
        /// due, and the next fire is Interval minutes away when a positive interval is stored, or
        /// else 11:00 tomorrow.
        /// </summary>
        public void PopupPromoteToastIfNecessary()
        {
            DateTime triggerTime;
            DateTime now = System.DateTime.Now;
            int hour = now.Hour;
            triggerTime = DateTime.Now;
            bool isTimeToPopupPromoteToast = CheckIfNeedPopupPromoteToast();

            // AutoReset is true so the timer keeps firing. TimerElapsed recomputes Interval after
            // each fire.
            this._promoteToastTimer = new System.Timers.Timer { AutoReset = true, Enabled = true };

            // Both operands are already-computed bools, so the non-short-circuit & gives the same
            // result as &&.
            if (hour < 11 & isTimeToPopupPromoteToast)
            {
                now = DateTime.Now;
                int Year = now.Year;
                now = DateTime.Now;
                int Month = now.Month;
                now = DateTime.Now;
                // Rebuilds today's date at midnight, so adding 11 hours gives 11:00 today. Called
                // at 09:30, the interval below becomes 90 minutes, which is 5,400,000 ms.
                now = new DateTime(Year, Month, now.Day);
                triggerTime = now.AddHours(11);
            }
            else
            {
                if (isTimeToPopupPromoteToast)
                {
                    this.PopupToast();
                }

                PromoteToastState promoteToastTriggerState = _userDataAgent.GetPromoteToastState();

                // A stored positive interval takes priority over the daily 11:00 slot. For
                // example, 30 gives a fire 30 minutes from now.
                if (promoteToastTriggerState.Interval != null && promoteToastTriggerState.Interval > 0)
                {
                    now = DateTime.Now;
                    triggerTime = now.AddMinutes((double)promoteToastTriggerState.Interval);
                }
                else
                {
                    // At 14:00 this yields 11:00 tomorrow, 21 hours ahead, which is 75,600,000 ms.
                    now = DateTime.Now;
                    int Year = now.Year;
                    now = DateTime.Now;
                    int Month = now.Month;
                    now = DateTime.Now;
                    now = new DateTime(Year, Month, now.Day);
                    now = now.AddDays(1);
                    triggerTime = now.AddHours(11);
                }
            }

            this._promoteToastTimer.Interval = triggerTime.Subtract(DateTime.Now).TotalMilliseconds;

            // The handler is attached only after Interval is set.
            this._promoteToastTimer.Elapsed += TimerElapsed;
        }

        /// <summary>
        /// Timer callback. It shows the toast if due, then reschedules with the same
        /// interval-or-11:00-tomorrow rule as the afternoon branch of PopupPromoteToastIfNecessary.
        /// </summary>
        public void TimerElapsed(object sender, ElapsedEventArgs e)
        {
            if (CheckIfNeedPopupPromoteToast())
            {
                PopupToast();
            }

            DateTime triggerTime = DateTime.Now;
            PromoteToastState promoteToastTriggerState = _userDataAgent.GetPromoteToastState();

            // The interval is read again on each fire, so a change to the stored value takes
            // effect at the next reschedule.
            if (promoteToastTriggerState.Interval != null && promoteToastTriggerState.Interval > 0)
            {
                triggerTime = DateTime.Now.AddMinutes((double)promoteToastTriggerState.Interval);
            }
            else
            {
                int Year = DateTime.Now.Year;
                int Month = DateTime.Now.Month;
                DateTime newNow = new DateTime(Year, Month, DateTime.Now.Day);
                newNow = newNow.AddDays(1);
                triggerTime = newNow.AddHours(11);
            }

            // Setting Interval restarts the countdown from this moment.
            this._promoteToastTimer.Interval = triggerTime.Subtract(DateTime.Now).TotalMilliseconds;
        }

        /// <summary>
        /// Due when no promote time is stored, when the stored time lies in the future, or when it
        /// falls on an earlier calendar day than today. A toast already shown earlier today makes
        /// it false.
        /// </summary>
        public bool CheckIfNeedPopupPromoteToast()
        {
            try
            {
                // .Value throws when no time is stored. The catch below turns that, and any other
                // failure, into "due".
                DateTime promoteTime = _userDataAgent.GetPromoteToastState().PromoteTime.Value;
                // A future timestamp, for example after the clock moves back, is cleared and
                // counted as due.
                if (promoteTime > DateTime.Now)
                {
                    _userDataAgent.SavePromoteToastState(new PromoteToastState { PromoteTime = null });

                    return true;
                }

                // Comparing day-month-year strings ignores the time of day. A toast shown at 23:50
                // yesterday compared at 00:05 today gives different strings, so the toast is due.
                string lastDate = promoteTime.ToString("dd-MM-yyyy");
                string todayDate = DateTime.Now.ToString("dd-MM-yyyy");

                return !lastDate.Equals(todayDate);
            }
            catch
            {
                return true;
            }
        }

        /// <summary>
        /// Shuts down the shared state agent, the event logger and the manager's thread, in that
        /// order.
        /// </summary>
        public void UnloadPlugin()
        {
            LogUtil.Logger.Info("prepare to quit Addin");
            StateAgent.Instance.Dispose();
            EventLogger.Instance.Stop();

            NotificationAndUserDataManager.Instance.CloseThread();
        }

        /// <summary>
        /// Native power callback. For the suspend type it calls AddinEnvironment.Exit on a
        /// thread-pool task, so the callback returns 0 without waiting for it.
        /// </summary>
        private static uint DeviceNotifyCallback(IntPtr context, uint type, IntPtr setting)
        {
            LogUtil.Logger.Info(string.Format("Device notify callback called: type:{0}", type));

            if (type == PowerBroadcastSuspend)
            {
                LogUtil.Logger.Info("Addin exit wase called!");
                Task.Run(() =>
                {
                    AddinEnvironment.Exit();
                });
            }
            return 0;
        }

        /// <summary>
        /// Formats the five byte fields as two-digit upper-case hex joined by colons. Bytes 0x0A,
        /// 0x1B, 0x2C, 0x3D, 0x4E give "0A:1B:2C:3D:4E".
        /// </summary>
        private static string GetStringForBSSID(PInvokeHelperNativeMethods.DOT11_MAC_ADDRESS macAddress)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(macAddress.One.ToString("X2"));
            sb.Append(":");
            sb.Append(macAddress.Two.ToString("X2"));
            sb.Append(":");
            sb.Append(macAddress.Three.ToString("X2"));
            sb.Append(":");
            sb.Append(macAddress.Four.ToString("X2"));
            sb.Append(":");
            sb.Append(macAddress.Five.ToString("X2"));
            return sb.ToString();
        }

        /// <summary>
        /// Decodes only the first USSIDLength bytes of the buffer as UTF-8. Invalid byte sequences
        /// become replacement characters rather than throwing.
        /// </summary>
        private static string GetStringForSSID(PInvokeHelperNativeMethods.DOT11_SSID ssid)
        {
            return Encoding.UTF8.GetString(ssid.UcSSID, 0, (int)ssid.USSIDLength);
        }

        /// <summary>
        /// Compare-and-set under a lock: it returns true only when the SSID actually changes, so
        /// two threads reporting the same new network cannot both record it. The comparison is
        /// case-sensitive.
        /// </summary>
        private bool TrySetCurrentNetworkSsid(string ssid)
        {
            lock (_lockObj_currentNetworkSsid)
            {
                if (_currentNetworkSsid == ssid)
                {
                    return false;
                }

                _currentNetworkSsid = ssid;
                return true;
            }
        }

        /// <summary>
        /// Records the scanner's current connection after a state change. Unlike the connect path,
        /// it sets _currentNetworkSsid directly, without the lock or a same-SSID check. Guid.Parse
        /// throws on a malformed interface GUID, and that failure, like any other, is caught and
        /// logged.
        /// </summary>
        private void CheckWiFiConnectionAndRecord()
        {
            try
            {
                if (!AllowScanWifi)
                {
                    return;
                }

                WlanResult wlanResult = WiFiManager.GetWlanResultAsync().Result;
                if (wlanResult?.Network != null)
                {
                    _currentNetworkSsid = wlanResult.Network.Ssid;
                    // The assessment here comes from the scan result itself rather than from
                    // WiFiNetworks.
                    _notificationAndUserDataManager.NetworkConnected(
                        wlanResult.Network.Ssid,
                        wlanResult.Network.Assessment,
                        Guid.Parse(wlanResult.Network.InterfaceGuid));
                    Interlocked.Increment(ref _wifiConnectionCheckCount);
                }
            }
            catch (Exception e)
            {
                LogUtil.Logger.Error(e.Message);
            }
        }

        /// <summary>
        /// Shows the promote2 toast for the tracked SSID and stamps the promote time. Each step has
        /// its own try, so the time is saved even when the popup throws. That stamp makes
        /// CheckIfNeedPopupPromoteToast return false for the rest of the day.
        /// </summary>
        private void PopupToast()
        {
            try
            {
                _notificationAgent.PopupPromoteToEnable2Notification(_currentNetworkSsid);
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("Failed to popup learn more toast " + ex.Message);
            }

            try
            {
                _userDataAgent.SavePromoteToastState(new PromoteToastState { PromoteTime = DateTime.Now });
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("Failed to save learn more toast state " + ex.Message);
            }
        }

        /// <summary>
        /// Neutral and SlightlyAbnormal map to Green, Abnormal and Suspicious to Yellow, and
        /// HighlySuspicious to Red. A null or unlisted value throws, so callers check for null
        /// first.
        /// </summary>
        private AssessmentLevel Assessment2AssessmentLevel(Assessment? assessment)
        {
            switch (assessment)
            {
                case RenveVel.PayloadTypes.Assessment.Neutral:
                case RenveVel.PayloadTypes.Assessment.SlightlyAbnormal:
                    return AssessmentLevel.Green;
                case RenveVel.PayloadTypes.Assessment.Abnormal:
                case RenveVel.PayloadTypes.Assessment.Suspicious:
                    return AssessmentLevel.Yellow;
                case RenveVel.PayloadTypes.Assessment.HighlySuspicious:
                    return AssessmentLevel.Red;
                default:
                    throw new ArgumentOutOfRangeException("Unknown argument value: " + assessment.ToString());
            }
        }

        /// <summary>
        /// Blocks on the scan while holding _lockObj_handleWlanResult. A second caller waits, then
        /// runs its own scan. It is called on a thread-pool task from OnWlanMsmConnected.
        /// </summary>
        private void GetWlanResult()
        {
            if (!AllowScanWifi)
            {
                return;
            }

            lock (_lockObj_handleWlanResult)
            {
                LogUtil.Logger.Info("GetWlanResult triggered");
                Task<WlanResult> task = WiFiManager.GetWlanResultAsync();
                task.Wait();
                HandleWlanResult(task.Result);
            }
        }

        /// <summary>
        /// Turns a scan result into level toasts, an assessment update and history and telemetry
        /// events. It acts only when the preference is on and a network is connected.
        /// </summary>
        private void HandleWlanResult(WlanResult wlanResult)
        {
            if (wlanResult == null)
            {
                return;
            }

            DateTime op_start = DateTime.Now;
            string securityused = string.Empty;
            if (UserPreference && wlanResult.Network != null)
            {
                LogUtil.Logger.Info("current ssid: " + _currentNetworkSsid
                           + ", ssid from WlanResult: " + wlanResult.Network.Ssid
                           + ", Assessment from WlanResult:" + wlanResult.Network.Assessment?.ToString());

                // A result is accepted only for the tracked SSID, compared ignoring case, and only
                // if it differs from the last accepted network. A repeated identical scan is
                // dropped.
                if (string.Equals(_currentNetworkSsid, wlanResult.Network.Ssid, StringComparison.InvariantCultureIgnoreCase)
                    && !_previousScannedNetwork.Equals(wlanResult.Network))
                {
                    // Updated before processing, so a later identical result is dropped even if a
                    // step below throws.
                    _previousScannedNetwork = wlanResult.Network;
                    // Explanations are joined with "/". [EvilTwin, CaptivePortal] gives
                    // "EvilTwin/CaptivePortal" after the trailing slash is trimmed.
                    for (int i = 0; i < wlanResult.Network.Explanations.Count; i++)
                    {
                        securityused = securityused + wlanResult.Network.Explanations[i].ToString() + "/";
                    }

                    securityused = securityused.TrimEnd(new char[] { '/' });

                    // Level toasts go out only when the installation check passes. The assessment
                    // update below happens either way.
                    if (VantageInstallationChecker.IsVantageInstalled())
                    {
                        NetworkAssessment networkAssessment = Network2NetworkAssessment(wlanResult.Network, true);
                        LogUtil.Logger.Info("Api_WlanResultUpdated: wifi: " + networkAssessment.WiFiName + " updated");

                        // A null assessment switches on null and hits default, so no level toast
                        // is sent.
                        switch (wlanResult.Network.Assessment != null ? networkAssessment.AssessmentLevel.Item1 : (AssessmentLevel?)null)
                        {
                            case AssessmentLevel.Green:
                                _notificationAndUserDataManager.GreenNetworkConnected(networkAssessment.WiFiName);
                                break;
                            case AssessmentLevel.Yellow:
                                _notificationAndUserDataManager.YellowNetworkConnected(networkAssessment.WiFiName);
                                break;
                            case AssessmentLevel.Red:
                                _notificationAndUserDataManager.RedNetworkConnected(networkAssessment.WiFiName);
                                break;
                            default:
                                break;
                        }
                    }

                    // The explanations are copied into a new list before being handed to the
                    // manager.
                    List<Explanation> explanations = new List<Explanation>();
                    wlanResult.Network.Explanations.ForEach(o => explanations.Add(o));
                    _notificationAndUserDataManager.NetworkAssessmentUpdated(
                        wlanResult.Network.Ssid,
                        wlanResult.Network.Assessment,
                        explanations);
                    // Raised for accepted results only. Dropped results go to the else branch and
                    // raise nothing.
                    WiFiHistoryChanged?.Invoke(this, null);
                    UserEvent itemEvent = EventFactory.CreateTaskActionEvent(
                            "AssessmentUpdated",
                            "event",
                            "AssessmentUpdated",
                            string.Empty,
                            0.ToString(),
                            string.Format(
                                EventFactory.Constants.TaskResultDescFormatForAssessmentUpdated,
                                wlanResult.Network?.Ssid,
                                wlanResult.Network?.Assessment.ToString(),
                                wlanResult.ScanNetworks.Count),
                            (DateTime.Now - op_start).TotalSeconds.ToString());
                    EventLogger.Instance.Log(itemEvent);
                }
                else
                {
                    LogUtil.Logger.Info("Drop this WlanResult, no need to popup toast!");
                }

                // This summary is logged for both accepted and dropped results. For a dropped
                // result, securityused is still empty.
                string networkSsid = wlanResult.Network != null ? wlanResult.Network.Ssid : "N/A";
                // Assessment2AssessmentLevel throws for a null or unknown assessment, so a null
                // assessment is reported as "N/A".
                string assessmentLevel = wlanResult.Network?.Assessment != null ? _stringResourceAgent.GetString(Assessment2AssessmentLevel(wlanResult.Network.Assessment).ToString()).ToUpper() : "N/A";
                // A null nullable assessment prints as an empty string here.
                string assessment = wlanResult.Network != null ? wlanResult.Network.Assessment.ToString() : "N/A";
                string explaintation = wlanResult.Network != null ? securityused : "N/A";
                LogUtil.Logger.Info($"AssessmentUpdated: Network={networkSsid} Level={assessmentLevel} Assessment={assessment} Explaintation={explaintation}, ScanNetwork count={wlanResult.ScanNetworks.Count}");
            }
        }

        /// <summary>
        /// Registers DeviceNotifyCallback for suspend and resume notifications. A non-zero return
        /// is logged with the last Win32 error, and exceptions from the native call are logged too.
        /// Neither aborts construction.
        /// </summary>
        private void RegisterPowerNotificationEvent()
        {
            _deviceNotifyCallback = DeviceNotifyCallback;
            _recipient = new PInvokeHelperNativeMethods.DEVICE_NOTIFY_SUBSCRIBE_PARAMETERS
            {
                Callback = Marshal.GetFunctionPointerForDelegate(_deviceNotifyCallback),
                Context = IntPtr.Zero
            };
            // Starts as zero. On success the native call writes the registration handle into it.
            _registrationHandle = new IntPtr();
            try
            {
                if (PInvokeHelperNativeMethods.PowerRegisterSuspendResumeNotification(
                    DeviceNotifyCallbackType,
                    ref _recipient,
                    ref _registrationHandle) != 0)
                {
                    LogUtil.Logger.Info(string.Format(
                    "Error registering for power notifications: {0}",
                    Marshal.GetLastWin32Error()));
                }
                else
                {
                    LogUtil.Logger.Info("Successfully Registered for power notifications!");
                }
            }
            catch (Exception exception)
            {
                LogUtil.Logger.Error("Failed to register for power notification: " + exception.Message);
            }
        }

        /// <summary>
        /// All five state-agent change events route here, whatever their sender or arguments.
        /// </summary>
        private void StateAgent_StateChanged(object sender, EventArgs e)
        {
            HandleStateChangeEvent();
        }

        /// <summary>
        /// Takes a fresh snapshot and, if any of the seven compared flags differs from the stored
        /// one, replaces it, updates the manager and the smart switch, and raises events. The
        /// location tuples are not compared.
        /// </summary>
        private void HandleStateChangeEvent()
        {

            WiFiSecurityState newState = new WiFiSecurityState()
            {
                UserPreference = UserPreference,
                HasEverUsed = HasEverUsed,
                SystemPolicy = SystemPolicy,
                IsSupported = IsSupported,
                IsEnabled = IsEnabled,
                RequireLocationPermission = RequireLocationPermission,
                SmartSwitch = _stateAgent.GetSwitchStatus(),
                LocationPermission = new Tuple<LocationPermission?, LocationPermission?, LocationPermission?, LocationPermission?, LocationPermission?>(
                LocationPermission.Allow,
                LocationPermission.Allow,
                LocationPermission.Allow,
                LocationPermission.Allow,
                LocationPermission.Allow),
                        LocationPermissionPerApp = new Tuple<LocationPermission?, LocationPermission?, LocationPermission?>(
                        LocationPermission.Allow,
                        LocationPermission.Allow,
                        LocationPermission.Allow),
            };

            // The unlocked check skips taking the lock when nothing changed. The same test is
            // repeated inside the lock because another thread may have stored this same state in
            // the meantime.
            if (_oldWiFiSecurityState == null || (
               !_oldWiFiSecurityState.UserPreference.Equals(newState.UserPreference)
               || !_oldWiFiSecurityState.HasEverUsed.Equals(newState.HasEverUsed)
               || !_oldWiFiSecurityState.SystemPolicy.Equals(newState.SystemPolicy)
               || !_oldWiFiSecurityState.IsSupported.Equals(newState.IsSupported)
               || !_oldWiFiSecurityState.IsEnabled.Equals(newState.IsEnabled)
               || !_oldWiFiSecurityState.RequireLocationPermission.Equals(newState.RequireLocationPermission)
               || !_oldWiFiSecurityState.SmartSwitch.Equals(newState.SmartSwitch)))
            {
                lock (_lockObj_oldWiFiSecurityState)
                {
                    if (_oldWiFiSecurityState == null || (
                       !_oldWiFiSecurityState.UserPreference.Equals(newState.UserPreference)
                       || !_oldWiFiSecurityState.HasEverUsed.Equals(newState.HasEverUsed)
                       || !_oldWiFiSecurityState.SystemPolicy.Equals(newState.SystemPolicy)
                       || !_oldWiFiSecurityState.IsSupported.Equals(newState.IsSupported)
                       || !_oldWiFiSecurityState.IsEnabled.Equals(newState.IsEnabled)
                       || !_oldWiFiSecurityState.RequireLocationPermission.Equals(newState.RequireLocationPermission)
                       || !_oldWiFiSecurityState.SmartSwitch.Equals(newState.SmartSwitch)))
                    {
                        var oldState = _oldWiFiSecurityState;
                        // Stored before any listener runs, so a nested state event during the
                        // calls below compares against the new state.
                        _oldWiFiSecurityState = newState;
                        // The session state carries five of the flags. HasEverUsed and SmartSwitch
                        // are not included.
                        SessionState sessionState = new SessionState()
                        {
                            UserPreference = newState.UserPreference,
                            SystemPolicy = newState.SystemPolicy,
                            IsSupported = newState.IsSupported,
                            IsEnabled = newState.IsEnabled,
                            RequireLocationPermission = newState.RequireLocationPermission,
                        };
                        _notificationAndUserDataManager.SessionStateChanged(sessionState);
                        // AllowScanWifi is re-read live here, including its WMI query, rather than
                        // derived from newState.
                        bool actualSwitchstatus = AllowScanWifi && (bool)(newState.SmartSwitch);
                        _smartSwitchAgent.SetActualSwitchStatus(actualSwitchstatus);

                        // Raised synchronously inside the lock. The refresh work below runs on
                        // thread-pool tasks.
                        WiFiSecurityStateChanged?.Invoke(
                                this,
                                new WiFiSecurityStateEventArgs(oldState, newState));

                        // The history event fires only after the connection refresh finishes, so
                        // listeners see the recorded connection.
                        Task.Run(() =>
                        {
                            CheckWiFiConnectionAndRecord();
                            WiFiHistoryChanged?.Invoke(this, null);
                        });

                        // Independent of the task above, so the assessment event can fire before
                        // the connection is recorded.
                        Task.Run(() =>
                        {
                            WiFiAssessmentChanged?.Invoke(this, null);
                        });
                    }
                }
            }

        }

        /// <summary>
        /// Builds the UI model for one network. The start time is written in sortable "s" form such
        /// as yyyy-MM-ddTHH:mm:ss, or left empty when it is DateTime.MinValue. The level is set
        /// only when an assessment exists.
        /// </summary>
        private NetworkAssessment Network2NetworkAssessment(Network network, bool isConnected)
        {
            NetworkAssessment networkAssessment = new NetworkAssessment
            {
                WiFiName = network.Ssid,
                IsConnected = isConnected
            };
            if (!network.StartTime.Equals(DateTime.MinValue))
            {
                networkAssessment.ConnectedTime = network.StartTime.ToString("s");
            }
            else
            {
                networkAssessment.ConnectedTime = string.Empty;
            }

            // With no assessment the level keeps the model's default value. Explanations are still
            // listed below, unlike in Network2NetworkHistory.
            if (network.Assessment != null)
            {
                AssessmentLevel assessmentLevel = Assessment2AssessmentLevel(network.Assessment);
                networkAssessment.AssessmentLevel = new Tuple<AssessmentLevel, string>(
                        assessmentLevel,
                        _stringResourceAgent.GetString(assessmentLevel.ToString()));
            }
            // Each known explanation is paired with its localized text, looked up by the enum
            // name. A value not listed in the switch is skipped.
            foreach (Explanation explanation in network.Explanations)
            {
                switch (explanation)
                {
                    case Explanation.ArpSpoofing:
                        networkAssessment.AssessmentReasons.Add(
                        new Tuple<Explanation, string>(
                            Explanation.ArpSpoofing,
                            _stringResourceAgent.GetString(Explanation.ArpSpoofing.ToString())));
                        break;
                    case Explanation.CaptivePortal:
                        networkAssessment.AssessmentReasons.Add(
                        new Tuple<Explanation, string>(
                            Explanation.CaptivePortal,
                            _stringResourceAgent.GetString(Explanation.CaptivePortal.ToString())));
                        break;
                    case Explanation.DeviceSignature:
                        networkAssessment.AssessmentReasons.Add(
                        new Tuple<Explanation, string>(
                            Explanation.DeviceSignature,
                            _stringResourceAgent.GetString(Explanation.DeviceSignature.ToString())));
                        break;
                    case Explanation.EapCredentials:
                        networkAssessment.AssessmentReasons.Add(
                        new Tuple<Explanation, string>(
                            Explanation.EapCredentials,
                            _stringResourceAgent.GetString(Explanation.EapCredentials.ToString())));
                        break;
                    case Explanation.EvilTwin:
                        networkAssessment.AssessmentReasons.Add(
                        new Tuple<Explanation, string>(
                            Explanation.EvilTwin,
                            _stringResourceAgent.GetString(Explanation.EvilTwin.ToString())));
                        break;
                    case Explanation.Honeypot:
                        networkAssessment.AssessmentReasons.Add(
                        new Tuple<Explanation, string>(
                            Explanation.Honeypot,
                            _stringResourceAgent.GetString(Explanation.Honeypot.ToString())));
                        break;
                    case Explanation.HoneypotPnl:
                        networkAssessment.AssessmentReasons.Add(
                        new Tuple<Explanation, string>(
                            Explanation.HoneypotPnl,
                            _stringResourceAgent.GetString(Explanation.HoneypotPnl.ToString())));
                        break;
                    case Explanation.HttpsCertificateProxy:
                        networkAssessment.AssessmentReasons.Add(
                        new Tuple<Explanation, string>(
                            Explanation.HttpsCertificateProxy,
                            _stringResourceAgent.GetString(Explanation.HttpsCertificateProxy.ToString())));
                        break;
                    case Explanation.HttpsSslStripping:
                        networkAssessment.AssessmentReasons.Add(
                        new Tuple<Explanation, string>(
                            Explanation.HttpsSslStripping,
                            _stringResourceAgent.GetString(Explanation.HttpsSslStripping.ToString())));
                        break;
                    case Explanation.IcmpRedirect:
                        networkAssessment.AssessmentReasons.Add(
                        new Tuple<Explanation, string>(
                            Explanation.IcmpRedirect,
                            _stringResourceAgent.GetString(Explanation.IcmpRedirect.ToString())));
                        break;
                    case Explanation.IpSpoofing:
                        networkAssessment.AssessmentReasons.Add(
                        new Tuple<Explanation, string>(
                            Explanation.IpSpoofing,
                            _stringResourceAgent.GetString(Explanation.IpSpoofing.ToString())));
                        break;
                    case Explanation.NetworkSignature:
                        networkAssessment.AssessmentReasons.Add(
                        new Tuple<Explanation, string>(
                            Explanation.NetworkSignature,
                            _stringResourceAgent.GetString(Explanation.NetworkSignature.ToString())));
                        break;
                    case Explanation.OpenSecurityProtocol:
                        networkAssessment.AssessmentReasons.Add(
                        new Tuple<Explanation, string>(
                            Explanation.OpenSecurityProtocol,
                            _stringResourceAgent.GetString(Explanation.OpenSecurityProtocol.ToString())));
                        break;
                    case Explanation.SevereEvilTwin:
                        networkAssessment.AssessmentReasons.Add(
                        new Tuple<Explanation, string>(
                            Explanation.SevereEvilTwin,
                            _stringResourceAgent.GetString(Explanation.SevereEvilTwin.ToString())));
                        break;
                    case Explanation.WlanSignature:
                        networkAssessment.AssessmentReasons.Add(
                        new Tuple<Explanation, string>(
                            Explanation.WlanSignature,
                            _stringResourceAgent.GetString(Explanation.WlanSignature.ToString())));
                        break;
                }
            }
            return networkAssessment;
        }

        /// <summary>
        /// Builds a history entry that keeps the raw start time as a DateTime instead of formatting
        /// it as Network2NetworkAssessment does.
        /// </summary>
        private NetworkHistory Network2NetworkHistory(Network network)
        {
            NetworkHistory networkHistory = new NetworkHistory
            {
                WiFiName = network.Ssid,

                ConnectedTime = network.StartTime
            };
            // A network with no assessment keeps the default level and an empty reason list.
            // This method never throws on a null assessment.
            if (network.Assessment != null)
            {
                AssessmentLevel assessmentLevel = Assessment2AssessmentLevel(network.Assessment.Value);
                networkHistory.AssessmentLevel = new Tuple<AssessmentLevel, string>(
                    assessmentLevel,
                    _stringResourceAgent.GetString(assessmentLevel.ToString()));
                // Explanations are added only when an assessment exists, using the same name-keyed
                // lookup as the assessment conversion.
                foreach (Explanation explanation in network.Explanations)
                {
                    switch (explanation)
                    {
                        case Explanation.ArpSpoofing:
                            networkHistory.AssessmentReasons.Add(
                                new Tuple<Explanation, string>(
                                    Explanation.ArpSpoofing,
                                    _stringResourceAgent.GetString(Explanation.ArpSpoofing.ToString())));
                            break;
                        case Explanation.CaptivePortal:
                            networkHistory.AssessmentReasons.Add(
                                new Tuple<Explanation, string>(
                                    Explanation.CaptivePortal,
                                    _stringResourceAgent.GetString(Explanation.CaptivePortal.ToString())));
                            break;
                        case Explanation.DeviceSignature:
                            networkHistory.AssessmentReasons.Add(
                                new Tuple<Explanation, string>(
                                    Explanation.DeviceSignature,
                                    _stringResourceAgent.GetString(Explanation.DeviceSignature.ToString())));
                            break;
                        case Explanation.EapCredentials:
                            networkHistory.AssessmentReasons.Add(
                                new Tuple<Explanation, string>(
                                    Explanation.EapCredentials,
                                    _stringResourceAgent.GetString(Explanation.EapCredentials.ToString())));
                            break;
                        case Explanation.EvilTwin:
                            networkHistory.AssessmentReasons.Add(
                                new Tuple<Explanation, string>(
                                    Explanation.EvilTwin,
                                    _stringResourceAgent.GetString(Explanation.EvilTwin.ToString())));
                            break;
                        case Explanation.Honeypot:
                            networkHistory.AssessmentReasons.Add(
                                new Tuple<Explanation, string>(
                                    Explanation.Honeypot,
                                    _stringResourceAgent.GetString(Explanation.Honeypot.ToString())));
                            break;
                        case Explanation.HoneypotPnl:
                            networkHistory.AssessmentReasons.Add(
                                new Tuple<Explanation, string>(
                                    Explanation.HoneypotPnl,
                                    _stringResourceAgent.GetString(Explanation.HoneypotPnl.ToString())));
                            break;
                        case Explanation.HttpsCertificateProxy:
                            networkHistory.AssessmentReasons.Add(
                                new Tuple<Explanation, string>(
                                    Explanation.HttpsCertificateProxy,
                                    _stringResourceAgent.GetString(Explanation.HttpsCertificateProxy.ToString())));
                            break;
                        case Explanation.HttpsSslStripping:
                            networkHistory.AssessmentReasons.Add(
                                new Tuple<Explanation, string>(
                                    Explanation.HttpsSslStripping,
                                    _stringResourceAgent.GetString(Explanation.HttpsSslStripping.ToString())));
                            break;
                        case Explanation.IcmpRedirect:
                            networkHistory.AssessmentReasons.Add(
                                new Tuple<Explanation, string>(
                                    Explanation.IcmpRedirect,
                                    _stringResourceAgent.GetString(Explanation.IcmpRedirect.ToString())));
                            break;
                        case Explanation.IpSpoofing:
                            networkHistory.AssessmentReasons.Add(
                                new Tuple<Explanation, string>(
                                    Explanation.IpSpoofing,
                                    _stringResourceAgent.GetString(Explanation.IpSpoofing.ToString())));
                            break;
                        case Explanation.NetworkSignature:
                            networkHistory.AssessmentReasons.Add(
                                new Tuple<Explanation, string>(
                                    Explanation.NetworkSignature,
                                    _stringResourceAgent.GetString(Explanation.NetworkSignature.ToString())));
                            break;
                        case Explanation.OpenSecurityProtocol:
                            networkHistory.AssessmentReasons.Add(
                                new Tuple<Explanation, string>(
                                    Explanation.OpenSecurityProtocol,
                                    _stringResourceAgent.GetString(Explanation.OpenSecurityProtocol.ToString())));
                            break;
                        case Explanation.SevereEvilTwin:
                            networkHistory.AssessmentReasons.Add(
                                new Tuple<Explanation, string>(
                                    Explanation.SevereEvilTwin,
                                    _stringResourceAgent.GetString(Explanation.SevereEvilTwin.ToString())));
                            break;
                        case Explanation.WlanSignature:
                            networkHistory.AssessmentReasons.Add(
                                new Tuple<Explanation, string>(
                                    Explanation.WlanSignature,
                                    _stringResourceAgent.GetString(Explanation.WlanSignature.ToString())));
                            break;
                    }
                }
            }
            return networkHistory;
        }

        /// <summary>
        /// Handler the manager calls to ask whether the promote2 toast is wanted. It returns true
        /// exactly when AllowScanWifi is false.
        /// </summary>
        private bool NotificationAndUserDataManager_NeedToPopupPromote2Toast()
        {
            if (AllowScanWifi)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Relays the scan-completion notice to WlanScanningCompleted listeners without other work.
        /// </summary>
        internal void OnWlanScanningCompleted()
        {
            WlanScanningCompleted?.Invoke(this, null);
        }
    }
}
