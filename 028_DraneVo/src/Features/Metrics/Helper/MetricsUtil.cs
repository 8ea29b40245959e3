/*
 * Builds telemetry JSON and routes it out, and records service install and upgrade events.
 * MetricsUtil wraps each event payload with app, device and user sections and passes the string to
 * a lazily created MetricsClient, whose enabled flag comes from a stored setting. While no setting
 * exists, up to 20 events wait in a shared queue until FlushQueue sends or drops them. A separate
 * path, SendToGTADirectAsync, wraps an event in a request and sends it over an RpcClient on a
 * background task. SvcInstallationMetricsHelper stores the start payload, merges it into the
 * finish payload, and, when metrics are off, holds the finish send until SendFinishMetric decides.
 */
using GarneVel;
using Evritra.VantageService.Utilities.SerializeUtil;
using DraneVo.Features.Storage;
using DraneVo.InjectionObject;
using DraneVo.InjectionObject.Components;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Threading.Tasks;
using Windows.ApplicationModel;
using Windows.Data.Json;
using Windows.Security.Cryptography;
using Windows.Storage.Streams;

namespace DraneVo.Features.Metrics.Helper
{
    using Evritra.VantageService.Utilities.DeviceInformation;
    using DraneVo.Features.Metrics.Models;
    using DraneVo.Features.Metrics.Services;

    public sealed class MetricsUtil
    {
        public static DateTimeOffset AppStartTime { get; set; }
        public static string MetricsStorage => "MetricsFeature";
        /// <summary>
        /// Returns the process-wide GUID from TaskSessionId, so every event built in one run
        /// carries the same AppSessionID.
        /// </summary>
        public static string AppSessionId => TaskSessionId;

        /// <summary>
        /// Checked first in SendMetrics; when true, events are dropped before reaching the client.
        /// </summary>
        private static readonly bool IsLE = false;

        private const string MetricsEnabled = "MetricsEnabled";

        private const string UserIdentifierKey = "UserIdentifier";

        /// <summary>
        /// Holds events sent while metrics are disabled and no stored option exists; SendMetrics
        /// caps it at 20 entries and FlushQueue empties it, both under a lock on the MetricsClient
        /// instance.
        /// </summary>
        private static readonly Queue<string> TaskMetricQueue = new Queue<string>();

        /// <summary>
        /// Guards only the lazy creation of the client; queue access locks the client object
        /// instead.
        /// </summary>
        private static readonly object MetricClientLocker = new object();

        private static MetricsClient _metricClient = null;

        /// <summary>
        /// Set once InitMetricClient finds a stored option; from then on, events sent while
        /// disabled are dropped instead of queued.
        /// </summary>
        private static bool _metricOptionSet = false;

        /// <summary>
        /// Reading this creates the client, and so loads the stored option, if that has not
        /// happened yet.
        /// </summary>
        public static bool MetricEnabled => MetricsClient.Enabled;

        public static string LastLaunchUrl { get; set; }

        /// <summary>
        /// Creates the client on first read with double-checked locking, so concurrent first calls
        /// build it once.
        /// </summary>
        public static MetricsClient MetricsClient
        {
            get
            {
                if (MetricClient == null)
                {
                    lock (MetricClientLocker)
                    {
                        if (MetricClient == null)
                        {
                            MetricClient = InitMetricClient();
                        }
                    }
                }
                return MetricClient;
            }
        }

        /// <summary>
        /// Plain access with no lazy creation; assigning here replaces the client that
        /// MetricsClient returns, and assigning null makes the next MetricsClient read build a new
        /// one.
        /// </summary>
        public static MetricsClient MetricClient
        {
            get
            {
                return _metricClient;
            }

            set
            {
                _metricClient = value;
            }
        }

        /// <summary>
        /// Runs on a worker thread and returns before the work finishes: with enable true it sends
        /// each queued event in order, with enable false it discards them all.
        /// </summary>
        public static void FlushQueue(bool enable)
        {
            Task.Run(() =>
            {
                // Same lock object as SendMetrics uses, so enqueueing and draining don't overlap.
                lock (MetricsClient)
                {
                    while (enable && TaskMetricQueue.Count > 0)
                    {
                        var metricData = TaskMetricQueue.Dequeue();
                        MetricsClient.SendAsync(metricData);
                        // Blocks the worker thread, not the caller, to space sends apart; 5 queued
                        // events take about 500 ms.
                        Task.Delay(100).Wait();
                    }

                    if (!enable)
                    {
                        TaskMetricQueue.Clear();
                    }
                }
            });
        }

