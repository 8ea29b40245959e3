using Evritra.VantageService.Utilities.LogUtil;

namespace SecurityCenter.Utilities
{
    /// <summary>
    /// Records McAfee usage metrics. The add-in has no metrics channel of its own here, so each
    /// metric is written to the log as one "Metric" line with its name and fields.
    /// </summary>
    public static class MetricCollection
    {
        public static void McAfeeCallFailed(string callType, string status, string errorMessage)
        {
            Logger.Log(Logger.Level.Info, $"Metric McAfeeCallFailed: CallType={callType}, Status={status}, ErrorMessage={errorMessage}");
        }

        public static void McAfeeSubscriptionChange(string itemName, string status)
        {
            Logger.Log(Logger.Level.Info, $"Metric McAfeeSubscriptionChange: {itemName}={status}");
        }
    }
}
