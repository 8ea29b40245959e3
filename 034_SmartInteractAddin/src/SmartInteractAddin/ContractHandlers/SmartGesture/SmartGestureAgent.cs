/*
 * Tracks capability and on/off status for three gesture features (pad as type 1, panel as type 2,
 * tof as type 3) in one lazily built instance and drives SmartGestureWrapper from them.
 * Construction runs Initialize, which checks the device lists and the UI package, registers
 * SendMetricsData as the metrics callback and then calls UpdateStatus; Recover later repeats the
 * package check and the refresh. UpdateStatus reads capabilities from the wrapper, masks them with
 * the device support flags and restores statuses from the per-user registry. SetFeatureStatus and
 * Reset change statuses and write them back through UpdateReg. SetFeatureStatus and UpdateStatus
 * call StartGestureMonitor when any feature is both capable and on, and StopGestureMonitor
 * otherwise, all under _updateLock; Reset only stops.
 */
using System;
using System.Threading;
using Evritra.VantageService.Utilities.DeviceInformation;
using Evritra.VantageService.Utilities.LogUtil;
using SmartInteractAddin.PayloadTypes;
using Windows.ApplicationModel;
using Windows.Management.Deployment;
using SmartInteractAddin.ContractHandlers;
using Microsoft.Win32;
using Newtonsoft.Json;
using Evritra.VantageService.Utilities.Addin;
using Evritra.ImController.Contracts.SystemManagement.SmartGesture;
using Evritra.VantageService.Utilities;


namespace SmartInteractAddin.ContractHandlers.SmartGesture
{
    public class SmartGestureAgent
    {
        /// <summary>
        /// Key under HKEY_CURRENT_USER that keeps the statuses across runs; UpdateReg creates it if
        /// needed, while UpdateStatus only opens it and skips reading when it is absent.
        /// </summary>
        const string SmartGestureRegPath = @"SOFTWARE\Evritra\VantageService\AddinData\SmartInteractAddin\SmartGesture";

        /// <summary>
        /// Value names for the persisted statuses; SetValue with an int stores a DWORD, which
        /// UpdateStatus casts back to int.
        /// </summary>
        const string PadStatusKey = "PadStatus";
        const string PanelStatusKey = "PanelStatus";
        const string TofStatusKey = "TofStatus";
        const string TofCapKey = "TofCap";

        /// <summary>
        /// Caps end up 1 only when the wrapper reports the feature and the device lists allow it;
        /// statuses hold the user's choice, and a feature counts as active only when both its cap
        /// and its status are 1.
        /// </summary>
        private int _padCap = 0;
        private int _panelCap = 0;
        private int _tofCap = 0;
        private int _padStatus = 0;
        private int _panelStatus = 0;
        private int _tofStatus = 0;
        /// <summary>
        /// Bitwise OR of the three support flags from IsDeviceMatch; Recover and SetFeatureStatus
        /// act only when it equals 1.
        /// </summary>
        private int _deviceSupport = 0;
        private int _tofSuppport = 0;
        private int _touchpadSupport = 0;
        private int _touchscreenSupport = 0;
        /// <summary>
        /// Result of the UI package check; SetFeatureStatus refuses changes while it is false, and
        /// Reset sets it back to false.
        /// </summary>
        private bool _vantageSatisfied = false;
        /// <summary>
        /// Held in a field because a delegate handed to native code must stay referenced from
        /// managed code while it can be called; the null check in Recover also uses it to register
        /// only once.
        /// </summary>
        private SmartGestureWrapper.metricsSendDelegate _metricsSendDelegate = null;
        /// <summary>
        /// Static flag for whether StartGestureMonitor was called without a later stop; read and
        /// written under _updateLock.
        /// </summary>
        private static bool _monitorRunning = false;
        private static object _updateLock = new object();
        private static object _initLock = new object();
        private static bool _initStatus = false;
        /// <summary>
        /// Lazy in its default thread-safe mode builds the instance once, on the first read of
        /// Value, and that construction runs Initialize.
        /// </summary>
        private static Lazy<SmartGestureAgent> _instance = new Lazy<SmartGestureAgent>(() => new SmartGestureAgent());

        private SmartGestureAgent()
        {
            Initialize();
        }