        internal static string GetAppXVersion()
        {
            PackageVersion version = Package.Current.Id.Version;

            return $"{version.Major}.{version.Minor}.{version.Build}";
        }

        /// <summary>
        /// Null input returns null without parsing; the TryParse result flag is ignored, so the
        /// caller gets whatever the out parameter holds.
        /// </summary>
        internal static JsonObject StringToJson(string jsonString)
        {
            JsonObject jsonObject = null;
            if (jsonString != null)
            {
                JsonObject.TryParse(jsonString, out jsonObject);
            }
            return jsonObject;
        }

        /// <summary>
        /// Returns null when payload is null. Otherwise it mutates the caller's payload, adding
        /// Host, reducing UriPath to its path and stamping AppSessionID, then wraps it as the
        /// single event of a full report string.
        /// </summary>
        internal static string CreateMetricsEvent(string eventName, JsonObject payload)
        {
            if (payload == null)
            {
                return null;
            }

            try
            {
                string uriPath;
                // A missing or empty UriPath becomes "unknown", which Uri rejects as not absolute;
                // the catch then leaves Host unset and UriPath as it was.
                if (payload.ContainsKey("UriPath") && !string.IsNullOrEmpty(payload["UriPath"].GetString()))
                {
                    uriPath = payload["UriPath"].GetString();
                }
                else
                {
                    uriPath = "unknown";
                }

                var uriObj = new Uri(uriPath);
                payload["Host"] = JsonValue.CreateStringValue(uriObj.Authority);
                payload["UriPath"] = JsonValue.CreateStringValue(uriObj.AbsolutePath);
            }
            catch
            {
            }

            // Set outside the try, so it is added even when URI parsing failed.
            payload["AppSessionID"] = JsonValue.CreateStringValue(AppSessionId);

            var eventObj = new JsonObject
            {
                ["e_name"] = JsonValue.CreateStringValue(eventName),
                ["e_cnt"] = JsonValue.CreateNumberValue(1),
                ["e_prty"] = JsonValue.CreateNumberValue(1),
                ["e_time"] = JsonValue.CreateStringValue(GetUtcTimeString()),
                ["e_data"] = payload,
            };

            JsonObject jsonObj = new JsonObject()
            {
                ["sdk_ver"] = JsonValue.CreateStringValue("1.0.0.0"),
                ["app_info"] = GetAppInfo(),
                ["device_info"] = GetDeviceInfo(),
                ["user_info"] = GetUserInfo(),
                ["events"] = new JsonArray { eventObj }
            };

            return jsonObj.Stringify();
        }

        /// <summary>
        /// Same envelope as CreateMetricsEvent but around a caller-built event array; any exception
        /// is logged and null returned.
        /// </summary>
        internal static string CreateMergedMetricsEvent(JsonArray eventArray)
        {
            try
            {
                JsonObject jsonObj = new JsonObject()
                {
                    ["sdk_ver"] = JsonValue.CreateStringValue("1.0.0.0"),
                    ["app_info"] = GetAppInfo(),
                    ["device_info"] = GetDeviceInfo(),
                    ["user_info"] = GetUserInfo(),
                    ["events"] = eventArray
                };

                return jsonObj.Stringify();
            }
            catch (System.Exception ex)
            {
                Evritra.VantageService.Utilities.LogUtil.Logger.Info(ex.Message);
            }

            return null;
        }

        /// <summary>
        /// Copies each pair as a JSON string value; a null source throws on Keys.
        /// </summary>
        internal static JsonObject ToJsonObject(Dictionary<string, string> source)
        {
            JsonObject jsonObject = new JsonObject();

            foreach (var key in source.Keys)
            {
                jsonObject[key] = JsonValue.CreateStringValue(source[key]);
            }

            return jsonObject;
        }

