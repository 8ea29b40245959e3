using Rendavan.Util;

namespace Rendavan.Engine
{
    /// <summary>
    /// Metric events the engine steps send beside the task events of NewMetricCollection.
    /// </summary>
    public static class MetricCollectionSub
    {
        /// <summary>
        /// A file whose checksum did not match: written to the session metrics as an exception event.
        /// </summary>
        public static void NotValidatedCRC(string result, string reason, string expectedCrc, string computedCrc, string packageName, string description, string taskName)
        {
            MetricEventFactory.ExceptionEventTaskParams taskParams = new MetricEventFactory.ExceptionEventTaskParams();
            taskParams.ExceptionInfo = string.Format("{0}: {1} (package: {2}, expected: {3}, computed: {4}, task: {5}, result: {6})",
                reason, description, packageName, expectedCrc, computedCrc, taskName, result);
            NewMetricCollection.Exception(taskParams);
        }

        /// <summary>
        /// The decision taken on the reboot dialog, whichever dialog ran.
        /// </summary>
        public static void ClickRebootDialog(bool continueToReboot)
        {
            NewMetricCollection.ClickRebootNotification(continueToReboot ? MetricEventFactory.Constants.RebootNotificationAction.YES
                : MetricEventFactory.Constants.RebootNotificationAction.NO, 0);
        }
    }
}
