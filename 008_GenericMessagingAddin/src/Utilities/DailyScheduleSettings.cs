/*
 * Holds two daily-schedule settings read once from the add-in cloud settings: whether to send the
 * daily no-requested-message statistics metrics, and the metrics batch size. The single instance
 * is built on first access to Instance. The constructor sets the defaults before calling
 * Initialize, so a missing, blank or unparseable setting, or an exception, leaves the default in
 * place.
 */
namespace GenericMessagingAddin.Utilities
{
    using System;
    using Evritra.VantageService.Utilities;
    using global::GenericMessagingAddin.Utilities;
    using Evritra.VantageService.Utilities.Addin;

    public class DailyScheduleSettings
    {
        public static DailyScheduleSettings Instance { get; } = new DailyScheduleSettings();

        private DailyScheduleSettings()
        {
            IsSendDailyNoRequestedMessageStatisticsMetrics = false;
            MetricsBatchSize = 20;
            // Initialize runs only from here, so a cloud-setting change after the instance exists
            // is not picked up.
            Initialize();
        }

        public bool IsSendDailyNoRequestedMessageStatisticsMetrics { get; private set; }

        public int MetricsBatchSize { get; private set; }

        private void Initialize()
        {
            try
            {
                if (AddinEnvironment.CloudSettings == null)
                {
                    // Setup is tried only when settings are not loaded yet; if they are still null
                    // afterward, both defaults stay.
                    AddinEnvironment.Setup("GenericMessagingAddin");
                }

                if (AddinEnvironment.CloudSettings == null)
                {
                    return;
                }

                var value = AddinEnvironment.CloudSettings["DailySchedule.SendDailyNoRequestedMessageStatisticsMetrics"];

                // bool.TryParse ignores case, so "True" sets true while "yes" keeps the default
                // false.
                if (!string.IsNullOrWhiteSpace(value) && bool.TryParse(value, out bool send))
                {
                    IsSendDailyNoRequestedMessageStatisticsMetrics = send;
                }
 
                value = AddinEnvironment.CloudSettings["MetricsBatchSize"];
                // Any value int.TryParse accepts replaces 20, including zero or a negative number,
                // while "abc" keeps 20.
                if (!string.IsNullOrWhiteSpace(value) && int.TryParse(value, out int batchSize))
                {
                    MetricsBatchSize = batchSize;
                }
            }
            catch (Exception ex)
            {
                // Values already assigned before the exception are kept, so a failure on the
                // second read still leaves the first setting applied.
                LogUtil.Logger.Warn("DailyScheduleSettings: GetSetting In AddinManifest for key failed for exception: " + ex.Message);
            }
        }
    }
}