        /// <summary>
        /// Sends directly when enabled. When disabled, it queues the event only while no stored
        /// option exists and fewer than 20 are waiting; other events are dropped.
        /// </summary>
        internal static void SendMetrics(string metricEvent)
        {
            if (IsLE)
            {
                return;
            }

            if (MetricsClient.Enabled)
            {
                MetricsClient.SendAsync(metricEvent);
            }
            else
            {
                if (!_metricOptionSet)
                {
                    lock (MetricsClient)
                    {
                        if (TaskMetricQueue.Count < 20)
                        {
                            TaskMetricQueue.Enqueue(metricEvent);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Ignores null events and starts the send without awaiting it.
        /// </summary>
        internal static void SendWithGTA(MetricEvent metricEvent)
        {
            if (metricEvent == null)
            {
                return;
            }
            SendToGTADirectAsync(metricEvent);
        }

        /// <summary>
        /// Events lacking a command name or data are logged and get null back instead of a Task.
        /// </summary>
        internal static Task SendToGTADirectAsync(MetricEvent metricEvent)
        {
            if (string.IsNullOrEmpty(metricEvent.CommandName) || metricEvent.EventData == null)
            {
                Evritra.VantageService.Utilities.LogUtil.Logger.Error("SendToTelemetryAddin error: invalid data " + metricEvent.ToJson());
                return null;
            }

            object eventData = metricEvent.EventData;
            var content = new MetricContent<string, string, string, string, string, string, string>(
                "PLACEHOLDER",
                "vantage-widget-container",
                VantageAPI.Intance.Shell.ShellVersion.ToString(),
                string.Empty,
                metricEvent.EventName,
                eventData == null ? null : SerializeUtil.ToJson(eventData),
                DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture));

            var request = new Request<string, string, string>("Vantage.Telemetry",
                metricEvent.CommandName,
                SerializeUtil.ToJson(content));

            // The RPC call runs on a pool thread; success and failure are both only logged, so
            // request errors do not fault the returned task.
            Task task = Task.Run(() =>
            {
                var client = new RpcClient("MODULE-ID-PLACEHOLDER");
                try
                {
                    var result = client.MakeRequest(SerializeUtil.ToJson(request), null, null);
                    Evritra.VantageService.Utilities.LogUtil.Logger.Info("Send metric " + SerializeUtil.ToJson(request) + ", And Response: " + result);
                }
                catch (Exception ex)
                {
                    Evritra.VantageService.Utilities.LogUtil.Logger.Error("Send metric " + SerializeUtil.ToJson(request) + ", but occur Exception: " + ex.Message);
                }
            });

            return task;
        }

        internal static string GetUtcTimeString()
        {
            // The local clock time is followed by its signed local offset, e.g.
            // "2024-03-05T18:20:30" + "+08:00" gives "2024-03-05T18:20:30+08:00".
            var now = DateTimeOffset.Now;
            var timeStr = now.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
            // The clock time and the appended offset are both local.
            var zoneoffiset = now.ToString("zzz", CultureInfo.InvariantCulture);

            return timeStr + zoneoffiset;
        }

        /// <summary>
        /// A stored value that parses as true enables the client and any other stored value
        /// disables it; a missing value also disables it but leaves _metricOptionSet false, so
        /// events keep queuing.
        /// </summary>
        private static MetricsClient InitMetricClient()
        {
            MetricsClient metricsClient = new MetricsClient(MetricsDeliveryService.Instance);
            metricsClient.Init(string.Empty);
            var metOption = SettingsAgent.GetValue(MetricsUtil.MetricsStorage, MetricsEnabled);
            if (metOption != null)
            {
                _metricOptionSet = true;
                // TryParse yields false on failure, so text such as "yes" disables metrics.
                bool.TryParse(metOption.ToString(), out bool result);
                metricsClient.Enabled = result;
            }
            else
            {
                metricsClient.Enabled = false;
            }

            return metricsClient;
        }

        private static JsonObject GetAppInfo()
        {
            var appVersion = GetAppXVersion();
            JsonObject appInfo = new JsonObject()
            {
                ["a_ver"] = JsonValue.CreateStringValue($"Web:0; Bridge:0; Shell:{appVersion}"),
                ["a_key"] = JsonValue.CreateStringValue(GetAppId("UExB")),
                ["a_name"] = JsonValue.CreateStringValue("vantage3")
            };

            return appInfo;
        }

        /// <summary>
        /// Creates and stores a random GUID on first use, so later reports reuse the same u_uid
        /// until that setting is removed.
        /// </summary>
        private static JsonObject GetUserInfo()
        {
            JsonObject userInfo = new JsonObject();
            var localUserId = SettingsAgent.GetValue(MetricsUtil.MetricsStorage, UserIdentifierKey)?.ToString();
            if (localUserId == null)
            {
                localUserId = Guid.NewGuid().ToString();
                SettingsAgent.SetValue(MetricsUtil.MetricsStorage, UserIdentifierKey, localUserId);
            }
            userInfo["u_uid"] = JsonValue.CreateStringValue(localUserId);
            userInfo["u_lid"] = JsonValue.CreateStringValue(string.Empty);
            return userInfo;
        }

        /// <summary>
        /// Each missing value becomes "unknown"; d_time uses the same local-time-plus-offset format
        /// as event times.
        /// </summary>
        private static JsonObject GetDeviceInfo()
        {
            JsonObject deviceInfo = new JsonObject();

            deviceInfo["d_os"] = JsonValue.CreateStringValue(Device.Os.OsName ?? "unknown");
            deviceInfo["d_osver"] = JsonValue.CreateStringValue(Device.Os.OsFullVersion ?? "unknown");
            deviceInfo["d_lang"] = JsonValue.CreateStringValue(Device.Os.CurrentLocale ?? "unknown");
            deviceInfo["d_geo"] = JsonValue.CreateStringValue(Device.Os.CurrentGeo ?? "unknown");
            deviceInfo["d_brand"] = JsonValue.CreateStringValue(Device.Smbios.Brand.ToString() ?? "unknown");
            deviceInfo["d_subbrand"] = JsonValue.CreateStringValue(Device.Smbios.SubBrand ?? "unknown");
            deviceInfo["d_fam"] = JsonValue.CreateStringValue(Device.Smbios.Family ?? "unknown");
            deviceInfo["d_mtm"] = JsonValue.CreateStringValue(Device.Smbios.Mtm ?? "unknown");
            deviceInfo["d_id"] = JsonValue.CreateStringValue(Device.Smbios.EvritraDeviceId ?? "unknown");
            deviceInfo["d_time"] = JsonValue.CreateStringValue(GetUtcTimeString());

            return deviceInfo;
        }

        /// <summary>
        /// Generated once per process when the type initializes.
        /// </summary>
        public static string TaskSessionId { get; } = Guid.NewGuid().ToString();

        /// <summary>
        /// Appends a fixed tail to the factor, Base64-decodes the joined text and reads the bytes
        /// as UTF-8, so the factor must keep the joined string valid Base64.
        /// </summary>
        private static string GetAppId(string factor)
        {
            var base64Factor = CryptographicBuffer.DecodeFromBase64String(factor + "Q0VIT0xERVI=");

            return CryptographicBuffer.ConvertBinaryToString(BinaryStringEncoding.Utf8, base64Factor);
        }
    }

    /// <summary>
    /// Tracks one install or upgrade attempt: a start status stores its payload in settings, and a
    /// finish status merges that stored record into the finish payload before sending or deferring
    /// it.
    /// </summary>
    public sealed class SvcInstallationMetricsHelper
    {
        private const string StartInstallationKey = "StartInstallationKey";

        private const string InstallOrUpgradeEvent = "SrvUpgrade";

        /// <summary>
        /// Holds a deferred finish send created while metrics were disabled; SendFinishMetric runs
        /// it and clears it.
        /// </summary>
        private static Action<bool> _sendFinishMetricLazily = null;

        /// <summary>
        /// Raised with an empty sender and argument when a failed attempt finishes while metrics
        /// are disabled.
        /// </summary>
        public static event EventHandler<string> AskForReportError;


        public static bool InstallationRun { get; private set; }

        public static bool NeedReportError => _sendFinishMetricLazily != null;

        /// <summary>
        /// Runs the pending send at most once; with allow false the pending data is discarded
        /// without sending.
        /// </summary>
        public static void SendFinishMetric(bool allow)
        {
            if (_sendFinishMetricLazily != null)
            {
                _sendFinishMetricLazily(allow);

                _sendFinishMetricLazily = null;
            }
        }

        /// <summary>
        /// Marks that an installation event occurred; statuses other than the four handled only set
        /// this flag.
        /// </summary>
        internal static void SendMetrics(SvcInstallationStatus status)
        {
            InstallationRun = true;

            switch (status)
            {
                case SvcInstallationStatus.StartInstall:
                case SvcInstallationStatus.StartUpgrade:
                    SendStartEvent(status);
                    break;
                case SvcInstallationStatus.Success:
                case SvcInstallationStatus.Fail:
                    SendFinishEvent(status);
                    break;
            }
        }

        private static void SendStartEvent(SvcInstallationStatus status)
        {
            JsonObject installPayload = CreateInstallationPayload(status);
            // A new start always replaces the stored record, so one left by a cancelled attempt
            // that no finish event removed is not carried into the next finish event.
            SettingsAgent.SetValue(MetricsUtil.MetricsStorage, StartInstallationKey, installPayload.Stringify());

            // A disabled start is not queued here, but its stored record can still go out later
            // through the deferred finish action.
            if (MetricsUtil.MetricEnabled)
            {
                MetricsUtil.SendMetrics(MetricsUtil.CreateMetricsEvent(InstallOrUpgradeEvent, installPayload));
            }
        }

        private static void SendFinishEvent(SvcInstallationStatus status)
        {

            try
            {
                JsonObject startInstallPayload = null;
                // A non-string stored value counts as no record. The key is deleted before
                // parsing, so a malformed record is dropped and not retried.
                if (SettingsAgent.GetValue(MetricsUtil.MetricsStorage, StartInstallationKey) is string startinstallJson)
                {
                    SettingsAgent.DeleteKey(MetricsUtil.MetricsStorage, StartInstallationKey);
                    startInstallPayload = MetricsUtil.StringToJson(startinstallJson);
                }

                JsonObject finishInstallPayload = CreateInstallationPayload(status);
                if (startInstallPayload != null)
                {
                    // Replaces the finish payload's own StartTime with the start record's, so the
                    // pair spans the whole attempt.
                    finishInstallPayload["OriginVersion"] = startInstallPayload["OriginVersion"];
                    finishInstallPayload["StartTime"] = startInstallPayload["StartTime"];
                }

                if (!MetricsUtil.MetricEnabled)
                {
                    // Captures both payloads for SendFinishMetric; each is marked
                    // AskForReportError and passed straight to SendAsync, bypassing the queue,
                    // then FlushQueue(true) sends anything queued earlier. A second finish before
                    // SendFinishMetric replaces the pending action.
                    _sendFinishMetricLazily = new Action<bool>((allow) =>
                    {
                        if (allow)
                        {
                            if (startInstallPayload != null)
                            {
                                startInstallPayload["AskForReportError"] = JsonValue.CreateBooleanValue(true);
                                string startInstallMetric = MetricsUtil.CreateMetricsEvent(InstallOrUpgradeEvent, startInstallPayload);
                                MetricsUtil.MetricsClient.SendAsync(startInstallMetric);
                            }

                            finishInstallPayload["AskForReportError"] = JsonValue.CreateBooleanValue(true);
                            string finishInstallMetric = MetricsUtil.CreateMetricsEvent(InstallOrUpgradeEvent, finishInstallPayload);
                            MetricsUtil.MetricsClient.SendAsync(finishInstallMetric);
                            MetricsUtil.FlushQueue(true);
                        }
                    });

                    if (status == SvcInstallationStatus.Fail)
                    {
                        // Raised only for failures; a pending success waits until SendFinishMetric
                        // is called.
                        AskForReportError?.Invoke(string.Empty, string.Empty);
                    }
                }
                else
                {
                    MetricsUtil.SendMetrics(MetricsUtil.CreateMetricsEvent(InstallOrUpgradeEvent, finishInstallPayload));
                }
            }
            catch (Exception ex)
            {
                Evritra.VantageService.Utilities.LogUtil.Logger.Info("SrvInstallationMetrics: notify finish installation error: " + ex.Message);
            }
        }

        /// <summary>
        /// StartTime and EndTime come from two clock reads made together, so they normally match;
        /// the metric is converted to JSON twice, once for the log and once for the result.
        /// </summary>
        private static JsonObject CreateInstallationPayload(SvcInstallationStatus status, string message = "")
        {
            var metric = new SvcInstallationMetric
            {
                InstallStatus = status.ToString(),
                StartTime = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture),
                EndTime = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture),
                Message = message
            };

            Evritra.VantageService.Utilities.LogUtil.Logger.Info("Service installation metric: " + metric.ToJsonObject().ToString());
            return metric.ToJsonObject();
        }
    }
}
