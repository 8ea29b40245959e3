/*
 * Builds small widget-status metric events and hands them to MetricsUtil.SendWithGTA. Each public
 * method fixes the action name and passes a status string to SendWidgetStatus. That method puts
 * both into a WidgetStatusMetrics object, whose properties serialize as "itemName" and
 * "itemValue", and wraps it in a MetricEvent named "WidgetStatus". Any exception during sending is
 * logged and swallowed, so callers never see a failure.
 */
using System;
using Evritra.VantageService.Utilities.LogUtil;
using Evritra.VantageService.Utilities.SerializeUtil;
using DraneVo.Features.Metrics.Models;
using Newtonsoft.Json;

namespace DraneVo.Features.Metrics.Helper
{
    public sealed class WidgetStatusMetrics : Serialization<WidgetStatusMetrics>
    {
        [JsonProperty("itemName")]
        public string Action { get; set; }

        [JsonProperty("itemValue")]
        public string Status { get; set; }
    }

    public class WidgetStatusMetricsHelper
    {
        public static void SendAmoActionMetrics(WidgetActionType type)
        {
            // The status is the enum member's name from ToString; a value with no named member
            // becomes its number as text.
            SendWidgetStatus("F9_pressed", type.ToString());
        }

        public static void SendClickActionMetrics(string description)
        {
            SendWidgetStatus("ClickAction", description);
        }

        public static void SendWebView2FailedMetrics(string description)
        {
            SendWidgetStatus("WebView2Failed", description);
        }

        public static void SendHoverMetrics()
        {
            // Hover carries no status, so Status stays null in the event.
            SendWidgetStatus("Hover", null);
        }
        private static void SendWidgetStatus(string action, string status)
        {
            try
            {
                var metricsData = new WidgetStatusMetrics
                {
                    Action = action,
                    Status = status
                };
                var metricEvent = new MetricEvent("WidgetStatus", metricsData);
                MetricsUtil.SendWithGTA(metricEvent);
            }
            catch (Exception e)
            {
                // Only the exception message is logged, not its stack, and nothing is rethrown.
                LogUtil.Logger.Error("SendWidgetStatus failed. error message: " + e.Message);
            }
        }
    }
}
