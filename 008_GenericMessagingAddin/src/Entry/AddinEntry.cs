/*
 * Add-in entry point exported through MEF as an IAddin, which the host calls for requests, custom
 * events, scheduler events and session changes. Each entry point first resets the keep-alive time
 * to its minimum; a null scheduler event is the one case that returns before that reset. Requests
 * are passed synchronously to RequestDispatcher. Event work is started with Task.Factory.StartNew,
 * so handlers return before it finishes. The SLRecs paths raise AddinLifetimeManager's manual
 * count, then lower it only when neither static popup flag is set afterwards. Promotional-message
 * handling is skipped when MessagingPluginDetector.NeedGMPHandleScheduleTask returns true.
 */
using GenericMessagingAddin.Services;
using GenericMessagingAddin.Services.Badge;
using GenericMessagingAddin.Services.NotificationCenter;
using GenericMessagingAddin.Shared;
using GenericMessagingAddin.SLRecs;
using GenericMessagingAddin.Utilities;
using GarneVel.Addin;
using Evritra.VantageService.Utilities.Addin;
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.EventHub;
using Evritra.VantageService.Utilities.EventHub.EventArgs;
using Evritra.VantageService.Utilities.SerializeUtil;
using System;
using System.ComponentModel.Composition;
using System.Threading.Tasks;

namespace GenericMessagingAddin.Entry
{
    [Export(typeof(IAddin))]
    public class AddinEntry : AddinBase
    {
        public override string Name => "GenericMessagingAddin";

        /// <summary>
        /// Runs binding redirection before the configuration check, so both are in place before the
        /// host sends any request or event to this instance.
        /// </summary>
        public AddinEntry()
        {
            BindingRedirector.Redirect();

            AddinConfiguration.EnsureConfigured();
        }

        public override Response HandleRequest(Request req, Action<Response> progressCallback)
        {
            KeepAliveManager.GetInstance().SetKeepAliveTime(KeepAliveManager.MinKeepAliveMinutes, false);
            // Any error handling for the request is left to RequestDispatcher, which turns unknown
            // commands and exceptions into error responses.
            return RequestDispatcher.HandleRequest(req, progressCallback);
        }

