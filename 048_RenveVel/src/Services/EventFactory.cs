/*
 * Builds telemetry events and throttles the metric ones per task name. CreateTaskNameEvent always
 * returns an event. CreateTaskActionEvent and CreateGetEnvInfoEvent first ask
 * ShouldSendMetricsEvent whether the task's last send is older than a cloud-configured limit. If
 * it is, they stamp the time, read how many calls were held back since the previous send, reset
 * that count and return an event that carries it; otherwise they raise the count and return null.
 * Timestamp and count live in per-user settings keyed by prefix plus task name, so each task name
 * throttles on its own.
 */
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.Addin;
using System;

namespace RenveVel.Services
{
    /// <summary>
    /// EventData holds an anonymous object built by the factory methods below.
    /// </summary>
    public class UserEvent
    {
        public string EventName { get; set; }
        public object EventData { get; set; }
    }

    public class EventFactory
    {
        /// <summary>
        /// Prefixes for the per-user setting keys; the task name is appended, giving for example
        /// MetricRecord_TimeStamp_GetEnvInfo.
        /// </summary>
        private const string metricRecordSettingtTimeStampPrefix = "MetricRecord_TimeStamp_";
        private const string metricRecordSettingtCountPrefix = "MetricRecord_Count_";

        /// <summary>
        /// Field names, values and format strings. The format strings take positional arguments,
        /// and callers must supply one per placeholder.
        /// </summary>
        public static class Constants
        {
            public static class VariableNames
            {
                public const string TaskName = "TaskName";
                public const string TriggerType = "TriggerType";
                public const string Trigger = "Trigger";
                public const string TaskParm = "TaskParm";
                public const string TaskResultCode = "TaskResultCode";
                public const string TaskResultDesc = "TaskResultDesc";
                public const string TaskDuration = "TaskDuration";
                public const string ImcVersion = "ImcVersion";
                public const string PluginVersion = "PluginVersion";
                public const string AppAssociation = "AppAssociation";
                public const string PluginSessionID = "PluginSessionID";
                public const string PageName = "PageName";
                public const string PageContext = "PageContext";
                public const string ItemName = "ItemName";
                public const string ItemParent = "ItemParent";
                public const string ItemValue = "ItemValue";
            }

            public static class EventNames
            {
                public const string TaskAction = "TaskAction";
                public const string GetEnvInfo = "GetEnvInfo";
            }

            public static class TriggerTypeValues
            {
                public const string Event = "event";
                public const string Request = "request";
            }

            public static class TriggerValues
            {
                public const string AssessmentUpdated = "AssessmentUpdated";
                public const string YellowToastContentClick = "YellowToastContentClick";
                public const string YellowToastOKButtonClick = "YellowToastOKButtonClick";
                public const string RedToastChangeButtonClick = "RedToastChangeButtonClick";
                public const string RedToastIgnoreButtonClick = "RedToastIgnoreButtonClick";
                public const string TurnedOffToastContentClick = "TurnedOffToastContentClick";
                public const string TurnedOffToastReenableButtonClick = "TurnedOffToastReenableButtonClick";
                public const string TurnedOffToastNoButtonClick = "TurnedOffToastNoButtonClick";
                public const string PromoteToastContentClick = "PromoteToastContentClick";
                public const string PromoteToastOpenButtonClick = "PromoteToastOpenButtonClick";
                public const string PromoteToastNoButtonClick = "PromoteToastNoButtonClick";
                public const string Promote2ToastContentClick = "Promote2ToastContentClick";
                public const string Promote2ToastOpenButtonClick = "Promote2ToastOpenButtonClick";
                public const string Promote2ToastNoButtonClick = "Promote2ToastNoButtonClick";
            }

            public static class TaskNameValues
            {
                public const string AddinLaunch = "AddinLaunch";
                public const string GetState = "Get-State";
                public const string SetState = "Set-State";
                public const string GetWiFiAssessment = "Get-WiFiAssessment";
                public const string GetWiFiHistory = "Get-WiFiHistory";
                public const string GetDeviceConfig = "Get-DeviceConfig";
                public const string ReceiveMessageAsync = "Receive-MessageAction";
                public const string PopupMessage = "Popup-Message";
                public const string MessageClicked = "Message-Clicked";
                public const string Userlogin = "User-login";
                public const string SessionUnlock = "SessionUnlock";
                public const string MsmAssociated = "msm-Associated";
                public const string MsmConnected = "msm-Connected";
                public const string MsmDisconnected = "msm-Disconnected";
                public const string AssessmentUpdated = "AssessmentUpdated";
            }

