/*
 * Reacts to the host's system events for the add-in, with errors logged through Logger. Custom
 * messaging notifications go to NotificationResponderAgent. Uninstalling either of two companion
 * app packages goes to AppStatusAgent and VantageAutoLaunchResponder. The daily scheduled task
 * starts five responders at once. The remaining event kinds are accepted and ignored.
 */
using Evritra.VantageService.Utilities.LogUtil;
using Evritra.VantageService.Utilities.EventHub;
using Evritra.VantageService.Utilities.EventHub.EventArgs;
using TalviRio.AutoLaunch;
using UsageReminder;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using System.Threading.Tasks;
using static TalviRio.Entry.Dispatcher.RequestDispatcher;
using static Evritra.VantageService.Utilities.LogUtil.Logger;
using EvritraCloudApi;

namespace TalviRio.Entry.Dispatcher
{
    public static class EventDispatcher
    {
        /// <summary>
        /// async void: the host's call returns at the first await. This try is the only place where
        /// notification errors are caught, and only their message is logged.
        /// </summary>
        public static async void OnCustomEvents(Event @event)
        {
            try
            {
                // Only events with exactly this name (ordinal, case-sensitive) are handled, and a
                // null event is ignored.
                if (@event != null && @event.Name == "TalviRio_MessagingNotification")
                {
                    await new NotificationResponderAgent().HandleNotificationAsync(@event);

                }
            }
            catch (Exception exception)
            {
                Logger.Error(exception.Message);
            }
        }

        public static void OnAppxDeploymentEvent(AppxDeploymentEventArgs eventArgs)
        {
            // Created for every deployment event, before the try, whether or not the event
            // concerns the companion packages.
            var appStatusAgent = new AppStatusAgent();
            try
            {
                if (eventArgs != null && eventArgs.AppxPfn != null)
                {
                    // Only these two package family names match, compared ignoring case; events
                    // for any other package do nothing.
                    if (eventArgs.AppxPfn.Equals("E046963F.EvritraCompanion_k1h2ywk1493x8", StringComparison.InvariantCultureIgnoreCase) ||
                            eventArgs.AppxPfn.Equals("E046963F.EvritraCompanionBeta_k1h2ywk1493x8", StringComparison.InvariantCultureIgnoreCase))
                    {
                        // Only the uninstall trigger is handled; other triggers, such as installs,
                        // fall through with no action.
                        if (eventArgs.Trigger == AppxDeploymentTrigger.Uninstalled)
                        {
                            // This call is not awaited, so its failures are logged by a continuation
                            // rather than caught by this try block.
                            appStatusAgent.ReactToAppStatusChangeAsync(AppStatusAgent.AppStatus.Uninstalled).ContinueWith(
                                t => Logger.Log(Logger.Level.Error, "Error from AppMonitorEventReaction" + t.Exception.GetBaseException().Message),
                                TaskContinuationOptions.OnlyOnFaulted);
                            // Runs right after the status reaction is started and does not wait
                            // for it to finish, so the two may overlap.
                            VantageAutoLaunchResponder.GetInstance().ResponseVantageUninstall();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches only failures thrown synchronously in this method, including those from
                // ResponseVantageUninstall.
                Logger.Log(Logger.Level.Error, "Error from AppMonitorEventReaction" + ex.Message);
            }
        }

        /// <summary>
        /// This handler, the four below it, and the session and WLAN handlers accept their events
        /// and take no action.
        /// </summary>
        public static void OnRegistryChange(RegistryChangeEventArgs eventArgs)
        {

        }

        public static void OnProcMonEvent(ProcessMonitorEventArgs eventArgs)
        {

        }

        public static void OnDeviceChange(DeviceChangeEventArgs eventArgs)
        {

        }

        public static void OnNetworkChange(NetworkChangeEventArgs eventArgs)
        {

        }

        public static void OnPowerEvent(PowerEventArgs eventArgs)
        {

        }

        /// <summary>
        /// Only the task named TalviRioDailyScheduleTask does work. A null eventArgs throws at the
        /// name check and is logged like any other error.
        /// </summary>
        public static async void OnSchedulerEventAsync(ScheduleEventArgs eventArgs)
        {
            try
            {
                if (eventArgs.TaskName == "TalviRioDailyScheduleTask")
                {                  
                    // All five responders are started before any is awaited, so they run
                    // concurrently. If creating or starting one throws, the responders after it in
                    // the list are not started.
                    var tasks  = new List<Task>();
                    tasks.Add(new UsageReminderRequestResponder().RespondToDailyEventAsync());
                    tasks.Add(new CloudRequestResponder().RespondToDailyEventAsync());
                    tasks.Add(VantageAutoLaunchResponder.GetInstance().RespondToDailyEventAsync());
                    tasks.Add(new MetricsToastResponder().RespondToDailyEventAsync());
                    tasks.Add(new SurveyResponder().RespondToDailyEventAsync());
                    // Waits for every task. If several fail, the await rethrows one of their
                    // exceptions, which is logged below; the others are not logged.
                    await Task.WhenAll(tasks);
                }

            }
            catch(Exception e)
            {
                Logger.Log(Logger.Level.Error, "Error while running the RespondToDailyEventAsync in PluginEntry.cs"+e.Message);
            }
        }

        public static void OnSessionChange(SessionChangeEventArgs eventArgs)
        {

        }

        public static void OnWlanEvent(WlanEventArgs eventArgs)
        {

        }

    }
}
