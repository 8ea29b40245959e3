/*
 * Turns the outcome of a shown toast into telemetry events. The ToastResult overload maps the
 * toast's completion reason to a ModernDisplayResult and saves a close reason through
 * MessageCloseReasonManager. SetResultDetailsFromCloseReason then refines the details from that
 * reason and the current focus/DND state. The result goes to the ModernDisplayResult overload for
 * the display event, and then to SendMessageClickedMetrics with ShowLocation set to "Desktop".
 * Click events are sent at most once per message id and session: a shared lock guards a check of
 * the Clicked transaction history and the record written after the upload. A cloud-settings
 * config, read once when the lazy singleton is built, decides per message whether enhanced click
 * tracking applies; without it only protocol clicks are reported.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GenericMessagingAddin.PayloadTypes;
using GenericMessagingAddin.Services.NotificationCenter;
using GenericMessagingAddin.Services.Repositories.Messages;
using GenericMessagingAddin.Services.Repositories.Transaction;
using GenericMessagingAddin.Shared.Telemetry;
using static GenericMessagingAddin.Shared.Telemetry.EventFactory;
using GenericMessagingAddin.Shared.Utilities.Patterns.Ioc;
using GenericMessagingAddin.Visualization.WindowsNotifications;
using Evritra.Modern.Notifications.Toast;
using static Evritra.Modern.Notifications.Toast.ModernToast;
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.Addin;
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;
using Windows.UI.Notifications;
using static GenericMessagingAddin.Visualization.WindowsNotifications.WindowsNotificationAgent;


namespace GenericMessagingAddin.Utilities
{
    /// <summary>
    /// Process-wide singleton reached through GetInstance; the private constructor means no other
    /// instance can be made.
    /// </summary>
    public class ToastMetricsHelper : IToastMetricsHelper
    {
        /// <summary>
        /// Keeps Clicked transactions keyed by message id, type and session id; their presence is
        /// what blocks a second click upload.
        /// </summary>
        private readonly IMessageTransactionAgent _transactionAgent;
        /// <summary>
        /// Shared by both click paths so that reading the click history and recording a new click
        /// happen as one step within this process.
        /// </summary>
        private readonly object _lockObj = new object();

        /// <summary>
        /// Stays null when cloud settings are unavailable, the key is missing or blank, or parsing
        /// throws; IsEnhanceActionArgumentEnabled then returns false for every message.
        /// </summary>
        private MetricsOptimizationConfig _metricsOptimizationConfig;
        /// <summary>
        /// Runs once, through the Lazy below: it resolves the transaction agent from the container
        /// and then loads the config.
        /// </summary>
        private ToastMetricsHelper()
        {
            var container = InstanceContainer.GetInstance();
            _transactionAgent = container.Resolve<IMessageTransactionAgent>();
            InitializeMetricsOptimizationConfig();
        }
        /// <summary>
        /// The default Lazy constructor is thread-safe, so concurrent first calls to GetInstance
        /// still build only one helper.
        /// </summary>
        private static readonly Lazy<IToastMetricsHelper> Instance = new Lazy<IToastMetricsHelper>(() => new ToastMetricsHelper());

        /// <summary>
        /// Shape of the JSON stored in cloud settings under the key "MetricsOptimizationConfig";
        /// the JsonProperty attributes let the private setters be filled on deserialization.
        /// </summary>
        private class MetricsOptimizationConfig : SerializeUtil.Serialization<MetricsOptimizationConfig>
        {
            [JsonProperty(nameof(EnhanceActionArgument))]
            public bool EnhanceActionArgument { get; private set; }

            [JsonProperty(nameof(ExcludedMessages))]
            public Guid[] ExcludedMessages { get; private set; }
        }

        public static IToastMetricsHelper GetInstance() => Instance.Value;

        /// <summary>
        /// Returns true only when the config loaded, EnhanceActionArgument is true, and msgId is
        /// not in ExcludedMessages; for example, with the flag on and ExcludedMessages = [A],
        /// message A gives false and message B gives true.
        /// </summary>
        public bool IsEnhanceActionArgumentEnabled(Guid msgId)
        {
            if (_metricsOptimizationConfig == null || !_metricsOptimizationConfig.EnhanceActionArgument)
            {
                return false;
            }
            // A null ExcludedMessages makes Any yield null, ?? turns that into false, and the
            // message counts as not excluded.
            return !(_metricsOptimizationConfig.ExcludedMessages?.Any(id => id == msgId) ?? false);
        }

        /// <summary>
        /// Entry for a finished toast: completion reason → display result → saved close reason →
        /// refined details → display event → click event. Any exception is logged and swallowed, so
        /// the caller never sees a failure.
        /// </summary>
        public async Task SendMessageDisplayResultMetrics(Model.Message message, ToastResult toastResult, bool needSendAddNotificationMetrics = false, bool isReminderToast = false)
        {
            try
            {
                // The default covers a null toastResult, which is reported as an Error with no
                // details.
                var displayResult = new ModernDisplayResult { Result = Services.Notify.DisplayResult.Error };
                if (toastResult != null)
                {
                    switch (toastResult.CompletionReason)
                    {
                        // A click counts as displayed and clicked; whether it was the X button or
                        // the body is decided later from the close reason.
                        case ToastResult.ToastCompleteReason.Clicked:
                            displayResult = new ModernDisplayResult
                            {
                                Result = Services.Notify.DisplayResult.DisplayedAndClicked,
                                Args = toastResult.ResultArguments,
                                Details = new WindowsNotificationAgent.DisplayResultDetails
                                {
                                    Shown = true
                                }
                            };
                            break;
                        // A manual dismiss is recorded as an X-button action on a toast that was
                        // shown.
                        case ToastResult.ToastCompleteReason.ManuallyDismissed:
                            displayResult = new ModernDisplayResult
                            {
                                Result = Services.Notify.DisplayResult.DisplayedAndDismissed,
                                Args = toastResult.ResultArguments,
                                Details = new WindowsNotificationAgent.DisplayResultDetails
                                {
                                    Shown = true,
                                    UserAction = UserActionType.XButton
                                }
                            };
                            break;
                        // A timeout means the toast was shown and expired; MessageCenter is
                        // explicitly false.
                        case ToastResult.ToastCompleteReason.TimedOut:
                            displayResult = new ModernDisplayResult
                            {
                                Result = Services.Notify.DisplayResult.Displayed,
                                Args = toastResult.ResultArguments,
                                Details = new WindowsNotificationAgent.DisplayResultDetails
                                {
                                    Shown = true,
                                    MessageCenter = false
                                }
                            };
                            break;
                        // The Error reason and any unlisted reason (default branch) both produce
                        // an Error result without details.
                        case ToastResult.ToastCompleteReason.Error:
                            displayResult = new ModernDisplayResult
                            {
                                Result = Services.Notify.DisplayResult.Error,
                            };
                            break;
                        default:
                            displayResult = new ModernDisplayResult
                            {
                                Result = Services.Notify.DisplayResult.Error,
                            };
                            break;
                    }
                }

                // The close reason is looked up for this message and saved with the mapped result.
                // A null reason leaves the details as mapped above and skips enhanced click
                // metrics.
                var closeReason = MessageCloseReasonManager.GetInstance().IdentifyAndSaveClosureReason(message.Id, displayResult);

                // This must run before the display event is sent, so that the event carries the
                // refined Shown/DND/UserAction/ActionCenter flags.
                SetResultDetailsFromCloseReason(closeReason, ref displayResult, isReminderToast);

                // Because displayResult is a ModernDisplayResult, this calls the other overload
                // and not this method again.
                await SendMessageDisplayResultMetrics(message, displayResult, needSendAddNotificationMetrics);

                // The changed details are read out, modified and assigned back, so the change is
                // kept on displayResult.
                var details = displayResult.Details;
                // ShowLocation is set only after the display event, so only the click event
                // carries "Desktop". This replaces any ShowLocation parsed from the click
                // arguments.
                details.ShowLocation = "Desktop";
                displayResult.Details = details;
                // Not awaited: it is synchronous and handles its own exceptions.
                SendMessageClickedMetrics(message, closeReason, displayResult);
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error($"SendMessageDisplayResultMetrics failed for message Id: {message.Id}, Error: {ex.Message}");
            }
        }

        /// <summary>
        /// Builds at most one event: the three displayed results give a detailed display event, and
        /// Error gives an action event describing the system notification setting. Any other Result
        /// value sends nothing.
        /// </summary>
        public async Task SendMessageDisplayResultMetrics(Model.Message message, ModernDisplayResult toastResult, bool needSendAddNotification = false)
        {
            try
            {
                MessagingEvent metric = null;

                switch (toastResult.Result)
                {
                    case Services.Notify.DisplayResult.DisplayedAndClicked:
                    case Services.Notify.DisplayResult.DisplayedAndDismissed:
                    case Services.Notify.DisplayResult.Displayed:
                        // Each Details field is sent as its ToString text, for example a bool
                        // becomes "True" or "False".
                        var msgMetricDetails = new Dictionary<string, string>
                        {
                            { "MessageId", message.Id.ToString() },
                            { "MessageName", message.Title },
                            { "Source", message.SourceType.ToString() },
                            { "ActionType", EventFactory.Constants.ActionType.Displayed.ToString() },
                            { "SessionId", message.SessionId },
                            { "Shown", toastResult.Details.Shown.ToString() },
                            { "DND", toastResult.Details.DND.ToString() },
                            { "UserAction", toastResult.Details.UserAction.ToString() },
                            { "MessageCenter", toastResult.Details.MessageCenter.ToString() },
                            { "ActionCenter", toastResult.Details.ActionCenter.ToString() },
                        };
                        metric = EventFactory.CreateMessageDisplayedDetailsActionEvent(message.Association, msgMetricDetails);
                        // When asked, an add-notification event is logged and awaited first,
                        // stamped with the current UTC tick count as a string.
                        if (needSendAddNotification)
                        {
                            var addNotificationEvent = EventFactory.CreateAddNewNotificationEvent(message.Association, message.Id.ToString(), message.Initiative, DateTime.UtcNow.Ticks.ToString(), message.Title);
                            await EventLogger.GetInstance().Log(addNotificationEvent);
                        }
                        break;
                    case Services.Notify.DisplayResult.Error:
                        // The OS notification setting for the message's app user model id explains
                        // why the toast failed.
                        var systemSetting = NotificationSettingsHelper.GetSystemNotificationSettings(message.AppUserModelId);
                        var settingText = systemSetting.ToString();
                        var addNotificationSucceed = false;
                        switch (systemSetting)
                        {
                            // With notifications enabled, the setting does not explain the error,
                            // so the cause is reported as "Unknown".
                            case NotificationSetting.Enabled:
                                settingText = "Unknown";
                                break;
                            // When the app or user blocked notifications, the message goes to the
                            // notification center instead. The event then gets "Entered message
                            // center" only if that add succeeded. Other settings report their enum
                            // name without an add.
                            case NotificationSetting.DisabledForApplication:
                            case NotificationSetting.DisabledForUser:
                                if (NotificationCenterAgent.GetInstance().AddNotification(message, settingText))
                                {
                                    addNotificationSucceed = true;
                                }
                                break;
                        }

                        metric = EventFactory.CreateMessageActionEvent(message.Association, message.Id.ToString(), message.Title, message.SourceType.ToString(), message.SessionId, EventFactory.Constants.ActionType.Error, settingText, addNotificationSucceed? "Entered message center" : string.Empty);
                        break;
                }
                // metric remains null when Result matched none of the cases above.
                if (metric != null)
                    EventLogger.GetInstance().Log(metric);
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error($"SendMessageDisplayResultMetrics failed for message Id: {message.Id}, Error: {ex.Message}");
            }
        }

        /// <summary>
        /// Rewrites toastResult.Details from the saved close reason; a null reason returns early
        /// with nothing changed. For any non-null reason, including types not handled in the
        /// switch, the focus/DND check at the end still runs.
        /// </summary>
        public void SetResultDetailsFromCloseReason(MessageCloseReason closeReason, ref ModernDisplayResult toastResult, bool isReminderToast = false)
        {
            if (closeReason == null)
            {
                return;
            }

            var details = toastResult.Details;

            switch (closeReason.ReasonType)
            {
                // Only a click on the X button sets ActionCenter; any other click argument is an
                // effective-area click. ClickArea and ShowLocation are then taken from the action
                // arguments.
                case MessageCloseReasonType.Click:
                    details.Shown = true;
                    if (MessageCloseReasonManager.XButtonKey.Equals(closeReason.Argument))
                    {
                        // only click x button can enter messagecenter
                        details.UserAction = UserActionType.XButton;
                        details.ActionCenter = true;
                    }
                    else
                    {
                        details.UserAction = UserActionType.EffectiveArea;
                    }
                    ParseClickArguments(toastResult.Args, ref details);
                    break;
                // A timeout caused by DND means a normal toast went straight to the action center
                // unseen, while a reminder toast counts as shown but not kept. Without DND the
                // toast was shown and timed out, and only a non-reminder toast is marked
                // ActionCenter.
                case MessageCloseReasonType.Timeout:
                    if (MessageCloseReasonManager.DNDKey.Equals(closeReason.Argument))
                    {
                        details.DND = true;
                        details.UserAction = UserActionType.None;
                        // for reminder toast: if dnd is on, it is displayed but not entered into MessageCenter
                        if (isReminderToast)
                        {
                            details.Shown = true;
                            details.ActionCenter = false;
                        }
                        else
                        {
                            details.Shown = false;
                            details.ActionCenter = true;
                        }
                    }
                    else
                    {
                        details.Shown = true;
                        details.UserAction = UserActionType.Timeout;
                        if (!isReminderToast)
                        {
                            details.ActionCenter = true;
                        }
                    }
                    break;
            }

            // check dnd and focusmode state here to avoid toast removed event which happenes before Dismiss.
            if (FocusAndDNDStateHelper.IsFocusModeOn() || FocusAndDNDStateHelper.IsDNDOn())
            {
                // This sets DND whenever focus mode or DND is on at call time, even after a click;
                // a reminder toast is then also counted as shown.
                details.DND = true;
                if (isReminderToast)
                {
                    details.Shown = true;
                }
            }

            // Assigning back is what makes the edits to the details copy reach the caller through
            // the ref parameter.
            toastResult.Details = details;
        }

        /// <summary>
        /// With enhancement off for this message, only protocol clicks are reported, through
        /// SendMessageClickedMetricsWhenProtocolClicked. With it on, a Click reason whose argument
        /// is not the X button is uploaded once per message id and session.
        /// </summary>
        public void SendMessageClickedMetrics(Model.Message message, MessageCloseReason closeReason, ModernDisplayResult toastResult)
        {
            try
            {
                if (!IsEnhanceActionArgumentEnabled(message.Id))
                {
                    SendMessageClickedMetricsWhenProtocolClicked(message, closeReason);
                    return;
                }

                // Dismissals, timeouts and a missing reason produce no click event.
                if (closeReason == null || closeReason.ReasonType != MessageCloseReasonType.Click)
                {
                    LogUtil.Logger.Warn($"Message {message.Id} does not have a click close reason, not sending click metrics.");
                    return;
                }

                // An X-button close is a Click reason but is not reported as a click.
                if (!MessageCloseReasonManager.XButtonKey.Equals(closeReason.Argument))
                {
                    LogUtil.Logger.Info($"Message {message.Id} has {closeReason.Argument} clicked, and send click metrics.");
                    // Checking the history and recording the click under one lock keeps this path
                    // and the other overload from both uploading the same click.
                    lock (_lockObj)
                    {
                        var clickedHistory = _transactionAgent.GetHistory(message.Id, TransactionType.Clicked, message.SessionId);
                        if (clickedHistory.Any())
                        {
                            LogUtil.Logger.Info($"Message {message.Id} has already sent click metrics, not sending again.");
                            return;
                        }
                        // UploadClickMetrics is async void, so it returns at its first await. The
                        // transaction is therefore recorded as soon as the upload starts, not
                        // after the event is logged.
                        UploadClickMetrics(message, closeReason.Argument, toastResult.Details.ClickArea, toastResult.Details.ShowLocation);
                        _transactionAgent.RecordTransaction(message.Id, TransactionType.Clicked, message.SessionId);
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error($"SendMessageClickedMetricsWhenProtocolClicked failed for message Id: {message.Id}, Error: {ex.Message}");
            }
        }

        /// <summary>
        /// Reports a click whose option, area and location are given directly; the work runs on the
        /// thread pool and this method returns at once. Clicks not from "VantageMessageCenter"
        /// check the history, wait 5 s, then check again. If the toast path records the click
        /// during the wait, this call drops out at the second check.
        /// </summary>
        public void SendMessageClickedMetrics(Model.Message message, string option, string clickArea, string showLocation)
        {
            Task.Run(() =>
            {
                try
                {
                    LogUtil.Logger.Info($"Message {message.Id} has been clicked, and prepare send click metrics .");
                    if (!"VantageMessageCenter".Equals(showLocation))
                    {
                        lock (_lockObj)
                        {
                            var clickedHistory = _transactionAgent.GetHistory(message.Id, TransactionType.Clicked, message.SessionId);
                            if (clickedHistory.Any())
                            {
                                LogUtil.Logger.Info($"Message {message.Id} has already sent click metrics, not sending again.");
                                return;
                            }
                        }
                        // The wait happens outside the lock, so the other path can take the lock
                        // and record its click in the meantime.
                        System.Threading.Thread.Sleep(5000);

                    }
                    
                    // A second check under the lock, because a click may have been recorded by
                    // another path since the first check or during the wait.
                    lock (_lockObj)
                    {
                        var clickedHistory = _transactionAgent.GetHistory(message.Id, TransactionType.Clicked, message.SessionId);
                        if (clickedHistory.Any())
                        {
                            LogUtil.Logger.Info($"Message {message.Id} has already sent click metrics, not sending again.");
                            return;
                        }
                        // An empty or null location is reported as "SystemActionCenter";
                        // "VantageMessageCenter" and any other non-empty value pass through
                        // unchanged.
                        showLocation = string.IsNullOrEmpty(showLocation) ? "SystemActionCenter" : showLocation;
                        UploadClickMetrics(message, option, clickArea, showLocation);
                        _transactionAgent.RecordTransaction(message.Id, TransactionType.Clicked, message.SessionId);
                    }

                    
                }
                catch (Exception ex)
                {
                    LogUtil.Logger.Error($"SendMessageClickedMetrics failed for message Id: {message.Id}, Error: {ex.Message}");
                }
            });
        }

        /// <summary>
        /// Sends an event only for a Click reason whose argument equals ProtocolClickArgument,
        /// ignoring case. This path keeps no history, so it does no de-duplication, and ClickArea
        /// and ShowLocation are sent empty.
        /// </summary>
        private async Task SendMessageClickedMetricsWhenProtocolClicked(Model.Message message, MessageCloseReason closeReason)
        {
            if (closeReason == null || closeReason.ReasonType != MessageCloseReasonType.Click || string.IsNullOrEmpty(closeReason.Argument))
            {
                LogUtil.Logger.Warn($"Message {message.Id} has not click close reason, not sending click metrics.");
                return;
            }

            if (closeReason.Argument.Equals(MessageCloseReasonManager.ProtocolClickArgument, StringComparison.InvariantCultureIgnoreCase))
            {
                LogUtil.Logger.Info($"Message {message.Id} has {closeReason.Argument} clicked, and send click metrics.");
                var msgEvent = EventFactory.CreateMessageClickedEvent(message.Association, message.Id.ToString(), message.Title, message.SessionId, closeReason.Argument, "", "");
                await EventLogger.GetInstance().Log(msgEvent);
            }
        }

        /// <summary>
        /// Builds and logs one click event and logs any exception itself; being async void, it
        /// cannot be awaited by callers.
        /// </summary>
        private async void UploadClickMetrics(Model.Message message, string option, string clickArea, string showLocation)
        {
            try
            {
                LogUtil.Logger.Info("Message " + message.Id.ToString() + " has " + option + " clicked, ClickArea " + clickArea +",ShowLocation "+ showLocation + " and send click metrics.");
                var msgEvent = EventFactory.CreateMessageClickedEvent(message.Association, message.Id.ToString(), message.Title, message.SessionId, option, clickArea, showLocation);
                await EventLogger.GetInstance().Log(msgEvent);
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error($"UploadClickMetrics failed for message Id: {message.Id}, Error: {ex.Message}");
            }
        }

        /// <summary>
        /// Loads the optimization config from cloud settings, setting up the add-in environment
        /// first if the settings are not loaded yet. Any failure is logged and leaves the config
        /// null.
        /// </summary>
        private void InitializeMetricsOptimizationConfig()
        {
            try
            {
                if (AddinEnvironment.CloudSettings == null)
                {
                    // make sure AddinEnvironment.CloudSettings already loaded
                    AddinEnvironment.Setup("GenericMessagingAddin");
                }
                // This is checked again after setup; if the settings are still null, the config
                // stays null and enhancement stays off.
                if (AddinEnvironment.CloudSettings != null)
                {
                    // nameof makes the lookup key the literal class name
                    // "MetricsOptimizationConfig".
                    var msgConfigJson = AddinEnvironment.CloudSettings[nameof(MetricsOptimizationConfig)];
                    if (!string.IsNullOrWhiteSpace(msgConfigJson))
                    {
                        // A successful parse replaces the null config; the JSON is logged indented
                        // for inspection.
                        _metricsOptimizationConfig = SerializeUtil.Serialization<MetricsOptimizationConfig>.FromJson(msgConfigJson);
                        LogUtil.Logger.Info($"{nameof(MetricsOptimizationConfig)}: settings created: {_metricsOptimizationConfig.ToIntentedJson()}");
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error($"{nameof(InitializeMetricsOptimizationConfig)}: GetSettingInAddinManifest for key {nameof(MetricsOptimizationConfig)} failed for exception: {ex.Message}");
            }
        }

        /// <summary>
        /// Reads the action argument as a query string and copies ClickArea and ShowLocation into
        /// details, matching key names case-insensitively. For example,
        /// "clickarea=Button&amp;ShowLocation=VantageMessageCenter" sets "Button" and
        /// "VantageMessageCenter". A missing key leaves its field unchanged; errors are logged and
        /// leave details as they were.
        /// </summary>
        private void ParseClickArguments(string actionArgument, ref DisplayResultDetails details)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(actionArgument))
                {
                    return;
                }
                var parameter = System.Web.HttpUtility.ParseQueryString(actionArgument);

                if (parameter.Count > 0)
                {
                    // AllKeys can hold a null entry for a value without '='; string.Equals handles
                    // null without throwing.
                    var key = parameter.AllKeys?.FirstOrDefault(k => string.Equals(k, "clickarea", StringComparison.InvariantCultureIgnoreCase));
                    if (!string.IsNullOrEmpty(key))
                    {
                        details.ClickArea = parameter[key] ?? string.Empty;
                    }
                    key = parameter.AllKeys?.FirstOrDefault(k => string.Equals(k, "showlocation", StringComparison.InvariantCultureIgnoreCase));
                    if (!string.IsNullOrEmpty(key))
                    {
                        details.ShowLocation = parameter[key] ?? string.Empty;
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("ParseClickArguments failed for actionArgument: " + actionArgument + ", Error: " + ex.Message);
            }

        }

    }

}