        public override void OnCustomEvents(Event e)
        {
            KeepAliveManager.GetInstance().SetKeepAliveTime(KeepAliveManager.MinKeepAliveMinutes, false);
            try
            {
                // Only SystemResumeEvent is acted on; every other custom event name only resets
                // the keep-alive time.
                if (e.Name == "SystemResumeEvent")
                {
                    LogUtil.Logger.Info("Respond to SystemResumeEvent, which is PowerEvent ResumeAutomatic");
                    // The catch covers only the synchronous part: the badge update, starting the
                    // task and the plugin check in HandlePromotionalMessage. Failures inside the
                    // started tasks do not reach it.
                    RespondToPowerEvent_ResumeAutomatic();
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("Error message: " + ex.Message);
            }
        }

        public override void OnSchedulerEvent(ScheduleEventArgs eventArgs)
        {
            // A null argument returns before the keep-alive reset, unlike the other entry points.
            if (eventArgs == null) { return; }
            KeepAliveManager.GetInstance().SetKeepAliveTime(KeepAliveManager.MinKeepAliveMinutes, false);
            LogUtil.Logger.Info($"{eventArgs.ToIntentedJson()}");

            switch (eventArgs.TaskName)
            {
                case "GenericMessagingAddin_Pulsation":
                    LogUtil.Logger.Info("OnSchedulerEvent: GenericMessagingAddin_Pulsation fired");

                    // Unlike HandlePromotionalMessage, this path always calls the non-Ex
                    // schedule-table method, whatever QueueMemoryControlAgent reports.
                    if (!MessagingPluginDetector.NeedGMPHandleScheduleTask())
                    {
                        // The async lambda makes StartNew's task complete at the lambda's first
                        // await, so nothing here waits for the schedule-table handling.
                        Task.Factory.StartNew(async () =>
                        {
                            LogUtil.Logger.Info($"Handle Message In Promotional Schedule Table. on Pulsation schedule event");
                            await MessagingEngine.GetInstance().HandleMessageInPromotionalScheduleTable();
                        });

                    }
                    break;
                case "GenericMessagingAddin":
                    LogUtil.Logger.Info("OnSchedulerEvent: GenericMessagingAddin fired");

                    // These two calls run on the scheduler thread before the background task is
                    // started.
                    AiTrialProgramAgent.GetInstance().HandleAiTrailMessages();
                    DoNotDisturbSettingHelper.CheckDoNotDisturbSettingAsync();

                    // LongRunning asks for a dedicated thread, but with an async lambda that
                    // thread is used only until the first await yields.
                    Task.Factory.StartNew(async () =>
                    {
                        LogUtil.Logger.Info("In RespondToEventAsync");

                        // Engine initialization is awaited before the notification center's daily
                        // event, and both finish before the SLRecs work below starts.
                        await MessagingEngine.GetInstance().InitializeAsync(true);
                        await NotificationCenterAgent.GetInstance().ManageDailyEvent();

                        // When UDC modular update happens before 09:00, the flag file still belongs to the version after modular update.
                        // The modular update result report or UWP installation report is skipped.
                        // Attach on daily task and report result again.
                        UDCServiceCheckHelper.ReportUDCServiceVersionMetrics();

                        // The count is raised before the SLRecs daily response. If either popup
                        // flag is still set afterwards, it is left raised here.
                        AddinLifetimeManager.GetInstance().IncrementManualAsync();
                        await SLRecsRequestResponder.GetInstance().RespondToDailyEventAsync();
                        LogUtil.Logger.Info($"HasDesktopPopupInQueue : {AddinLifetimeManager.HasDesktopPopupInQueue} and HasSLRecsPopupInQueue : {AddinLifetimeManager.HasSLRecsPopupInQueue}");
                        if (!AddinLifetimeManager.HasDesktopPopupInQueue && !AddinLifetimeManager.HasSLRecsPopupInQueue)
                        {
                            LogUtil.Logger.Info($"No critical popup in queue. No need to wait user response so decrement AddinLifetimeManager's semaphore");
                            AddinLifetimeManager.GetInstance().DecrementManual();
                        }

                        // Promotional messages are collected only after the SLRecs step has
                        // finished, and only when the plugin is not handling scheduled tasks.
                        if (!MessagingPluginDetector.NeedGMPHandleScheduleTask())
                        {
                            LogUtil.Logger.Info($"Handle Promotional Message daily. on daily schedule event");
                            await RequestResponder.GetInstance().CollectAndDisplayNoRequestedMessagesAsync();
                        }
                        else
                        {
                            LogUtil.Logger.Info($"Skip {nameof(OnSchedulerEvent)} since MessagingPlugin will handle schedule task.");
                        }
                    }, TaskCreationOptions.LongRunning);
                    break;
                default:
                    LogUtil.Logger.Info($"Ignore unknown scheduled task: {eventArgs.TaskName}");
                    break;
            }
        }

        public override void OnSessionChange(SessionChangeEventArgs eventArgs)
        {
            KeepAliveManager.GetInstance().SetKeepAliveTime(KeepAliveManager.MinKeepAliveMinutes, false);
            LogUtil.Logger.Info(eventArgs?.ToIntentedJson());

            // With null arguments the null-conditional gives a null trigger, which falls to the
            // default branch and does nothing more.
            switch (eventArgs?.Trigger)
            {
                case SessionChangeTrigger.SessionLogon:
                    // Badges are updated synchronously, before the background logon work is
                    // started.
                    BadgeServiceHelper.GetInstance().UpdateBadges();
                    RespondToSessionLogonEvent();
                    break;
                case SessionChangeTrigger.SessionUnlock:
                    BadgeServiceHelper.GetInstance().UpdateBadges();
                    RespondToSessionUnlockEvent();
                    break;
                default: break;
            }
        }

        /// <summary>
        /// The logon, unlock and resume responders share this pattern and differ only in the SLRecs
        /// method called and the log title.
        /// </summary>
        private void RespondToSessionLogonEvent()
        {
            Task.Factory.StartNew(async () =>
            {
                LogUtil.Logger.Info("RespondToSessionLogonEvent");

                DoNotDisturbSettingHelper.CheckDoNotDisturbSettingAsync();

                // If an SLRecs popup is already queued, the whole SLRecs step is skipped, so the
                // count is not raised.
                if (!AddinLifetimeManager.HasSLRecsPopupInQueue)
                {
                    AddinLifetimeManager.GetInstance().IncrementManualAsync();
                    await SLRecsRequestResponder.GetInstance().RespondToUserLoginEventAsync();
                    if (!AddinLifetimeManager.HasDesktopPopupInQueue && !AddinLifetimeManager.HasSLRecsPopupInQueue)
                    {
                        LogUtil.Logger.Info($"No critical popup in queue. No need to wait user response so decrement AddinLifetimeManager's semaphore");
                        AddinLifetimeManager.GetInstance().DecrementManual();
                    }
                }
            });
            // Promotional handling starts independently of the task above, so the two may run in
            // either order.
            HandlePromotionalMessage(nameof(RespondToSessionLogonEvent));
        }

        private void RespondToPowerEvent_ResumeAutomatic()
        {
            // The resume path updates badges here because OnCustomEvents does not, whereas
            // OnSessionChange does it before calling its responders.
            BadgeServiceHelper.GetInstance().UpdateBadges();
            Task.Factory.StartNew(async () =>
            {
                LogUtil.Logger.Info($"RespondToPowerChangeEventAsync");

                DoNotDisturbSettingHelper.CheckDoNotDisturbSettingAsync();

                if (!AddinLifetimeManager.HasSLRecsPopupInQueue)
                {
                    AddinLifetimeManager.GetInstance().IncrementManualAsync();
                    await SLRecsRequestResponder.GetInstance().RespondToPowerChangeEventAsync();
                    if (!AddinLifetimeManager.HasDesktopPopupInQueue && !AddinLifetimeManager.HasSLRecsPopupInQueue)
                    {
                        LogUtil.Logger.Info($"No critical popup in queue. No need to wait user response so decrement AddinLifetimeManager's semaphore");
                        AddinLifetimeManager.GetInstance().DecrementManual();
                    }
                }
            });
            HandlePromotionalMessage("OnPowerEvent");
        }

        private void RespondToSessionUnlockEvent()
        {
            Task.Factory.StartNew(async () =>
            {
                LogUtil.Logger.Info("RespondToSessionUnlockEvent");

                DoNotDisturbSettingHelper.CheckDoNotDisturbSettingAsync();

                if (!AddinLifetimeManager.HasSLRecsPopupInQueue)
                {
                    AddinLifetimeManager.GetInstance().IncrementManualAsync();
                    await SLRecsRequestResponder.GetInstance().RespondToSessionChangeEventAsync();
                    if (!AddinLifetimeManager.HasDesktopPopupInQueue && !AddinLifetimeManager.HasSLRecsPopupInQueue)
                    {
                        LogUtil.Logger.Info($"No critical popup in queue. No need to wait user response so decrement AddinLifetimeManager's semaphore");
                        AddinLifetimeManager.GetInstance().DecrementManual();
                    }
                }
            });
            HandlePromotionalMessage("RespondToSessionUnlockEvent");
        }

        /// <summary>
        /// logTitle is used only in log lines to show which event triggered the promotional
        /// handling.
        /// </summary>
        private void HandlePromotionalMessage(string logTitle)
        {
            if (MessagingPluginDetector.NeedGMPHandleScheduleTask())
            {
                LogUtil.Logger.Info($"Skip {logTitle} since MessagingPlugin will handle schedule task.");
                return;
            }
            Task.Factory.StartNew(async () =>
            {
                LogUtil.Logger.Info($"Handle Message In Promotional Schedule Table. {logTitle}");
                // When NeedOptimizeQueueMemory is true, the Ex variant of the schedule-table
                // handler is used; otherwise the standard one is.
                if (QueueMemoryControlAgent.GetInstance().NeedOptimizeQueueMemory)
                {
                    await MessagingEngine.GetInstance().HandleMessageInPromotionalScheduleTableEx();
                }
                else
                {
                    await MessagingEngine.GetInstance().HandleMessageInPromotionalScheduleTable();
                }
            });
        }


    }
}