            /// <summary>
            /// Five placeholders, {0} through {4}; the user-login format has the same shape.
            /// </summary>
            public static string TaskResultDescFormatForGetState = "state: [{0},{1},{2},{3},{4}]";
            /// <summary>
            /// Callers pass twelve arguments to this format string.
            /// </summary>
            public static string TaskResultDescFormatForSetState = "old state: [{0},{1},{2},{3},{4},{5}] new state: [{6},{7},{8},{9},{10},{11}]";
            public static string TaskResultDescFormatForGetNetworkAssessmentList = "connected: {0}, assessment: {1}, total scanned: {2}";
            public static string TaskResultDescFormatForGetNetworkHistoryList = "required: [{0},{1},{2}], response: [{3}]";
            public static string TaskResultDescFormatForGetDeviceConfig = "scanned: {0}, vulnerable: {1}, invulnerable: {2}, unknown: {3}";
            public static string TaskResultDescFormatForAssessmentUpdated = "connected: {0}, assesment: {1}, total scanned: {2}";
            public static string TaskResultDescFormatForUserLogin = "state: [{0},{1},{2},{3},{4}]";
        }

        /// <summary>
        /// Unthrottled: no timestamp or count is read or written, and the event name equals the
        /// task name.
        /// </summary>
        public static UserEvent CreateTaskNameEvent(string taskName)
        {
            return new UserEvent()
            {
                EventName = taskName,
                EventData = new { TaskName = taskName }
            };
        }

        /// <summary>
        /// Returns null when throttled, so callers must check before logging. The throttle key is
        /// the task name only, so different triggers of one task share a window.
        /// </summary>
        public static UserEvent CreateTaskActionEvent(
            string taskName,
            string triggerType,
            string trigger,
            string taskParm,
            string taskResultCode,
            string taskResultDesc,
            string taskDuration)
        {
            if (ShouldSendMetricsEvent(taskName))
            {
                // The timestamp is written before the event is returned, so the window starts even
                // if the caller never logs the event.
                UpdateMetricRecordTimeStamp(taskName);
                string taskCount = GetMetricEventCount(taskName);
                // An empty count means nothing was recorded, so the event reports 1.
                taskCount = string.IsNullOrEmpty(taskCount) ? "1" : taskCount;
                LogUtil.Logger.Info($"Send metric event [{taskName}] with taskCount [{taskCount}]");
                // Trace with a 60-minute limit. A first call sends TaskCount 1 and resets the
                // count to 1. Two calls inside the hour raise it to 2 and 3. The next call after
                // the hour sends TaskCount 3, which covers the last sent call and the two held
                // back.
                ResetMetricEventCount(taskName);
                return new UserEvent()
                {
                    EventName = Constants.EventNames.TaskAction,
                    EventData = new
                    {
                        TaskName = taskName, 
                        TriggerType = triggerType, 
                        Trigger = trigger, 
                        TaskParm = taskParm,
                        TaskResultCode = taskResultCode, 
                        TaskResultDesc = taskResultDesc,
                        TaskCount = taskCount,
                        TaskDuration = taskDuration
                    }
                };
            }
            else
            {
                // On a held-back call only the counter moves; the timestamp stays, so the window
                // isn't extended.
                IncreaseMetricEventCount(taskName);
            }
            return null;
        }

