/*
 * Records app-launch timing telemetry for a series of launch steps, most timed from
 * MetricsUtil.AppStartTime. Each public method builds its step-specific parameters and hands them
 * to SendAppLaunchEvent. That method wraps them in a common task envelope and posts it on the
 * thread pool under the "TaskActionV2" event. Two pieces of static state are shared across calls:
 * NaviTrigger, which callers set beforehand, and a running count of navigation starts.
 */
using System;
using DraneVo.Features.Metrics.Models;

namespace DraneVo.Features.Metrics.Helper
{
    public sealed class AppLaunchEventHelper
    {
        /// <summary>
        /// Read at send time by the page-reload and navigation-start events, so it must be set
        /// before those calls; null is reported as an empty string.
        /// </summary>
        public static string NaviTrigger { get; set; } = string.Empty;

        /// <summary>
        /// Counts LogNavigationStartEvent calls for the life of the process and is never reset
        /// here.
        /// </summary>
        private static int _reloadTimes = 0;
        private const string TaskActionV2Event = "TaskActionV2";
        private const string AppLaunchTask = "AppLaunch";
        private const string AppLaunchStartStep = "AppLaunch";
        private const string PageReloadStep = "PageReload";
        private const string CertPinDoneStep = "CertPinDone";
        private const string NavigationStartStep = "NavigationStart";

        public static void LogAppLaunchEvent()
        {
            // Elapsed time since app start in milliseconds, e.g. a launch 1.5 s after start gives
            // 1500.
            TimeSpan launchDuration = DateTimeOffset.Now - MetricsUtil.AppStartTime;
            SendAppLaunchEvent(AppLaunchStartStep, launchDuration.TotalMilliseconds, null);
        }

        public static void LogPageReloadEvent(string targetUrl)
        {
            var launchDuration = DateTimeOffset.Now - MetricsUtil.AppStartTime;
            var taskParam = new Windows.Data.Json.JsonObject
            {
                { "reason", Windows.Data.Json.JsonValue.CreateStringValue(NaviTrigger ?? string.Empty) }
            };
            SendAppLaunchEvent(PageReloadStep, launchDuration.TotalMilliseconds, targetUrl, taskParam);
        }

        /// <summary>
        /// Unlike the other steps, the duration is supplied by the caller instead of being measured
        /// from app start.
        /// </summary>
        public static void LogCertPinDoneEvent(string targetUrl, double duration, bool certPinPassed)
        {
            Windows.Data.Json.JsonObject param = new Windows.Data.Json.JsonObject
            {
                { "pass", Windows.Data.Json.JsonValue.CreateBooleanValue(certPinPassed) }
            };
            SendAppLaunchEvent(CertPinDoneStep, duration, targetUrl, param);
        }

        public static void LogNavigationStartEvent(string targetUrl, bool offLine)
        {
            var launchDuration = DateTimeOffset.Now - MetricsUtil.AppStartTime;
            var taskParam = new Windows.Data.Json.JsonObject
            {
                { "ReloadTimes", Windows.Data.Json.JsonValue.CreateNumberValue(_reloadTimes++) },
                { "NaviTrigger", Windows.Data.Json.JsonValue.CreateStringValue(NaviTrigger ?? string.Empty) },
                { "OffLine", Windows.Data.Json.JsonValue.CreateBooleanValue(offLine) }
            };
            SendAppLaunchEvent(NavigationStartStep, launchDuration.TotalMilliseconds, targetUrl, taskParam);
        }

        private static void SendAppLaunchEvent(string step, double duration, string targetUrl, Windows.Data.Json.JsonObject param = null)
        {
            var taskEvent = new Windows.Data.Json.JsonObject
            {
                { "UriPath", Windows.Data.Json.JsonValue.CreateStringValue(targetUrl ?? string.Empty) },
                { "InstallationRun", Windows.Data.Json.JsonValue.CreateBooleanValue(SvcInstallationMetricsHelper.InstallationRun) },
                { "TaskName", Windows.Data.Json.JsonValue.CreateStringValue(AppLaunchTask) },
                { "TaskStepName", Windows.Data.Json.JsonValue.CreateStringValue(step) },
                { "TotalDuration", Windows.Data.Json.JsonValue.CreateNumberValue(Math.Round(duration, 2)) },
            };

            var launchEvent = taskEvent;
            // LogAppLaunchEvent passes null, so its event carries no TaskParam member.
            if (param != null)
            {
                launchEvent["TaskParam"] = param;
            }
            // Sending happens off the caller's thread, so callers return at once and any exception
            // is only logged, never thrown to them.
            System.Threading.Tasks.Task.Run(() =>
            {
                try
                {
                    // LastLaunchUrl is updated inside the background task, so it changes shortly
                    // after the log call returns; ContractPerformance reads it to fill Host and
                    // UriPath.
                    MetricsUtil.LastLaunchUrl = targetUrl;
                    MetricsUtil.SendMetrics(MetricsUtil.CreateMetricsEvent(TaskActionV2Event, launchEvent));
                }
                catch (Exception ex)
                {
                    Evritra.VantageService.Utilities.LogUtil.Logger.Info(ex.Message);
                }
            });
        }
    }
}
