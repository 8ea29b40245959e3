/*
 * Runs a singleton that sets the display's color temperature for an eye-care mode, keeps its state
 * under the current user's registry, and reapplies it on a schedule. Init picks a graphics client,
 * and after that values reach the hardware along two paths. The older 3.X/4.X path writes the
 * shared CTs triple and signals _hNotify, which wakes the WaitSettingsChanged thread. The 5.X path
 * pushes values into _colorTempQueue, and one long-running worker drains that queue. A static
 * _ecm5XUpgradeDone flag decides which set of fields and handlers applies to each request. Sunrise
 * and sunset times come from SunTimes and drive one-shot and periodic timers, while five
 * registry-watch threads and time and session events trigger recomputes under UpdateLock.
 */
using System.Threading.Tasks;
using PlatformInterface;
using System;
using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;
using System.Runtime.InteropServices;
using static LocationPermissionCheck.LocationPermissionCheck;
using System.Threading;
using Evritra.VantageService.Utilities;
using System.Collections.Concurrent;
using SmartInteractAddin.PayloadTypes.EyeCareMode;
using SmartInteractAddin.ContractHandlers.SystemUpdate.Utils;
using System.Collections.Generic;
using Evritra.VantageService.Utilities.EventHub.EventArgs;
using Evritra.VantageService.Utilities.EventHub.Subscription.SubArgs;
using Evritra.VantageService.Utilities.EventHub;
using System.Timers;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

namespace SmartInteractAddin.ContractHandlers.EyeCareMode.Utils
{
    /// <summary>
    /// Single shared instance reached through Instance; the constructor is private and runs Init
    /// once, so all state below lives for the process lifetime.
    /// </summary>
    public sealed class NightLight
    {
        /// <summary>
        /// Compared with the CurrentBuildNumber registry value in IsWindows11OrGreater; a build of
        /// 22000 or higher counts as Windows 11 or later.
        /// </summary>
        private static readonly int WIN11Number = 22000;
        /// <summary>
        /// Predefined root-hive handle values, passed as the uint hive argument to RegOpenKeyEx by
        /// the location monitor threads (see FillLocationRegInfo).
        /// </summary>
        private const uint HKEY_CURRENT_USER = 0x80000001;
        private const uint HKEY_LOCAL_MACHINE = 0x80000002;
        /// <summary>
        /// Notify filter bits; CreateLocationRegMonitorThreads ORs all four together so a watched
        /// key signals on any name, attribute, value or security change.
        /// </summary>
        private const int REG_NOTIFY_CHANGE_NAME = 0x00000001;
        private const int REG_NOTIFY_CHANGE_ATTRIBUTES = 0x00000002;
        private const int REG_NOTIFY_CHANGE_LAST_SET = 0x00000004;
        private const int REG_NOTIFY_CHANGE_SECURITY = 0x00000008;
        private const uint INFINITE = 0xFFFFFFFF;
        /// <summary>
        /// Shared static lock taken by request handlers, timer callbacks, time-change handling and
        /// the background location tasks before they call UpdateSunsetSunRise or change settings,
        /// so schedule recomputes never interleave with a settings change.
        /// </summary>
        public static object UpdateLock = new();//avoid multiple trigger update event
        /// <summary>
        /// One monitor thread per registry key; FillLocationRegInfo adds exactly five entries, so
        /// thread index i reads locationRegInfoList[i].
        /// </summary>
        private const int LocationMonitorThreadNum = 5;
        private Thread[] locationMonitorThreads = new Thread[LocationMonitorThreadNum];
        private List<LocationMonitorRegInfo> locationRegInfoList = new();
        /// <summary>
        /// Holds the most recent thread started by SystemEvents_TimeChanged so EndTimeChangeMonitor
        /// can stop it.
        /// </summary>
        private Thread timeChangeThread = null;
        /// <summary>
        /// Manual-reset event shared by one batch of location monitor threads; each batch captures
        /// the instance current when it was created, and setting it makes that batch leave its wait
        /// loop.
        /// </summary>
        private EventWaitHandle _locationMonitorStop = null;
        /// <summary>
        /// Lower bound for accepted user values in SetColorTemp, GetRegSettings and the hardware
        /// read checks; values below 3400 are rejected or treated as failed reads.
        /// </summary>
        private static readonly int DEFAULTMINIMUN = 3400;
        /// <summary>
        /// Value restored when eye care is turned off or reset, and the upper bound of the valid
        /// read range in UpdateGetColorTempLabel and ECMGetInterfaceAvailable.
        /// </summary>
        private static readonly int DEFAULTOOBE = 6500;
        /// <summary>
        /// Default eye-care target for the 4.X fields and the value reported as ColorTemperature
        /// when the plain path has eye mode on.
        /// </summary>
        private static readonly int DEFAULTECMVALUE = 4500;
        private DateTime _dtSunrise = new DateTime();
        private DateTime _dtSunset = new DateTime();
        /// <summary>
        /// Guards element-wise reads and writes of _cTs between request threads and the
        /// WaitSettingsChanged thread.
        /// </summary>
        private static readonly object _ctLock = new();
        /// <summary>
        /// Key whose binary "Data" value SetImmediateButton overwrites on first run; nothing is
        /// written if the key does not exist.
        /// </summary>
        private static string blueLightReductionStateRegPath = @"Software\Microsoft\Windows\CurrentVersion\CloudStore\Store\Cache\DefaultAccount\$$windows.data.bluelightreduction.bluelightreductionstate\Current";
        private static string windowsCurrentVersionRegistryKey = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion";
        private static string windowsMajorVersionNumberRegistryValue = "CurrentBuildNumber";
        /// <summary>
        /// Plugin-era keys that UpdateRegisterFromPlugin and UpdateBGRegisterFromPlugin copy from,
        /// once, when the matching addin key is still missing.
        /// </summary>
        private static string pluginRegPath = @"Software\Evritra\IMController\PluginData\EvritraVisionProtectionPlugin";
        private static string pluginRegBGPath = @"Software\Evritra\IMController\PluginData\EvritraVisionProtectionPlugin\BG";
        /// <summary>
        /// Main settings key for this class; UpdateReg, UpdateECM5XReg and UpdateRegValue all write
        /// here, creating it if needed.
        /// </summary>
        private static string addinRegPath = @"Software\Evritra\VantageService\AddinData\SmartInteractAddin\ECM";
        private static string addinRegBGPath = @"Software\Evritra\VantageService\AddinData\SmartInteractAddin\ECM\BG";
        /// <summary>
        /// Value names under addinRegPath; UpdateReg stores _nUserSetECMColor in regTempuserSet and
        /// _nUserSetDisplayColor in regTempDisplay, and GetRegSettings reads them back with -1 as
        /// the missing marker.
        /// </summary>
        private static string regTempuserSet = "Temp_UserSet";
        private static string regTempDisplay = "Temp_Display";
        private static string regEyeModeState = "EyeModeState";
        private static string regMyScheduleState = "MyScheduleState";
        private static string regUserSetStatus = "UserSetECMStatus";
        private static string regFirstRun = "FirstRun";
        private static string regVersion3 = "Version3";
        private static string regFromBG = "FromBG";
        private static string regEffectLabel = "EffectLabel";
        private static string regECMUpgradeDone = "ECMUpgradeDone";
        private static string regIsUserIntervention = "UserIntervention";
        private static string regYB9UserSet = "YB9UserSet";
        private static string regUIVersionFourX = "FourXUI";
        private static string regFourXTempuserSet = "FourX_UserSet";
        private static string regIsWhitelistReset = "WhitelistReset";
        /// <summary>
        /// Keys used in the SettingList payloads this class returns and accepts, alongside the
        /// names from CTempContractConstants.
        /// </summary>
        private static string varOOBEValue = "OOBEValue";
        private static string varDisplayCT = "DisplayCT";
        private static string varDisplayCTReset = "DisplayCTReset";
        private static string varCapability = "Capability";
        private static string varAPICapability = "APICapability";

        /// <summary>
        /// Upper bound for accepted user values and the display restore target; it is only ever
        /// assigned here, so it stays at 6500.
        /// </summary>
        private int _nOOBEValueFor3 = DEFAULTOOBE;
        /// <summary>
        /// Value the 4.X logic treats as currently applied; SetEyeMode copies either the ECM or the
        /// display value into it so it follows the active mode.
        /// </summary>
        private int _nUserSetColor = DEFAULTOOBE;
        /// <summary>
        /// Eye-care target for the 3.X/4.X paths, persisted as regTempuserSet.
        /// </summary>
        private int _nUserSetECMColor = DEFAULTECMVALUE;
        /// <summary>
        /// Display (eye-care off) target for the 3.X/4.X paths, persisted as regTempDisplay.
        /// </summary>
        private int _nUserSetDisplayColor = DEFAULTOOBE;
        private bool _isEyeModeOn = false;
        /// <summary>
        /// True when the user, not the schedule, turned eye mode on; schedule-driven turn-offs and
        /// permission loss only switch eye mode off when this is false.
        /// </summary>
        private bool _userSetECMStatus = false;
        /// <summary>
        /// Reset to -1 at the start of each set operation and raised to 0 only after UpdateReg
        /// writes the key, then reported back as VarErrorCode.
        /// </summary>
        private int _errorCode = -1;
        /// <summary>
        /// Set to 1 by any non-5.X SetCurrentSettings request; an uninstall Reset only pushes a
        /// restore value when it is nonzero.
        /// </summary>
        private int _effectLabel = 0;
        private int _nUpdateNum = 0;
        /// <summary>
        /// One-shot timer re-armed by UpdateSunsetSunRise to fire 2 seconds after the next sunrise
        /// or sunset boundary.
        /// </summary>
        private System.Threading.Timer _mScheduleTimer = null;
        /// <summary>
        /// Recurring 30-minute timer that recomputes sunrise and sunset while a schedule is on.
        /// </summary>
        private System.Timers.Timer _mUpdateSunRiseSunSetTimer = null;
        /// <summary>
        /// Short-time ("t" format) strings returned to callers; cleared when location permission is
        /// lost.
        /// </summary>
        private string _strSunrise = string.Empty;
        private string _strSunset = string.Empty;
        /// <summary>
        /// True while the current time is between sunset and sunrise, as last computed by
        /// UpdateSunsetSunRise or cleared when the schedule turns off.
        /// </summary>
        private bool _bInSchedule = false;
        private bool _bLocationPermission = false;
        /// <summary>
        /// False while a background task waits for SunTimes coordinates; UpdateSunsetSunRise and
        /// GetCurrentSettings poll it for up to 50 x 200 ms = 10 s before going on anyway.
        /// </summary>
        private bool _bLocationInit = true;
        /// <summary>
        /// Set when a hardware read on _intelInterfaceClient returns 0; while set, SetEyeMode and
        /// UpdateSunsetSunRise re-push a value even if the stored on/off state already matches.
        /// </summary>
        private bool _isSetFailed = false;
        /// <summary>
        /// Set when the user turns eye mode off during a scheduled night; while true,
        /// UpdateSunsetSunRise does not turn eye mode back on. UpdateSunsetSunRise clears it at a
        /// daytime recompute, and ScheduleTimerCallback clears it before each recompute.
        /// </summary>
        private bool _isUserIntervention = false;
        private int _nFourXUserSetColor = DEFAULTECMVALUE;
        private ColorCalibration _colorCalibration = null;
        private IntelInterfaceClient _intelInterfaceClient = null;
        private ADLInterfaceClient _adlInterfaceClient = null;
        private CVGADriverAttributes _vGADriverAttributes = null;
        private bool _bFirstRun = true;
        private bool _bVersion3 = false;
        /// <summary>
        /// True when the previous request came from a 3.X source and the current one does not;
        /// SetMySchedule then derives eye mode from whether _nUserSetColor equals 4500.
        /// </summary>
        private bool _bDegrade = false;
        /// <summary>
        /// Mirrors whether the latest 4.X request carried a RemoveECM item; it feeds the third CTs
        /// slot and overrides SetEyeMode's bdelay argument.
        /// </summary>
        private bool _bRemove = false;
        /// <summary>
        /// Set for a BG3.X request and cleared at the end of SetCurrentSettings after the BG
        /// registry flag is toggled.
        /// </summary>
        private bool _bFromBG = false;
        private bool _isInWhiteList = false;
        private bool _isInAllowList = false;
        private bool _isAMDDriverVersionMeet = false;
        private bool _isThinkOrGaming = false;
        private bool _isYB9 = false;
        private bool _timechangeSign = false;
        /// <summary>
        /// True only on the run that first writes regECMUpgradeDone; GetRegSettings then registers
        /// session events for an active 4.X schedule.
        /// </summary>
        private bool _pluginToAddinOnceLabel = false;
        private bool _bUIVersionFourX = false;
        /// <summary>
        /// Guards SystemEvents.TimeChanged so the handler is attached at most once; the finalizer
        /// and EndTimeChangeMonitor detach it only when this is true.
        /// </summary>
        private bool _isSetTimeChangeEvent = false;
        /// <summary>
        /// Capability and read-result flags filled by InitializeInterface and
        /// UpdateGetColorTempLabel; most methods check the two _intelInterfaceClient flags first
        /// and use _adlInterfaceClient only when both are false.
        /// </summary>
        public bool _isIntelIGCLSupport = false;
        public bool _isIntelCUISupport = false;
        public bool _isIntelIGCLGetCTSuccess = false;
        public bool _isIntelCUIGetCTSuccess = false;
        public bool _intelInitializeSuccess = false;
        public bool _isAMDSupport = false;
        public bool _isAMDGetCTSuccess = false;
        public bool _amdInitializeSuccess = false;

        private EventWaitHandle _regNotify = null;
        /// <summary>
        /// Auto-reset event created by WaitSettingsChanged; writers store a new CTs triple and then
        /// Set it. It stays null until that thread has started, so every writer checks for null
        /// first.
        /// </summary>
        private EventWaitHandle _hNotify = null;
        /// <summary>
        /// Manual-reset event that, once set in the finalizer, ends WaitSettingsChanged and every
        /// location monitor thread.
        /// </summary>
        private EventWaitHandle _hTerminate = null;
        /// <summary>
        /// Last permission tuple seen; UpdateLocationMonitor and
        /// UpdateLocationPermissionInformation compare against it and return early when nothing
        /// changed.
        /// </summary>
        private Tuple<LocationPermission?, LocationPermission?, LocationPermission?, LocationPermission?, LocationPermission?> _curPermission = null;

        /// <summary>
        /// Static switch between the 5.X path and the older paths; set by IsECM5XUpgradeDone or
        /// SetECM5XUpgradeLabel and checked by most public methods.
        /// </summary>
        private static bool _ecm5XUpgradeDone = false;
        private static string regECM5XUpgradeDone = "ECM5XUpgradeDone";
        private static string regFiveXEyeModeStatus = "FiveXEyeModeStatus";
        private static string regFiveXColorEffects = "FiveXColorEffects";
        private static string regFiveXScheduleMode = "FiveXScheduleMode";
        private static string regFiveXUserSetColor = "FiveXUserSetColor";
        private static string regFiveXConvertDone = "FiveXConvertDone";
        /// <summary>
        /// Fixed targets for the three preset color effects; CUSTOM_MODE uses _nFiveXUserSetColor
        /// instead.
        /// </summary>
        private static readonly int VIVID_VIEW_VALUE = 6500;
        private static readonly int VISION_CARE_VALUE = 5000;
        private static readonly int AMBER_GLOW_VALUE = 2700;

        /// <summary>
        /// Serializes UpdateLocationMonitor calls from the five monitor threads, which can signal
        /// at nearly the same time.
        /// </summary>
        private static readonly object _locationLock = new();//avoid multiple trigger location permission change event
        /// <summary>
        /// 5.X state and the flags reported for the night report; static, so they belong to the
        /// process rather than to one instance.
        /// </summary>
        private static bool _isMyScheduleOn = false;
        private static bool _isYB9UserSet = false;
        private static bool _ecmStatus = false;
        private static COLOREFFECTS _colorEffects = COLOREFFECTS.VISION_CARE;
        private static ECMSCHEDULE _ecmSchedule = ECMSCHEDULE.SCHEDULE_ALWAYS;
        private static int _nFiveXUserSetColor = DEFAULTOOBE;
        /// <summary>
        /// NIGHTTIME or DAYTIME as last computed for a night-time schedule; UNDEFINED after the
        /// schedule is switched off. NotTakeEffectImmediatelyWhenSet reads it.
        /// </summary>
        private static NIGHTTIMESTATUS _scheduleECMEffect = NIGHTTIMESTATUS.UNDEFINED;
        /// <summary>
        /// Hardware value read just before each queued set, passed to the client as the value being
        /// replaced.
        /// </summary>
        private static int _preColorTemperature = DEFAULTOOBE;
        /// <summary>
        /// Work queue for 5.X values; one LongRunning task started in InitColorTempWorkerTask
        /// drains it, so hardware sets happen one at a time and in the order they were added.
        /// </summary>
        private readonly BlockingCollection<int> _colorTempQueue = new BlockingCollection<int>();
        /// <summary>
        /// Guards _previewCts and _setColorTemperaturePreviewTask so a new preview cancels the
        /// previous one and its token source is swapped in one step.
        /// </summary>
        private static readonly object _previewLock = new();
        private static Task _setColorTemperaturePreviewTask;
        private static CancellationTokenSource _previewCts;
        private Task _colorTempWorkerTask;
        /// <summary>
        /// Coordinate-polling task for the 5.X night-time schedule; StartLocationUpdateTask does
        /// not start another while this one is still running.
        /// </summary>
        private Task _locationUpdateTask = null;
        private CancellationTokenSource _locationUpdateCts = null;

        NightLight()
        {
            // All setup, including hardware probing and registry loading, runs here; because Init
            // catches its own exceptions, a failure leaves a partly initialized instance instead
            // of an exception.
            Init();
        }

        /// <summary>
        /// Signals _hTerminate to end the waiter and monitor threads, disposes the refresh timer,
        /// detaches the time handler and uninitializes only the clients whose Initialize succeeded;
        /// any error is logged.
        /// </summary>
        [ExcludeFromCodeCoverage]
        ~NightLight()
        {
            LogUtil.Logger.Info("NightLight Destructor!");
            try
            {
                if (_hTerminate != null)
                {
                    _hTerminate.Set();
                }
                ResetUpdateSunRiseSunSetTimer();
                if (_isSetTimeChangeEvent)
                {
                    SystemEvents.TimeChanged -= SystemEvents_TimeChanged;
                }
                if (_intelInitializeSuccess && (null != _intelInterfaceClient))
                {
                    _intelInterfaceClient.UnInitialize();
                }
                if (_amdInitializeSuccess && (null != _adlInterfaceClient))
                {
                    _adlInterfaceClient.UnInitialize();
                }
            }
            catch (Exception e)
            {
                LogUtil.Logger.Error("~NightLigh exception: " + e.Message);
            }
        }

        /// <summary>
        /// The explicit static constructor keeps the C# compiler from marking the type
        /// beforefieldinit, so Instance is built the first time NightLight.Instance is read and not
        /// earlier.
        /// </summary>
        class Nested
        {
            static Nested()
            {
            }

            internal static readonly NightLight Instance = new();
        }

        public static NightLight Instance
        {
            get
            {
                return Nested.Instance;
            }
        }

        /// <summary>
        /// Triple read by WaitSettingsChanged: slot 0 is the target value, slot 1 the value
        /// believed current (replaced by a fresh hardware read before use), slot 2 a 0 to 3 flag
        /// derived from _bRemove by the caller.
        /// </summary>
        int[] _cTs = new int[] { DEFAULTOOBE, DEFAULTOOBE, 0 };
        /// <summary>
        /// The setter copies each element under _ctLock, so callers can reuse their arrays; the
        /// getter hands out the shared array itself, which is why WaitSettingsChanged clones it
        /// before use.
        /// </summary>
        private int[] CTs
        {
            set
            {
                lock (_ctLock)
                {
                    _cTs[0] = value[0];
                    _cTs[1] = value[1];
                    _cTs[2] = value[2];
                }
            }
            get
            {
                lock (_ctLock)
                {
                    return _cTs;
                }
            }
        }

        //For NightReport
        public static bool GetScheduleState()
        {
            // On the 5.X path a night-time schedule mode counts as a schedule; otherwise the 4.X
            // MySchedule flag does. In both cases a first switch on a YB9 machine also returns
            // true.
            if (_ecm5XUpgradeDone)
            {
                return _ecmSchedule == ECMSCHEDULE.SCHEDULE_NIGHTTIME || _isYB9UserSet;
            }
            else
            {
                return _isMyScheduleOn || _isYB9UserSet;
            }
        }

        /// <summary>
        /// register for screen unlock event
        /// Once screen lock, we need to update the time to resend the event inside 10min after screen unlocked
        /// </summary>
        /// <param name="register"></param>
        public void RegisterUndelayedSessionChangeEvent(bool register)
        {
            LogUtil.Logger.Info($"RegisterUndelayedSessionChangeEvent, register is : {register}");
            // Same trigger pair for register and unregister, so the unregister call matches the
            // earlier registration exactly.
            UndelayedSessionChangeSubArgs undelayedSessionChangeSubArgs = new UndelayedSessionChangeSubArgs
            {
                Triggers = new SessionChangeTrigger[]
                {
                    SessionChangeTrigger.SessionSwitch,
                    SessionChangeTrigger.SessionUnlock
                }
            };

            if (register)
            {
                EventHelper.RegisterEvent(undelayedSessionChangeSubArgs);
            }
            else
            {
                EventHelper.UnRegisterEvent(undelayedSessionChangeSubArgs);
            }
        }

