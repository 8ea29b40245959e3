/*
 * Reports a telemetry event describing whether focus mode and Do Not Disturb are on, behind a
 * chain of gates. ReportFocusAndDNDStateMetrics checks the OS build, a hypothesis flag and a
 * launch marker file, then reads the live states through IsFocusModeOn and IsDNDOn. It sends only
 * when one of the two states is on and the payload from GetStateMetricsPayload differs from the
 * last sent one. That last payload is stored in per-user settings under DNDMetricsKey. SendMetrics
 * logs the event and then stores the payload that later runs compare against. IsScreenLocked
 * separately reads the session lock flag through WTS.
 */
namespace GenericMessagingAddin.Utilities
{
    using System;
    using System.IO;
    using System.Runtime.InteropServices;
    using GenericMessagingAddin.Model;
    using GenericMessagingAddin.Shared;
    using GenericMessagingAddin.Shared.Telemetry;
    using Evritra.VantageService.Utilities;
    using Evritra.VantageService.Utilities.Addin;
    using Evritra.VantageService.Utilities.DeviceInformation;
    using Evritra.VantageService.Utilities.SerializeUtil;
    using Evritra.VantageService.Utilities.TelemetryClient;
    using Newtonsoft.Json;
    using Vanara.PInvoke;
    using Windows.Foundation.Metadata;
    using Windows.UI.Notifications;
    using Windows.UI.Shell;

    public class FocusAndDNDStateHelper
    {
        /// <summary>
        /// Per-user setting key under which SendMetrics stores the JSON of the last sent payload,
        /// read back by HaveAlreadySentSameMtrics.
        /// </summary>
        private const string DNDMetricsKey = "DND_METRICS";

        public static void ReportFocusAndDNDStateMetrics()
        {
            try
            {
                LogUtil.Logger.Info("Start checking focus mode and DND state.");
                // Each gate returns early. An event goes out only on build 10.0.26200 or later,
                // with the FocusAndDndMetricsControl hypothesis true and no launch marker file.
                // Focus mode or DND must also be on, and the payload must differ from the last one
                // sent.
                if (!IsWindows1125H2OrGreater())
                {
                    LogUtil.Logger.Info("Windows version is smaller than 25H2, no need to check focus and DND state.");
                    return;
                }

                // hypothesis false return.
                if (!NeedUploadMetrics())
                {
                    LogUtil.Logger.Info("Hypothesis is false, no need check focus and DND state.");
                    return;
                }

                // vantage launch, return.
                if (HasVantageLaunchBefore())
                {
                    LogUtil.Logger.Info("no need report, because vantage have launched before.");
                    return;
                }

                bool focusModeOn = IsFocusModeOn();
                bool dndOn = IsDNDOn();
                // if focus mode and DND are both off, return.
                if (!focusModeOn && !dndOn)
                {
                    LogUtil.Logger.Info("no need report, because focusModeOn and dndOn are all false.");
                    return;
                }

                if (HaveAlreadySentSameMtrics(focusModeOn, dndOn))
                {
                    return;
                }

                SendMetrics(focusModeOn, dndOn);
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("Exception while checking focus mode or DND. Error:" + ex.Message);
            }
        }

        public static bool IsWindows1125H2OrGreater()
        {
            try
            {
                // Example: "10.0.26200.1000" equals the baseline on major, minor and build and
                // exceeds it on revision, so true; "10.0.26100.1000" is below it and gives false.
                // A string Version.Parse rejects lands in the catch and gives false.
                Version winVersion = Version.Parse(Device.Os.OsFullVersion);
                var windows11_25H2Baseline = new Version(10, 0, 26200);
                return winVersion >= windows11_25H2Baseline;
            }
            catch
            {
                LogUtil.Logger.Error("Failed to read Windows version from registry. Assuming not Windows 11 or greater.");
                return false;
            }
        }

        public static bool IsDNDOn()
        {
            // A null default manager leaves mode null, which matches neither value, so DND reads
            // as off; only PriorityOnly and AlarmsOnly count as on.
            ToastNotificationMode? mode = ToastNotificationManager.GetDefault()?.NotificationMode;
            bool isOn = mode == ToastNotificationMode.PriorityOnly || mode == ToastNotificationMode.AlarmsOnly;
            LogUtil.Logger.Info($"DND mode is {mode}, DND is {(isOn ? "ON" : "OFF")}");
            return isOn;
        }

