/*
 * Gathers device-setting states and sends them as heartbeat metrics, one formatted string per
 * metrics app. CheckMetricsStatus holds _MetricsLock and runs four collections in a fixed order:
 * the feature groups in MetricsCollection, then SE/Baiying settings, smart-feature settings and
 * battery big data. The last three are fetched over RPC, and each first asks a device-filter
 * "calc" query whether to run. Key/value pairs go into static dictionaries shared by these
 * methods, and SendSettingsMetrics turns each dictionary into a string for EventLogger. An RPC
 * error code from 1700 to 2000 sets a cancel flag, which only MetricsCollection reads; it stops
 * later feature groups and the Vantage send for that run. Battery big data is sent only after more
 * than seven days have passed, tracked by a registry timestamp.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using GarneVel;
using Newtonsoft.Json;
using DeviceSettingsHeartbeatAddin.Services;
using DeviceSettingsHeartbeatAddin.Model;
using Evritra.VantageService.Utilities;
using DeviceSettingsHeartbeatAddin.Model.SEMetrics;
using HeartbeatMetrics.Model.BatteryInformation;
using Newtonsoft.Json.Linq;
using Microsoft.Win32;
namespace DeviceSettingsHeartbeatAddin
{
    /// <summary>
    /// Send metrics for heartbeat features
    /// </summary>
    public partial class HeartBeatMetrics
    {
        /// <summary>
        /// Entry point for one heartbeat run. The lock serializes runs because they all share the
        /// static dictionaries, send flags and cancel flag. The call order matters:
        /// MetricsCollection stores the send flags and clears _baiyingSettingsDic before the three
        /// later collectors read or fill them. bCheckCap is only passed on to MetricsCollection,
        /// which logs it.
        /// </summary>
        internal static void CheckMetricsStatus(bool bSendVanMetrics, bool bSendBaiyingMetrics, bool bCheckCap)
        {
            try
            {
                LogUtil.Logger.Info(string.Format("CheckMetricsStatus Entry, bSendVanMetrics is: {0} bSendBaiyingMetrics is: {1}, bCheckCap is: {2}", bSendVanMetrics, bSendBaiyingMetrics, bCheckCap));
                lock (_MetricsLock)
                {
                    MetricsCollection(bSendVanMetrics, bSendBaiyingMetrics, bCheckCap);
                    CollectSEFeaturesMetrics();
                    CollectSmartFeatureMetrics();
                    CollectBatteryBigDataMetrics();
                }
            }
            catch (Exception ex)
            {
                // Only the stack trace is logged. The lock statement releases _MetricsLock even
                // when an exception leaves it.
                LogUtil.Logger.Info("CheckMetricsStatus" + ex.StackTrace);
            }
        }
        /// <summary>
        /// Inclusive range: 1700 and 2000 give true, while 1699 and 2001 give false.
        /// </summary>
        private static bool IsServiceRPCNotAavailable(int errorcode)
        {
            return (errorcode >= 1700) && (errorcode <= 2000);
        }
        /// <summary>
        /// CallerMemberName fills functionName with the calling method's name, for example
        /// "CollectSEFeaturesMetrics", so the log shows which collector hit the RPC error.
        /// </summary>
        private static void UpdateCancelLabel(int errorcode, [System.Runtime.CompilerServices.CallerMemberName] string functionName = "")
        {
            LogUtil.Logger.Info(string.Format("UpdateCancelLabel -> Function Name: {0}, errorcode: {1}", functionName, errorcode));
            // Moves the flag from 0 to 1 only. MetricsCollection sets it back to 0 at the start
            // of each run, so it holds for the current run only.
            Interlocked.CompareExchange(ref _cancelCollectionTaskLabel, 1, 0);
        }
        /// <summary>
        /// Fills _settingsDictionary and _baiyingSettingsDic from the feature tasks in three
        /// groups. After each group it checks the cancel flag, so an unavailable-RPC error stops
        /// the groups that follow. Tasks inside a group run one after another, because they all
        /// write the same dictionaries.
        /// </summary>
        private static void MetricsCollection(bool bSendVanMetrics, bool bSendBaiyingMetrics, bool bCheckCap)
        {
            try
            {
                LogUtil.Logger.Info(string.Format("MetricsCollection Entry, bSendVanMetrics is: {0} bSendBaiyingMetrics is: {1}, bCheckCap is: {2}", bSendVanMetrics, bSendBaiyingMetrics, bCheckCap));
                // Stored in statics because CollectSEFeaturesMetrics, CollectSmartFeatureMetrics
                // and CollectBatteryBigDataMetrics run after this method returns and read them,
                // not the parameters.
                _bSendVanMetrics = bSendVanMetrics;
                _bSendBaiyingMetrics = bSendBaiyingMetrics;

                // Clearing both dictionaries keeps entries from the previous run from being sent
                // again. AddItemForVanNBaiying uses Dictionary.Add, which throws on a key that is
                // already present.
                _settingsDictionary.Clear();
                _baiyingSettingsDic.Clear();
                // Resets the flag at the start of each run, so a cancel from an earlier run does
                // not carry over.
                Interlocked.Exchange(ref _cancelCollectionTaskLabel, 0);

                // Marker entry that is always in the Vantage dictionary. A later Add of the same
                // key would throw.
                _settingsDictionary.Add("HeartBeatAddin", "Enable");
                // After 300 seconds the token reports cancellation, but this method never checks
                // it itself. The using block disposes the source when the block ends.
                _CancelTokenSrc = new CancellationTokenSource(TimeSpan.FromSeconds(300));

                using (_CancelTokenSrc)
                {
                    try
                    {
                        // A failure here is only logged, and the feature groups still run.
                        GetDeviceInfoAndFilter();
                    }
                    catch (Exception ex)
                    {
                        LogUtil.Logger.Info("GetDeviceInfoAndFilter Exception: " + ex.Message);
                    }

                    // The flag is read only between groups. If a task hits an RPC error partway
                    // through a group, the rest of that group still runs.
                    if (0 == _cancelCollectionTaskLabel)
                    {
                        IdeaNotebookAddinTask();
                        SmartInteractAddinTask();
                    }

                    if (0 == _cancelCollectionTaskLabel)
                    {
                        PowerPageFeatureTask();
                        AudioFeatureTask();
                        DisplayFeatureTask();
                    }

                    if (0 == _cancelCollectionTaskLabel)
                    {
                        InputFeatureTask();
                        GestureFeatureTask();
                        WidgetFeatureTask();
                        PrivacyProtectionFeatureTask();
                        OthersFeatureTask();
                    }


                    // On S mode or ARM, both the advanced-settings query and
                    // AdvancedDeviceSettingsFeatureTask are skipped.
                    if (isSMode || isARM)
                    {
                        LogUtil.Logger.Info("Productivity features not support in SMode or ARM.");
                    }
                    else
                    {
                        // The advanced-settings query runs on this thread, so the rest of the
                        // collection finishes before CheckMetricsStatus goes on and releases the
                        // lock.
                        bool isSupport = Productivity_GetAdvancesettingsHYP();

                        if (isSupport)
                        {
                            LogUtil.Logger.Info("Support Productivity features.");
                            if (0 == _cancelCollectionTaskLabel)
                            {
                                // Runs the task on a thread-pool thread and blocks until it ends.
                                // If the task throws, WaitAll raises an AggregateException, which
                                // the outer catch logs, and the Vantage send below is skipped.
                                Task.WaitAll(
                                    Task.Factory.StartNew(AdvancedDeviceSettingsFeatureTask)
                                );
                            }
                        }
                        else
                        {
                            LogUtil.Logger.Info("Not Support Productivity features.");
                        }
                    }
                }
                // Checked once more after all groups, so an RPC-unavailable error anywhere in this
                // run stops the Vantage send. _baiyingSettingsDic is not sent here;
                // CollectSEFeaturesMetrics sends it later.
                if (0 == _cancelCollectionTaskLabel)
                {
                    if (bSendVanMetrics) { SendSettingsMetrics(ref _settingsDictionary, DeviceSettingsHeartbeatAddin.Services.EventLogger.MetricsApp.Vantage); LogUtil.Logger.Info("Finish sending Vantage Metrics"); } ;
                }
                else
                {
                    LogUtil.Logger.Info("Skip Metrics send. Vantage Service RPC is not available!");
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Info("Collection failed:" + ex.Message);
            }
        }

        /// <summary>
        /// Runs in the same group as SmartInteractAddinTask, so these calls must not depend on that
        /// task's results.
        /// </summary>
        private static void IdeaNotebookAddinTask()
        {
            IdeaConservationModeNExpressCharge();
            BatteryTemporaryMode();
            AlwaysOnUSB();
            PowerUse();
            GlobalPowerSettings();
            KeyboardBacklight();
            IdeaFnLock();
            IdeaKeyboardTopRow();
            IdeaIntelligentCooling();
            IdeaBatteryNightCharge();
        }

        private static void SmartInteractAddinTask()
        {
            EyeCareMode();
            ZeroTouch();
            PrivacyProtection();
            IdeaSmartGesture();
            PrecisionTouchPad();
            GetCapabilityMetrics();
        }

        private static void PowerPageFeatureTask()
        {
            ThinkBatteryInformation();
            ThinkPowerPerformance();
            IntelligentCooling();
            IntelligentCoolingEx();
            FlipToBoot();
        }

        private static void AudioFeatureTask()
        {
            SmartEngineNoiseCancelling();
            SmartEngineEarphoneTWS();
            DolbySettings();
            MicrophoneSettings();
        }

        private static void DisplayFeatureTask()
        {
            DisplayCameraAudio();
            ColorSettings();
            IntelligentSensing();
            SuperResolution();
        }

        private static void InputFeatureTask()
        {
            IdeaDeviceInfoHotKey();
            IdeaUserDefinedKey();
            IdeaOsdIntegration();
            IdeaFnCtrlSwap();
            ThinkKBDManagerFunction();
        }

        /// <summary>
        /// Calls no collector. The only gesture-named call, IdeaSmartGesture, runs in
        /// SmartInteractAddinTask.
        /// </summary>
        private static void GestureFeatureTask()
        {
            LogUtil.Logger.Info("PrivacyProtection called by SmartInteractAddinTask. Skip this task!");
        }

        private static void WidgetFeatureTask()
        {
            EvritraBatteryGauge();
            EvritraBatteryWidget();
        }

        /// <summary>
        /// Calls no collector. PrivacyProtection already runs in SmartInteractAddinTask within the
        /// first group.
        /// </summary>
        private static void PrivacyProtectionFeatureTask()
        {
            LogUtil.Logger.Info("PrivacyProtection called by SmartInteractAddinTask. Skip this task!");
        }

        /// <summary>
        /// Runs on a worker thread started by MetricsCollection. It is reached only when the
        /// AdvancedToolkit query returns true, the device is neither S mode nor ARM, and the cancel
        /// flag is still 0.
        /// </summary>
        private static void AdvancedDeviceSettingsFeatureTask()
        {
            Productivity_GetBIOSAssisFeature();
            Productivity_GetGPUMode();
            Productivity_GetIOControlStatus();
        }

        /// <summary>
        /// Last task of the third group, so nothing after it in that group depends on the cancel
        /// flag.
        /// </summary>
        private static void OthersFeatureTask()
        {
            WifiSecurity();
            X1PresenterModule();
            ActiveProtectionSystem();
        }
        /// <summary>
        /// Returns false only when the filter result is a string that Boolean.TryParse reads as
        /// false, case-insensitively: "False" gives false, while "yes" or a null result gives true.
        /// Any exception, such as a null response or a non-string Result that fails the cast, also
        /// gives true, so SE collection runs by default.
        /// </summary>
        private static bool CollectSEFeaturesMetricsHYP()
        {
            try
            {
                // Uses its own client with this fixed identifier instead of the shared _rpcClient.
                RpcClient rpcClient = new RpcClient("8EEFA2E8-D033-4A08-A484-139C0B09371D");
                Request request = new Request() { Contract = "Utilities.DeviceFilter", Command = "calc", Payload = "{\"var\": \"HypothesisGroups.SEMetrics\"}" };
                string requestResult = rpcClient.MakeRequest(request.ToJson());
                // The reply is parsed in two steps: the outer Response envelope first, then its
                // Payload string as a DevFilterResponse.
                DevFilterResponse Response = SerializeUtil.Serialization<DevFilterResponse>.FromJson(Serialization<Response>.FromJson(requestResult).Payload);
                if (Response.Result != null)
                {
                    bool ret;
                    if (Boolean.TryParse((String)Response.Result, out ret))
                    {
                        if (!ret)
                        {
                            LogUtil.Logger.Info("CollectSEFeaturesMetricsHYP::Don't collect SE metrics");
                            return false;
                        }
                    }
                }
                LogUtil.Logger.Info("CollectSEFeaturesMetricsHYP::Collect SE metrics");
                return true;
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Info("CollectSEFeaturesMetricsHYP has an exception");
                return true;
            }
        }

        /// <summary>
        /// Runs after MetricsCollection within the same lock. It routes each setting by exact,
        /// case-sensitive Source: "Baiying" goes into _baiyingSettingsDic, which already holds the
        /// feature entries from this run; "SE" goes into _seSettingsDictionary; any other source,
        /// such as "baiying", is dropped.
        /// </summary>
        private static void CollectSEFeaturesMetrics()
        {
            try
            {
                LogUtil.Logger.Info("GetSEFeaturesMetrics Entry.");
                if (CollectSEFeaturesMetricsHYP())
                {
                    // Only the SE dictionary is cleared here. If the SE response repeats a Baiying
                    // key that a feature task already added, Add throws. The catch below then logs
                    // it and neither dictionary is sent.
                    _seSettingsDictionary.Clear();

                    Request request = new Request() { Contract = "SystemManagement.SEMetrics", Command = "Get-SEHeartBeatMetrics", Payload = "" };
                    string requestResult = _rpcClient.MakeRequest(request.ToJson());

                    LogUtil.Logger.Info("Response for [" + request.Contract + "]: [" + request.Command + "]" + Environment.NewLine + "request:" + Environment.NewLine + request.Payload + "response:" + Environment.NewLine + requestResult + Environment.NewLine);
                    // A null reply skips parsing, but both dictionaries are still sent below with
                    // whatever they already hold.
                    if (requestResult != null)
                    {
                        int errorCode = Serialization<Response>.FromJson(requestResult).ErrorCode;
                        // Returns before either send. The flag set here has no effect on this run,
                        // because MetricsCollection has already finished, and the next run resets
                        // it.
                        if (IsServiceRPCNotAavailable(errorCode))
                        {
                            UpdateCancelLabel(errorCode);
                            return;
                        }
                        // The envelope is deserialized a second time to read Payload.
                        var payload = Serialization<Response>.FromJson(requestResult).Payload;
                        if (payload != null)
                        {
                            SEMetricsResponse response = JsonConvert.DeserializeObject<SEMetricsResponse>(payload);
                            if (response != null && response.SettingList != null)
                            {
                                foreach (Model.SEMetrics.Setting setting in response.SettingList)
                                {
                                    if (string.Equals(setting.Source, "Baiying", StringComparison.Ordinal))
                                    {
                                        _baiyingSettingsDic.Add(setting.Key, setting.Value);
                                    }
                                    else if (string.Equals(setting.Source, "SE", StringComparison.Ordinal))
                                    {
                                        _seSettingsDictionary.Add(setting.Key, setting.Value);
                                    }
                                }
                            }
                        }
                    }
                    // This is the only place _baiyingSettingsDic is sent. Baiying feature entries
                    // from MetricsCollection therefore go out only when the SE query does not
                    // return false. The log line is written before the send.
                    if(_bSendBaiyingMetrics)
                    {
                        LogUtil.Logger.Info("Finish sending Baiying Metrics");
                        SendSettingsMetrics(ref _baiyingSettingsDic, DeviceSettingsHeartbeatAddin.Services.EventLogger.MetricsApp.Baiying);
                    }
                    // SE entries follow the Vantage send flag, not a separate flag.
                    if(_bSendVanMetrics)
                    {
                        LogUtil.Logger.Info("Finish sending SE Metrics");
                        SendSettingsMetrics(ref _seSettingsDictionary, DeviceSettingsHeartbeatAddin.Services.EventLogger.MetricsApp.SE);
                    }
                }
                else
                {
                    LogUtil.Logger.Info("HYP Disable. Don't collect SE metrics.");
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Info("InnerException: " + ex.Message);
            }
        }

        /// <summary>
        /// Same decision rule as CollectSEFeaturesMetricsHYP, applied to
        /// HypothesisGroups.SmartFeatureMetricsAndMenuUpdate: false only for a parsed boolean
        /// false, and true on any exception.
        /// </summary>
        private static bool CollectSmartFeaturesMetricsHYP()
        {
            try
            {
                RpcClient rpcClient = new RpcClient("8EEFA2E8-D033-4A08-A484-139C0B09371D");
                Request request = new Request() { Contract = "Utilities.DeviceFilter", Command = "calc", Payload = "{\"var\": \"HypothesisGroups.SmartFeatureMetricsAndMenuUpdate\"}" };
                string requestResult = rpcClient.MakeRequest(request.ToJson());
                DevFilterResponse Response = SerializeUtil.Serialization<DevFilterResponse>.FromJson(Serialization<Response>.FromJson(requestResult).Payload);
                if (Response.Result != null)
                {
                    bool ret;
                    if (Boolean.TryParse((String)Response.Result, out ret))
                    {
                        if (!ret)
                        {
                            LogUtil.Logger.Info("CollectSmartFeaturesMetricsHYP::Don't collect SE metrics");
                            return false;
                        }
                    }
                }
                LogUtil.Logger.Info("CollectSmartFeaturesMetricsHYP::Collect SE metrics");
                return true;
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Info("CollectSmartFeaturesMetricsHYP has an exception");
                return true;
            }
        }

        /// <summary>
        /// Same decision rule as CollectSEFeaturesMetricsHYP, applied to
        /// HypothesisGroups.BatteryBigDataMetrics.
        /// </summary>
        private static bool CollectBatteryBigDataMetricsHYP()
        {
            try
            {
                RpcClient rpcClient = new RpcClient("8EEFA2E8-D033-4A08-A484-139C0B09371D");
                Request request = new Request() { Contract = "Utilities.DeviceFilter", Command = "calc", Payload = "{\"var\": \"HypothesisGroups.BatteryBigDataMetrics\"}" };
                string requestResult = rpcClient.MakeRequest(request.ToJson());
                DevFilterResponse Response = SerializeUtil.Serialization<DevFilterResponse>.FromJson(Serialization<Response>.FromJson(requestResult).Payload);
                if (Response.Result != null)
                {
                    bool ret;
                    if (Boolean.TryParse((String)Response.Result, out ret))
                    {
                        if (!ret)
                        {
                            LogUtil.Logger.Info("CollectBatteryBigDataMetricsHYP::Don't collect BatteryBigData metrics");
                            return false;
                        }
                    }
                }
                LogUtil.Logger.Info("CollectBatteryBigDataMetricsHYP::Collect BatteryBigData metrics");
                return true;
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Info("CollectBatteryBigDataMetricsHYP has an exception");
                return true;
            }
        }

        /// <summary>
        /// Reads the last collection time, stored as seconds since 1970-01-01, from HKCU. A missing
        /// key or value falls back to 2000-01-01, and the value is clamped between 2000-01-01 and
        /// DateTime.MaxValue. It returns true only when more than seven whole calendar days have
        /// passed. The (long) cast throws if the stored value is not a QWord; the caller's catch
        /// then skips battery data for the run.
        /// </summary>
        private static bool DoseBatteryBidDataCollecCycleMatch()
        {
            // Seconds from 1970-01-01 to 2000-01-01, which is 10957 days × 86400 = 946684800.
            long dt2000 = (DateTime.Parse("2000-01-01") - new DateTime(1970, 1, 1)).Ticks / TimeSpan.TicksPerSecond;
            long dtMax = (DateTime.MaxValue - new DateTime(1970, 1, 1)).Ticks / TimeSpan.TicksPerSecond;

            long dtlast = dt2000;
            using (var key = Registry.CurrentUser.OpenSubKey(Helper.REGKEY_HEARTBEAT_ADDIN))
            {
                if (key != null)
                {
                    dtlast = (long)key.GetValue(Helper.REGVAL_LAST_BATTERYDATA_COLLECTION_TIME, dt2000);
                    if (dtlast < dt2000)
                    {
                        dtlast = dt2000;
                    }
                    else if (dtlast > dtMax)
                    {
                        dtlast = dtMax;
                    }
                }
            }

            var today = DateTime.Today;
            // Converts the stored seconds back to a DateTime, and .Date drops the time of day so
            // the span below counts calendar days.
            var startTime = (new DateTime(1970, 1, 1)).AddTicks(dtlast * TimeSpan.TicksPerSecond).Date;
            int dtSpan = (today - startTime).Days;
            LogUtil.Logger.Info($"key: {Helper.REGVAL_LAST_BATTERYDATA_COLLECTION_TIME} dtlast: {startTime}, dtnow: {today}, span: {dtSpan}");

            // If the last collection date is D, a run on D+7 gives a span of 7 and returns false,
            // while D+8 returns true. The 2000-01-01 default gives thousands of days, so the first
            // run collects.
            if (dtSpan > 7)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Writes the current local time as seconds since 1970-01-01 in a QWord, matching the
        /// (long) read above. CreateSubKey creates the key if it is missing.
        /// </summary>
        private static void UpdateBatteryBigDataCollectionTime()
        {
            LogUtil.Logger.Info("Start UpdateBatteryBigDataCollectionTime!");

            using (var key = Registry.CurrentUser.CreateSubKey(Helper.REGKEY_HEARTBEAT_ADDIN))
            {
                if (key != null)
                {
                    key.SetValue(Helper.REGVAL_LAST_BATTERYDATA_COLLECTION_TIME, (((long)(DateTime.Now - new DateTime(1970, 1, 1)).Ticks) / TimeSpan.TicksPerSecond), RegistryValueKind.QWord);
                }
                else
                {
                    LogUtil.Logger.Info("REGVAL_LAST_BATTERYDATA_COLLECTION_TIME RegistryKey is null");
                }
            }
        }

        /// <summary>
        /// Same flow as CollectSEFeaturesMetrics, but keeps only settings whose Source is exactly
        /// "SmartFeature" and sends them under the Vantage flag.
        /// </summary>
        private static void CollectSmartFeatureMetrics()
        {
            try
            {
                LogUtil.Logger.Info("CollectSmartFeatureMetrics Entry.");
                if (CollectSmartFeaturesMetricsHYP())
                {
                    // Cleared before the request, so a failed or empty reply sends an empty list
                    // instead of last run's values.
                    _smartFeatureDictionary.Clear();

                    Request request = new Request() { Contract = "SystemManagement.DetectionMetrics", Command = "Get-DetectionHeartBeatMetrics", Payload = "" };
                    string requestResult = _rpcClient.MakeRequest(request.ToJson());

                    LogUtil.Logger.Info("Response for [" + request.Contract + "]: [" + request.Command + "]" + Environment.NewLine + "request:" + Environment.NewLine + request.Payload + "response:" + Environment.NewLine + requestResult + Environment.NewLine);
                    if (requestResult != null)
                    {
                        int errorCode = Serialization<Response>.FromJson(requestResult).ErrorCode;
                        // Returns without sending, so this run sends nothing for smart features.
                        if (IsServiceRPCNotAavailable(errorCode))
                        {
                            UpdateCancelLabel(errorCode);
                            return;
                        }
                        var payload = Serialization<Response>.FromJson(requestResult).Payload;
                        if (payload != null)
                        {
                            SEMetricsResponse response = JsonConvert.DeserializeObject<SEMetricsResponse>(payload);
                            if (response != null && response.SettingList != null)
                            {
                                foreach (Model.SEMetrics.Setting setting in response.SettingList)
                                {
                                    if (string.Equals(setting.Source, "SmartFeature", StringComparison.Ordinal))
                                    {
                                        _smartFeatureDictionary.Add(setting.Key, setting.Value);
                                    }
                                }

                            }
                        }
                    }

                    // Sent even when the dictionary is empty, unlike battery big data, which
                    // requires at least one entry.
                    if (_bSendVanMetrics)
                    {
                        SendSettingsMetrics(ref _smartFeatureDictionary, DeviceSettingsHeartbeatAddin.Services.EventLogger.MetricsApp.SmartFeature);
                        LogUtil.Logger.Info("Finish sending Smart Feature Metrics");
                    }
                }
                else
                {
                    LogUtil.Logger.Info("CollectSmartFeatureMetrics HYP Disable. Don't collect Smart Feature metrics.");
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Info("CollectSmartFeatureMetrics Exception: " + ex.Message);
            }
        }

        /// <summary>
        /// Runs only when its filter query does not return false and the seven-day cycle has
        /// elapsed. It merges two RPC replies into _batteryBigDataDictionary: settings whose Source
        /// is "BatteryBigData" and fields from the battery information list. It then sends them and
        /// records the time.
        /// </summary>
        private static void CollectBatteryBigDataMetrics()
        {
            try
            {
                LogUtil.Logger.Info("CollectBatteryBigDataMetrics Entry.");
                if (CollectBatteryBigDataMetricsHYP())
                {
                    if(DoseBatteryBidDataCollecCycleMatch())
                    {
                        _batteryBigDataDictionary.Clear();
                        Request request = new Request() { Contract = "SystemManagement.BatteryDataCollection", Command = "Get-BatteryData", Payload = "" };
                        string requestResult = _rpcClient.MakeRequest(request.ToJson());

                        LogUtil.Logger.Info("Response for [" + request.Contract + "]: [" + request.Command + "]" + Environment.NewLine + "request:" + Environment.NewLine + request.Payload + "response:" + Environment.NewLine + requestResult + Environment.NewLine);
                        if (requestResult != null)
                        {
                            int errorCode = Serialization<Response>.FromJson(requestResult).ErrorCode;
                            // Returning here also skips the battery-information request and the
                            // timestamp update, so the next run tries again.
                            if (IsServiceRPCNotAavailable(errorCode))
                            {
                                UpdateCancelLabel(errorCode);
                                return;
                            }
                            var payload = Serialization<Response>.FromJson(requestResult).Payload;
                            if (payload != null)
                            {
                                SEMetricsResponse response = JsonConvert.DeserializeObject<SEMetricsResponse>(payload);
                                if (response != null && response.SettingList != null)
                                {
                                    foreach (Model.SEMetrics.Setting setting in response.SettingList)
                                    {
                                        if (string.Equals(setting.Source, "BatteryBigData", StringComparison.Ordinal))
                                        {
                                            _batteryBigDataDictionary.Add(setting.Key, setting.Value);
                                        }
                                    }
                                }
                            }
                        }

                        //get battery Information
                        Request batteryRequest = new Request() { Contract = "SystemInformation.Battery", Command = "Get-BatteryInformation", Payload = "" };
                        // Battery information is requested even when the first reply was null.
                        string batteryRequestResult = _rpcClient.MakeRequest(batteryRequest.ToJson());

                        LogUtil.Logger.Info("Response for [" + batteryRequest.Contract + "]: [" + batteryRequest.Command + "]" + Environment.NewLine + "request:" + Environment.NewLine + batteryRequest.Payload + "response:" + Environment.NewLine + batteryRequestResult + Environment.NewLine);
                        if (batteryRequestResult != null)
                        {
                            int errorCode = Serialization<Response>.FromJson(batteryRequestResult).ErrorCode;
                            if (IsServiceRPCNotAavailable(errorCode))
                            {
                                UpdateCancelLabel(errorCode);
                                return;
                            }
                            var payload = Serialization<Response>.FromJson(batteryRequestResult).Payload;
                            if (payload != null)
                            {
                                var response = JsonConvert.DeserializeObject<BatteryInformationResponse>(payload);
                                // A null BatteryInformationList throws here. The catch below logs
                                // it, and nothing is sent for the run.
                                if (response != null && response.BatteryInformationList.Length > 0)
                                {
                                    // The indexer overwrites, so with several batteries the last
                                    // one with a positive value wins each key. For cycle counts
                                    // 120 then 45, the stored value is "45". Zero or negative
                                    // values are skipped, which keeps an earlier value or leaves
                                    // the key absent.
                                    foreach (var information in response.BatteryInformationList)
                                    {
                                        if (!string.IsNullOrEmpty(information.ManufactureName)) {
                                            _batteryBigDataDictionary["Features.HardwareSettings.BatteryBigData.BatteryInformation.BatteryBrand"] = information.ManufactureName; }
                                        if (information.DesignCapacity > 0) {
                                            _batteryBigDataDictionary["Features.HardwareSettings.BatteryBigData.BatteryInformation.BatteryDesignedCapacity"] = information.DesignCapacity.ToString(); }
                                        if (information.FullChargeCapacity > 0) {
                                            _batteryBigDataDictionary["Features.HardwareSettings.BatteryBigData.BatteryInformation.BatteryRealCapacity"] = information.FullChargeCapacity.ToString(); }
                                        if (information.CycleCount > 0) {
                                            _batteryBigDataDictionary["Features.HardwareSettings.BatteryBigData.BatteryInformation.CycleCount"] = information.CycleCount.ToString(); }
                                    }
                                }
                            }

                            // Reached only when the battery-information reply is not null. The
                            // timestamp advances only after a non-empty dictionary is sent under
                            // at least one send flag; otherwise the seven-day check passes again
                            // on the next run.
                            if ((_batteryBigDataDictionary?.Count > 0) && (_bSendVanMetrics || _bSendBaiyingMetrics))
                            {
                                SendSettingsMetrics(ref _batteryBigDataDictionary, DeviceSettingsHeartbeatAddin.Services.EventLogger.MetricsApp.BatteryBigData);
                                UpdateBatteryBigDataCollectionTime();
                                LogUtil.Logger.Info("Finish sending BatteryBigdata Metrics");
                            }
                        }
                    }
                    else
                    {
                        LogUtil.Logger.Info("CollectBatteryBigDataMetrics  BatteryBidData CollecCycle Don't Match.");
                    }
                }
                else
                {
                    LogUtil.Logger.Info("CollectBatteryBigDataMetrics HYP Disable. Don't collect BatteryBigdata Metrics.");
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Info("CollectBatteryBigDataMetrics Exception: " + ex.Message);
            }
        }
        /// <summary>
        /// Formats each pair with _SettingsFormat, strips any trailing commas, wraps the result in
        /// _SettingsStatesFormat and logs one string for the given app. The dictionary is only
        /// read, not reassigned or cleared. An empty dictionary gives an empty string inside the
        /// outer format.
        /// </summary>
        private static void SendSettingsMetrics(ref Dictionary<string, string> settingsStatusDictionary, EventLogger.MetricsApp metricsApp)
        {
            StringBuilder settings = new StringBuilder();
            StringBuilder settingsStatus = new StringBuilder();
            foreach (var item in settingsStatusDictionary)
            {
                settingsStatus.AppendFormat(_SettingsFormat, item.Key, item.Value);
            }
            settings.AppendFormat(_SettingsStatesFormat, settingsStatus.ToString().TrimEnd(','));
            EventLogger.Instance.Log(settings.ToString(), metricsApp);
        }

        /// <summary>
        /// Keys that are null, empty or whitespace are ignored. A key already in
        /// _settingsDictionary throws before either dictionary changes. A key present only in
        /// _baiyingSettingsDic is added to the Vantage dictionary first and then throws.
        /// </summary>
        private static void AddItemForVanNBaiying(string key, string value)
        {
            if(string.IsNullOrWhiteSpace(key))
            {
                return;
            }
            _settingsDictionary.Add(key, value);
            _baiyingSettingsDic.Add(key, value);
        }

        /// <summary>
        /// Unlike the other filter queries, this one defaults to false: a null Result, text that
        /// does not parse, or any exception all give false. It also uses the shared _rpcClient.
        /// "True" in any letter case gives true.
        /// </summary>
        private static bool Productivity_GetAdvancesettingsHYP()
        {
            bool ret = false;
            try
            {
                Request request = new Request() { Contract = "Utilities.DeviceFilter", Command = "calc", Payload = "{\"var\": \"HypothesisGroups.AdvancedToolkit\"}" };
                string requestResult = _rpcClient.MakeRequest(request.ToJson());
                DevFilterResponse Response = SerializeUtil.Serialization<DevFilterResponse>.FromJson(Serialization<Response>.FromJson(requestResult).Payload);
                if (Response.Result != null)
                {
                    LogUtil.Logger.Info(string.Format("Response for Productivity_GetAdvancesettingsHYP: {0}", Response.Result));
                    // When parsing fails, TryParse sets ret to false.
                    Boolean.TryParse((String)Response.Result, out ret);
                    if (ret)
                    {
                        LogUtil.Logger.Info("HYP_Productivity enable.");
                    }
                    else
                    {
                        LogUtil.Logger.Info("HYP_Productivity disable.");
                    }
                }
                else
                {
                    LogUtil.Logger.Info("HYP_Productivity failed.");
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Info("InnerException: " + ex.Message);
                return false;
            }
            return ret;
        }

    }
}
