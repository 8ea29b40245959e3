/*
 * Builds SystemUpdateOptions in the functional-options style: each With factory returns a closure
 * that sets one property, and ConfigOptionsOrDefault applies a list of such closures to a fresh
 * instance.
 */
using System;

namespace GarneVel.SystemUpdateAddin.Config
{
    public class SystemUpdateOptions
    {
        public static SystemUpdateOptions ConfigOptionsOrDefault(
            Action<SystemUpdateOptions>[] configuredOptions)
        {
            SystemUpdateOptions options = new SystemUpdateOptions();
            // Closures run in array order, so when two set the same property the later one wins; a
            // null array yields defaults (null handler and ClientId, false flags).
            if (configuredOptions != null)
            {
                foreach (Action<SystemUpdateOptions> configuredOption in configuredOptions)
                {
                    configuredOption(options);
                }
            }

            return options;
        }

        public Action CancelScheduledDownloadAndInstallHandler { get; set; }

        public bool CheckScheduleUpdateStatus { get; set; }

        public bool ContinueToRun { get; set; }

        public string ClientId { get; set; }

        public static Action<SystemUpdateOptions> WithClientId(string clientId)
        {
            // clientId is captured now but assigned only when the closure is applied.
            return new Action<SystemUpdateOptions>(options =>
                options.ClientId = clientId
            );
        }

        public static Action<SystemUpdateOptions> WithCancelScheduledDownloadAndInstallHandler(Action cancelHandler)
        {
            return new Action<SystemUpdateOptions>(options =>
                options.CancelScheduledDownloadAndInstallHandler = cancelHandler
            );
        }

        public static Action<SystemUpdateOptions> WithCheckScheduleUpdateStatus(bool check)
        {
            return new Action<SystemUpdateOptions>(options =>
                options.CheckScheduleUpdateStatus = check
            );
        }
    }
}