        public static bool IsFocusModeOn()
        {
            try
            {
                // The ApiInformation check comes first so FocusSessionManager is not touched where
                // the runtime lacks it; when IsSupported is false the method falls through to
                // false.
                if (!ApiInformation.IsMethodPresent("Windows.UI.Shell.FocusSessionManager", "GetDefault"))
                {
                    LogUtil.Logger.Warn("FocusSessionManager is not supported on this platform.");
                    return false;
                }

                if(FocusSessionManager.IsSupported)
                {
                    bool isOn = FocusSessionManager.GetDefault().IsFocusActive;
                    LogUtil.Logger.Info($"Focus mode is {(isOn ? "ON" : "OFF")}");
                    return isOn;
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("Error checking focus mode state. ErrMsg: " + ex.Message);
            }

            return false;
        }

        public static bool IsScreenLocked()
        {
            try
            {
                // uint.MaxValue is the WTS current-session value, so this queries the calling
                // session; a failed query skips to the false result.
                if (Vanara.PInvoke.WTSApi32.WTSQuerySessionInformation(Vanara.PInvoke.WTSApi32.WTS_CURRENT_SERVER_HANDLE, uint.MaxValue, Vanara.PInvoke.WTSApi32.WTS_INFO_CLASS.WTSSessionInfoEx, out Vanara.PInvoke.WTSApi32.SafeWTSMemoryHandle hBuffer, out _))
                {
                    using (hBuffer)
                    {
                        var info = Vanara.Extensions.InteropExtensions.ToStructure<Vanara.PInvoke.WTSApi32.WTSINFOEX>(hBuffer.DangerousGetHandle());
                        // Only the exact lock flag counts as locked; an unlocked or unknown state
                        // gives false.
                        bool isOn = info.Data.WTSInfoExLevel1.SessionFlags == Vanara.PInvoke.WTSApi32.WTS_SESSIONSTATE.WTS_SESSIONSTATE_LOCK;
                        LogUtil.Logger.Info($"Screen lock state is {(isOn ? "ON" : "OFF")}");
                        return isOn;
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("Error checking screen lock. ErrMsg: " + ex.Message);
            }

            return false;
        }

        private static bool NeedUploadMetrics()
        {
            try
            {
                // bool.Parse accepts only true or false in any letter case; a missing group
                // becomes "false", and any other text throws and gives false.
                return bool.Parse(DeviceFilterHelper.GetHypothesisGroup("FocusAndDndMetricsControl") ?? "false");
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("NeedUploadMetrics failed, error: " + ex.Message);
            }

            return false;
        }

        private static StateMetricsPayload GetStateMetricsPayload(bool focusModeOn, bool dndOn)
        {
            // vantageLaunchBefore is always false because payloads are built only after
            // HasVantageLaunchBefore returned false. With focus on and DND off this serializes as
            // {"vantageLaunchBefore":false,"focusModeOn":true,"dndOn":false}.
            var state = new { vantageLaunchBefore = false, focusModeOn, dndOn };
            // Date uses the current culture's short date format, so the payload JSON changes from
            // one day to the next even when the states do not.
            StateMetricsPayload payload = new StateMetricsPayload
            {
                Date = DateTime.Now.ToShortDateString(),
                State = JsonConvert.SerializeObject(state),
            };
            return payload;
        }


        private static bool HaveAlreadySentSameMtrics(bool focusModeOn, bool dndOn)
        {
            StateMetricsPayload payload = GetStateMetricsPayload(focusModeOn, dndOn);
            string currentMetricsJson = payload.ToJson();
            // Only the last sent payload is kept. The same day with the same states gives
            // identical JSON and skips; a new day changes Date and sends again. With nothing
            // stored, Equals(null) is false and the metrics go out.
            string previousMetricsJson = AddinSetting.CurrentUser.Read(DNDMetricsKey);
            if (currentMetricsJson.Equals(previousMetricsJson))
            {
                LogUtil.Logger.Info($"Metrics are the same as before. No need to upload. Focus mode is {focusModeOn}, DND is {dndOn}, vantageLaunchBefore is false.");
                return true;
            }

            return false;
        }

        private static bool HasVantageLaunchBefore()
        {
            // The mere presence of this file under local application data is taken as a previous
            // launch; its contents are not read.
            string specificFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"Packages\E046963F.EvritraCompanion_k1h2ywk1493x8\LocalState\UDF\EBWebView\Local State");
            return File.Exists(specificFile);
        }

        private static void SendMetrics(bool focusModeOn, bool dndOn)
        {
            var payload = GetStateMetricsPayload(focusModeOn, dndOn);
            // Only State goes into the event; Date serves just the duplicate check.
            MetricEvent @event = EventFactory.CreateFocusAndDNDStateCheckActionEvent(payload.State);
            // EventDate is local time formatted with the invariant culture, ending in the UTC
            // offset such as +08:00.
            LogEventRequest request = new LogEventRequest
            {
                AppKey = "YOUR_APP_KEY",
                AppName = "GenericMessagingAddin",
                AppVersion = Constants.AddinVersion,
                SID = null,
                EventName = @event.EventName,
                EData = JsonConvert.SerializeObject(@event.EventData),
                EventDate = DateTimeOffset.Now.ToString("yyyy-MM-ddTHH:mm:sszzz", System.Globalization.CultureInfo.InvariantCulture),
            };
            EventLogger.GetInstance().LogEnforcedMetrics(request);
            // Written after LogEnforcedMetrics returns, so if logging throws nothing is stored and
            // the next run tries again.
            AddinSetting.CurrentUser.Write(DNDMetricsKey, payload.ToJson());
            LogUtil.Logger.Info($"Send metrics. Focus mode is {focusModeOn}, DND is {dndOn}, vantageLaunchBefore is false.");
        }
    }

    /// <summary>
    /// Date and State serialize as "date" and "state"; this JSON form is what gets stored and
    /// compared for duplicates.
    /// </summary>
    public class StateMetricsPayload : Serialization<StateMetricsPayload>
    {
        [JsonProperty("date")]
        public string Date { get; set; }

        [JsonProperty("state")]
        public string State { get; set; }
    }
}