        /// <summary>
        /// Reports whether GetInstance has been called since the last Uninit; it never creates the
        /// instance.
        /// </summary>
        public static bool IsInit()
        {
            lock (_initLock)
            {
                return _initStatus;
            }
        }

        public string ErrorDescription { get; private set; }

        /// <summary>
        /// The flag is set before Value is read, so the first caller runs all of Initialize
        /// (package query, registry, native calls) while holding _initLock, and IsInit callers wait
        /// until it finishes.
        /// </summary>
        public static SmartGestureAgent GetInstance()
        {
            lock (_initLock)
            {
                _initStatus = true;
                return _instance.Value;
            }
        }

        /// <summary>
        /// Returns a snapshot of the monitor flag taken under the same lock that changes it.
        /// </summary>
        public static bool GetAliveStatus()
        {
            lock (_updateLock)
            {
                return _monitorRunning;
            }
        }

        public void GetFeatureStatus(ref int padCap, ref int panelCap, ref int tofCap,
            ref int padstatus, ref int panelstatus, ref int tofstatus)
        {
            try
            {
                // All six values are copied in one lock, so callers never see caps and statuses
                // from different updates.
                lock (_updateLock)
                {
                    padCap = _padCap;
                    panelCap = _panelCap;
                    tofCap = _tofCap;
                    padstatus = _padStatus;
                    panelstatus = _panelStatus;
                    tofstatus = _tofStatus;
                }
            }
            catch (Exception ex)
            {
                Logger.Error("GetFeatureStatus:" + ex.Message);
            }
        }

        /// <summary>
        /// Returns false and changes nothing when the device is unsupported or the package check
        /// failed. A type other than 1, 2 or 3 sets no field but still rewrites the registry,
        /// re-evaluates the monitor and passes the type on to UpdateGestureSettings.
        /// </summary>
        public bool SetFeatureStatus(int type, int value)
        {
            if (_deviceSupport != 1 || _vantageSatisfied == false)
            {
                Logger.Info("Device is not supported or Vantage is not satisfied");
                return false;
            }
            lock (_updateLock)
            {
                switch (type)
                {
                    case 1:
                        // The value is stored as given; the monitor rule below treats only 1 as
                        // on.
                        _padStatus = value;
                        break;
                    case 2:
                        _panelStatus = value;
                        break;
                    case 3:
                        _tofStatus = value;
                        break;
                }
                // Writes before the monitor decision, so a later UpdateStatus reads the new choice
                // back even if a wrapper call below throws.
                UpdateReg();
                // Example: _padCap 1, _panelCap 0, _tofCap 0; setting type 2 to 1 does not start
                // the monitor, because panel counts only when its cap is 1 too.
                if ((_padCap == 1 && _padStatus == 1) ||
                    (_panelCap == 1 && _panelStatus == 1) ||
                    (_tofCap == 1 && _tofStatus == 1))
                {
                    // The running check prevents a second start when another feature is enabled;
                    // the else branch calls StopGestureMonitor even when the flag already says
                    // stopped.
                    if (!_monitorRunning)
                    {
                        SmartGestureWrapper.StartGestureMonitor();
                        _monitorRunning = true;
                        Logger.Info("Start monitor");
                    }
                }
                else
                {
                    SmartGestureWrapper.StopGestureMonitor();
                    _monitorRunning = false;
                    Logger.Info("Stop monitor");
                }
                // A fixed 200 ms pause between the monitor change and the settings push, taken
                // while holding _updateLock, so every other caller of the lock waits at least that
                // long.
                Thread.Sleep(200);

                SmartGestureWrapper.UpdateGestureSettings(type, value);
            }
            // Runs after the lock is released and only on the path that accepted the change.
            CommonRequest.RequestKeepAlive();
            return true;
        }

        /// <summary>
        /// Reuses the device result from construction rather than recomputing it, so an unsupported
        /// device stays unsupported; only the package check, callback and status refresh are
        /// redone.
        /// </summary>
        public void Recover()
        {
            if (_deviceSupport != 1)
                return;
            _vantageSatisfied = SmartGestureHelper.UIInstallCheck(SmartGestureHelper.VantageFamilyName);
            if (_vantageSatisfied == false)
            {
                Logger.Info("Vantage is not installed or the version is smaller than 3.11");
                ErrorDescription = "Vantage is not installed or the version is smaller than 3.11";
                return;
            }
            // Initialize returns before registering the callback when the package check failed, so
            // this is where it gets registered in that case.
            if (_metricsSendDelegate == null)
            {
                _metricsSendDelegate = new SmartGestureWrapper.metricsSendDelegate(SendMetricsData);
                SmartGestureWrapper.MetricsSendRegister(_metricsSendDelegate);
            }
            UpdateStatus();
            ErrorDescription = "Succeed";
        }