        public static UserEvent CreateGetEnvInfoEvent(
            string pluginVersion,
            string appAssociation,
            string pluginSessionID)
        {
            // The event name doubles as the throttle key, with the same send-or-count logic as
            // CreateTaskActionEvent.
            string taskName = Constants.EventNames.GetEnvInfo;
            if (ShouldSendMetricsEvent(taskName))
            {
                UpdateMetricRecordTimeStamp(taskName);
                string taskCount = GetMetricEventCount(taskName);
                taskCount = string.IsNullOrEmpty(taskCount) ? "1" : taskCount;
                LogUtil.Logger.Info($"Send metric event [{taskName}] with taskCount [{taskCount}]");
                ResetMetricEventCount(taskName);
                return new UserEvent()
                {
                    EventName = Constants.EventNames.GetEnvInfo,
                    EventData = new
                    {
                        PluginVersion = pluginVersion,
                        AppAssociation = appAssociation,
                        PluginSessionID = pluginSessionID,
                        TaskCount = taskCount
                    }
                };

            }
            else
            {
                IncreaseMetricEventCount(taskName);
            }
            return null;
        }

        /// <summary>
        /// Defaults to sending: if no stored timestamp can be read or parsed, the exception is
        /// caught and the event goes out.
        /// </summary>
        private static bool ShouldSendMetricsEvent(string taskName)
        {
            bool shouldSendEvent = true;
            try
            {
                DateTime lastRecordedTime = DateTime.Parse(AddinSetting.CurrentUser.Read(metricRecordSettingtTimeStampPrefix + taskName));
                int timeLimit = GetMetricsSendTimeLimit();
                // With a 60-minute limit and a last send at 10:00, calls through 11:00 inclusive
                // are held back. A limit of 0 holds back only calls not later than the stored
                // time.
                if (lastRecordedTime.AddMinutes(timeLimit) >= DateTime.Now)
                {
                    shouldSendEvent = false;
                    LogUtil.Logger.Error($"The same [{taskName}] event has been sent during {timeLimit} minutes.");
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error($"Got exception when get metric record {taskName} state:" + ex.Message);
            }
            return shouldSendEvent;
        }

        /// <summary>
        /// Reads the limit in minutes from cloud settings. It falls back to 60 when the settings
        /// are null, the value isn't an integer, or the lookup throws.
        /// </summary>
        private static int GetMetricsSendTimeLimit()
        {
            int ret = 60;
            string key = "RenveVel.MetricsSendTimeLimit";
            try
            {
                if (AddinEnvironment.CloudSettings != null) 
                {
                    ret = int.TryParse(AddinEnvironment.CloudSettings[key], out int temp) ? temp : 60;
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Warn($"GetSettings for key {key} failed for exception: " + ex.Message);
            }
            return ret;
        }

        /// <summary>
        /// Stored in the sortable "s" pattern, which DateTime.Parse in ShouldSendMetricsEvent reads
        /// back.
        /// </summary>
        private static void UpdateMetricRecordTimeStamp(string taskName) 
        {
            AddinSetting.CurrentUser.Write(metricRecordSettingtTimeStampPrefix + taskName, DateTime.Now.ToString("s"));
        }

        /// <summary>
        /// Returns the raw stored string; an empty result makes callers report 1.
        /// </summary>
        private static string GetMetricEventCount(string taskName)
        {
            try
            {
                return AddinSetting.CurrentUser.Read(metricRecordSettingtCountPrefix + taskName);
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Warn(ex.Message);
                return string.Empty;
            }
        }

        /// <summary>
        /// A missing or non-numeric count is treated as 0, so the first held-back call stores 1. On
        /// failure the error is logged and the count stays unchanged.
        /// </summary>
        private static void IncreaseMetricEventCount(string taskName)
        {
            try
            {
                int count = 0;
                count = int.TryParse(AddinSetting.CurrentUser.Read(metricRecordSettingtCountPrefix + taskName), out int temp) ? temp : 0; 
                count++;
                LogUtil.Logger.Info($"Not send metric event [{taskName}], count increase to [{count}]");
                AddinSetting.CurrentUser.Write(metricRecordSettingtCountPrefix + taskName, count.ToString());
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error($"Got exception when increase {taskName} count:" + ex.Message);
            }
        }

        /// <summary>
        /// Resets to 1, not 0, so the call just sent is included in the next reported TaskCount.
        /// </summary>
        private static void ResetMetricEventCount(string taskName)
        {
            AddinSetting.CurrentUser.Write(metricRecordSettingtCountPrefix + taskName, "1");
        }
    }
}
