/*
 * Reports the start and end of a drag as a "DragDrop" metric through MetricsUtil.SendWithGTA. Each
 * event records its phase and whether the drag is on the primary screen ("internal") or on another
 * display ("extend").
 */
using DraneVo.Features.Metrics.Models;

namespace DraneVo.Features.Metrics.Helper
{
    public class DragEventSendHelper
    {
        public static void SendDragStartMetrics(bool isInPrimaryScreen)
        {
            SendDragEvent("start", isInPrimaryScreen ? "internal": "extend");
        }

        public static void SendDragEndMetrics(bool isInPrimaryScreen)
        {
            SendDragEvent("end", isInPrimaryScreen ? "internal" : "extend");
        }

        private static void SendDragEvent(string status, string display)
        {
            var dragEvent = new DragMetrics()
            {
                ActionState = status,
                Display = display
            };

            MetricsUtil.SendWithGTA(new MetricEvent("DragDrop", dragEvent, "LogEvent", false));
        }
    }
}