        /// <summary>
        /// Persists all features as off, so the next UpdateStatus reads 0 from the registry. The
        /// monitor is stopped under the lock.
        /// </summary>
        public void Reset()
        {
            lock (_updateLock)
            {
                // Clearing the flag makes SetFeatureStatus refuse changes until Recover finds the
                // package again.
                _vantageSatisfied = false;
                ErrorDescription = "Vantage is not installed";
                _monitorRunning = false;
                _padStatus = 0;
                _panelStatus = 0;
                _tofStatus = 0;
                UpdateReg();
                SmartGestureWrapper.StopGestureMonitor();
                Logger.Info("Stop monitor");
            }
            CommonRequest.RequestKeepAlive();
        }

        /// <summary>
        /// The Lazy keeps the same instance and its fields, so a later GetInstance returns it
        /// without running Initialize again; only the init flag is cleared.
        /// </summary>
        public void Uninit()
        {
            lock (_initLock)
            {
                SmartGestureWrapper.UninitTofFusion();
                _initStatus = false;
                Logger.Info("Uninit");
            }
        }
        private void UpdateStatus()
        {
            lock (_updateLock)
            {

                // The flags are 0 or 1, so this queries touch capability when either touch flag is
                // set.
                if ((_touchpadSupport | _touchscreenSupport) == 1)
                    SmartGestureWrapper.GetTouchCapability(ref _padCap, ref _panelCap);

                if (_tofSuppport == 1)
                    SmartGestureWrapper.GetTofCapability(ref _tofCap);

                // Example: the wrapper reports pad 1 but the lists allowed only touchscreen, so
                // _padCap becomes 1 & 0 = 0.
                _padCap = _padCap & _touchpadSupport;
                // These zeros are only the defaults passed to GetValue below, so they stand when
                // the key or a value is missing, or when the cap is 0.
                if(SmartGestureHelper.IsYB9())
                {
                    _padStatus = 0;
                    _panelStatus = 0;
                }
                else if(SmartGestureHelper.IsDuet())
                {
                    _panelStatus = 0;
                }
                else if(SmartGestureHelper.IsEINKBook())
                {
                    _panelStatus = 0;
                }
                _panelCap = _panelCap & _touchscreenSupport;
                _tofCap = _tofCap & _tofSuppport;

                Logger.Info(string.Format("get capability:  pad: {0}, panel {1}, tof {2}",
                    _padCap, _panelCap, _tofCap));

                try
                {
                    using (var gestureKey = Registry.CurrentUser.OpenSubKey(SmartGestureRegPath))
                    {
                        if (gestureKey != null)
                        {
                            // A cap of 0 forces status 0 whatever is stored; otherwise the stored
                            // value is used, or the current field when the value is absent. A
                            // stored value that is not a DWORD throws on the cast, and the
                            // statuses after it keep their earlier values.
                            _padStatus = _padCap == 0 ? 0 :(int) gestureKey.GetValue(PadStatusKey, _padStatus);
                            _panelStatus = _panelCap == 0 ? 0 : (int)gestureKey.GetValue(PanelStatusKey, _panelStatus);
                            _tofStatus = _tofCap == 0 ? 0 : (int)gestureKey.GetValue(TofStatusKey, _tofStatus);
                            gestureKey.Close();
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error("get reg value failed:" + ex.Message);
                }

                Logger.Info(String.Format("get status: pad: {0}, panel: {1}, tof: {2}",
                    _padStatus, _panelStatus, _tofStatus));

                // Same rule as in SetFeatureStatus: the monitor runs when at least one feature has
                // cap 1 and status 1.
                if ((_padCap == 1 && _padStatus == 1) ||
                    (_panelCap == 1 && _panelStatus == 1) ||
                    (_tofCap == 1 && _tofStatus == 1))
                {
                    if (!_monitorRunning)
                    {
                        SmartGestureWrapper.StartGestureMonitor();
                        _monitorRunning = true;
                        Logger.Info("Start monitor");
                    }
                }
                else
                {
                    SmartGestureWrapper.StopGestureMonitor();
                    _monitorRunning = false;
                    Logger.Info("Stop monitor");
                }
                Thread.Sleep(200);

                // After the pause, all three statuses are pushed in type order 1, 2, 3, including
                // those forced to 0.
                SmartGestureWrapper.UpdateGestureSettings(1, _padStatus);

                SmartGestureWrapper.UpdateGestureSettings(2, _panelStatus);

                SmartGestureWrapper.UpdateGestureSettings(3, _tofStatus);
            }
            CommonRequest.RequestKeepAlive();
        }

        /// <summary>
        /// Callers hold _updateLock. Failures are logged and swallowed, so the in-memory statuses
        /// can differ from the stored ones.
        /// </summary>
        private void UpdateReg()
        {
            try
            {
                using (var gestureKey = Registry.CurrentUser.CreateSubKey(SmartGestureRegPath))
                {
                    if (gestureKey != null)
                    {
                        gestureKey.SetValue(PadStatusKey, _padStatus);
                        gestureKey.SetValue(PanelStatusKey, _panelStatus);
                        gestureKey.SetValue(TofStatusKey, _tofStatus);
                        gestureKey.Close();
                    }
                }
            }
            catch(Exception ex)
            {
                Logger.Info("update reg failed:" + ex.Message);
            }
        }

        /// <summary>
        /// Maps a native event code to a feature and behavior pair; each pair of codes (13/15,
        /// 17/19, 38/40, 42/44) gives the same behavior, and an unlisted code still logs an event
        /// with both strings empty.
        /// </summary>
        private void SendMetricsData(int type)
        {
            Logger.Info(string.Format("send metrics data: {0}", type));

            string feature = "";
            string behavior = "";
            switch(type)
            {
                case 1:
                    feature = "airGesture";
                    behavior = "left";
                    break;
                case 2:
                    feature = "airGesture";
                    behavior = "right";
                    break;
                case 3:
                    feature = "airGesture";
                    behavior = "doubleclick";
                    break;
                case 13:
                case 15:
                    feature = "touchscreen";
                    behavior = "volume";
                    break;
                case 17:
                case 19:
                    feature = "touchscreen";
                    behavior = "brightness";
                    break;
                case 38:
                case 40:
                    feature = "touchpad";
                    behavior = "volume";
                    break;
                case 42:
                case 44:
                    feature = "touchpad";
                    behavior = "brightness";
                    break;
            }
            // @event escapes the keyword so the logged property is named "event"; time, value and
            // threshold are constant strings.
            var data = new
            {
                feature = "SmartGesture",
                @event = "event",
                result = feature,
                reason = behavior,
                time = "0",
                value = "null",
                threshold = "0"
            };
            EventLogger.Instance.Log("TaskAction", data);
        }

        /// <summary>
        /// Order matters: the device match must run first because every later step depends on its
        /// flags. Each early return leaves all caps and statuses at 0 and sets ErrorDescription to
        /// the reason.
        /// </summary>
        private void Initialize()
        {
            SmartGestureHelper.IsDeviceMatch(ref _touchpadSupport, ref _touchscreenSupport, ref _tofSuppport);
            // Example: touchpad 1, touchscreen 0, tof 0 gives 1, so the device is supported; all
            // zero gives 0, so it is not.
            _deviceSupport = _touchpadSupport | _touchscreenSupport | _tofSuppport;

            if (_deviceSupport != 1)
            {
                Logger.Info("Device is not supported");
                ErrorDescription = "Device is not supported";
                return;
            }
            _vantageSatisfied = SmartGestureHelper.UIInstallCheck(SmartGestureHelper.VantageFamilyName);
            if (_vantageSatisfied == false)
            {
                Logger.Info("Vantage is not installed or the version is smaller than 3.11");
                ErrorDescription = "Vantage is not installed or the version is smaller than 3.11";
                return;
            }

            _metricsSendDelegate = new SmartGestureWrapper.metricsSendDelegate(SendMetricsData);
            SmartGestureWrapper.MetricsSendRegister(_metricsSendDelegate);

            UpdateStatus();
            ErrorDescription = "Succeed";
        }
    }
}