        public void Reset(bool uninstall = false)
        {
            // On the 5.X path the uninstall argument is ignored; ECM5XUninstallReset always
            // switches eye care off and stores defaults.
            if (_ecm5XUpgradeDone)
            {
                LogUtil.Logger.Info("Reset -> UI 5.X");
                ECM5XUninstallReset();
            }
            else
            {
                LogUtil.Logger.Info("Reset -> UI 4.X");
                // The current hardware value is read so the display-restore case below can pass
                // the real value being replaced; it stays 0 when no graphics client is supported.
                double currnetColorTemperature = 0;
                ResetUpdateSunRiseSunSetTimer();
                if (_isIntelIGCLSupport || _isIntelCUISupport)
                {
                    currnetColorTemperature = _intelInterfaceClient.GetColorTemperature();
                }
                else if (_isAMDSupport)
                {
                    currnetColorTemperature = _adlInterfaceClient.GetColorTemperature();
                }

                // Plain path, neither 3.X nor 4.X. A normal reset always pushes 6500; an uninstall
                // reset pushes only if the display was changed or eye mode is on. For example,
                // uninstall with _nUserSetColor 6500 and eye mode off pushes nothing.
                if ((_bVersion3 == false) && (_bUIVersionFourX == false))
                {
                    if (uninstall == false)
                    {
                        int[] tempCTs = { DEFAULTOOBE, _nUserSetColor, _bRemove ? 1 : 0 };
                        CTs = tempCTs;
                        if (_hNotify != null)
                        {
                            LogUtil.Logger.Info("Reset::Set ColorTemperature 1");
                            _hNotify.Set();
                        }
                    }
                    else
                    {
                        LogUtil.Logger.Info($"Uninstall Reset {DEFAULTOOBE}, {_nUserSetColor}");
                        if ((_nUserSetColor != _nOOBEValueFor3) || _isEyeModeOn)
                        {
                            int[] tempCTs = { DEFAULTOOBE, _nUserSetColor, 1 };
                            CTs = tempCTs;
                            if (_hNotify != null)
                            {
                                LogUtil.Logger.Info("Reset::Set ColorTemperature 2");
                                _hNotify.Set();
                            }
                        }
                    }
                    // After either case, the in-memory plain-path state returns to defaults;
                    // UpdateReg at the end of the branch persists it.
                    _errorCode = -1;
                    _isEyeModeOn = false;
                    _userSetECMStatus = false;
                    _nUserSetColor = DEFAULTOOBE;
                    _nUserSetECMColor = DEFAULTECMVALUE;
                    _nUserSetDisplayColor = _nOOBEValueFor3;
                    _isMyScheduleOn = false;
                    _bInSchedule = false;
                    _isYB9UserSet = false;
                }
                else
                {
                    // 3.X/4.X path for a normal reset: it only pushes when eye mode is on, or, for
                    // 3.X with eye mode off, when the hardware differs from the stored display
                    // value.
                    if (uninstall == false)
                    {
                        if (_bUIVersionFourX)
                        {
                            if (_isEyeModeOn)
                            {
                                // 4.X reset pushes 4500 from the four-x user value and then clears
                                // that value back to 4500.
                                int[] tempCTs = { DEFAULTECMVALUE, _nFourXUserSetColor, _bRemove ? 1 : 0 };
                                CTs = tempCTs;
                                if (_hNotify != null)
                                {
                                    LogUtil.Logger.Info("Reset::Set ColorTemperature 3");
                                    _hNotify.Set();
                                }
                                _nFourXUserSetColor = DEFAULTECMVALUE;
                            }
                        }
                        else
                        {
                            if (_isEyeModeOn)
                            {
                                int[] tempCTs = { DEFAULTECMVALUE, _nUserSetECMColor, _bRemove ? 1 : 0 };
                                CTs = tempCTs;
                                if (_hNotify != null)
                                {
                                    LogUtil.Logger.Info("Reset::Set ColorTemperature 4");
                                    _hNotify.Set();
                                }
                                _nUserSetColor = DEFAULTECMVALUE;
                            }
                            else
                            {
                                //Display value start as value from reg
                                if ((_bRemove == false) && ((int)currnetColorTemperature != _nUserSetDisplayColor))
                                {
                                    // Display restore uses slot-2 flag 2 (3 when removing) and the
                                    // live hardware value as the "from" value; it is skipped in
                                    // remove mode.
                                    int[] tempCTs = { _nUserSetDisplayColor, (int)currnetColorTemperature, _bRemove ? 3 : 2 };
                                    CTs = tempCTs;
                                    if (_hNotify != null)
                                    {
                                        LogUtil.Logger.Info("Reset::Set ColorTemperature 5");
                                        _hNotify.Set();
                                    }
                                }
                            }
                            _nUserSetECMColor = DEFAULTECMVALUE;
                        }
                    }
                    else
                    {
                        // Uninstall on the 3.X/4.X path pushes a restore only if _effectLabel
                        // shows a request was ever applied; after that every field, including
                        // _effectLabel, returns to its default.
                        if (_effectLabel != 0)
                        {
                            if (_bUIVersionFourX)
                            {
                                int[] tempCTs = { DEFAULTOOBE, _nFourXUserSetColor, 1 };
                                CTs = tempCTs;
                            }
                            else
                            {
                                int[] tempCTs = { _nOOBEValueFor3, _isEyeModeOn ? _nUserSetECMColor : _nUserSetDisplayColor, 1 };
                                CTs = tempCTs;
                            }
                            if (_hNotify != null)
                            {
                                LogUtil.Logger.Info("Reset::Set ColorTemperature 6");
                                _hNotify.Set();
                            }
                        }
                        _nUserSetECMColor = DEFAULTECMVALUE;
                        _nUserSetDisplayColor = _nOOBEValueFor3;
                        _isEyeModeOn = false;
                        _userSetECMStatus = false;
                        _isMyScheduleOn = false;
                        _bInSchedule = false;
                        _nUserSetColor = DEFAULTOOBE;
                        _nFourXUserSetColor = DEFAULTECMVALUE;
                        _effectLabel = 0;
                        _isYB9UserSet = false;
                    }
                }
                // Persists the reset values for all non-5.X cases; the 5.X branch persists through
                // UpdateECM5XReg instead.
                UpdateReg();
            }
            LogUtil.Logger.Info($"Reset -> RequestKeepAlive,_ecm5XUpgradeDone is : {_ecm5XUpgradeDone}, MyScheduleState is : {_isMyScheduleOn}, YB9UserSet is: {_isYB9UserSet}, _ecmSchedule is : {_ecmSchedule}");
            // Runs after both branches, so the keep-alive request is sent on every Reset
            // regardless of the path.
            CommonRequest.RequestKeepAlive();
        }

        public void ResetDisplay()
        {
            // With eye mode off, the display goes back to _nOOBEValueFor3 from
            // _nUserSetDisplayColor. In remove mode this is skipped when the display already
            // equals that value, so no redundant push is made.
            if (_isEyeModeOn == false)
            {
                if ((_bRemove == false) || ((_bRemove == true) && (_nUserSetDisplayColor != _nOOBEValueFor3)))
                {
                    int[] tempCTs = { _nOOBEValueFor3, _nUserSetDisplayColor, _bRemove ? 1 : 0 };
                    CTs = tempCTs;
                    if (_hNotify != null)
                    {
                        LogUtil.Logger.Info("ResetDisplay::Set ColorTemperature 1");
                        _hNotify.Set();
                    }
                }
                _nUserSetColor = DEFAULTOOBE;
            }
            else
            {
                // With eye mode on, only the ECM value is reapplied, and only when the hardware
                // has drifted from it; the display target is still reset below.
                double currnetColorTemperature = 0;
                if (_isIntelIGCLSupport || _isIntelCUISupport)
                {
                    currnetColorTemperature = _intelInterfaceClient.GetColorTemperature();
                }
                else if (_isAMDSupport)
                {
                    currnetColorTemperature = _adlInterfaceClient.GetColorTemperature();
                }

                if ((int)currnetColorTemperature != _nUserSetECMColor)
                {
                    int[] tempCTs = { _nUserSetECMColor, (int)currnetColorTemperature, _bRemove ? 3 : 2 };
                    CTs = tempCTs;
                    if (_hNotify != null)
                    {
                        LogUtil.Logger.Info("ResetDisplay::Set ColorTemperature 2");
                        _hNotify.Set();
                    }
                }
            }
            // The display target always ends at _nOOBEValueFor3 and is written to the registry,
            // whichever branch ran.
            _nUserSetDisplayColor = _nOOBEValueFor3;
            UpdateReg();
        }

        public SettingList GetApiCapability(bool wait = true)
        {
            LogUtil.Logger.Info("GetApiCapability Entry()");
            SettingList pResponse;
            // With wait set and the gaming UI shown, the stored value is written straight to
            // _adlInterfaceClient if the hardware drifted. This bypasses the CTs thread, so the
            // call blocks until the client returns.
            if ((wait == true) && (MachineInfoAgent.ShouldGamingShowECMUI() == true))
            {
                if (_isAMDSupport)
                {
                    double currnetColorTemperature = _adlInterfaceClient.GetColorTemperature();
                    if (_isEyeModeOn)
                    {
                        if ((int)currnetColorTemperature != _nUserSetECMColor)
                        {
                            _adlInterfaceClient.SetColorTemperature(_nUserSetECMColor, (int)currnetColorTemperature);
                        }
                    }
                    else
                    {
                        if ((int)currnetColorTemperature != _nUserSetDisplayColor)
                        {
                            _adlInterfaceClient.SetColorTemperature(_nUserSetDisplayColor, (int)currnetColorTemperature);
                        }
                    }
                }
            }
            // With a 4.X schedule on, this starts a lookup: GetLatitude is called, then a
            // background task polls until SunTimes leaves its 360/360 value or 100 x 200 ms = 20 s
            // pass. The task then clears the wait flag and recomputes sunset and sunrise if eye
            // mode is on.
            if (_isMyScheduleOn)
            {
                double latitude = SunTimes.Instance.GetLatitude();
                _bLocationInit = false;
                new Task(delegate {
                    int retry = 100;
                    while (retry > 0)
                    {
                        if (SunTimes.Instance.MLatitude == 360 && SunTimes.Instance.MLongitude == 360)
                        {
                            retry--;
                            Thread.Sleep(200);
                        }
                        else
                        {
                            LogUtil.Logger.Info(string.Format("latitude:{0}, longitude: {1}", SunTimes.Instance.MLatitude, SunTimes.Instance.MLongitude));
                            break;
                        }
                    }
                    _bLocationInit = true;
                    if (_isEyeModeOn)
                    {
                        lock (UpdateLock)
                        {
                            LogUtil.Logger.Info("UpdateSunsetSunRise Scenario1");
                            UpdateSunsetSunRise();
                        }
                    }
                }).Start();
            }
            // Capability probe: only APICapability carries a value. It is "False" when the machine
            // is in the Think/Gaming group or no graphics client is supported, and "True"
            // otherwise.
            pResponse = new SettingList
            {
                Items = new List<SmartInteractAddin.PayloadTypes.EyeCareMode.Setting>
                {
                    //1
                    GetSingleSetting(varCapability, string.Empty),
                    GetSingleSetting(varAPICapability, ((_isThinkOrGaming == true) || ((_isIntelIGCLSupport == false) && (_isIntelCUISupport == false) && (_isAMDSupport == false))) ? "False" : "True"),
                    GetSingleSetting(varOOBEValue, string.Empty),
                    GetSingleSetting(CTempContractConstants.Get.VarEyeModeState, string.Empty),
                    GetSingleSetting(CTempContractConstants.Get.VarMyScheduleState, string.Empty),
                    GetSingleSetting(CTempContractConstants.Get.VarInSchedule, string.Empty),
                    GetSingleSetting(CTempContractConstants.Get.VarSunsetTime, string.Empty),
                    GetSingleSetting(CTempContractConstants.Get.VarSunriseTime, string.Empty),
                    GetSingleSetting(CTempContractConstants.Get.VarColorTemperature, string.Empty),
                    GetSingleSetting(varDisplayCT, string.Empty)
                }
            };
            return pResponse;
        }

        public SettingList GetCurrentSettings(bool wait = true, VERSION mversion = VERSION.VERSION3)
        {
            try
            {
                LogUtil.Logger.Info("GetCurrentSettings Entry()");
                bool bVersion3 = false;

                // VERSION3 marks the caller as 3.X for the ColorTemperature choice below; VERSION4
                // and VERSION5 instead switch the stored 4.X UI flag.
                if (mversion == VERSION.VERSION3)
                {
                    bVersion3 = true;
                }
                else if (mversion == VERSION.VERSION4)
                {
                    // A 4.X request after the 5.X upgrade returns the 5.X fields at once, without
                    // the lock, the hardware check or the location wait.
                    if (_ecm5XUpgradeDone)
                    {
                        string varAPICapabilityValue = (_vGADriverAttributes.GetVGADriverAvailable() == true) ? "Support" : "NotAvailable";
                        SettingList tempResponse = new()
                        {
                            Items = new List<SmartInteractAddin.PayloadTypes.EyeCareMode.Setting>
                            {
                                //1
                                GetSingleSetting(varCapability, varAPICapabilityValue),
                                GetSingleSetting(varAPICapability, ((_isThinkOrGaming == true) || ((_isIntelIGCLSupport == false) && (_isIntelCUISupport == false) && (_isAMDSupport == false))) ? "False" : "True"),
                                GetSingleSetting(varOOBEValue, _nOOBEValueFor3.ToString()),
                                GetSingleSetting(CTempContractConstants.Get.VarEyeModeState, _ecmStatus ? "True" : "False"),
                                GetSingleSetting(CTempContractConstants.Get.VarColorEffects, ((int)_colorEffects).ToString()),
                                GetSingleSetting(CTempContractConstants.Get.VarScheduleMode, ((int)_ecmSchedule).ToString()),
                                GetSingleSetting(CTempContractConstants.Get.VarCustomModeCT, _nFiveXUserSetColor.ToString())
                            }
                        };
                        return tempResponse;
                    }
                    // Marks the 4.X UI in memory and, if the registry flag is not yet set, in the
                    // registry, so later GetRegSettings calls read the four-x value.
                    _bUIVersionFourX = true;
                    if (CheckUIVersionFourXRegIsSet() == false)
                    {
                        UpdateUIVersionFourXReg(1);
                    }
                }
                else if (mversion == VERSION.VERSION5)
                {
                    // A 5.X request clears the 4.X UI flag in memory and in the registry.
                    _bUIVersionFourX = false;
                    if (CheckUIVersionFourXRegIsSet())
                    {
                        UpdateUIVersionFourXReg(0);
                    }
                }

                if (wait == true)
                {
                    double currnetColorTemperature = 0;
                    // The wait check inside repeats the outer one; for a 4.X caller on
                    // _adlInterfaceClient the four-x value (eye mode on) or 6500 (off) is
                    // re-pushed directly if the hardware drifted.
                    if ((_isAMDSupport && _bUIVersionFourX) && (wait == true))
                    {
                        currnetColorTemperature = _adlInterfaceClient.GetColorTemperature();
                        if (_isEyeModeOn)
                        {
                            if ((int)currnetColorTemperature != _nFourXUserSetColor)
                            {
                                _adlInterfaceClient.SetColorTemperature(_nFourXUserSetColor, (int)currnetColorTemperature);
                            }
                        }
                        else
                        {
                            if ((int)currnetColorTemperature != DEFAULTOOBE)
                            {
                                _adlInterfaceClient.SetColorTemperature(DEFAULTOOBE, (int)currnetColorTemperature);
                            }
                        }
                    }
                    // Waits up to 50 x 200 ms = 10 s for a pending coordinate lookup so the
                    // returned sunrise and sunset strings are fresh; after that it returns
                    // whatever is stored.
                    int retry = 0;
                    while (_bLocationInit == false)
                    {
                        if (retry < 50)
                        {
                            retry++;
                            Thread.Sleep(200);
                        }
                        else
                        {
                            break;
                        }
                    }
                }

                // Built under UpdateLock so a schedule recompute cannot change the fields halfway
                // through building the response.
                lock (UpdateLock)
                {
                    SettingList taskResponse = null;
                    // VERSION5 can trigger the one-time 4.X-to-5.X conversion inside
                    // GetECM5XCurrentSettings.
                    if (mversion == VERSION.VERSION5)
                    {
                        taskResponse = GetECM5XCurrentSettings();
                    }
                    else
                    {
                        // degrade is only logged here; SetCurrentSettings keeps its own _bDegrade.
                        bool degrade = ((_bVersion3) && !bVersion3);
                        string varAPICapabilityValue = _vGADriverAttributes.GetVGADriverAvailable() == true ? "Support" : "NotAvailable";
                        // ColorTemperature is chosen in priority order: the ECM value for a 3.X
                        // caller, the four-x value for the 4.X UI, 4500 when plain-path eye mode
                        // is on, otherwise _nUserSetColor.
                        taskResponse = new SettingList
                        {
                            Items = new List<SmartInteractAddin.PayloadTypes.EyeCareMode.Setting>
                            {
                                //1
                                GetSingleSetting(varCapability, varAPICapabilityValue),
                                GetSingleSetting(varAPICapability, ((_isThinkOrGaming == true) || ((_isIntelIGCLSupport == false) && (_isIntelCUISupport == false) && (_isAMDSupport == false))) ? "False" : "True"),
                                GetSingleSetting(varOOBEValue, _nOOBEValueFor3.ToString()),
                                GetSingleSetting(CTempContractConstants.Get.VarEyeModeState, _isEyeModeOn.ToString()),
                                GetSingleSetting(CTempContractConstants.Get.VarMyScheduleState, _isMyScheduleOn ? "True" : "False"),
                                GetSingleSetting(CTempContractConstants.Get.VarInSchedule, _bInSchedule ? "True" : "False"),
                                GetSingleSetting(CTempContractConstants.Get.VarSunsetTime, _strSunset),
                                GetSingleSetting(CTempContractConstants.Get.VarSunriseTime, _strSunrise),
                                GetSingleSetting(CTempContractConstants.Get.VarColorTemperature, bVersion3 ? _nUserSetECMColor.ToString() : _bUIVersionFourX ? _nFourXUserSetColor.ToString() : _isEyeModeOn ? DEFAULTECMVALUE.ToString() : _nUserSetColor.ToString()),
                                GetSingleSetting(varDisplayCT, _nUserSetDisplayColor.ToString())
                            }
                        };
                        LogUtil.Logger.Info($"GetCurrentSettings: Version 3 : {bVersion3}, _bUIVersionFourX : {_bUIVersionFourX}, degrade: {degrade}, EyeMode State {_isEyeModeOn}, nUserSetColor {_nUserSetColor}, nUserSetECMColor {_nUserSetECMColor} mySchedule {_isMyScheduleOn}, In Schedule {_bInSchedule}");
                    }

                    return taskResponse;
                }
            }
            catch (Exception e)
            {
                // Any exception, including a null graphics attributes object, yields an empty
                // SettingList rather than a partial one.
                LogUtil.Logger.Error("GetCurrentSettings exception: " + e.Message);
            }
            return new SettingList();
        }

        public SettingList SetCurrentSettings(SettingList req)
        {
            LogUtil.Logger.Info("SetCurrentSettings Entry!");

            //for first the ECM switch on the YB9 
            if ((_isYB9) && (_isYB9UserSet == false))
            {
                LogUtil.Logger.Info("SetCurrentSettings : YB9 RequestKeepAlive");
                _isYB9UserSet = true;
                UpdateRegValue(regYB9UserSet, 1);
                CommonRequest.RequestKeepAlive();
            }

            // A request needs a "Source" item; without one the method returns an empty list and
            // changes nothing else.
            int index = req.Items.FindIndex(o => o.Key == "Source");
            bool hotKey = false;
            if (index >= 0)
            {
                string sourceArgs = req.Items[index].Value;
                //if request source is ECM 5.X
                if (sourceArgs.ToUpper().CompareTo("5.X") == 0)
                {
                    lock (UpdateLock)
                    {
                        SettingList taskResponse = ECM5XSetCurrentSettings(req);
                        return taskResponse;
                    }
                }
                else
                {
                    lock (UpdateLock)
                    {
                        _effectLabel = 1;
                        bool bPrevious3 = false;
                        bool bUIVersionFourX = false;
                        bool bFromBG = false;
                        bool bPriorECM5X = false;
                        // RemoveECM counts by being present at all; its value is not read.
                        int itemIndex = req.Items.FindIndex(o => o.Key == "RemoveECM");
                        if (itemIndex >= 0)
                        {
                            _bRemove = true;
                        }
                        else
                        {
                            _bRemove = false;
                        }
                        itemIndex = req.Items.FindIndex(o => o.Key == "Source");
                        if (itemIndex >= 0)
                        {
                            string strVersion = req.Items[itemIndex].Value;
                            // Order matters: "3.X" and "BG3.X" are exact matches, then substring
                            // checks run for HOTKEY, SE and 4.X in that order. For example, a
                            // source containing both "HOTKEY" and "4.X" is treated only as a
                            // hotkey.
                            if (strVersion.ToUpper().CompareTo("3.X") == 0)
                            {
                                bPrevious3 = true;
                                if (_bUIVersionFourX)
                                {
                                    _bUIVersionFourX = false;
                                    UpdateUIVersionFourXReg(0);
                                }
                            }
                            else if (strVersion.ToUpper().CompareTo("BG3.X") == 0)
                            {
                                _bFromBG = true;
                                bFromBG = true;
                            }
                            else if (strVersion.ToUpper().Contains("HOTKEY"))
                            {
                                hotKey = true;
                            }
                            else if (strVersion.ToUpper().Contains("SE"))
                            {
                                bUIVersionFourX = true;
                            }
                            else if (strVersion.ToUpper().Contains("4.X"))
                            {
                                // A 4.X source after the 5.X upgrade is not applied as 4.X; it is
                                // redirected to the 5.X switch when its VarEyeModeState item is
                                // handled.
                                if (_ecm5XUpgradeDone == false)
                                {
                                    _bUIVersionFourX = true;
                                    if (CheckUIVersionFourXRegIsSet() == false)
                                    {
                                        UpdateUIVersionFourXReg(1);
                                    }
                                }
                                else
                                {
                                    bPriorECM5X = true;
                                    LogUtil.Logger.Info("SetCurrentSettings - _ecm5XUpgradeDone is true and 4.X request. Skip it.");
                                }
                            }
                        }
                        // Compares against the previous request's source before _bVersion3 is
                        // overwritten, so the degrade flag means "was 3.X, now not".
                        _bDegrade = ((_bVersion3) && !bPrevious3);
                        _bVersion3 = bPrevious3;
                        // Items are handled in request order, so a request that sets the color
                        // temperature and then turns eye mode on applies them in that sequence.
                        foreach (SmartInteractAddin.PayloadTypes.EyeCareMode.Setting t in req.Items)
                        {
                            if (t.Key == CTempContractConstants.Get.VarEyeModeState)
                            {
                                bool bTargetEye = false;
                                if (hotKey)
                                {
                                    // 5.X hotkey: flips the switch, applies it, notifies
                                    // listeners, persists and returns at once. Later items and the
                                    // BG flag toggle below are skipped.
                                    if (_ecm5XUpgradeDone)
                                    {
                                        LogUtil.Logger.Info("SetCurrentSettings -  ECM5.X Hotkey");
                                        _ecmStatus = !_ecmStatus;
                                        SetCurrentSettingsECMSwitch(_ecmStatus);
                                        ECM5XSyncECMStatus();
                                        UpdateECM5XReg();
                                        SettingList EyeModeResponse = new()
                                        {
                                            Items = new List<SmartInteractAddin.PayloadTypes.EyeCareMode.Setting>
                                            {
                                                GetSingleSetting(CTempContractConstants.Get.VarEyeModeState, _ecmStatus ? "True" : "False"),
                                                GetSingleSetting(CTempContractConstants.Get.VarColorEffects, ((int)_colorEffects).ToString()),
                                                GetSingleSetting(CTempContractConstants.Get.VarScheduleMode, ((int)_ecmSchedule).ToString()),
                                                GetSingleSetting(CTempContractConstants.Get.VarCustomModeCT, _nFiveXUserSetColor.ToString())
                                            }
                                        };
                                        return EyeModeResponse;
                                    }
                                    else
                                    {
                                        LogUtil.Logger.Info("SetCurrentSettings -  ECM4.X Hotkey");
                                        // A 4.X hotkey inverts the current eye mode and ignores
                                        // the item's value.
                                        bTargetEye = !_isEyeModeOn;
                                    }
                                }
                                else if (bFromBG && _ecm5XUpgradeDone)
                                {
                                    LogUtil.Logger.Info("SetCurrentSettings -  ECM5.X BG");
                                    _ecmStatus = ((t.Value.ToLower() == "true") ? true : false);
                                    SetCurrentSettingsECMSwitch(_ecmStatus);
                                    ECM5XSyncECMStatus();
                                    UpdateECM5XReg();
                                    SettingList EyeModeResponse = new()
                                    {
                                        Items = new List<SmartInteractAddin.PayloadTypes.EyeCareMode.Setting>
                                        {
                                            GetSingleSetting(CTempContractConstants.Get.VarEyeModeState, _ecmStatus ? "True" : "False"),
                                            GetSingleSetting(CTempContractConstants.Get.VarColorEffects, ((int)_colorEffects).ToString()),
                                            GetSingleSetting(CTempContractConstants.Get.VarScheduleMode, ((int)_ecmSchedule).ToString()),
                                            GetSingleSetting(CTempContractConstants.Get.VarCustomModeCT, _nFiveXUserSetColor.ToString())
                                        }
                                    };
                                    return EyeModeResponse;
                                }
                                else if (bPriorECM5X)
                                {
                                    LogUtil.Logger.Info("SetCurrentSettings -  ECM5.X with 4.x Request");
                                    _ecmStatus = ((t.Value.ToLower() == "true") ? true : false);
                                    SetCurrentSettingsECMSwitch(_ecmStatus);
                                    UpdateECM5XReg();
                                    string varAPICapabilityValue = _vGADriverAttributes.GetVGADriverAvailable() == true ? "Support" : "NotAvailable";
                                    SettingList EyeModeResponse = new()
                                    {
                                        Items = new List<SmartInteractAddin.PayloadTypes.EyeCareMode.Setting>
                                        {
                                            GetSingleSetting(varCapability, varAPICapabilityValue),
                                            GetSingleSetting(varAPICapability, ((_isThinkOrGaming == true) || ((_isIntelIGCLSupport == false) && (_isIntelCUISupport == false) && (_isAMDSupport == false))) ? "False" : "True"),
                                            GetSingleSetting(varOOBEValue, _nOOBEValueFor3.ToString()),
                                            GetSingleSetting(CTempContractConstants.Get.VarEyeModeState, _ecmStatus ? "True" : "False"),
                                            GetSingleSetting(CTempContractConstants.Get.VarColorEffects, ((int)_colorEffects).ToString()),
                                            GetSingleSetting(CTempContractConstants.Get.VarScheduleMode, ((int)_ecmSchedule).ToString()),
                                            GetSingleSetting(CTempContractConstants.Get.VarCustomModeCT, _nFiveXUserSetColor.ToString())
                                        }
                                    };
                                    return EyeModeResponse;
                                }
                                else
                                {
                                    LogUtil.Logger.Info("SetCurrentSettings -  ECM4.X");
                                    // Any value other than "true" (any letter case) means off.
                                    bTargetEye = ((t.Value.ToLower() == "true") ? true : false);
                                }
                                _userSetECMStatus = bTargetEye;
                                //if  request is for graphic plugin, check if it should update label
                                if (_isMyScheduleOn && _bInSchedule && !bTargetEye)
                                {
                                    UpdateUserInterventionLabel(true);
                                }

                                SetEyeMode(bTargetEye, false, _bFromBG);
                                //check if need to refresh sliders amd buttons
                                if (bFromBG || hotKey || bUIVersionFourX)
                                {
                                    SyncECMStatus();
                                }
                            }
                            else if (t.Key == CTempContractConstants.Get.VarMyScheduleState)
                            {
                                bool value = ((t.Value.ToLower() == "true") ? true : false);
                                SetMySchedule(value);
                            }
                            else if (t.Key == CTempContractConstants.Get.VarColorTemperature)
                            {
                                // A non-numeric value makes int.Parse throw, and no handler in
                                // this method catches it; an in-range value is applied as the ECM
                                // target.
                                SetColorTemp(int.Parse(t.Value), true);
                            }
                            else if (t.Key == varDisplayCT)
                            {
                                // Same parsing as above, but sets the display (eye-care off)
                                // target.
                                SetColorTemp(int.Parse(t.Value), false);
                            }
                            else if (t.Key == CTempContractConstants.Get.VarIsReset)
                            {
                                if (t.Value.ToLower() == "true")
                                {
                                    Reset();
                                }
                            }
                            else if (t.Key == varDisplayCTReset)
                            {
                                if (t.Value.ToLower() == "true")
                                {
                                    ResetDisplay();
                                }
                            }
                        }

                        // Each completed BG request flips regFromBG between 0 and 1 (0 becomes 1,
                        // 1 becomes 0), so a watcher of that value sees a change every time; the
                        // key is created if missing.
                        if (_bFromBG)
                        {
                            _bFromBG = false;
                            using (RegistryKey writeKey = Registry.CurrentUser.CreateSubKey(addinRegBGPath))
                            {
                                if (writeKey != null)
                                {
                                    int previousFromBG = (int)writeKey.GetValue(regFromBG, (int)0);
                                    writeKey.SetValue(regFromBG, (previousFromBG == 0) ? 1 : 0);
                                    writeKey.Close();
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                return new SettingList();
            }

            SettingList response = null;
            // Reached on the 5.X path only when a hotkey request had no VarEyeModeState item,
            // since that item returns earlier; it reports just the switch state.
            if ((_ecm5XUpgradeDone == true) && (hotKey == true))
            {
                LogUtil.Logger.Info("SetCurrentSettings -  ECM 5.X Hotkey response");
                response = new SettingList
                {
                    Items = new List<SmartInteractAddin.PayloadTypes.EyeCareMode.Setting>
                    {
                        GetSingleSetting(CTempContractConstants.Get.VarEyeModeState, _ecmStatus ? "True" : "False")
                    }
                };
                LogUtil.Logger.Info($"SetCurrentSettings: EyeMode State: {_ecmStatus}");

                return response;
            }
            
            try
            {
                // 4.X response; ColorTemperature uses the same priority as in GetCurrentSettings,
                // but with the stored 3.X flag instead of the caller's version.
                response = new SettingList
                {
                    Items = new List<SmartInteractAddin.PayloadTypes.EyeCareMode.Setting>
                    {
                        GetSingleSetting(CTempContractConstants.Get.VarErrorCode, _errorCode.ToString()),
                        GetSingleSetting(CTempContractConstants.Get.VarEyeModeState, _isEyeModeOn ? "True" : "False"),
                        GetSingleSetting(CTempContractConstants.Get.VarMyScheduleState, _isMyScheduleOn ? "True" : "False"),
                        GetSingleSetting(CTempContractConstants.Get.VarInSchedule, _bInSchedule ? "True" : "False"),
                        GetSingleSetting(CTempContractConstants.Get.VarSunsetTime, _strSunset),
                        GetSingleSetting(CTempContractConstants.Get.VarSunriseTime, _strSunrise),
                        GetSingleSetting(varDisplayCT, _nUserSetDisplayColor.ToString()),
                        GetSingleSetting(CTempContractConstants.Get.VarColorTemperature, _bVersion3 ? _nUserSetECMColor.ToString() : _bUIVersionFourX ? _nFourXUserSetColor.ToString() : _isEyeModeOn ? DEFAULTECMVALUE.ToString() : _nUserSetColor.ToString())
                    }
                };
                LogUtil.Logger.Info($"SetCurrentSettings: EyeMode State {_isEyeModeOn}, nUserSetColor {_nUserSetColor}, nUserSetECMColor {_nUserSetECMColor}, mySchedule {_isMyScheduleOn}, In Schedule {_bInSchedule}");
                return response;
            }
            catch (Exception e)
            {
                LogUtil.Logger.Error("SetCurrentSettings exception: " + e.Message);
            }

            return new SettingList();
        }

        public void UpdateSunsetSunRise()
        {
            // On the 5.X path with the switch off there is nothing to schedule, so the timers are
            // left as they are.
            if (_ecm5XUpgradeDone && !_ecmStatus)
            {
                LogUtil.Logger.Info("UpdateSunsetSunRise - ECM 5.X, ECM Switch is off. Skip it!");
                return;
            }
            // Without permission, no recompute is done unless a scheduled night is already in
            // effect; in that case the stored coordinates are used so the night can still end.
            if ((_bLocationPermission == false) && !_bInSchedule)
            {
                LogUtil.Logger.Info($"UpdateSunsetSunRise: location permission deny! _bLocationPermission is: {_bLocationPermission}, _bInSchedule is: {_bInSchedule}");
                return;
            }
            int retry = 0;
            // Gives a pending coordinate lookup up to 10 s (50 x 200 ms) before computing with
            // whatever SunTimes holds.
            while (_bLocationInit == false)
            {
                if (retry < 50)
                {
                    retry++;
                    Thread.Sleep(200);
                }
                else
                {
                    break;
                }
            }
            DateTime currentTime = DateTime.Now;
            DateTime nextsunrise = DateTime.Now;
            DateTime nextsunset = DateTime.Now;
            bool issunrise = false;
            bool issunset = false;
            int nextUpdateTime = 0;

            try
            {
                // First pass uses today's date; which branch follows depends on whether now is
                // before today's sunrise.
                SunTimes.Instance.CalculateSunRiseSetTimes(SunTimes.Instance.MLatitude, SunTimes.Instance.MLongitude, currentTime, ref nextsunrise, ref nextsunset, ref issunrise, ref issunset);
                int retValue = DateTime.Compare(currentTime, nextsunrise);
                // Before today's sunrise it is still night, so the sunset shown is yesterday's.
                // Example: at 03:00 with sunrise at 06:10, the timer is set to 3 h 10 min =
                // 11,400,000 ms plus 2,000 = 11,402,000 ms.
                if (retValue < 0)
                {
                    LogUtil.Logger.Info("UpdateSunsetSunRise - currentTime < sunriseTime");
                    _dtSunrise = nextsunrise;
                    _strSunrise = nextsunrise.ToString("t");
                    SunTimes.Instance.CalculateSunRiseSetTimes(SunTimes.Instance.MLatitude, SunTimes.Instance.MLongitude, currentTime.AddDays(-1), ref nextsunrise, ref nextsunset, ref issunrise, ref issunset);
                    _dtSunset = nextsunset;
                    _strSunset = nextsunset.ToString("t");

                    if (_ecm5XUpgradeDone)
                    {
                        if (_ecmSchedule == ECMSCHEDULE.SCHEDULE_NIGHTTIME)
                        {
                            LogUtil.Logger.Info("UpdateSunsetSunRise -  currentTime < sunriseTime - ECM5.X DoSetColortemperatureAccordingToColorProfiles");
                            // 5.X night: apply the current profile value and log the metric;
                            // _scheduleECMEffect tells later setters that night is active.
                            _bInSchedule = true;
                            _scheduleECMEffect = NIGHTTIMESTATUS.NIGHTTIME;
                            DoSetColortemperatureAccordingToColorProfiles();
                            ECMMetricsData(true);
                        }
                    }
                    else
                    {
                        if (_isMyScheduleOn)
                        {
                            _bInSchedule = true;
                            // 4.X night turns eye mode on unless it is already on or the user
                            // intervened; a previous failed set forces a retry.
                            if ((_isEyeModeOn == false) || _isSetFailed)
                            {
                                if (_isUserIntervention == false)
                                {
                                    SetEyeMode(true, true, false);
                                    SyncECMStatus();
                                }
                            }
                        }
                    }
                    // The extra 2 s puts the next recompute just past the boundary, so the
                    // comparison then falls into the next branch.
                    nextUpdateTime = (int)((_dtSunrise - currentTime).TotalMilliseconds) + 2000;

                    // The same one-shot timer is reused and re-armed each time; Timeout.Infinite
                    // for the period means it fires once per arming.
                    if (_mScheduleTimer == null)
                    {
                        _mScheduleTimer = new System.Threading.Timer(new TimerCallback(ScheduleTimerCallback), string.Empty, nextUpdateTime, Timeout.Infinite);
                    }
                    else
                    {
                        _mScheduleTimer.Change(nextUpdateTime, Timeout.Infinite);
                    }
                }
                else
                {
                    LogUtil.Logger.Info("UpdateSunsetSunRise - currentTime >= sunriseTime");
                    _dtSunset = nextsunset;
                    _strSunset = nextsunset.ToString("t");
                    // After sunrise, the sunset kept is today's and the sunrise kept is
                    // tomorrow's, taken from a second pass one day ahead.
                    SunTimes.Instance.CalculateSunRiseSetTimes(SunTimes.Instance.MLatitude, SunTimes.Instance.MLongitude, currentTime.AddDays(1), ref nextsunrise, ref nextsunset, ref issunrise, ref issunset);
                    _dtSunrise = nextsunrise;
                    _strSunrise = nextsunrise.ToString("t");
                    retValue = DateTime.Compare(currentTime, _dtSunset);
                    // Between sunrise and sunset: daytime.
                    if (retValue < 0)
                    {
                        LogUtil.Logger.Info("UpdateSunsetSunRise - currentTime < sunsetTime");
                        if (_ecm5XUpgradeDone)
                        {
                            if (_ecmSchedule == ECMSCHEDULE.SCHEDULE_NIGHTTIME)
                            {
                                LogUtil.Logger.Info("UpdateSunsetSunRise - currentTime < sunsetTime - ECM5.X DoSetColortemperature(DEFAULTOOBE)");
                                _bInSchedule = false;
                                _scheduleECMEffect = NIGHTTIMESTATUS.DAYTIME;
                                // forcelabel true skips the 2-second preview that
                                // DoSetColortemperature would otherwise start during a daytime
                                // night schedule, so 6500 goes straight to the queue.
                                DoSetColortemperature(DEFAULTOOBE, true);
                                ECMMetricsData(false);
                            }
                        }
                        else
                        {
                            if (_isMyScheduleOn)
                            {
                                _bInSchedule = false;
                                // Daytime turns eye mode off only if the schedule turned it on
                                // (not the user), or the last set failed.
                                if ((_isEyeModeOn && !_userSetECMStatus) || _isSetFailed)
                                {
                                    SetEyeMode(false, true);
                                    SyncECMStatus();
                                }
                                // Daytime also clears the user-intervention flag, so the next
                                // sunset can turn eye mode on again.
                                UpdateUserInterventionLabel(false);
                            }
                        }
                        nextUpdateTime = (int)((_dtSunset - currentTime).TotalMilliseconds) + 2000;

                        if (_mScheduleTimer == null)
                        {
                            _mScheduleTimer = new System.Threading.Timer(new TimerCallback(ScheduleTimerCallback), string.Empty, nextUpdateTime, Timeout.Infinite);
                        }
                        else
                        {
                            _mScheduleTimer.Change(nextUpdateTime, Timeout.Infinite);
                        }
                    }
                    else
                    {
                        // After sunset: night again, and the timer targets tomorrow's sunrise.
                        LogUtil.Logger.Info("UpdateSunsetSunRise - currentTime >= sunsetTime");
                        if (_ecm5XUpgradeDone)
                        {
                            if (_ecmSchedule == ECMSCHEDULE.SCHEDULE_NIGHTTIME)
                            {
                                LogUtil.Logger.Info("UpdateSunsetSunRise - currentTime >= sunsetTime - ECM5.X DoSetColortemperatureAccordingToColorProfiles");
                                _bInSchedule = true;
                                _scheduleECMEffect = NIGHTTIMESTATUS.NIGHTTIME;
                                DoSetColortemperatureAccordingToColorProfiles();
                                ECMMetricsData(true);
                            }
                        }
                        else
                        {
                            if (_isMyScheduleOn)
                            {
                                _bInSchedule = true;
                                if ((_isEyeModeOn == false) || _isSetFailed)
                                {
                                    if (_isUserIntervention == false)
                                    {
                                        SetEyeMode(true, true);
                                        SyncECMStatus();
                                    }
                                }
                            }
                        }
                        nextUpdateTime = (int)((_dtSunrise - currentTime).TotalMilliseconds) + 2000;

                        if (_mScheduleTimer == null)
                        {
                            _mScheduleTimer = new System.Threading.Timer(new TimerCallback(ScheduleTimerCallback), string.Empty, nextUpdateTime, Timeout.Infinite);
                        }
                        else
                        {
                            _mScheduleTimer.Change(nextUpdateTime, Timeout.Infinite);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LogUtil.Logger.Error("UpdateSunsetSunRise exception: " + e.Message);
            }

            if (_ecm5XUpgradeDone)
            {
                LogUtil.Logger.Info($"UpdateSunsetSunRise: sunrise:{_strSunrise}, sunset:{_strSunset},_ecmStatus:{_ecmStatus}, _colorProfiles:{_colorEffects},_ecmSchedule:{_ecmSchedule}, isInschedule:{_bInSchedule}, intervalTime: {nextUpdateTime}");
            }
            else
            {
                LogUtil.Logger.Info($"UpdateSunsetSunRise: sunrise:{_strSunrise}, sunset:{_strSunset},isEyeModeOn:{_isEyeModeOn}, IsSchedule:{_isMyScheduleOn}, isInschedule:{_bInSchedule}, intervalTime: {nextUpdateTime}");
            }
        }

        public void UpdateLocationMonitor()
        {
            // Called from every location monitor thread; _locationLock keeps the compare-and-store
            // of _curPermission atomic among them.
            lock (_locationLock) {
                try
                {
                    Tuple<LocationPermission?, LocationPermission?, LocationPermission?, LocationPermission?, LocationPermission?> tuple = LocationPermissionCheck.LocationPermissionCheck.GetDetailedLocationPermission();
                    LogUtil.Logger.Info($"Location permission: device:{tuple.Item1} service:{tuple.Item2} vantage:{tuple.Item3} vantage beta:{tuple.Item4} vantage LE:{tuple.Item5}");
                    // The first call only stores a baseline; later calls return when all five
                    // permission entries are unchanged, so repeated registry signals do no work.
                    if (null == _curPermission)
                    {
                        _curPermission = tuple;
                    }
                    else if (tuple.Item1 == _curPermission.Item1 &&
                        tuple.Item2 == _curPermission.Item2 &&
                        tuple.Item3 == _curPermission.Item3 &&
                        tuple.Item4 == _curPermission.Item4 &&
                        tuple.Item5 == _curPermission.Item5)
                    {
                        return;
                    }
                    else
                    {
                        _curPermission = tuple;
                    }
                    // Allowed only when both the device and service entries allow and at least one
                    // of the three application entries allows.
                    bool IsLocationAllowCondition = _curPermission.Item1 == LocationPermission.Allow && _curPermission.Item2 == LocationPermission.Allow &&
                        (_curPermission.Item3 == LocationPermission.Allow || _curPermission.Item4 == LocationPermission.Allow || _curPermission.Item5 == LocationPermission.Allow);

                    if (IsLocationAllowCondition)
                    {
                        _bLocationPermission = true;
                        // Regained permission with the 4.X schedule flag on starts the same
                        // 20-second coordinate wait as GetApiCapability and then always
                        // recomputes.
                        if (_isMyScheduleOn)
                        {
                            double latitude = SunTimes.Instance.GetLatitude();
                            _bLocationInit = false;
                            new Task(delegate {
                                int retry = 100;
                                while (retry > 0)
                                {
                                    if (SunTimes.Instance.MLatitude == 360 && SunTimes.Instance.MLongitude == 360)
                                    {
                                        retry--;
                                        Thread.Sleep(200);
                                    }
                                    else
                                    {
                                        LogUtil.Logger.Info(string.Format("latitude:{0}, longitude: {1}", SunTimes.Instance.MLatitude, SunTimes.Instance.MLongitude));
                                        break;
                                    }
                                }
                                _bLocationInit = true;
                                lock (UpdateLock)
                                {
                                    LogUtil.Logger.Info("UpdateSunsetSunRise Scenario2");
                                    UpdateSunsetSunRise();
                                }
                            }).Start();
                        }
                    }
                    else
                    {
                        // Losing permission clears the displayed times but leaves eye mode and the
                        // timers as they are; UpdateSunsetSunRise then returns early unless a
                        // night is in effect.
                        _bLocationPermission = false;
                        _strSunrise = string.Empty;
                        _strSunset = string.Empty;
                    }
                }
                catch (Exception e)
                {
                    LogUtil.Logger.Error("UpdateLocationMonitor exception: " + e.Message);
                }
            }
        }

        /// <summary>
        /// Same compare-and-store as UpdateLocationMonitor but without the lock, and it only
        /// updates _bLocationPermission; used to set the baseline before the monitor threads start.
        /// </summary>
        public void UpdateLocationPermissionInformation()
        {
            LogUtil.Logger.Info("UpdateLocationPermissionInformation Entry");
            try
            {
                Tuple<LocationPermission?, LocationPermission?, LocationPermission?, LocationPermission?, LocationPermission?> tuple = LocationPermissionCheck.LocationPermissionCheck.GetDetailedLocationPermission();
                LogUtil.Logger.Info($"UpdateLocationPermissionInformation: device:{tuple.Item1} service:{tuple.Item2} vantage:{tuple.Item3} vantage beta:{tuple.Item4} vantage LE:{tuple.Item5}");
                if (null == _curPermission)
                {
                    _curPermission = tuple;
                }
                else if (tuple.Item1 == _curPermission.Item1 &&
                    tuple.Item2 == _curPermission.Item2 &&
                    tuple.Item3 == _curPermission.Item3 &&
                    tuple.Item4 == _curPermission.Item4 &&
                    tuple.Item5 == _curPermission.Item5)
                {
                    return;
                }
                else
                {
                    _curPermission = tuple;
                }
                bool IsLocationAllowCondition = _curPermission.Item1 == LocationPermission.Allow && _curPermission.Item2 == LocationPermission.Allow &&
                    (_curPermission.Item3 == LocationPermission.Allow || _curPermission.Item4 == LocationPermission.Allow || _curPermission.Item5 == LocationPermission.Allow);

                if (IsLocationAllowCondition)
                {
                    LogUtil.Logger.Info("UpdateLocationPermissionInformation - Location Permission Allow");
                    _bLocationPermission = true;
                }
                else
                {
                    LogUtil.Logger.Info("UpdateLocationPermissionInformation - Location Permission Deny");
                    _bLocationPermission = false;
                }
            }
            catch (Exception e)
            {
                LogUtil.Logger.Error("UpdateLocationPermissionInformation exception: " + e.Message);
            }
        }

        public void GetRegSettings()
        {
            // May set the upgrade label and convert 4.X state before any 5.X field is read, so it
            // must come first.
            IsECM5XUpgradeDone();
            if (_ecm5XUpgradeDone)
            {
                LogUtil.Logger.Info("GetRegSettings - ECM 5.X");
                double currnetColorTemperature = GetCurrentColorTemperature();
                using (RegistryKey readKey = Registry.CurrentUser.OpenSubKey(addinRegPath, true))
                {
                    // Each (int) cast needs the value stored as a DWORD; a missing value takes the
                    // default given in GetValue.
                    _ecmStatus = ((int)readKey.GetValue(regFiveXEyeModeStatus, (int)0) == 1) ? true : false;
                    _colorEffects = (COLOREFFECTS)((int)readKey.GetValue(regFiveXColorEffects, (int)COLOREFFECTS.VISION_CARE));
                    _ecmSchedule = (ECMSCHEDULE)((int)readKey.GetValue(regFiveXScheduleMode, (int)ECMSCHEDULE.SCHEDULE_ALWAYS));
                    _nFiveXUserSetColor = (int)readKey.GetValue(regFiveXUserSetColor, DEFAULTECMVALUE);
                    readKey.Close();
                }
                if (_ecmSchedule == ECMSCHEDULE.SCHEDULE_NIGHTTIME)
                {
                    //track time change or screen unlock
                    _isSetTimeChangeEvent = false;
                    StartTimeChangeMonitor();
                    RegisterUndelayedSessionChangeEvent(true);
                }
                // Evaluates permission and, for a night-time schedule, starts the coordinate wait
                // that ends in UpdateSunsetSunRise.
                GetLocationPermissionForECM5X((int)currnetColorTemperature);
                // On YB9 machines, sets the hardware to the profile value (6500 when the switch is
                // off) with equal "from" and "to".
                InitUpdateYB9CT(GetCTBasedOnCurrentSettings());
                _preColorTemperature = (int)GetCurrentColorTemperature();
                // Starts the queue consumer; values added before this point wait in the queue and
                // run once it starts.
                InitColorTempWorkerTask();
            }
            else
            {
                LogUtil.Logger.Info("GetRegSettings - Not ECM 5.X");
                using (RegistryKey readKey = Registry.CurrentUser.OpenSubKey(addinRegPath, true))
                {
                    if (null != readKey)
                    {
                        double currnetColorTemperature = 0;
                        if (_isIntelIGCLSupport || _isIntelCUISupport)
                        {
                            currnetColorTemperature = _intelInterfaceClient.GetColorTemperature();
                            // A 0 read from _intelInterfaceClient marks the last set as failed,
                            // which makes the next schedule or eye-mode change push again.
                            if (currnetColorTemperature == 0)
                            {
                                _isSetFailed = true;
                            }
                        }
                        else if (_isAMDSupport)
                        {
                            currnetColorTemperature = _adlInterfaceClient.GetColorTemperature();
                        }

                        _isMyScheduleOn = ((int)readKey.GetValue(regMyScheduleState, (int)0) == 1) ? true : false;
                        _userSetECMStatus = ((int)readKey.GetValue(regUserSetStatus, (int)0) == 1) ? true : false;
                        _isYB9UserSet = ((int)readKey.GetValue(regYB9UserSet, (int)0) == 1) ? true : false;
                        _bUIVersionFourX = (((int)readKey.GetValue(regUIVersionFourX, (int)0) == 1) ? true : false);
                        if (_isMyScheduleOn)
                        {
                            _isSetTimeChangeEvent = false;
                            StartTimeChangeMonitor();
                        }

                        //request keep alive in function GetApiCapability
                        CommonRequest.RequestKeepAlive();
                        if (_isMyScheduleOn)
                        {
                            // On the run that first migrated plugin data, an active schedule also
                            // needs session-change registration.
                            if (_pluginToAddinOnceLabel)
                            {
                                RegisterUndelayedSessionChangeEvent(true);
                            }
                        }

                        // -1 marks a missing value; the range checks below then treat it as
                        // invalid.
                        int _nUserSet = (int)readKey.GetValue(regTempuserSet, -1);
                        int _nDisplay = (int)readKey.GetValue(regTempDisplay, -1);
                        _isEyeModeOn = ((int)readKey.GetValue(regEyeModeState, (int)0) == 1) ? true : false;
                        // Version3 is stored as a string because UpdateReg writes bool.ToString().
                        _bVersion3 = (((string)readKey.GetValue(regVersion3, string.Empty)) == "True") ? true : false;
                        _effectLabel = (int)readKey.GetValue(regEffectLabel, (int)0);
                        _isUserIntervention = ((int)readKey.GetValue(regIsUserIntervention, (int)0) == 1) ? true : false;

                        // Without the 4.X UI, the four-x value is seeded from the ECM value (4500
                        // if missing); with it, the value comes from its own entry.
                        if (!_bUIVersionFourX)
                        {
                            if (_nUserSet == -1)
                            {
                                _nFourXUserSetColor = DEFAULTECMVALUE;
                            }
                            else
                            {
                                _nFourXUserSetColor = _nUserSet;
                            }
                        }
                        else
                        {
                            _nFourXUserSetColor = (int)readKey.GetValue(regFourXTempuserSet, (int)DEFAULTECMVALUE);
                        }

                        // Accepts 3400 to _nOOBEValueFor3 and rounds down to hundreds, for example
                        // 4567 becomes 4500. Values outside that range are deleted; passing false
                        // means no exception if the value is absent.
                        if ((_nUserSet >= DEFAULTMINIMUN) && (_nUserSet <= _nOOBEValueFor3))
                        {
                            _nUserSet = (_nUserSet / 100) * 100;
                            if (_bVersion3)
                            {
                                _nUserSetECMColor = _nUserSet;
                                if (_isEyeModeOn)
                                {
                                    _nUserSetColor = _nUserSet;
                                }
                            }
                            else
                            {
                                // Off the 3.X path, the display value also takes the ECM value
                                // unless eye mode was turned on by the user.
                                if ((_isEyeModeOn == false) || ((_isEyeModeOn == true) && (_userSetECMStatus == false)))
                                {
                                    _nUserSetDisplayColor = _nUserSet;
                                }
                                _nUserSetECMColor = _nUserSet;
                                _nUserSetColor = _nUserSet;
                            }
                        }
                        else
                        {
                            //Delete wrong data
                            readKey.DeleteValue(regTempuserSet, false);
                        }

                        // Same range check and rounding for the display value; on the 3.X path
                        // _nUserSetColor only follows it while eye mode is off.
                        if ((_nDisplay >= DEFAULTMINIMUN) && (_nDisplay <= _nOOBEValueFor3))
                        {
                            _nDisplay = (_nDisplay / 100) * 100;
                            if (_bVersion3)
                            {
                                _nUserSetDisplayColor = _nDisplay;
                                if (_isEyeModeOn == false)
                                {
                                    _nUserSetColor = _nDisplay;
                                }
                            }
                            else
                            {
                                _nUserSetColor = _nDisplay;
                                _nUserSetDisplayColor = _nDisplay;
                            }
                        }
                        else
                        {
                            //delete wrong data
                            readKey.DeleteValue(regTempDisplay, false);
                        }

                        //Update reg value for first_run
                        _bFirstRun = (((string)readKey.GetValue(regFirstRun, _bFirstRun.ToString())).Equals("True")) ? true : false;
                        if (_bFirstRun)
                        {
                            _bFirstRun = false;
                            readKey.SetValue(regFirstRun, _bFirstRun.ToString());
                            SetImmediateButton(false);
                        }

                        // Closed before GetLocationPermission, which may open the same key again
                        // for writing.
                        readKey.Close();

                        GetLocationPermission((int)currnetColorTemperature);

                        // Picks the value YB9 machines are set to at startup. Example: 4.X UI with
                        // eye mode on and four-x value 4000 gives 4000; plain path with eye mode
                        // on gives 4500.
                        int setCT = _bVersion3 ? (_isEyeModeOn ? _nUserSetECMColor : _nUserSetDisplayColor) : _bUIVersionFourX ? (_isEyeModeOn ? _nFourXUserSetColor : DEFAULTOOBE) : (_isEyeModeOn ? DEFAULTECMVALUE : _nUserSetColor);
                        InitUpdateYB9CT(setCT);
                        LogUtil.Logger.Info($"current ct: {currnetColorTemperature}, user set ct: {setCT}");
                    }
                    else
                    {
                        // No settings key yet: evaluate permission with the default 6500 and
                        // create the key with FirstRun already "False", so the blue light
                        // reduction data is not written on this start.
                        GetLocationPermission();
                        _bFirstRun = false;
                        using (RegistryKey writeKey = Registry.CurrentUser.CreateSubKey(addinRegPath))
                        {
                            if (null != writeKey)
                            {
                                writeKey.SetValue(regFirstRun, _bFirstRun.ToString());
                                writeKey.Close();
                            }
                        }
                    }
                }
            }
        }

        public void SyncECMStatus()
        {
            LogUtil.Logger.Info("----------SyncECMStatus to UI-------");
            // Sends the 4.X state as an ECMUpdateEvent custom event so listeners can refresh
            // without polling.
            Event ECMStatusEvent = new Event
            {
                Name = "SystemManagement.VisionProtection.ECMUpdateEvent",
                EventArgs = new ECMUpdateEventArgs
                {
                    updateData = GetECMStatusResponse()
                }.ToJson()
            };
            LogUtil.Logger.Info("SyncECMStatus EventArgs: " + ECMStatusEvent.EventArgs);
            EventHelper.FireCustomEvent(ECMStatusEvent);
        }

        /// <summary>
        /// Same fields as the 4.X GetCurrentSettings response, except that APICapability here
        /// ignores the Think/Gaming check; errors leave List unset.
        /// </summary>
        private CTempSettingsResponse GetECMStatusResponse()
        {
            CTempSettingsResponse EyeModeResponse = new CTempSettingsResponse();
            try
            {
                bool varEyeModeStateValue = _isEyeModeOn;
                string varAPICapabilityValue = _vGADriverAttributes.GetVGADriverAvailable() == true ? "Support" : "NotAvailable";
                SettingList taskResponse = new SettingList
                {
                    Items = new List<SmartInteractAddin.PayloadTypes.EyeCareMode.Setting>
                    {
                        //1
                        GetSingleSetting(varCapability, varAPICapabilityValue),
                        GetSingleSetting(varAPICapability, ((_isIntelIGCLSupport == false) && (_isIntelCUISupport == false) && (_isAMDSupport == false)) ? "False" : "True"),
                        GetSingleSetting(varOOBEValue, _nOOBEValueFor3.ToString()),
                        GetSingleSetting(CTempContractConstants.Get.VarEyeModeState, varEyeModeStateValue.ToString()),
                        GetSingleSetting(CTempContractConstants.Get.VarMyScheduleState, _isMyScheduleOn ? "True" : "False"),
                        GetSingleSetting(CTempContractConstants.Get.VarInSchedule, _bInSchedule ? "True" : "False"),
                        GetSingleSetting(CTempContractConstants.Get.VarSunsetTime, _strSunset),
                        GetSingleSetting(CTempContractConstants.Get.VarSunriseTime, _strSunrise),
                        GetSingleSetting(CTempContractConstants.Get.VarColorTemperature, _bVersion3 ? _nUserSetECMColor.ToString() : _bUIVersionFourX ? _nFourXUserSetColor.ToString() : varEyeModeStateValue ? DEFAULTECMVALUE.ToString() : _nUserSetColor.ToString()),
                        GetSingleSetting(varDisplayCT, _nUserSetDisplayColor.ToString())
                    }
                };
                EyeModeResponse.List = taskResponse;
            }
            catch (Exception e)
            {
                LogUtil.Logger.Info(e.Message);
            }
            return EyeModeResponse;
        }

        /// <summary>
        /// Unlike UpdateLocationMonitor, this does not compare with the previous tuple; it always
        /// stores it, so it resets the baseline.
        /// </summary>
        private void GetLocationPermission(int ct = 6500)
        {
            try
            {
                Tuple<LocationPermission?, LocationPermission?, LocationPermission?, LocationPermission?, LocationPermission?> tuple = LocationPermissionCheck.LocationPermissionCheck.GetDetailedLocationPermission();
                LogUtil.Logger.Info($"Location permission: device:{tuple.Item1} service:{tuple.Item2} vantage:{tuple.Item3} vantage beta:{tuple.Item4} vantage LE:{tuple.Item5}");
                _curPermission = tuple;
                bool IsLocationAllowCondition = _curPermission.Item1 == LocationPermission.Allow && _curPermission.Item2 == LocationPermission.Allow &&
                    (_curPermission.Item3 == LocationPermission.Allow || _curPermission.Item4 == LocationPermission.Allow || _curPermission.Item5 == LocationPermission.Allow);

                if (IsLocationAllowCondition)
                {
                    _bLocationPermission = true;
                    if (_isMyScheduleOn)
                    {
                        double latitude = SunTimes.Instance.GetLatitude();
                        _bLocationInit = false;
                        new Task(delegate {
                            int retry = 100;
                            while (retry > 0)
                            {
                                if (SunTimes.Instance.MLatitude == 360 && SunTimes.Instance.MLongitude == 360)
                                {
                                    retry--;
                                    Thread.Sleep(200);
                                }
                                else
                                {
                                    LogUtil.Logger.Info(string.Format("latitude:{0}, longitude: {1}", SunTimes.Instance.MLatitude, SunTimes.Instance.MLongitude));
                                    break;
                                }
                            }
                            _bLocationInit = true;
                            lock (UpdateLock)
                            {
                                LogUtil.Logger.Info("UpdateSunsetSunRise Scenario3");
                                UpdateSunsetSunRise();
                            }
                        }).Start();
                    }
                }
                else
                {
                    _bLocationPermission = false;
                    _strSunrise = string.Empty;
                    _strSunset = string.Empty;
                    // On permission loss, schedule-driven eye mode is turned off. If the hardware
                    // (ct) already shows the ECM value, SetEyeMode pushes the change; otherwise
                    // only the flag and registry change. Example: ct 6500 with ECM value 4500 just
                    // records off.
                    if (_isEyeModeOn && (_userSetECMStatus == false))
                    {
                        if (ct == _nUserSetECMColor)
                        {
                            SetEyeMode(false);
                        }
                        else
                        {
                            _isEyeModeOn = false;
                            _nUserSetColor = _bVersion3 ? _nUserSetDisplayColor : _nUserSetColor;
                            using (RegistryKey writeKey = Registry.CurrentUser.CreateSubKey(addinRegPath))
                            {
                                if (null != writeKey)
                                {
                                    writeKey.SetValue(regEyeModeState, _isEyeModeOn ? 1 : 0);
                                    writeKey.Close();
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LogUtil.Logger.Error("get location permission exception: " + e.Message);
            }
        }

        [ExcludeFromCodeCoverage]
        private void WaitSettingsChanged()
        {
            try
            {
                // The handle is created here, on the waiter's own thread; writers that run before
                // this line skip the Set because _hNotify is still null.
                EventWaitHandle hNotify = _hNotify = new EventWaitHandle(false, EventResetMode.AutoReset);
                try
                {
                    // WaitAny returns 0 for a settings change and 1 for termination; termination
                    // leaves the loop and disposes the handle.
                    WaitHandle[] waitHandles = new [] { hNotify, _hTerminate };
                    while (true)
                    {
                        int index = WaitHandle.WaitAny(waitHandles);
                        if (0 == index)
                        {
                            // A clone is used so a writer storing a new triple during the hardware
                            // calls cannot change the values halfway through this pass.
                            int[] tempCTs = (int[])CTs.Clone();
                            int _nCurrentColorTemperature = 0;
                            if (_isIntelIGCLSupport || _isIntelCUISupport)
                            {
                                _nCurrentColorTemperature = (int)_intelInterfaceClient.GetColorTemperature();
                                // A 0 read is treated as a stale client: reinitialize and read
                                // again. If it is still 0, the target is pushed once from the
                                // stored "from" value and the failure flag is set.
                                if (0 == _nCurrentColorTemperature)
                                {
                                    LogUtil.Logger.Info("Intel - Get Color Temperature failed, ReInitialize");
                                    _intelInterfaceClient.UnInitialize();
                                    _intelInterfaceClient.Initialize();
                                    _nCurrentColorTemperature = (int)_intelInterfaceClient.GetColorTemperature();
                                    if (0 == _nCurrentColorTemperature)
                                    {
                                        _intelInterfaceClient.SetColorTemperature(tempCTs[0], tempCTs[1]);
                                        LogUtil.Logger.Info($"_intelInterfaceClient.GetColorTemperature: {(int)_intelInterfaceClient.GetColorTemperature()}");
                                        _isSetFailed = true;
                                    }
                                }
                                // A -1 read off the 4.X UI is replaced with the stored value for
                                // the current mode, so the client receives a plausible "from"
                                // value.
                                if (-1 == _nCurrentColorTemperature)
                                {
                                    if (_bUIVersionFourX == false)
                                    {
                                        _nCurrentColorTemperature = (_isEyeModeOn ? _nUserSetECMColor : _nUserSetDisplayColor);
                                    }
                                }
                            }
                            else if (_isAMDSupport)
                            {
                                _nCurrentColorTemperature = (int)_adlInterfaceClient.GetColorTemperature();
                            }
                            else
                            {
                                LogUtil.Logger.Info("ECM is not supported!");
                                return;
                            }
                            // Slot 1 is always replaced by the live reading, because the client
                            // needs the value actually on screen rather than the one the caller
                            // assumed.
                            if (_nCurrentColorTemperature != tempCTs[1])
                            {
                                tempCTs[1] = _nCurrentColorTemperature;
                            }
                            if (_isIntelIGCLSupport || _isIntelCUISupport)
                            {
                                _intelInterfaceClient.SetColorTemperature(tempCTs[0], tempCTs[1]);
                            }
                            else if (_isAMDSupport)
                            {
                                _adlInterfaceClient.SetColorTemperature(tempCTs[0], tempCTs[1]);
                            }
                            else
                            {
                                return;
                            }
                            LogUtil.Logger.Info(string.Format("set Color {0}, {1}", tempCTs[0], tempCTs[1]));
                        }
                        else if (1 == index)
                            break;
                    }
                }
                finally
                {
                    hNotify?.Dispose();
                }
            }
            catch (Exception e)
            {
                LogUtil.Logger.Error("WaitSettingsChanged exception: " + e.Message);
            }
        }

        /// <summary>
        /// A read from 3400 to 6500 inclusive counts as a working read for the selected client;
        /// only the first supported client in the Intel IGCL, Intel CUI, AMD order is tested.
        /// </summary>
        private void UpdateGetColorTempLabel()
        {
            if (_isIntelIGCLSupport)
            {
                int ct = (int)_intelInterfaceClient.GetColorTemperature();
                if (ct < DEFAULTMINIMUN || ct > DEFAULTOOBE)
                {
                    LogUtil.Logger.Info("IntelIGCL GetColorTemperature fail！");
                    _isIntelIGCLGetCTSuccess = false;
                }
                else
                {
                    LogUtil.Logger.Info("IntelIGCL GetColorTemperature success！");
                    _isIntelIGCLGetCTSuccess = true;
                }
            }
            else if (_isIntelCUISupport)
            {
                int ct = (int)_intelInterfaceClient.GetColorTemperature();
                if (ct < DEFAULTMINIMUN || ct > DEFAULTOOBE)
                {
                    LogUtil.Logger.Info("IntelCUI GetColorTemperature fail！");
                    _isIntelCUIGetCTSuccess = false;
                }
                else
                {
                    LogUtil.Logger.Info("IntelCUI GetColorTemperature success！");
                    _isIntelCUIGetCTSuccess = true;
                }
            }
            else if (_isAMDSupport)
            {
                int amdCurrentCt = (int)_adlInterfaceClient.GetColorTemperature();
                if (amdCurrentCt < DEFAULTMINIMUN || amdCurrentCt > DEFAULTOOBE)
                {
                    LogUtil.Logger.Info("AMD GetColorTemperature fail！");
                    _isAMDGetCTSuccess = false;
                }
                else
                {
                    LogUtil.Logger.Info("AMD GetColorTemperature success！");
                    _isAMDGetCTSuccess = true;
                }
            }
        }

        private void InitializeVGADriverAttributesInterface()
        {
            if (null == _vGADriverAttributes)
            {
                _vGADriverAttributes = new CVGADriverAttributes();
            }
        }

        private void InitializeInterface()
        {
            // Machines on the deny list never create or initialize clients, so every support flag
            // stays false and IsECMSupported returns false.
            if (MachineDenyList.IsMachineInDenyList())
            {
                LogUtil.Logger.Info("In Deny List. ECM Not Support!");
                return;
            }
            if (null == _intelInterfaceClient)
            {
                _intelInterfaceClient = new IntelInterfaceClient();
            }
            if (null == _adlInterfaceClient)
            {
                _adlInterfaceClient = new ADLInterfaceClient();
            }

            // Initialize result 0 selects IGCL. Result 1 selects CUI, which is supported only on
            // allow-listed machines running Windows 11 or later. Other results leave
            // _intelInterfaceClient unsupported.
            int intelinitializeResult = _intelInterfaceClient.Initialize();
            if (intelinitializeResult == 0)
            {
                LogUtil.Logger.Info("IntelIGCLInterfaceClient Init Success!");
                _isIntelIGCLSupport = true;
                _intelInitializeSuccess = true;
            }
            else if (intelinitializeResult == 1)
            {
                LogUtil.Logger.Info("CuiInterfaceClient Init Success!");
                _isInAllowList = MachineAllowList.IsMachineInAllowList();
                if (_isInAllowList && IsWindows11OrGreater())
                {
                    LogUtil.Logger.Info("IntelCUIInterface Support!");
                    _isIntelCUISupport = true;
                }
                _intelInitializeSuccess = true;
            }

            // _adlInterfaceClient is supported only when it initializes with 0 and its driver
            // version check passes; a successful init is still recorded, so the finalizer
            // uninitializes it.
            int adlinitializeResult = _adlInterfaceClient.Initialize();
            if (adlinitializeResult == 0)
            {
                LogUtil.Logger.Info("AdlInterfaceClient Init Success!");
                _isAMDDriverVersionMeet = _adlInterfaceClient.CheckDriverVersion();
                if (_isAMDDriverVersionMeet)
                {
                    LogUtil.Logger.Info("AMD Graphics Card Driver Version >= 20.50");
                    _isAMDSupport = true;
                }
                _amdInitializeSuccess = true;
            }
        }

        private bool IsECMSupported()
        {
            // Think/Gaming machines are excluded even when a client initialized.
            bool bEcmSupport = !_isThinkOrGaming && (_isIntelIGCLSupport || _isIntelCUISupport || _isAMDSupport);
            return bEcmSupport;
        }

        private void Init()
        {
            LogUtil.Logger.Info("Night Light Entry!");
            try
            {
                //If CPU in WhiteList, use colorCalibrationCS,otherwise use Intel Interface
                _isInWhiteList = WhiteList.GetVersionSupported();
                _isThinkOrGaming = MachineInfoAgent.IsThinkOrGaming();
                _isYB9 = MachineInfoAgent.IsYB9();
                InitializeVGADriverAttributesInterface();
                if (_isInWhiteList)
                {
                    if (_colorCalibration == null)
                    {
                        _colorCalibration = new ColorCalibration();
                    }
                    //If reset for Whitelist is done, set value to 6500K in registry CTempContractConstants to UI to handle
                    if (GetWhitelistResetDoneLabel())
                    {
                        ResetForWhiteList();
                    }
                }

                //If in Thinkpad HYP List, no need to initialize interface to check ECM status
                if (_isInWhiteList == false && _isThinkOrGaming == false)
                {
                    InitializeInterface();
                    UpdateGetColorTempLabel();
                }
                if (IsECMSupported())
                {
                    _hTerminate = new EventWaitHandle(false, EventResetMode.ManualReset);

                    // The waiter thread starts before the registry is loaded; because it creates
                    // _hNotify asynchronously, early writers that find it null skip the signal.
                    new Thread(() => WaitSettingsChanged()).Start();
                    // Plugin data is copied into the addin keys before SetECMUpgradeLabel and
                    // GetRegSettings read them, so migrated values are seen on the first run.
                    UpdateRegisterFromPlugin();
                    UpdateBGRegisterFromPlugin();
                    // Must precede GetRegSettings, which reads _pluginToAddinOnceLabel set here.
                    SetECMUpgradeLabel();
                    GetRegSettings();
                    CommonRequest.RequestKeepAlive();

                    // Only makes sure the BG key exists; the returned key is closed at once.
                    RegistryKey writeKey = Registry.CurrentUser.CreateSubKey(addinRegBGPath);
                    if (null != writeKey)
                    {
                        writeKey.Close();
                    }

                    if (_isYB9)
                    {
                        //monitor the YB9 Display Change Event
                        SystemEvents.DisplaySettingsChanged += SystemEvents_DisplaySettingsChanged;
                    }

                    // A 4.X schedule loaded from the registry also gets the 30-minute refresh
                    // timer.
                    if (_isMyScheduleOn)
                    {
                        SetUpdateSunRiseSunSetTimer();
                    }
                    LogUtil.Logger.Info($"OOBEValueFor3: {_nOOBEValueFor3} bPrevious3: {_bVersion3} EyeMode State {_isEyeModeOn}, UserSetColor {_nUserSetColor}, UserSetECMColor: {_nUserSetECMColor}, MySchedule {_isMyScheduleOn}");
                }

                //In Gaming List,Only register IGCL  and Don't set any context ,Init num IGCL.
                if (MachineInfoAgent.ShouldGamingShowECMUI() == false)
                {
                    InitializeInterface();
                    GetRegSettings();
                    ResetForGamingBlackList();
                }
            }
            catch (Exception e)
            {
                LogUtil.Logger.Error("NightLigh Init exception: " + e.Message);
            }
        }

        private void ResetForWhiteList()
        {
            LogUtil.Logger.Info("ResetForWhiteList Entry！");
            // Reads the current value through ColorCalibration and pushes 6500 only if it differs,
            // then records that the whitelist reset ran.
            double currnetColorTemperature = _colorCalibration.GetColorTemperature(true);
            if ((int)currnetColorTemperature != DEFAULTOOBE)
            {
                _colorCalibration.SetColorTemperature(DEFAULTOOBE, (int)currnetColorTemperature, 1);
            }
            //Do not trigger ECM UI refresh when running this code.
            WhitelistResetDone();
        }

        private void SetUpdateSunRiseSunSetTimer()
        {
            if (null == _mUpdateSunRiseSunSetTimer)
            {
                _mUpdateSunRiseSunSetTimer = new System.Timers.Timer();
                _mUpdateSunRiseSunSetTimer.Elapsed += UpdateSunRiseSunSetTimerEvent;
                // 1,800,000 ms = 30 minutes, repeating; created only once until
                // ResetUpdateSunRiseSunSetTimer disposes it.
                _mUpdateSunRiseSunSetTimer.Interval = 1800000;
                _mUpdateSunRiseSunSetTimer.AutoReset = true;
                _mUpdateSunRiseSunSetTimer.Enabled = true;
            }
        }

        private void ResetUpdateSunRiseSunSetTimer()
        {
            if (null != _mUpdateSunRiseSunSetTimer)
            {
                _mUpdateSunRiseSunSetTimer.Dispose();
                _mUpdateSunRiseSunSetTimer = null;
            }
        }

        private void UpdateSunRiseSunSetTimerEvent(Object source, ElapsedEventArgs e)
        {
            LogUtil.Logger.Info("UpdateSunRiseSunSetTimerEvent Work");
            // Takes UpdateLock like the other triggers, so a periodic refresh cannot run during a
            // settings change.
            lock (UpdateLock)
            {
                LogUtil.Logger.Info("UpdateSunsetSunRise Scenario4");
                UpdateSunsetSunRise();
            }
        }

        private Setting GetSingleSetting(string key, string value) => new()
        {
            Key = key,
            Value = value
        };

        private void SetColorTemp(int temp, bool isECM = true)
        {
            try
            {
                // Accepts 3400 to _nOOBEValueFor3 inclusive; for example 3000 or 7000 is logged
                // and ignored. Any later exception is swallowed.
                if (temp < DEFAULTMINIMUN || temp > _nOOBEValueFor3)
                {
                    LogUtil.Logger.Info($"Receive value out of range {temp}, don't do anything");
                    return;
                }
                UpdateColorTemp(temp, isECM);
                UpdateReg();
            }
            catch (Exception)
            {
            }
        }

        private void SetEyeMode(bool enabled, bool bdelay = false, bool fromBG = false)
        {
            _errorCode = -1;
            // The metric is sent before any state check, so it is logged even when eye mode
            // already has the requested state.
            ECMMetricsData(enabled);
            try
            {
                // The bdelay argument is replaced by _bRemove, so slot 2 of CTs follows the latest
                // RemoveECM request whatever the caller passed.
                bdelay = _bRemove;
                // Plain path: always pushes. On uses the ECM value; off uses 6500 and also resets
                // the display target to 6500.
                if ((_bVersion3 == false) && (_bUIVersionFourX == false))
                {
                    if (enabled)
                    {
                        _isEyeModeOn = true;
                        int[] tempCTs = { _nUserSetECMColor, _nUserSetColor, bdelay ? 1 : 0 };
                        CTs = tempCTs;
                    }
                    else
                    {
                        _isEyeModeOn = false;
                        int[] tempCTs = { DEFAULTOOBE, _nUserSetColor, bdelay ? 1 : 0 };
                        _nUserSetDisplayColor = DEFAULTOOBE;
                        CTs = tempCTs;
                    }
                    if (_hNotify != null)
                    {
                        LogUtil.Logger.Info("SetEyeMode::Set ColorTemperature 1");
                        _hNotify.Set();
                    }
                }
                else
                {
                    // 3.X/4.X paths push only when the state actually changes or the last set
                    // failed; the in-memory flags are updated either way.
                    if (enabled)
                    {
                        if ((_isEyeModeOn == false) || _isSetFailed)
                        {
                            _isSetFailed = false;
                            if (_bUIVersionFourX)
                            {
                                // 4.X on moves from 6500 to the four-x value; 4.X off moves back
                                // from the four-x value to 6500.
                                int[] tempCTs = { _nFourXUserSetColor, DEFAULTOOBE, bdelay ? 1 : 0 };
                                CTs = tempCTs;
                            }
                            else
                            {
                                int[] tempCTs = { _nUserSetECMColor, _nUserSetColor, bdelay ? 1 : 0 };
                                CTs = tempCTs;
                            }
                            if (_hNotify != null)
                            {
                                LogUtil.Logger.Info("SetEyeMode::Set ColorTemperature 2");
                                _hNotify.Set();
                            }
                        }
                        _isEyeModeOn = true;
                        // _nUserSetColor always mirrors the value of the active mode after a
                        // 3.X/4.X change.
                        _nUserSetColor = _nUserSetECMColor;
                    }
                    else
                    {
                        if ((_isEyeModeOn == true) || _isSetFailed)
                        {
                            _isSetFailed = false;
                            //Fix problem:4.0 EyeMode turn on before EyeMode display is 6000K, user set OOBEValue from BG, Reboot. All Display changed to 6000. My Schedule > 4.0 EyeMode restore to original value
                            if (fromBG)
                            {
                                _nUserSetDisplayColor = DEFAULTOOBE;
                            }
                            if (_bUIVersionFourX)
                            {
                                int[] tempCTs = { DEFAULTOOBE, _nFourXUserSetColor, bdelay ? 1 : 0 };
                                CTs = tempCTs;
                            }
                            else
                            {
                                int[] tempCTs = { _nUserSetDisplayColor, _nUserSetColor, bdelay ? 1 : 0 };
                                CTs = tempCTs;
                            }
                            if (_hNotify != null)
                            {
                                LogUtil.Logger.Info("SetEyeMode::Set ColorTemperature 3");
                                _hNotify.Set();
                            }
                        }
                        _isEyeModeOn = false;
                        _nUserSetColor = _nUserSetDisplayColor;
                    }
                }
                UpdateReg();
                LogUtil.Logger.Info($"SetEyeCareMode: Version 3 : {_bVersion3}, EyeMode State {_isEyeModeOn}, nUserSetColor {_nUserSetColor}, nUserSetECMColor {_nUserSetECMColor} nUserSetDisplayColor {_nUserSetDisplayColor} mySchedule {_isMyScheduleOn}, In Schedule {_bInSchedule}, _nFourXUserSetColor {_nFourXUserSetColor}, _bUIVersionFourX {_bUIVersionFourX}");
            }
            catch (Exception)
            {
            }
        }

        private void SetMySchedule(bool value)
        {
            LogUtil.Logger.Info("SetMySchedule Entry");
            _errorCode = -1;
            //As request schedule always and eye mode state on,eye mode state will set true at next swich to on
            _isMyScheduleOn = value;
            LogUtil.Logger.Info($"RequestKeepAlive, MyScheduleState is : {_isMyScheduleOn}");
            CommonRequest.RequestKeepAlive();
            // After a 3.X-to-newer switch, eye mode is inferred from whether the applied value
            // equals 4500.
            if (_bDegrade)
            {
                _isEyeModeOn = (_nUserSetColor == DEFAULTECMVALUE) ? true : false;
            }
            // Schedule off: unregister session events, stop the registry watchers and time
            // monitor, drop the one-shot timer, and turn off schedule-driven eye mode.
            if (value == false)
            {
                LogUtil.Logger.Info("SetMySchedule RegisterUndelayedSessionChangeEvent");
                RegisterUndelayedSessionChangeEvent(false);
                StopLocationRegMonitorThreads();
                EndTimeChangeMonitor();
                _bInSchedule = false;
                if (_mScheduleTimer != null)
                {
                    _mScheduleTimer.Dispose();
                    _mScheduleTimer = null;
                }
                if (_isEyeModeOn && (_userSetECMStatus == false))
                {
                    SetEyeMode(false);
                    SyncECMStatus();
                }
                ResetUpdateSunRiseSunSetTimer();
            }
            else
            {
                // Schedule on: register events and watchers, then start a background wait of up to
                // 100 x 200 ms = 20 s for coordinates before the first recompute; the 30-minute
                // timer follows.
                LogUtil.Logger.Info("SetMySchedule RegisterUndelayedSessionChangeEvent");
                RegisterUndelayedSessionChangeEvent(true);
                CreateAndStartLocationRegMonitor();
                StartTimeChangeMonitor();

                double latitude = SunTimes.Instance.GetLatitude();
                _bLocationInit = false;
                new Task(delegate {
                    int retry = 100;
                    while (retry > 0)
                    {
                        if (SunTimes.Instance.MLatitude == 360 && SunTimes.Instance.MLongitude == 360)
                        {
                            retry--;
                            Thread.Sleep(200);
                        }
                        else
                        {
                            LogUtil.Logger.Info(string.Format("latitude:{0}, longitude: {1}", SunTimes.Instance.MLatitude, SunTimes.Instance.MLongitude));
                            break;
                        }
                    }
                    _bLocationInit = true;
                    lock (UpdateLock)
                    {
                        LogUtil.Logger.Info("UpdateSunsetSunRise Scenario5");
                        UpdateSunsetSunRise();
                    }
                }).Start();
                SetUpdateSunRiseSunSetTimer();
            }
            // Persists the schedule flag and any eye-mode change on both branches.
            UpdateReg();
        }

        private void CreateAndStartLocationRegMonitor()
        {
            // The baseline permission is recorded first, so the watchers' first notification is
            // compared against it.
            UpdateLocationPermissionInformation();
            FillLocationRegInfo();
            CreateLocationRegMonitorThreads();
            StartLocationRegMonitorThreads();
        }

        private void CreateLocationRegMonitorThreads()
        {
            try
            {
                // Stops any previous batch before replacing the event, so older threads leave
                // their wait loops.
                _locationMonitorStop?.Set();
                EventWaitHandle locationMonitorStop = _locationMonitorStop = new EventWaitHandle(false, EventResetMode.ManualReset);
                for (int i = 0; i < LocationMonitorThreadNum; i++)
                {
                    // Copies the loop index so each thread's closure reads its own entry and not
                    // the final value of i.
                    int threadID = i;
                    locationMonitorThreads[i] = new Thread(() => {
                        try
                        {
                            // An empty key path ends that thread at once; the other threads carry
                            // on.
                            if (string.IsNullOrWhiteSpace(locationRegInfoList[threadID].KeyPath))
                            {
                                return;
                            }
                            IntPtr nativeHandle = IntPtr.Zero;

                            int nNotifyFilter = REG_NOTIFY_CHANGE_NAME | REG_NOTIFY_CHANGE_ATTRIBUTES
                                                                           | REG_NOTIFY_CHANGE_LAST_SET |
                                                                           REG_NOTIFY_CHANGE_SECURITY;
                            // Opens the key with notify rights plus the entry's WOW64 view flag; 0
                            // is the Win32 success code, and any other result ends the thread
                            // without watching.
                            int resultation = PInvokeHelper.RegOpenKeyEx(locationRegInfoList[threadID].Hive, locationRegInfoList[threadID].KeyPath,
                                PInvokeHelper.RegOption.NonVolatile, PInvokeHelper.RegSAM.Notify | locationRegInfoList[threadID].RegSam, ref nativeHandle);
                            LogUtil.Logger.Info($"**********start reg monitor: {resultation} {locationRegInfoList[threadID].Hive} {locationRegInfoList[threadID].RegSam} {locationRegInfoList[threadID].KeyPath}");
                            if (0 == resultation)
                            {
                                try
                                {
                                    using SafeRegistryHandle keyHandle = new SafeRegistryHandle(nativeHandle, true);
                                    using AutoResetEvent autoResetEvent = new AutoResetEvent(false);
                                    WaitHandle[] waitHandles = new[] { autoResetEvent, _hTerminate, locationMonitorStop };
                                    // An asynchronous registry notification fires once, so it is
                                    // armed here and re-armed after every signal.
                                    PInvokeHelper.RegNotifyChangeKeyValue(nativeHandle, true, nNotifyFilter, autoResetEvent.SafeWaitHandle.DangerousGetHandle(), true);
                                    while (true)
                                    {
                                        var index = WaitHandle.WaitAny(waitHandles);
                                        if (0 == index)
                                        {
                                            // Re-reads and compares all five permissions, so a
                                            // change to one key updates the combined state.
                                            UpdateLocationMonitor();
                                            PInvokeHelper.RegNotifyChangeKeyValue(nativeHandle, true, nNotifyFilter, autoResetEvent.SafeWaitHandle.DangerousGetHandle(), true);
                                        }
                                        else if (1 == index || 2 == index)
                                            break;
                                    }
                                }
                                catch (Exception e)
                                {
                                    LogUtil.Logger.Error("Location Reg Notify exception:" + e.Message);
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            LogUtil.Logger.Error(" CreateLocationRegMonitorThreads exception:" + e.Message);
                        }
                    });
                }
            }
            catch (Exception e)
            {
                LogUtil.Logger.Error("CreateLocationRegMonitorThreads exception: " + e.Message);
            }
        }

        private void StartLocationRegMonitorThreads()
        {
            try
            {
                // Starts every thread created by the last CreateLocationRegMonitorThreads call; an
                // exception is logged.
                for (int i = 0; i < LocationMonitorThreadNum; i++)
                {
                    locationMonitorThreads[i].Start();
                }
            }
            catch (Exception e)
            {
                LogUtil.Logger.Error("StartLocationRegMonitorThreads exception: " + e.Message);
            }
        }

        private void StopLocationRegMonitorThreads()
        {
            try
            {
                // Signals the stop event first so threads waiting in WaitAny can leave on their
                // own, then aborts each thread.
                _locationMonitorStop?.Set();
                if (locationMonitorThreads != null)
                {
                    for (int i = 0; i < LocationMonitorThreadNum; i++)
                    {
                        locationMonitorThreads[i].Abort();
                    }
                }
            }
            catch (Exception e)
            {
                LogUtil.Logger.Error("StopLocationRegMonitorThreads exception: " + e.Message);
            }
        }

        private void FillLocationRegInfo()
        {
            try
            {
                // Cleared first so a repeated schedule-on does not append a second set; the order
                // here fixes which thread watches which key.
                locationRegInfoList.Clear();
                // The device key is read through the 64-bit view under HKLM; the other four are
                // per-user keys read through the 32-bit view.
                locationRegInfoList.Add(new LocationMonitorRegInfo {Hive = HKEY_LOCAL_MACHINE, KeyPath = LocationPermissionCheck.LocationPermissionCheck.strDeviceRS, RegSam = PInvokeHelper.RegSAM.WOW64_64Key });

                locationRegInfoList.Add(new LocationMonitorRegInfo { Hive = HKEY_CURRENT_USER, KeyPath = LocationPermissionCheck.LocationPermissionCheck.strServiceRS, RegSam = PInvokeHelper.RegSAM.WOW64_32Key });
                locationRegInfoList.Add(new LocationMonitorRegInfo { Hive = HKEY_CURRENT_USER, KeyPath = LocationPermissionCheck.LocationPermissionCheck.strCompanionRS, RegSam = PInvokeHelper.RegSAM.WOW64_32Key });
                locationRegInfoList.Add(new LocationMonitorRegInfo { Hive = HKEY_CURRENT_USER, KeyPath = LocationPermissionCheck.LocationPermissionCheck.strCompanionBetaRS, RegSam = PInvokeHelper.RegSAM.WOW64_32Key });
                locationRegInfoList.Add(new LocationMonitorRegInfo { Hive = HKEY_CURRENT_USER, KeyPath = LocationPermissionCheck.LocationPermissionCheck.strEnterpriseRS, RegSam = PInvokeHelper.RegSAM.WOW64_32Key });
            }
            catch (Exception e)
            {
                LogUtil.Logger.Error("FillLocationRegInfo exception: " + e.Message);
            }
        }

        private void StartTimeChangeMonitor()
        {
            LogUtil.Logger.Info($"StartTimeChangeMonitor, _isSetTimeChangeEvent:{_isSetTimeChangeEvent}");
            try
            {
                // Attaches the handler only once, however often the schedule is switched on.
                if (_isSetTimeChangeEvent == false)
                {
                    _isSetTimeChangeEvent = true;
                    SystemEvents.TimeChanged += SystemEvents_TimeChanged;
                }
            }
            catch (Exception e)
            {
                LogUtil.Logger.Error("StartTimeChangeMonitor exception: " + e.Message);
            }
        }

        private void EndTimeChangeMonitor()
        {
            LogUtil.Logger.Info("EndTimeChangeMonitor");
            try
            {
                // Detaches only what StartTimeChangeMonitor attached and aborts a pending
                // time-change thread.
                if (_isSetTimeChangeEvent)
                {
                    _isSetTimeChangeEvent = false;
                    if (null != timeChangeThread)
                    {
                        timeChangeThread.Abort();
                        timeChangeThread = null;
                    }
                    SystemEvents.TimeChanged -= SystemEvents_TimeChanged;
                }
            }
            catch (Exception e)
            {
                LogUtil.Logger.Error("EndTimeChangeMonitor exception: " + e.Message);
            }
        }

        [ExcludeFromCodeCoverage]
        private void ScheduleTimerCallback(object state)
        {
            lock (UpdateLock)
            {
                // 5.X just recomputes, which re-arms the timer and applies the profile or 6500.
                if (_ecm5XUpgradeDone)
                {
                    LogUtil.Logger.Info("UpdateSunsetSunRise Scenario6");
                    UpdateSunsetSunRise();
                }
                else
                {
                    // On the 4.X path the user-intervention flag is cleared at every boundary
                    // before recomputing, so an intervention lasts only until the next sunrise or
                    // sunset. A fired _regNotify and an update event follow while the schedule is
                    // on.
                    UpdateUserInterventionLabel(false);
                    LogUtil.Logger.Info("UpdateSunsetSunRise Scenario7");
                    UpdateSunsetSunRise();
                    if (_isMyScheduleOn)
                    {
                        if (null != _regNotify)
                        {
                            _regNotify.Set();
                        }
                        SyncECMStatus();
                    }
                }
            }
        }

        [ExcludeFromCodeCoverage]
        private void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
        {
            // Only YB9 machines subscribe to this event, and the handler checks the flag again
            // before reapplying.
            if (_isYB9)
            {
                LogUtil.Logger.Info("Receive Display Change Event on YB9");
                YB9DisplayChange();
            }
        }

        [ExcludeFromCodeCoverage]
        private void SystemEvents_TimeChanged(object sender, EventArgs e)
        {
            LogUtil.Logger.Info("Receive Time Change Event c#");
            try
            {
                // Work moves to its own thread so the SystemEvents notification thread is not
                // blocked by the lock and the 500 ms pause.
                timeChangeThread = new Thread(() => TimeChangedEvent());
                timeChangeThread.Start();
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("SystemEvents_TimeChanged exception: " + ex.Message);
            }
        }

        [ExcludeFromCodeCoverage]
        private void TimeChangedEvent()
        {
            LogUtil.Logger.Info("Receive Time Change Event");
            try
            {
                // The recompute and the 500 ms pause both run while holding UpdateLock, so
                // back-to-back time changes are handled one after another.
                lock (UpdateLock)
                {
                    if (_timechangeSign == true)
                    {
                        LogUtil.Logger.Info("another task is running, don't do anything");
                        return;
                    }
                    _timechangeSign = true;
                    LogUtil.Logger.Info("UpdateSunsetSunRise Scenario8");
                    UpdateSunsetSunRise();
                    if (_isMyScheduleOn)
                    {
                        if (null != _regNotify)
                        {
                            _regNotify.Set();
                        }
                    }
                    System.Threading.Thread.Sleep(500);
                    _timechangeSign = false;
                }
            }
            catch (Exception e)
            {
                // Clears the busy flag on failure so later time changes are not skipped.
                _timechangeSign = false;
                LogUtil.Logger.Error("TimeChangedEvent exception: " + e.Message);
            }
        }
        /// <summary>
        /// Builds the six trailing bytes appended by SetImmediateButton from a fixed starting
        /// table. It adds a term for the local UTC offset and daylight saving, then the whole steps
        /// elapsed since a fixed base date, split into base-128 digits with a carry.
        /// </summary>
        private byte[] CaculateCurrentValue()
        {
            string strBaseDateTime = "2018/01/12 11:00:00";
            DateTime baseDateTime = DateTime.ParseExact(strBaseDateTime, "yyyy/MM/dd hh:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
            TimeZoneInfo localZone = TimeZoneInfo.Local;
            int DaylightTime = DateTime.Now.IsDaylightSavingTime() ? 1 : 0;
            const float fCircleTime = 26.85f;
            byte[] value = new byte[] { 0x97, 0xEA, 0xE2, 0xE9, 0x01, 0x00 };
            // Uses BaseUtcOffset, which ignores daylight saving, and subtracts one hour separately
            // when daylight saving is in effect now.
            int TimeZone = 8 - localZone.BaseUtcOffset.Hours - DaylightTime;

            int nValueZone = (int)(TimeZone * 3600 / fCircleTime - TimeZone * 128);
            // A sum that would reach 256 drops 128 from the low byte and carries one into the next
            // byte; a sum below 128 adds 128 and borrows from the next byte.
            if (value[0] + nValueZone >= 256)
            {
                value[0] += (byte)(nValueZone - 128);
                TimeZone++;
            }
            else if (value[0] + nValueZone < 128)
            {
                value[0] += (byte)(nValueZone + 128);
                TimeZone--;
            }
            else
            {
                value[0] += (byte)nValueZone;
            }
            value[1] += (byte)TimeZone;

            TimeSpan ts = (DateTime.Now - baseDateTime);
            double totalSeconds = ts.TotalSeconds;
            // Each step is fCircleTime seconds; the step count is split into four base-128 digits,
            // lowest first.
            int totalCaculateValue = (int)(totalSeconds / fCircleTime);
            int nCircle1 = totalCaculateValue % 128;
            int nCircle2 = totalCaculateValue / 128 % 128;
            int nCircle3 = (totalCaculateValue / 128 / 128) % 128;
            int nCircle4 = (totalCaculateValue / 128 / 128 / 128) % 128;

            // Each digit goes into its byte with the same carry rule as above; byte 3 takes the
            // last digit with no carry beyond it.
            if (value[0] + nCircle1 >= 256)
            {
                value[0] += (byte)(nCircle1 - 128);
                nCircle2++;
            }
            else
            {
                value[0] += (byte)nCircle1;
            }
            if (value[1] + nCircle2 >= 256)
            {
                value[1] += (byte)(nCircle2 - 128);
                nCircle3++;
            }
            else
            {
                value[1] += (byte)nCircle2;
            }
            if (value[2] + nCircle3 >= 256)
            {
                value[2] += (byte)(nCircle3 - 128);
                nCircle4++;
            }
            else
            {
                value[2] += (byte)nCircle3;
            }
            value[3] += (byte)nCircle4;

            return value;
        }

        private void SetImmediateButton(bool enabled)
        {
            try
            {
                // Writes only if the system key already exists; it is never created here.
                using (RegistryKey writeKey = Registry.CurrentUser.OpenSubKey(blueLightReductionStateRegPath, true))
                {
                    if (null != writeKey)
                    {
                        List<byte> arrayData = new List<byte>();
                        byte[] arr1 = new byte[4] { 0x02, 0x00, 0x00, 0x00 };
                        arrayData.AddRange(arr1);
                        // The current local time is encoded as an 8-byte FILETIME in the machine's
                        // byte order.
                        long tmToday = DateTime.Now.ToFileTime();
                        byte[] arrByte = BitConverter.GetBytes(tmToday);
                        arrayData.AddRange(arrByte);
                        byte[] arr21 = new byte[8] { 0x00, 0x00, 0x00, 0x00, 0x43, 0x42, 0x01, 0x00 };
                        arrayData.AddRange(arr21);
                        // The enabled case adds two extra bytes between the fixed blocks; the
                        // computed six bytes always come last.
                        if (enabled)
                        {
                            byte[] arrByteForClose = new byte[2] { 0x10, 0x00 };
                            arrayData.AddRange(arrByteForClose);
                        }
                        byte[] arr22 = new byte[9] { 0xD0, 0x0A, 0x02, 0xC6, 0x14, 0x80, 0x80, 0x80, 0x80 };
                        arrayData.AddRange(arr22);
                        byte[] arrValue = CaculateCurrentValue();
                        arrayData.AddRange(arrValue);

                        byte[] arrayRtn = arrayData.ToArray();
                        writeKey.SetValue("Data", arrayRtn);
                        writeKey.Close();
                    }
                }
            }
            catch (Exception e)
            {
                LogUtil.Logger.Error("SetImmediateButton exception: " + e.Message);
            }
        }

        private void UpdateColorTemp(int temp, bool isECM)
        {
            try
            {
                // Plain path: any value becomes the display value and turns eye mode off.
                if ((_bVersion3 == false) && (_bUIVersionFourX == false))
                {
                    int[] tempCTs = { temp, _nUserSetColor, _bRemove ? 1 : 0 };
                    CTs = tempCTs;
                    _isEyeModeOn = false;
                    _userSetECMStatus = false;
                    _nUserSetDisplayColor = temp;
                }
                else if (isECM == true)
                {
                    int[] tempCTs = { temp, _nUserSetColor, _bRemove ? 1 : 0 };
                    CTs = tempCTs;
                    _nUserSetECMColor = temp;
                }
                else if (isECM == false)
                {
                    int[] tempCTs = { temp, _nUserSetColor, _bRemove ? 1 : 0 };
                    CTs = tempCTs;
                    _nUserSetDisplayColor = temp;
                }
                // The 4.X UI overrides the triple just built, using the four-x value as "from".
                // Example: temp 4000 with four-x 4500 gives {4000, 4500, flag}.
                if (_bUIVersionFourX)
                {
                    int[] tempCTs = { temp, _nFourXUserSetColor, _bRemove ? 1 : 0 };
                    CTs = tempCTs;
                    _nFourXUserSetColor = temp;
                }
                // Whatever the path, the new value becomes the applied value before the waiter
                // thread is woken.
                _nUserSetColor = temp;

                if (_hNotify != null)
                {
                    LogUtil.Logger.Info("UpdateColorTemp::Set ColorTemperature");
                    _hNotify.Set();
                }
            }
            catch (Exception e)
            {
                LogUtil.Logger.Error("UpdateColorTemp exception: " + e.Message);
            }
        }

        private void UpdateReg()
        {
            try
            {
                using (RegistryKey writeKey = Registry.CurrentUser.CreateSubKey(addinRegPath))
                {
                    if (null != writeKey)
                    {
                        writeKey.SetValue(regEyeModeState, _isEyeModeOn ? 1 : 0);
                        writeKey.SetValue(regTempuserSet, _nUserSetECMColor);
                        writeKey.SetValue(regTempDisplay, _nUserSetDisplayColor);
                        writeKey.SetValue(regMyScheduleState, _isMyScheduleOn ? 1 : 0);
                        writeKey.SetValue(regUserSetStatus, _userSetECMStatus ? 1 : 0);
                        writeKey.SetValue(regVersion3, _bVersion3.ToString());
                        writeKey.SetValue(regEffectLabel, _effectLabel);
                        writeKey.SetValue(regFourXTempuserSet, _nFourXUserSetColor);

                        if (_isYB9)
                        {
                            writeKey.SetValue(regYB9UserSet, _isYB9UserSet ? 1 : 0);
                        }

                        writeKey.Close();
                        // _errorCode turns 0 only after every value is written; an exception
                        // leaves it at -1.
                        _errorCode = 0;
                    }
                }
            }
            catch (Exception e)
            {
                LogUtil.Logger.Error("UpdateReg exception: " + e.Message);
            }
        }

        private void UpdateRegisterFromPlugin()
        {
            using (RegistryKey readKey = Registry.CurrentUser.OpenSubKey(pluginRegPath))
            {
                RegistryKey writeKey = Registry.CurrentUser.OpenSubKey(addinRegPath);
                // Copies only when the addin key does not exist and the plugin key does, so
                // migration happens once and later runs keep addin values; only values present in
                // the plugin key are copied.
                if ((null == writeKey) && (null != readKey))
                {
                    writeKey = Registry.CurrentUser.CreateSubKey(addinRegPath);
                    if (null != writeKey)
                    {
                        if (readKey.GetValue(regTempuserSet) != null)
                        {
                            writeKey.SetValue(regTempuserSet, readKey.GetValue(regTempuserSet));
                        }
                        if (readKey.GetValue(regTempDisplay) != null)
                        {
                            writeKey.SetValue(regTempDisplay, readKey.GetValue(regTempDisplay));
                        }
                        if (readKey.GetValue(regEyeModeState) != null)
                        {
                            writeKey.SetValue(regEyeModeState, readKey.GetValue(regEyeModeState));
                        }
                        if (readKey.GetValue(regMyScheduleState) != null)
                        {
                            writeKey.SetValue(regMyScheduleState, readKey.GetValue(regMyScheduleState));
                        }
                        if (readKey.GetValue(regUserSetStatus) != null)
                        {
                            writeKey.SetValue(regUserSetStatus, readKey.GetValue(regUserSetStatus));
                        }
                        if (readKey.GetValue(regFirstRun) != null)
                        {
                            writeKey.SetValue(regFirstRun, readKey.GetValue(regFirstRun));
                        }
                        if (readKey.GetValue(regVersion3) != null)
                        {
                            writeKey.SetValue(regVersion3, readKey.GetValue(regVersion3));
                        }
                        if (readKey.GetValue(regEffectLabel) != null)
                        {
                            writeKey.SetValue(regEffectLabel, readKey.GetValue(regEffectLabel));
                        }
                        writeKey.Close();
                    }
                    readKey.Close();
                }
                if (null != writeKey)
                {
                    writeKey.Close();
                }
            }
        }

        private void UpdateBGRegisterFromPlugin()
        {
            using (RegistryKey readKey = Registry.CurrentUser.OpenSubKey(pluginRegBGPath))
            {
                RegistryKey writeKey = Registry.CurrentUser.OpenSubKey(addinRegBGPath);
                // Copies the FromBG value only when the addin BG key is missing and the plugin
                // value exists; otherwise the new key stays empty.
                if ((null == writeKey) && (null != readKey))
                {
                    writeKey = Registry.CurrentUser.CreateSubKey(addinRegBGPath);
                    if ((null != writeKey) && (readKey.GetValue(regFromBG) != null))
                    {
                        writeKey.SetValue(regFromBG, readKey.GetValue(regFromBG));
                        writeKey.Close();
                        readKey.Close();
                    }
                }
                if (null != writeKey)
                {
                    writeKey.Close();
                }
            }
        }

        private void SetECMUpgradeLabel()
        {
            try
            {
                using (RegistryKey writeKey = Registry.CurrentUser.CreateSubKey(addinRegPath))
                {
                    if (null != writeKey)
                    {
                        // do it this way due to "regECMUpgradeDone" will never be deleted when previous task running failed
                        if (null == writeKey.GetValue(regECMUpgradeDone))
                        {
                            writeKey.SetValue(regECMUpgradeDone, 1);
                            _pluginToAddinOnceLabel = true;
                        }
                        // The hotkey support value is written only when absent, so an existing
                        // value is never overwritten.
                        if (null == writeKey.GetValue(CTempContractConstants.Get.regECMSupportHotkey))
                        {
                            writeKey.SetValue(CTempContractConstants.Get.regECMSupportHotkey, 1);
                        }
                        writeKey.Close();
                    }
                }
            }
            catch (Exception e)
            {
                LogUtil.Logger.Error("UpdateRegValue exception: " + e.Message);
            }
        }

        private bool CheckUIVersionFourXRegIsSet()
        {
            bool ret = false;
            using (RegistryKey writeKey = Registry.CurrentUser.OpenSubKey(addinRegPath, true))
            {
                if (null != writeKey)
                {
                    // The (int) cast needs a DWORD; a missing value or key reads as false.
                    ret = (((int)writeKey.GetValue(regUIVersionFourX, (int)0) == 1) ? true : false);
                    writeKey.Close();
                }
            }
            return ret;
        }

        private void UpdateUIVersionFourXReg(int val)
        {
            UpdateRegValue(regUIVersionFourX, val);
        }

        private bool IsWindows11OrGreater()
        {
            bool ret = false;
            using (RegistryKey writeKey = Registry.LocalMachine.OpenSubKey(windowsCurrentVersionRegistryKey))
            {
                if (null != writeKey)
                {
                    object windowsMajorBuildNumberValue = writeKey.GetValue(windowsMajorVersionNumberRegistryValue);
                    if (windowsMajorBuildNumberValue != null)
                    {
                        // CurrentBuildNumber is stored as a string and parsed here; for example
                        // "22621" is at least 22000 and gives true.
                        if (Convert.ToInt32(windowsMajorBuildNumberValue) >= WIN11Number)
                        {
                            ret = true;
                        }
                    }
                    writeKey.Close();
                }
            }
            return ret;
        }

        private void YB9DisplayChange()
        {
            LogUtil.Logger.Info("YB9DisplayChange Entry");
            // 5.X: reapply the current state after a display change, because it can reset the
            // color temperature.
            if (_ecm5XUpgradeDone)
            {
                if (_ecmStatus)
                {
                    LogUtil.Logger.Info("YB9DisplayChange - _ecmStatus is on");
                    if (_ecmSchedule == ECMSCHEDULE.SCHEDULE_ALWAYS)
                    {
                        LogUtil.Logger.Info("YB9DisplayChange - Schedule is Always Mode");
                        DoSetColortemperatureAccordingToColorProfiles();
                    }
                    else if (_ecmSchedule == ECMSCHEDULE.SCHEDULE_NIGHTTIME)
                    {
                        LogUtil.Logger.Info("YB9DisplayChange - Schedule is Nighttime Mode");
                        // Daytime within a night schedule: each call goes through
                        // DoSetColortemperature unforced, which starts the 2-second preview and
                        // then returns to 6500.
                        if (_scheduleECMEffect == NIGHTTIMESTATUS.DAYTIME)
                        {
                            LogUtil.Logger.Info("YB9DisplayChange - Schedule is Nighttime Mode, day time");
                            switch (_colorEffects)
                            {
                                case COLOREFFECTS.VIVID_VIEW:
                                    DoSetColortemperature(VIVID_VIEW_VALUE);
                                    break;
                                case COLOREFFECTS.VISION_CARE:
                                    DoSetColortemperature(VISION_CARE_VALUE);
                                    break;
                                case COLOREFFECTS.AMBER_GLOW:
                                    DoSetColortemperature(AMBER_GLOW_VALUE);
                                    break;
                                case COLOREFFECTS.CUSTOM_MODE:
                                    DoSetColortemperature(_nFiveXUserSetColor);
                                    break;
                            }
                        }
                        else if (_scheduleECMEffect == NIGHTTIMESTATUS.NIGHTTIME)
                        {
                            LogUtil.Logger.Info("YB9DisplayChange - Schedule is Nighttime Mode, night time");
                            // At night the schedule mode is applied again, which restarts the
                            // night-time monitors and the coordinate task.
                            SetCurrentSettingsECMScheduleMode(ECMSCHEDULE.SCHEDULE_NIGHTTIME);
                        }
                    }
                }
                else
                {
                    LogUtil.Logger.Info("YB9DisplayChange - _ecmStatus is off");
                    DoSetColortemperature(DEFAULTOOBE);
                }
            }
            else
            {
                if (_isEyeModeOn)
                {
                    LogUtil.Logger.Info($"YB9DisplayChange : ECM On, _nUserSetECMColor : {_nUserSetECMColor}, _nUserSetColor : {_nUserSetColor}");
                    // 4.X: both slots hold the target, and the client is called directly instead
                    // of through the waiter thread, so the value applies even if the hardware
                    // reading is off.
                    int[] tempCTs = { _nUserSetECMColor, _nUserSetECMColor, 1 };
                    CTs = tempCTs;
                }
                else
                {
                    LogUtil.Logger.Info($"YB9DisplayChange : ECM Off, _nUserSetECMColor : {_nUserSetECMColor}, _nUserSetColor : {_nUserSetColor}");
                    int[] tempCTs = { _nUserSetColor, _nUserSetColor, 1 };
                    CTs = tempCTs;
                }

                if (_isIntelIGCLSupport || _isIntelCUISupport)
                {
                    _intelInterfaceClient.SetColorTemperature(CTs[0], CTs[1]);
                }
                else if (_isAMDSupport)
                {
                    _adlInterfaceClient.SetColorTemperature(CTs[0], CTs[1]);
                }
            }
        }

        private void UpdateRegValue(string regKey, int regValue)
        {
            try
            {
                // Creates the key if needed; failures are only logged.
                using (RegistryKey writeKey = Registry.CurrentUser.CreateSubKey(addinRegPath))
                {
                    if (null != writeKey)
                    {
                        writeKey.SetValue(regKey, regValue);
                        writeKey.Close();
                    }
                }
            }
            catch (Exception e)
            {
                LogUtil.Logger.Error("UpdateRegValue exception: " + e.Message);
            }
        }

        private void UpdateUserInterventionLabel(bool value)
        {
            _isUserIntervention = value;
            UpdateRegValue(regIsUserIntervention, value ? 1 : 0);
        }

        private void ECMMetricsData(bool ECMStatus)
        {
            LogUtil.Logger.Info($"Send ECM Metrics, status is : {ECMStatus}");
            // Only on/off varies; the other fields are fixed strings expected by the TaskAction
            // event.
            var ECMStatusithEvent = ECMStatus ? "On" : "Off";
            var enventData = new
            {
                threadType = "ECMStatus",
                eventSource = "event",
                eventID = "ECMToggle",
                eventDatainfo = ECMStatusithEvent,
                eventValue = "0",
                eventDesc = "null",
                isDetail = "0"
            };
            EventLogger.Instance.Log(eventName: "TaskAction", data: enventData);

        }

        private void InitUpdateYB9CT(int setCT)
        {
            // On YB9 machines "from" and "to" are equal, so the client applies the value without
            // depending on a previous reading.
            if (_isYB9)
            {
                LogUtil.Logger.Info("InitUpdateYB9CT Entry");
                if (_isIntelIGCLSupport || _isIntelCUISupport)
                {
                    _intelInterfaceClient.SetColorTemperature(setCT, setCT);
                }
                else if (_isAMDSupport)
                {
                    _adlInterfaceClient.SetColorTemperature(setCT, setCT);
                }
            }
        }
        private bool GetWhitelistResetDoneLabel()
        {
            bool ret = false;
            // CreateSubKey creates the addin key when missing, so the whitelist check also ensures
            // the key exists; a missing label reads as 0.
            using (RegistryKey readKey = Registry.CurrentUser.CreateSubKey(addinRegPath))
            {
                if (null != readKey)
                {
                    readKey.GetValue(regFirstRun, _bFirstRun.ToString());
                    ret = ((int)readKey.GetValue(regIsWhitelistReset, (int)0) == 1) ? true : false;
                    readKey.Close();
                }
            }
            return ret;
        }

        private bool IsGamingHasSetECM()
        {
            bool res = false;
            // The upper end is exclusive: 3400 to 6499 counts as set, so a four-x value of 6500
            // gives false.
            if ((_nFourXUserSetColor >= DEFAULTMINIMUN) && (_nFourXUserSetColor < DEFAULTOOBE))
            {
                res = true;
            }
            LogUtil.Logger.Info($"IsGamingHasSetECM : res is : {res}");
            return res;
        }

        private bool ECMGetInterfaceAvailable()
        {
            bool res = false;
            double current = 0;
            // No supported client leaves current at 0, which is outside 3400 to 6500 and gives
            // false.
            if (_isIntelIGCLSupport || _isIntelCUISupport)
            {
                current = _intelInterfaceClient.GetColorTemperature();
            }
            else if (_isAMDSupport)
            {
                current = _adlInterfaceClient.GetColorTemperature();
            }
            if ((current >= DEFAULTMINIMUN) && (current <= DEFAULTOOBE))
            {
                res = true;
            }
            LogUtil.Logger.Info($"ECMGetInterfaceAvailable : res is : {res}");
            return res;
        }

        private void ResetForGamingBlackList()
        {
            LogUtil.Logger.Info("In Gaming HYP List");
            bool bECMGetInterfaceAvailable = ECMGetInterfaceAvailable();
            if (bECMGetInterfaceAvailable)
            {
                // Starts its own waiter thread and then runs an uninstall-style Reset, so leftover
                // eye-care values are undone only when the hardware read works.
                _hTerminate = new EventWaitHandle(false, EventResetMode.ManualReset);
                new Thread(() => WaitSettingsChanged()).Start();
                RegisterUndelayedSessionChangeEvent(false);
                Reset(true);
            }
        }

        private void WhitelistResetDone()
        {
            UpdateRegValue(regIsWhitelistReset, 1);
        }

        private void SetECM5XUpgradeLabel()
        {
            try
            {
                using (RegistryKey writeKey = Registry.CurrentUser.CreateSubKey(addinRegPath))
                {
                    if (null != writeKey)
                    {
                        // The static flag is set only when the label was absent; an existing label
                        // leaves it untouched whatever its value.
                        if (null == writeKey.GetValue(regECM5XUpgradeDone))
                        {
                            writeKey.SetValue(regECM5XUpgradeDone, 1);
                            _ecm5XUpgradeDone = true;
                        }
                        writeKey.Close();
                    }
                }
            }
            catch (Exception e)
            {
                LogUtil.Logger.Error("UpdateRegValue exception: " + e.Message);
            }
        }

        private void IsECM5XUpgradeDone()
        {
            using (RegistryKey readKey = Registry.CurrentUser.OpenSubKey(addinRegPath, true))
            {
                if (null != readKey)
                {
                    // Scene 1: a label exists, and only the value 1 means upgraded.
                    if (readKey.GetValue(regECM5XUpgradeDone) != null)
                    {
                        LogUtil.Logger.Info("IsECM5XUpgradeDone Scene1");
                        _ecm5XUpgradeDone = ((int)readKey.GetValue(regECM5XUpgradeDone, 0) == 1) ? true : false;
                    }
                    else
                    {
                        LogUtil.Logger.Info("IsECM5XUpgradeDone Scene2");
                        // Scene 2: the key exists without a label. The label is written and 4.X
                        // state converted, keeping the stored custom value (firstrun true).
                        if (!_ecm5XUpgradeDone)
                        {
                            //No ECM5XUpgradeDone label,meaning first upgrade
                            LogUtil.Logger.Info("IsECM5XUpgradeDone Scene2 -- GetECM5XCurrentSettings No ECM5XUpgradeDone Label");
                            readKey.SetValue(regECM5XUpgradeDone, 1);
                            _ecm5XUpgradeDone = true;
                            ECM4XStatusConvertToECM5X(true);
                        }
                    }
                    readKey.Close();
                }
                else
                {
                    LogUtil.Logger.Info("IsECM5XUpgradeDone Scene3");
                    // Scene 3: no key at all. It is created with the label, and the conversion
                    // takes the custom value from the current hardware reading.
                    if (!_ecm5XUpgradeDone)
                    {
                        //No ECM5XUpgradeDone label,meaning first upgrade
                        LogUtil.Logger.Info("IsECM5XUpgradeDone Scene3 -- GetECM5XCurrentSettings No ECM5XUpgradeDone Label");
                        using (RegistryKey writeKey = Registry.CurrentUser.CreateSubKey(addinRegPath))
                        {
                            if (null != writeKey)
                            {
                                writeKey.SetValue(regECM5XUpgradeDone, 1);
                                _ecm5XUpgradeDone = true;
                                writeKey.Close();
                            }
                        }
                        ECM4XStatusConvertToECM5X();
                    }
                }
            }
        }

        private void UpdateECM5XReg()
        {
            try
            {
                using (RegistryKey writeKey = Registry.CurrentUser.CreateSubKey(addinRegPath))
                {
                    if (null != writeKey)
                    {
                        // Enums are stored as their int values, matching the casts in
                        // GetRegSettings.
                        writeKey.SetValue(regFiveXEyeModeStatus, _ecmStatus ? 1 : 0);
                        writeKey.SetValue(regFiveXColorEffects, (int)_colorEffects);
                        writeKey.SetValue(regFiveXScheduleMode, (int)_ecmSchedule);
                        writeKey.SetValue(regFiveXUserSetColor, _nFiveXUserSetColor);
                        if (_isYB9)
                        {
                            writeKey.SetValue(regYB9UserSet, _isYB9UserSet ? 1 : 0);
                        }
                        writeKey.Close();
                    }
                }
            }
            catch (Exception e)
            {
                LogUtil.Logger.Error("UpdateECM5XReg exception: " + e.Message);
            }
        }

        private void GetOldUIECMValueByReg()
        {
            using (RegistryKey readKey = Registry.CurrentUser.OpenSubKey(addinRegPath, true))
            {
                if (null != readKey)
                {
                    // Reads only the four 4.X flags the conversion needs; a missing key leaves the
                    // current fields as they are.
                    _isMyScheduleOn = ((int)readKey.GetValue(regMyScheduleState, (int)0) == 1) ? true : false;
                    _userSetECMStatus = ((int)readKey.GetValue(regUserSetStatus, (int)0) == 1) ? true : false;
                    _isEyeModeOn = ((int)readKey.GetValue(regEyeModeState, (int)0) == 1) ? true : false;
                    _isUserIntervention = ((int)readKey.GetValue(regIsUserIntervention, (int)0) == 1) ? true : false;
                    readKey.Close();
                }
            }
        }
        private void SetConvertDoneLabel()
        {
            try
            {
                using (RegistryKey writeKey = Registry.CurrentUser.CreateSubKey(addinRegPath))
                {
                    if (null != writeKey)
                    {
                        writeKey.SetValue(regFiveXConvertDone, 1);
                        writeKey.Close();
                    }
                }
            }
            catch (Exception e)
            {
                LogUtil.Logger.Error("SetConvertDoneLabel exception: " + e.Message);
            }
        }

        private bool GetConvertDoneLabel()
        {
            bool ret = false;
            using (RegistryKey readKey = Registry.CurrentUser.OpenSubKey(addinRegPath, true))
            {
                if (readKey != null)
                {
                    ret = ((int)readKey.GetValue(regFiveXConvertDone, (int)0) == 1) ? true : false;
                    readKey.Close();
                }
            }
            return ret;
        }

        private void ECM4XStatusConvertToECM5X(bool firstrun = false)
        {
            // Runs once: the FiveXConvertDone label blocks any later conversion.
            if (GetConvertDoneLabel())
            {
                LogUtil.Logger.Info("ECM4XStatusConvertToECM5X - Already ConvertDone. Skip it!");
                return;
            }
            if (firstrun)
            {
                LogUtil.Logger.Info("ECM4XStatusConvertToECM5X - First Run, skip update _nFiveXUserSetColor");
            }
            else
            {
                LogUtil.Logger.Info("ECM4XStatusConvertToECM5X - Not First Run, update _nFiveXUserSetColor");
                // Outside the first-run case the custom value becomes the current hardware
                // reading, so switching to custom mode keeps the look on screen.
                _nFiveXUserSetColor = (int)GetCurrentColorTemperature();
            }
            GetOldUIECMValueByReg();
            // Both old toggles off: the switch is stored as off and the schedule keeps its
            // default.
            if (_isEyeModeOn == false && _isMyScheduleOn == false)
            {
                //old on/off off + my schedule off
                LogUtil.Logger.Info("ECM4XStatusConvertToECM5X Scene 1");
                _ecmStatus = false;
                UpdateECM5XReg();
                SetConvertDoneLabel();
            }
            else
            {
                // Any old on state maps to switch on in custom mode; the schedule depends on user
                // intervention and who turned eye mode on.
                _ecmStatus = true;
                _colorEffects = COLOREFFECTS.CUSTOM_MODE;
                if (_isUserIntervention)
                {
                    //old on/off on + my schedule on + user intervention true
                    LogUtil.Logger.Info("ECM4XStatusConvertToECM5X _isUserIntervention is true");
                    // Intervention with eye mode off and the schedule on maps to a night-time
                    // schedule at 6500; other intervention combinations keep the current schedule.
                    if (_isEyeModeOn == false && _isMyScheduleOn == true)
                    {
                        //old on/off off + my schedule on
                        LogUtil.Logger.Info("ECM4XStatusConvertToECM5X Scene 2");
                        _ecmSchedule = ECMSCHEDULE.SCHEDULE_NIGHTTIME;
                        _nFiveXUserSetColor = DEFAULTOOBE;
                    }
                }
                else
                {
                    //old on/off on + my schedule on + user intervention false
                    LogUtil.Logger.Info("ECM4XStatusConvertToECM5X _isUserIntervention is false");
                    // Manual on with the schedule on maps to always-on, because the user chose on
                    // explicitly.
                    if (_userSetECMStatus && _isEyeModeOn && _isMyScheduleOn)
                    {
                        //old on/off manual on + my schedule on
                        LogUtil.Logger.Info("ECM4XStatusConvertToECM5X Scene 3");
                        _ecmSchedule = ECMSCHEDULE.SCHEDULE_ALWAYS;
                    }
                    else
                    {
                        //old on/off sunset on + my schedule on || old on/off on + my schedule off
                        LogUtil.Logger.Info("ECM4XStatusConvertToECM5X Scene 4");
                        // Example: eye mode on by schedule at night (not user set, schedule on, no
                        // intervention) maps to night-time and applies it; eye mode on without a
                        // schedule maps to always.
                        _ecmSchedule = _isMyScheduleOn ? ECMSCHEDULE.SCHEDULE_NIGHTTIME : ECMSCHEDULE.SCHEDULE_ALWAYS;
                        SetCurrentSettingsECMScheduleMode(_ecmSchedule);
                    }
                }
                UpdateECM5XReg();
                SetConvertDoneLabel();
            }
        }

        private void UpdateScheduleECMEffectWhenNoUpgradeDoneLabel()
        {
            LogUtil.Logger.Info($"UpdateScheduleECMEffectWhenNoUpgradeDoneLabel Entry,_isMyScheduleOn is: {_isMyScheduleOn}, _bInSchedule is: {_bInSchedule}");
            if (_isMyScheduleOn)
            {
                // Refreshes the night or day marker from the 4.X flags so the recovery below uses
                // the right target.
                _scheduleECMEffect = (_bInSchedule == true) ? NIGHTTIMESTATUS.NIGHTTIME : NIGHTTIMESTATUS.DAYTIME;
            }
        }

        private void RecoverCTWhenAMDAppIntervention()
        {
            UpdateScheduleECMEffectWhenNoUpgradeDoneLabel();

            //When CT < 6500K or > 6500K, it is easy to recover CT. Because current CT could only be 6500K in ECM 4.X.
            //For 4.5X value before 5000K, no support.
            //Only consider about AMD
            if (_isAMDSupport && _ecmStatus)
            {
                // Daytime within a night schedule should show 6500, so any other reading is
                // corrected directly through _adlInterfaceClient.
                if (_ecmSchedule == ECMSCHEDULE.SCHEDULE_NIGHTTIME && _scheduleECMEffect == NIGHTTIMESTATUS.DAYTIME)
                {
                    //We could recover as 6500K unlimited.
                    LogUtil.Logger.Info("RecoverCTWhenAMDAppIntervention Scene 1");
                    double currnetColorTemperature = _adlInterfaceClient.GetColorTemperature();
                    if ((int)currnetColorTemperature != DEFAULTOOBE)
                    {
                        _adlInterfaceClient.SetColorTemperature(DEFAULTOOBE, (int)currnetColorTemperature);
                    }
                }
                else
                {
                    // In all other switched-on cases the expected value is the current profile's;
                    // for example, VISION_CARE expects 5000. An UNDEFINED effect leaves setValue
                    // at 0, which the hardware is then compared against.
                    LogUtil.Logger.Info("RecoverCTWhenAMDAppIntervention Scene 2");
                    double currnetColorTemperature = _adlInterfaceClient.GetColorTemperature();
                    int setValue = 0;
                    switch (_colorEffects)
                    {
                        case COLOREFFECTS.VIVID_VIEW:
                            setValue = VIVID_VIEW_VALUE;
                            break;
                        case COLOREFFECTS.VISION_CARE:
                            setValue = VISION_CARE_VALUE;
                            break;
                        case COLOREFFECTS.AMBER_GLOW:
                            setValue = AMBER_GLOW_VALUE;
                            break;
                        case COLOREFFECTS.CUSTOM_MODE:
                            setValue = _nFiveXUserSetColor;
                            break;
                    }
                    if ((int)currnetColorTemperature != setValue)
                    {
                        _adlInterfaceClient.SetColorTemperature(setValue, (int)currnetColorTemperature);
                    }
                }
            }
        }

        private SettingList GetECM5XCurrentSettings()
        {
            SettingList taskResponse = null;
            //When ECM5.X Upgrade done,set label to registry.
            //When there is no ECM5XUpgradeDone label,meaning user upgrade  from 4.X to ECM5.X.
            //Delete data that is not necessary in ECM5.X, read data initial ECM5.X data, then set back to registry as ECM5XUpgradeDone label.
            if (_ecm5XUpgradeDone == false)
            {
                LogUtil.Logger.Info("GetECM5XCurrentSettings No ECM5XUpgradeDone Label");
                SetECM5XUpgradeLabel();
                ECM4XStatusConvertToECM5X();
            }

            // Corrects drift on _adlInterfaceClient before reporting, so the reply matches the
            // screen.
            RecoverCTWhenAMDAppIntervention();

            string varAPICapabilityValue = (_vGADriverAttributes.GetVGADriverAvailable() == true) ? "Support" : "NotAvailable";
            taskResponse = new SettingList
            {
                Items = new List<SmartInteractAddin.PayloadTypes.EyeCareMode.Setting>
                {
                    //1
                    GetSingleSetting(varCapability, varAPICapabilityValue),
                    GetSingleSetting(varAPICapability, ((_isThinkOrGaming == true) || ((_isIntelIGCLSupport == false) && (_isIntelCUISupport == false) && (_isAMDSupport == false))) ? "False" : "True"),
                    GetSingleSetting(varOOBEValue, _nOOBEValueFor3.ToString()),
                    GetSingleSetting(CTempContractConstants.Get.VarECMSwitch, _ecmStatus.ToString()),
                    GetSingleSetting(CTempContractConstants.Get.VarColorEffects, ((int)_colorEffects).ToString()),
                    GetSingleSetting(CTempContractConstants.Get.VarScheduleMode, ((int)_ecmSchedule).ToString()),
                    GetSingleSetting(CTempContractConstants.Get.VarCustomModeCT, _nFiveXUserSetColor.ToString())
                }
            };
            LogUtil.Logger.Info($"GetECM5XCurrentSettings: varCapability : {varAPICapabilityValue}, varAPICapability : {varAPICapability}, VarECMSwitch: {_ecmStatus}, VarColorProfiles {_colorEffects}, VarScheduleMode {_ecmSchedule}, VarColorTemperature {_nFiveXUserSetColor},In Schedule {_bInSchedule}, _scheduleECMEffect {_scheduleECMEffect}");
            return taskResponse;
        }

        private double GetCurrentColorTemperature()
        {
            // Returns 0 when no client is supported; callers compare against this as a failed
            // read.
            double currnetColorTemperature = 0;
            if (_isIntelIGCLSupport || _isIntelCUISupport)
            {
                currnetColorTemperature = _intelInterfaceClient.GetColorTemperature();
            }
            else if (_isAMDSupport)
            {
                currnetColorTemperature = _adlInterfaceClient.GetColorTemperature();
            }
            return currnetColorTemperature;
        }

        private void GetLocationPermissionForECM5X(int ct = 6500)
        {
            try
            {
                Tuple<LocationPermission?, LocationPermission?, LocationPermission?, LocationPermission?, LocationPermission?> tuple = LocationPermissionCheck.LocationPermissionCheck.GetDetailedLocationPermission();
                LogUtil.Logger.Info($"Location permission: device:{tuple.Item1} service:{tuple.Item2} vantage:{tuple.Item3} vantage beta:{tuple.Item4} vantage LE:{tuple.Item5}");
                _curPermission = tuple;
                bool IsLocationAllowCondition = _curPermission.Item1 == LocationPermission.Allow && _curPermission.Item2 == LocationPermission.Allow &&
                    (_curPermission.Item3 == LocationPermission.Allow || _curPermission.Item4 == LocationPermission.Allow || _curPermission.Item5 == LocationPermission.Allow);

                // Same allow rule as elsewhere; only a night-time schedule starts the coordinate
                // wait and the recompute.
                if (IsLocationAllowCondition)
                {
                    _bLocationPermission = true;
                    if (_ecmSchedule == ECMSCHEDULE.SCHEDULE_NIGHTTIME)
                    {
                        double latitude = SunTimes.Instance.GetLatitude();
                        _bLocationInit = false;
                        new Task(delegate
                        {
                            int retry = 100;
                            while (retry > 0)
                            {
                                if (SunTimes.Instance.MLatitude == 360 && SunTimes.Instance.MLongitude == 360)
                                {
                                    retry--;
                                    Thread.Sleep(200);
                                }
                                else
                                {
                                    LogUtil.Logger.Info(string.Format("latitude:{0}, longitude: {1}", SunTimes.Instance.MLatitude, SunTimes.Instance.MLongitude));
                                    break;
                                }
                            }
                            _bLocationInit = true;
                            lock (UpdateLock)
                            {
                                LogUtil.Logger.Info("UpdateSunsetSunRise Scenario9");
                                UpdateSunsetSunRise();
                            }
                        }).Start();
                    }
                }
                else
                {
                    // Denied: the times are cleared, but the 5.X switch and profile are left
                    // unchanged.
                    _bLocationPermission = false;
                    _strSunrise = string.Empty;
                    _strSunset = string.Empty;
                }
            }
            catch (Exception e)
            {
                LogUtil.Logger.Error("GetLocationPermissionForECM5X exception: " + e.Message);
            }
        }

        private int GetCTBasedOnCurrentSettings()
        {
            int setCT = 0;
            // Off gives 6500; on gives the profile value (VIVID_VIEW 6500, VISION_CARE 5000,
            // AMBER_GLOW 2700, or the custom value). UNDEFINED gives 0.
            if (_ecmStatus == false)
            {
                //ecm off
                setCT = DEFAULTOOBE;
            }
            else
            {
                //ecm on
                switch (_colorEffects)
                {
                    case COLOREFFECTS.VIVID_VIEW:
                        setCT = VIVID_VIEW_VALUE;
                        break;
                    case COLOREFFECTS.VISION_CARE:
                        setCT = VISION_CARE_VALUE;
                        break;
                    case COLOREFFECTS.AMBER_GLOW:
                        setCT = AMBER_GLOW_VALUE;
                        break;
                    case COLOREFFECTS.CUSTOM_MODE:
                        setCT = _nFiveXUserSetColor;
                        break;
                }
            }
            return setCT;
        }

        //NIGHTTIME DAYTIME Mode should not apply CT immediately when setting CT
        private bool NotTakeEffectImmediatelyWhenSet()
        {
            // True only during daytime within a night schedule, when new values are previewed
            // briefly and not kept.
            return (_ecmSchedule == ECMSCHEDULE.SCHEDULE_NIGHTTIME && _scheduleECMEffect == NIGHTTIMESTATUS.DAYTIME);
        }

        private void DoSetColortemperature(int value, bool forcelabel = false)
        {
            LogUtil.Logger.Info("DoSetColortemperature Entry");
            // Unforced sets during daytime within a night schedule become a 2-second preview;
            // everything else is queued for the worker in order.
            if ((forcelabel == false) && NotTakeEffectImmediatelyWhenSet())
            {
                LogUtil.Logger.Info("DoSetColortemperature Scene1");
                DoSetColortemperaturePreview(value);
            }
            else
            {
                LogUtil.Logger.Info("DoSetColortemperature Scene2");
                _colorTempQueue.Add(value);
            }
        }

        private void DoSetColortemperaturePreview(int value)
        {
            LogUtil.Logger.Info("DoSetColortemperaturePreview Entry!!!");
            lock (_previewLock)
            {
                // Cancels and disposes the previous token source so an older preview cannot revert
                // to 6500 over the new one.
                if (_previewCts != null)
                {
                    _previewCts.Cancel();
                    _previewCts.Dispose();
                }
                _previewCts = new();
                var token = _previewCts.Token;
                _setColorTemperaturePreviewTask = Task.Run(() => DoSetColortemperaturePreviewAsync(token, value));
            }
        }

        private async Task DoSetColortemperaturePreviewAsync(CancellationToken token, int value)
        {
            LogUtil.Logger.Info("Start DoSetColortemperaturePreviewAsync");
            // Queues the value at once, waits 2 s, then queues 6500. If cancelled during the
            // delay, Task.Delay throws and the revert is skipped.
            DoSetColortemperature(value, true);
            await Task.Delay(2000, token);
            DoSetColortemperature(DEFAULTOOBE, true);
            LogUtil.Logger.Info("End 2S DoSetColortemperaturePreviewAsync");
        }

        private void DoSetColortemperatureAccordingToColorProfiles()
        {
            LogUtil.Logger.Info("DoSetColortemperatureAccordingToColorProfiles Entry");
            //the preview will cancel the _setColorTemperaturePreviewTask; 
            if (NotTakeEffectImmediatelyWhenSet())
            {
                LogUtil.Logger.Info("DoSetColortemperatureAccordingToColorProfiles Scene1");
                switch (_colorEffects)
                {
                    case COLOREFFECTS.VIVID_VIEW:
                        DoSetColortemperaturePreview(VIVID_VIEW_VALUE);
                        break;
                    case COLOREFFECTS.VISION_CARE:
                        DoSetColortemperaturePreview(VISION_CARE_VALUE);
                        break;
                    case COLOREFFECTS.AMBER_GLOW:
                        DoSetColortemperaturePreview(AMBER_GLOW_VALUE);
                        break;
                    case COLOREFFECTS.CUSTOM_MODE:
                        DoSetColortemperaturePreview(_nFiveXUserSetColor);
                        break;
                }
            }
            else
            {
                LogUtil.Logger.Info("DoSetColortemperatureAccordingToColorProfiles Scene2");
                switch (_colorEffects)
                {
                    case COLOREFFECTS.VIVID_VIEW:
                        DoSetColortemperature(VIVID_VIEW_VALUE);
                        break;
                    case COLOREFFECTS.VISION_CARE:
                        DoSetColortemperature(VISION_CARE_VALUE);
                        break;
                    case COLOREFFECTS.AMBER_GLOW:
                        DoSetColortemperature(AMBER_GLOW_VALUE);
                        break;
                    case COLOREFFECTS.CUSTOM_MODE:
                        DoSetColortemperature(_nFiveXUserSetColor);
                        break;
                }
            }
        }

        private CTempSettingsResponse ECM5XGetECMStatusResponse()
        {
            CTempSettingsResponse EyeModeResponse = new CTempSettingsResponse();
            try
            {
                // Same ECMUpdateEvent shape as the 4.X version but with 5.X fields;
                // ColorTemperature carries the custom value whatever the active profile is.
                bool varEyeModeStateValue = _isEyeModeOn;
                string varAPICapabilityValue = _vGADriverAttributes.GetVGADriverAvailable() == true ? "Support" : "NotAvailable";
                SettingList taskResponse = new SettingList
                {
                    Items = new List<SmartInteractAddin.PayloadTypes.EyeCareMode.Setting>
                    {
                        //1
                        GetSingleSetting(varCapability, varAPICapabilityValue),
                        GetSingleSetting(varAPICapability, ((_isIntelIGCLSupport == false) && (_isIntelCUISupport == false) && (_isAMDSupport == false)) ? "False" : "True"),
                        GetSingleSetting(varOOBEValue, _nOOBEValueFor3.ToString()),
                        GetSingleSetting(CTempContractConstants.Get.VarECMSwitch, _ecmStatus.ToString()),
                        GetSingleSetting(CTempContractConstants.Get.VarColorEffects, ((int)_colorEffects).ToString()),
                        GetSingleSetting(CTempContractConstants.Get.VarScheduleMode, ((int)_ecmSchedule).ToString()),
                        GetSingleSetting(CTempContractConstants.Get.VarColorTemperature, _nFiveXUserSetColor.ToString())
                    }
                };
                EyeModeResponse.List = taskResponse;
            }
            catch (Exception e)
            {
                LogUtil.Logger.Error("ECM5XGetECMStatusResponse exception: " + e.Message);
            }
            return EyeModeResponse;
        }

        public void ECM5XSyncECMStatus()
        {
            LogUtil.Logger.Info("----------ECM5XSyncECMStatus to UI-------");
            Event ECMStatusEvent = new Event
            {
                Name = "SystemManagement.VisionProtection.ECMUpdateEvent",
                EventArgs = new ECMUpdateEventArgs
                {
                    updateData = ECM5XGetECMStatusResponse()
                }.ToJson()
            };
            LogUtil.Logger.Info("SyncECMStatus EventArgs: " + ECMStatusEvent.EventArgs);
            EventHelper.FireCustomEvent(ECMStatusEvent);
        }

        private void CancelPreviewTaskAndDoAlwaysMode()
        {
            Task oldTask = null;
            lock (_previewLock)
            {
                // The token is cancelled under the lock, but the wait happens after the lock is
                // released so the lock is not held while blocking.
                if (_setColorTemperaturePreviewTask != null && !_setColorTemperaturePreviewTask.IsCompleted)
                {
                    LogUtil.Logger.Info("Cancel _setColorTemperaturePreviewTask");
                    _previewCts?.Cancel();
                    oldTask = _setColorTemperaturePreviewTask;
                }
            }

            if(oldTask != null)
            {
                try
                {
                    // Waiting ensures a cancelled preview cannot queue its 6500 revert after the
                    // always-mode value; a cancelled task's wait throws TaskCanceledException,
                    // which this catch handles.
                    oldTask.GetAwaiter().GetResult();
                }
                catch (OperationCanceledException)
                {
                    LogUtil.Logger.Info("_setColorTemperaturePreviewTask canceled and quit");
                }
            }

            LogUtil.Logger.Info("Do ECM5XSetMySchedule(false)");
            // Leaves night mode and applies the current profile as always-on.
            ECM5XSetMySchedule(false, true);
        }

        private void StartLocationUpdateTask()
        {
            LogUtil.Logger.Info("StartLocationUpdateTask Entry");
            // A lookup still in progress is reused instead of starting a second one.
            if (_locationUpdateTask != null && !_locationUpdateTask.IsCompleted)
                return;

            _locationUpdateCts = new();
            var token = _locationUpdateCts.Token;
            _locationUpdateTask = Task.Run(() =>
            {
                int retry = 100;//20s
                // Up to 100 passes of about 200 ms (about 20 s), calling GetLatitude each time
                // while SunTimes still reports 360/360.
                while (retry-- > 0 && !token.IsCancellationRequested)
                {
                    if (SunTimes.Instance.MLatitude == 360 && SunTimes.Instance.MLongitude == 360)
                    {
                        SunTimes.Instance.GetLatitude();
                        Thread.Sleep(200);
                        LogUtil.Logger.Info("StartLocationUpdateTask GetLatitude running");
                    }
                    else
                    {
                        LogUtil.Logger.Info(string.Format("latitude:{0}, longitude: {1}", SunTimes.Instance.MLatitude, SunTimes.Instance.MLongitude));
                        break;
                    }
                }
                // After cancellation the wait flag is not cleared and no recompute runs; otherwise
                // the recompute runs only if the switch is still on.
                if (!token.IsCancellationRequested)
                {
                    _bLocationInit = true;
                    lock (UpdateLock)
                    {
                        if (_ecmStatus)
                        {
                            LogUtil.Logger.Info("StartLocationUpdateTask UpdateSunsetSunRise");
                            LogUtil.Logger.Info("UpdateSunsetSunRise Scenario10");
                            UpdateSunsetSunRise();
                        }
                    }
                }
            }, token);
        }

        private void StopLocationUpdateTask()
        {
            LogUtil.Logger.Info("StopLocationUpdateTask Entry");
            if (_locationUpdateCts != null)
            {
                LogUtil.Logger.Info("StopLocationUpdateTask _locationUpdateCts clear");
                _locationUpdateCts.Cancel();
                _locationUpdateCts.Dispose();
                _locationUpdateCts = null;
            }
            _locationUpdateTask = null;
        }

        private void ECM5XSetMySchedule(bool value, bool ecmswitch = true)
        {
            //As request schedule always and eye mode state on,eye mode state will set true at next swich to on
            LogUtil.Logger.Info($"ECM5XSetMySchedule Entry. RequestKeepAlive, MyScheduleState is : {value}, ecmswitch is:{ecmswitch}");
            CommonRequest.RequestKeepAlive();
            // Schedule off: tear down events, watchers, timers and the location task; ecmswitch
            // says whether to apply the profile as always-on or leave the hardware as it is.
            if (value == false)
            {
                LogUtil.Logger.Info("ECM5XSetMySchedule UnRegisterUndelayedSessionChangeEvent");
                RegisterUndelayedSessionChangeEvent(false);
                StopLocationRegMonitorThreads();
                EndTimeChangeMonitor();
                _bInSchedule = false;
                _scheduleECMEffect = NIGHTTIMESTATUS.UNDEFINED;
                if (_mScheduleTimer != null)
                {
                    _mScheduleTimer.Dispose();
                    _mScheduleTimer = null;
                }
                if (ecmswitch)
                {
                    DoSetColortemperatureAccordingToColorProfiles();
                }
                StopLocationUpdateTask();
                ResetUpdateSunRiseSunSetTimer();
            }
            else
            {
                // Schedule on: register events and watchers, mark coordinates pending, then let
                // StartLocationUpdateTask do the first recompute.
                LogUtil.Logger.Info("ECM5XSetMySchedule RegisterUndelayedSessionChangeEvent");
                RegisterUndelayedSessionChangeEvent(true);
                CreateAndStartLocationRegMonitor();
                StartTimeChangeMonitor();

                double latitude = SunTimes.Instance.GetLatitude();
                _bLocationInit = false;
                StartLocationUpdateTask();
                SetUpdateSunRiseSunSetTimer();
            }
        }

        private void SetCurrentSettingsECMScheduleMode(ECMSCHEDULE value)
        {
            // A schedule change while the switch is off only updates the stored mode; it takes
            // effect when the switch turns on. UNDEFINED does nothing.
            if (_ecmStatus == false)
            {
                LogUtil.Logger.Info("SetCurrentSettingsECMScheduleMode Entry. ECM Switch is off. Skip it");
                return;
            }
            LogUtil.Logger.Info($"SetCurrentSettingsECMScheduleMode Entry. value is: {value}");
            if (value == ECMSCHEDULE.SCHEDULE_ALWAYS)
            {
                CancelPreviewTaskAndDoAlwaysMode();
            }
            else if (value == ECMSCHEDULE.SCHEDULE_NIGHTTIME)
            {
                ECM5XSetMySchedule(true);
            }
        }

        private void SetCurrentSettingsECMSwitch(bool value)
        {
            LogUtil.Logger.Info($"SetCurrentSettingsECMSwitch Entry. value is: {value}");
            // On: always-on applies the profile at once; night-time starts monitoring and lets the
            // recompute decide.
            if (value)
            {
                if (_ecmSchedule == ECMSCHEDULE.SCHEDULE_ALWAYS)
                {
                    DoSetColortemperatureAccordingToColorProfiles();
                }
                else if (_ecmSchedule == ECMSCHEDULE.SCHEDULE_NIGHTTIME)
                {
                    ECM5XSetMySchedule(true);
                }
            }
            else
            {
                // Off: queues 6500 (a preview first during daytime within a night schedule), then
                // tears down the schedule without applying the profile.
                DoSetColortemperature(DEFAULTOOBE);
                ECM5XSetMySchedule(false, false);
            }
        }

        private COLOREFFECTS ConvertReqToColorprofiles(int value)
        {
            COLOREFFECTS color_effect;
            // Request numbers match the enum values, so 1 to 4 map directly; anything else becomes
            // UNDEFINED.
            switch (value)
            {
                case 1:
                    color_effect = COLOREFFECTS.VIVID_VIEW;
                    break;
                case 2:
                    color_effect = COLOREFFECTS.VISION_CARE;
                    break;
                case 3:
                    color_effect = COLOREFFECTS.AMBER_GLOW;
                    break;
                case 4:
                    color_effect = COLOREFFECTS.CUSTOM_MODE;
                    break;
                default:
                    color_effect = COLOREFFECTS.UNDEFINED;
                    break;
            }
            return color_effect;
        }

        private ECMSCHEDULE ConvertReqToScheduleMode(int value)
        {
            ECMSCHEDULE schedule;
            switch (value)
            {
                case 1:
                    schedule = ECMSCHEDULE.SCHEDULE_ALWAYS;
                    break;
                case 2:
                    schedule = ECMSCHEDULE.SCHEDULE_NIGHTTIME;
                    break;
                default:
                    schedule = ECMSCHEDULE.UNDEFINED;
                    break;
            }
            return schedule;
        }

        private void ECM5XUIReset()
        {
            // During daytime within a night schedule the screen already shows 6500, so only the
            // stored custom value is reset.
            if (NotTakeEffectImmediatelyWhenSet())
            {
                LogUtil.Logger.Info("ECM5XUIReset Scene1");
                //when UI Reset,no preview mode trigger
                _nFiveXUserSetColor = DEFAULTOOBE;
            }
            else
            {
                LogUtil.Logger.Info("ECM5XUIReset Scene2");
                DoSetColortemperature(DEFAULTOOBE);
                _nFiveXUserSetColor = DEFAULTOOBE;
            }
        }

        private void ECM5XUninstallReset()
        {
            LogUtil.Logger.Info("ECM5XUninstallReset Entry");
            // The schedule becomes always-on before any set, so the following calls queue 6500
            // directly and never start a preview.
            _ecmStatus = false;
            _colorEffects = COLOREFFECTS.VISION_CARE;
            _ecmSchedule = ECMSCHEDULE.SCHEDULE_ALWAYS;
            _nFiveXUserSetColor = DEFAULTOOBE;
            _isYB9UserSet = false;
            //Uninstall Reset should set ECM off
            DoSetColortemperature(DEFAULTOOBE);
            ECM5XUIReset();
            UpdateECM5XReg();
        }

        private void SetColorTemperatureInternal(int value)
        {
            // The live reading is passed as "from" to whichever client is supported; with none,
            // nothing is set but the reading is still stored and logged.
            _preColorTemperature = (int)GetCurrentColorTemperature();
            if (_isIntelIGCLSupport || _isIntelCUISupport)
            {
                _intelInterfaceClient.SetColorTemperature(value, _preColorTemperature);
            }
            else if (_isAMDSupport)
            {
                _adlInterfaceClient.SetColorTemperature(value, _preColorTemperature);
            }
            LogUtil.Logger.Info($"SetColorTemperatureInternal, _preColorTemperature is : {_preColorTemperature}, value is:{value}");
        }

        private void InitColorTempWorkerTask()
        {
            LogUtil.Logger.Info("InitColorTempWorkerTask Entry!");
            // LongRunning gives the consumer a dedicated thread; GetConsumingEnumerable blocks
            // until a value arrives or adding completes.
            _colorTempWorkerTask = Task.Factory.StartNew(() =>
            {
                foreach (int ct in _colorTempQueue.GetConsumingEnumerable())
                {
                    SetColorTemperatureInternal(ct);
                }
            }, TaskCreationOptions.LongRunning);
        }

        private SettingList ECM5XSetCurrentSettings(SettingList req)
        {
            // Sets the upgrade label before any 5.X field changes, so a restart reads the new
            // state on the 5.X path.
            SetECM5XUpgradeLabel(); // call it before ECM5XStates update
            SettingList taskResponse = null;

            // Items apply in request order. A CustomModeCT item counts only if the effect is
            // custom at that moment, so an earlier VarColorEffects item in the same request is
            // taken into account.
            foreach (var sItem in req.Items)
            {
                if (sItem.Key == CTempContractConstants.Get.VarECMSwitch)
                {
                    // on off from addin to UI
                    _ecmStatus = (sItem.Value.ToLower() == "true") ? true : false;
                    SetCurrentSettingsECMSwitch(_ecmStatus);

                }
                else if (sItem.Key == CTempContractConstants.Get.VarColorEffects)
                {
                    _colorEffects = ConvertReqToColorprofiles(int.Parse(sItem.Value));
                    DoSetColortemperatureAccordingToColorProfiles();
                }
                else if (sItem.Key == CTempContractConstants.Get.VarScheduleMode)
                {
                    _ecmSchedule = ConvertReqToScheduleMode(int.Parse(sItem.Value));
                    SetCurrentSettingsECMScheduleMode(_ecmSchedule);
                }
                else if (sItem.Key == CTempContractConstants.Get.VarCustomModeCT)
                {
                    if (_colorEffects == COLOREFFECTS.CUSTOM_MODE)
                    {
                        // int.Parse throws on non-numeric text; the value is not range-checked
                        // before being queued.
                        _nFiveXUserSetColor = int.Parse(sItem.Value);
                        DoSetColortemperature(_nFiveXUserSetColor);
                    }
                }
                else if (sItem.Key == CTempContractConstants.Get.Var5XReset) // from UI to addin
                {
                    ECM5XUIReset();
                }
            }
            // Persisted once after all items, so a request that throws partway saves nothing it
            // changed.
            UpdateECM5XReg();
            taskResponse = new SettingList
            {
                Items = new List<SmartInteractAddin.PayloadTypes.EyeCareMode.Setting>
                {
                    GetSingleSetting(CTempContractConstants.Get.VarECMSwitch, _ecmStatus.ToString()),
                    GetSingleSetting(CTempContractConstants.Get.VarColorEffects, ((int)_colorEffects).ToString()),
                    GetSingleSetting(CTempContractConstants.Get.VarScheduleMode, ((int)_ecmSchedule).ToString()),
                    GetSingleSetting(CTempContractConstants.Get.VarCustomModeCT, _nFiveXUserSetColor.ToString())
                }
            };
            LogUtil.Logger.Info($"ECM5XSetCurrentSettings response: varCapability : VarECMSwitch: {_ecmStatus}, VarColorProfiles {_colorEffects}, VarScheduleMode {_ecmSchedule}, VarColorTemperature {_nFiveXUserSetColor}");
            return taskResponse;
        }

        /// <summary>
        /// One watched key: the root hive handle, the subkey path, and the registry view flag added
        /// to the notify rights.
        /// </summary>
        class LocationMonitorRegInfo
        {
            private uint _hive;
            private string _keyPath;
            private PInvokeHelper.RegSAM _regSam;
            public uint Hive { get => _hive; set => _hive = value; }
            public string KeyPath { get => _keyPath; set => _keyPath = value; }
            public PInvokeHelper.RegSAM RegSam { get => _regSam; set => _regSam = value; }
        }

        /// <summary>
        /// Values match the numbers sent in requests and stored in the registry, so the conversions
        /// and casts rely on them staying fixed.
        /// </summary>
        private enum COLOREFFECTS
        {
            UNDEFINED = 0,
            VIVID_VIEW = 1,
            VISION_CARE = 2,
            AMBER_GLOW = 3,
            CUSTOM_MODE = 4
        }

        /// <summary>
        /// Stored and exchanged as ints; 1 keeps the profile active at all times, 2 ties it to
        /// sunset and sunrise.
        /// </summary>
        private enum ECMSCHEDULE
        {
            UNDEFINED = 0,
            SCHEDULE_ALWAYS = 1,
            SCHEDULE_NIGHTTIME = 2
        }

        /// <summary>
        /// Set only while a night-time schedule is active; UNDEFINED otherwise.
        /// </summary>
        private enum NIGHTTIMESTATUS
        {
            UNDEFINED = 0,
            NIGHTTIME = 1,
            DAYTIME = 2
        }

        /// <summary>
        /// P/Invoke declarations for the Win32 event, wait and registry functions, with the search
        /// path limited to System32.
        /// </summary>
        internal static class NativeMethods
        {
            ///<summary>
            ///Create Event OS function.
            ///Used to mark OS resources that can be shared across processes.
            ///https://msdn.microsoft.com/en-us/library/windows/desktop/ms682396(v=vs.85).aspx
            ///</summary>
            [DllImport("kernel32.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall, ExactSpelling = false, SetLastError = false, BestFitMapping = false, ThrowOnUnmappableChar = false)]
            [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
            internal static extern IntPtr CreateEvent(
                [In] IntPtr lpEventAttributes,
                [In] bool bManualReset,
                [In] bool bInitialState,
                [In] String lpName
            );

            ///<summary>
            ///Waits for one or more of the given objects to enter the triggered state OS function.
            ///Used to determine whether there is an update in the color temperature value.
            ///https://msdn.microsoft.com/en-us/library/windows/desktop/ms687025(v=vs.85).aspx
            ///</summary>
            [DllImport("kernel32.dll")]
            [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
            internal static extern UInt32 WaitForMultipleObjects(
                [In] uint nCount,
                [In] [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] IntPtr[] lpHandles,
                [In] bool bWaitAll,
                [In] uint dwMilliseconds
            );

            ///<summary>
            ///Waits for the given objects to enter the triggered state OS function. 
            ///Used to determine whether there is an update in the sunset time.
            ///https://docs.microsoft.com/en-us/windows/desktop/api/synchapi/nf-synchapi-waitforsingleobject
            ///</summary>
            [DllImport("kernel32.dll", SetLastError = true)]
            [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
            internal static extern UInt32 WaitForSingleObject(
                [In] IntPtr hHandle,
                [In] uint dwMilliseconds
            );

            /// <summary>
            /// The RegNotifyChangeKeyValue function notifies the caller about changes to the attributes or contents of a specified registry key.
            /// For more infomation, check https://msdn.microsoft.com/en-us/library/windows/desktop/ms724892(v=vs.85).aspx.
            /// </summary>
            /// <param name="hKey">Pass a handle to an open key. The caller may be impersonating a user.</param>
            /// <param name="watchSubtree">If this parameter is TRUE, the function reports changes in the specified key and its subkeys. If the parameter is FALSE, the function reports changes only in the specified key.</param>
            /// <param name="notifyFilter">This parameter can be one or more of Change option.</param>
            /// <param name="hEvent">If the argument is not NULL and the asynchronous operation succeeds, the function returns immediately and signals the event when the requested notification occurs.</param>
            /// <param name="asynchronous">If fAsynchronous is TRUE, the function returns immediately and reports changes by signaling the specified event. If fAsynchronous is FALSE, the function does not return until a change has occurred.</param>
            /// <returns></returns>
            [DllImport("Advapi32.dll")]
            [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
            internal static extern int RegNotifyChangeKeyValue(
                IntPtr hKey,
                bool watchSubtree,
                int notifyFilter,
                IntPtr hEvent,
                bool asynchronous);

            /// <summary>
            /// The RegOpenKeyEx function opens the specified registry key.
            /// For more infomation, check https://msdn.microsoft.com/en-us/library/windows/desktop/ms724897(v=vs.85).aspx.
            /// </summary>
            /// <param name="hKey">Pass a handle to an open key. The caller may be impersonating a user.</param>
            /// <param name="lpSubKey">The name of the registry subkey to be opened.</param>
            /// <param name="dwOptions">This parameter is reserved and must be 0.</param>
            /// <param name="samDesired">A mask that specifies the desired access rights to the key to be opened.</param>
            /// <param name="phkResult">pointer to a variable that receives a handle to the opened key.</param>
            /// <returns></returns>
            [DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
            [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
            internal static extern int RegOpenKeyEx(UInt32 hKey, string lpSubKey, RegOption dwOptions, RegSAM samDesired, ref IntPtr phkResult);

            /// <summary>
            /// This enum used to set as a parameter value which pass to function “RegOpenKeyEx”.
            /// </summary>
            [Flags]
            public enum RegOption
            {
                NonVolatile = 0x00000000,   // This key is not volatile; this is the default. The information is stored in a file and is preserved when the system is restarted. The RegSaveKey function saves keys that are not volatile.
                Volatile = 0x00000001,      // All keys created by the function are volatile. The information is stored in memory and is not preserved when the corresponding registry hive is unloaded. For HKEY_LOCAL_MACHINE, this occurs only when the system initiates a full shutdown. For registry keys loaded by the RegLoadKey function, this occurs when the corresponding RegUnLoadKey is performed.
                CreateLink = 0x00000002,    // Not supported until Windws Vista. This key is a symbolic link. The target path is assigned to the L"SymbolicLinkValue" value entry of the key. The target path must be in the registry machine hive or one of its subkeys.
                BackupRestore = 0x00000004, // If this flag is set and the lpsecurityattributes.binherithandle member is set to TRUE,enable the handle can be inherited. That means the child process can share this handle for accessing this key.
                OpenLink = 0x00000008       // If this flag is designated, the registry redirector opens a symbolic link key. Otherwise, the registry redirector considers the key to be closed when the key refers to a symbolic link. Not supported on Windows 2000.
            }
            /// <summary>
            /// This enum used to set as a parameter value which pass to function “RegOpenKeyEx”.
            /// </summary>
            [Flags]
            public enum RegSAM
            {
                QueryValue = 0x00000001,    // Request read data from a subkey.
                SetValue = 0x00000002,      // Request writr data to a subkey.
                CreateSubKey = 0x00000004,  // Request create a subkey that the handle represent.
                EnumerateSubKeys = 0x00000008,  // Request enumerate all the subkeys under a key.
                Notify = 0x00000010,            // Request send the notification whenever any changes occur with the subkeys.
                CreateLink = 0x00000020,        // Request create a symboletic link to another key.
                WOW64_32Key = 0x00000200,       // Request access a 32-bit registry key in 64-bit modes.
                WOW64_64Key = 0x00000100,       // Request access a 64-bit registry key in 64-bit modes.
                WOW64_Res = 0x00000300,         // Request access a key in 64-bit and 32-bit modes.
                Read = 0x00020019,              // This value is equals to the combination of 5 flags listed below. This flag is used when a subkey is opend to read data from it.
                Write = 0x00020006,             // This value is equals to the combination of 3 flags listed below. This flag is used when a subkey is opend to write data to it.
                Execute = 0x00020019,           // Same as “Read”.
                AllAccess = 0x000F003F          // This value is equals to the combination of 7 flags listed before. This flag is used when a subkey is opend and full control is needed for the caller, that mean allows read, write, create and delete for this subkey.
            }
        }
    }
}
