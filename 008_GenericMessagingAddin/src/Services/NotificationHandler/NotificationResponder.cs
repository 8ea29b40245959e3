/*
 * Responds to a user clicking a notification by turning its activation argument string into a
 * NotificationAction, a clicked-button value and a stored Message. It then acts on that result in
 * a fixed order: it launches a protocol URI, sends the action to the named plugin through an IMC
 * request, raises a custom event for the add-in, and records a click metric. The class is a lazily
 * created singleton and keeps no state between calls, so all data moves through the tuple that
 * ParseNotification returns. The launch, plugin and metric steps each catch their own exceptions,
 * so a failure in one of them does not stop the later steps.
 */
using System;
using System.Threading.Tasks;
using System.Web;
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.EventHub.EventArgs;
using GenericMessagingAddin.Services.Cloud;
using Evritra.ImController.Contracts.Contracts.SystemManagement.Messaging;
using GenericMessagingAddin.Services.Repositories.Messages;
using GenericMessagingAddin.PayloadTypes.Messaging;
using GenericMessagingAddin.Shared.CoreTypes.Contracts.Messaging;
using GenericMessagingAddin.Shared.Telemetry;
using GenericMessagingAddin.Shared.Utilities;
using GenericMessagingAddin.Utilities;
using GenericMessagingAddin.Model;
using System.Collections.Specialized;
using SLRecs;

namespace GenericMessagingAddin.Services.NotificationHandler
{
    /// <summary>
    /// Handle the notification responses
    /// </summary>
    public class NotificationResponder
    {
        /// <summary>
        /// The constructor is private so that GetInstance is the only way to get an instance.
        /// </summary>
        private NotificationResponder() { }

        /// <summary>
        /// Lazy&lt;T&gt; with its default thread-safety mode runs the factory at most once, even
        /// when the first calls to GetInstance come from several threads at the same time.
        /// </summary>
        private static readonly Lazy<NotificationResponder> Instance = new Lazy<NotificationResponder>(() =>
        {
            return new NotificationResponder();
        });

        /// <summary>
        /// Provide the NotificationResponder singleton
        /// </summary>
        /// <returns> singleton instance of NotificationResponder </returns>
        public static NotificationResponder GetInstance() => Instance.Value;

        /// <summary>
        /// Handles the notification clicked by user. 
        /// 1. It handles the actionbutton clicks
        /// 2. It publishes the Notification response to actionbutton
        /// </summary>
        /// <param name="request"> NotificationInvokedDetailsRequest</param>
        public async Task HandleNotificationAsync(NotificationInvokedDetailsRequest request)
        {
            try
            {
                if (request != null)
                {
                    // The tuple holds the action, the clicked button and the resolved message. It
                    // is null when the arguments are empty or hold no key/value pairs. The
                    // null-conditional accesses then pass null on, and each helper below treats
                    // null as nothing to do.
                    var messageTuple = await ParseNotification(request);
                    await HandleMessageCenterActionAsync(messageTuple?.Item1, messageTuple?.Item3);
                    DispatchNotificationToPluginAsync(messageTuple?.Item1);
                    DispatchNotificationToAddin(messageTuple?.Item1);
                    await LogClickedActionMetricAsync(messageTuple);
                }
            }
            catch (Exception ex)
            {
                // Only the exception message is logged. An exception thrown here, for example by
                // the add-in dispatch, also skips the metric step that comes after it.
                LogUtil.Logger.Error(ex.Message);
            }
        }

        private async Task<Tuple<NotificationAction, string, Message>> ParseNotification(NotificationInvokedDetailsRequest notificationInvokedRequest)
        {
            LogUtil.Logger.Info("Started Parsing the notification in ParseNotification()");
            string notificationId = string.Empty;
            string pluginName = string.Empty;
            string buttonClicked = string.Empty;
            string sessionId = string.Empty;
            string activationType = string.Empty;
            Message currentMessage = null;
            // A null return tells HandleNotificationAsync that there is nothing to act on.
            if (notificationInvokedRequest == null ||
                string.IsNullOrEmpty(notificationInvokedRequest.Arguments))
            {
                return null;
            }

            string query = notificationInvokedRequest.Arguments;

            // Empty link will onlu have the prefix 'http://' and no query string, the prefix need removed before parse.
            if (query.StartsWith("http:") || query.StartsWith("https:"))
            {
                var queryPos = query.IndexOf('?');
                query = (queryPos > 0) ? query.Substring(queryPos + 1) : query;
            }

            // The prefix check ignores case, so "PARAM?a=1" also becomes "a=1".
            if (query.StartsWith("param?", StringComparison.InvariantCultureIgnoreCase))
            {
                query = query.Substring("param?".Length);
            }

            // A key that appears more than once is returned by the indexer with its values joined
            // by commas. For example, "plugin=A&plugin=B" gives the plugin name "A,B".
            NameValueCollection keyPairs = System.Web.HttpUtility.ParseQueryString(query);
            if (keyPairs.Count <= 0)
            {
                return null;
            }

            foreach (string item in keyPairs)
            {
                if (!string.IsNullOrWhiteSpace(item))
                {
                    // Key names are matched without regard to case, and unknown keys are ignored.
                    // The message lookup happens as soon as the id key is reached, so
                    // currentMessage stays null when that key is missing.
                    if (item.ToLowerInvariant() == "notificationid")
                    {
                        notificationId = keyPairs[item];
                        currentMessage = await GetMessageFromNotificationId(notificationId);
                    }
                    else if (item.ToLowerInvariant() == "plugin")
                    {
                        pluginName = keyPairs[item];
                    }
                    else if (item.ToLowerInvariant() == "buttonclicked")
                    {
                        buttonClicked = keyPairs[item];
                    }
                    else if (item.ToLowerInvariant() == "telemetry_sessionid")
                    {
                        sessionId = keyPairs[item];
                    }
                    else if (item.ToLowerInvariant() == "activationtype")
                    {
                        activationType = keyPairs[item];
                    }
                }
            }
            var notificationAction = new NotificationAction();
            notificationAction.NotificationArguments = notificationInvokedRequest.Arguments;
            notificationAction.NotificationID = notificationId;
            notificationAction.PluginName = pluginName;
            if (currentMessage != null)
            {
                // The session id is always overwritten, including with an empty string when
                // "telemetry_sessionid" is absent, so the metric step never sees a session id
                // stored earlier.
                currentMessage.SessionId = sessionId;
            }

            // if the ButtonClicked is not exist, use 'protocol' as the ButtonClicked for metric. That is for popup no contain button.
            if(string.IsNullOrWhiteSpace(buttonClicked) && "protocol".Equals(activationType, StringComparison.InvariantCultureIgnoreCase))
            {
                // The original casing is kept: "activationType=Protocol" with no button gives
                // buttonClicked "Protocol". Any other activation type leaves buttonClicked empty.
                buttonClicked = activationType;
            }

            return new Tuple<NotificationAction, string, Message>(notificationAction, buttonClicked, currentMessage);
        }
        /// <summary>
        /// Returns the value of the first key that matches wantedKey without regard to case, or an
        /// empty string when there is none. For example,
        /// "param?ClickArea=Body&amp;ShowLocation=Toast" with "clickarea" gives "Body". Only the
        /// "param?" prefix is removed here; a URL scheme prefix is not.
        /// </summary>
        private string GetSpecialKeyValueFromArguments(string arguments, string wantedKey)
        {
            if (string.IsNullOrWhiteSpace(arguments)) { return string.Empty; }

            if (arguments.StartsWith("param?", StringComparison.InvariantCultureIgnoreCase))
            {
                arguments = arguments.Substring("param?".Length);
            }

            NameValueCollection keyPairs = System.Web.HttpUtility.ParseQueryString(arguments);
            foreach (string item in keyPairs)
            {
                if (!string.IsNullOrWhiteSpace(item) && item.Equals(wantedKey, StringComparison.InvariantCultureIgnoreCase))
                {
                    return keyPairs[item];
                }
            }

            return string.Empty;
        }

        private async Task LogClickedActionMetricAsync(Tuple<NotificationAction, string, Message> notificationAction)
        {
            var notificationId = notificationAction?.Item1?.NotificationID;
            var buttonClicked = notificationAction?.Item2;
            var message = notificationAction?.Item3;
            try
            {
                // A click is recorded only when the notification carried an id and that id
                // resolved to a message.
                if (!string.IsNullOrWhiteSpace(notificationId) && message != null)
                {
                    // These two message types are compared with case-sensitive equality and get
                    // the critical popup event. Every other type goes through the toast metric
                    // path.
                    if (message.MessageType.Equals("DesktopMessage") || message.MessageType.Equals("SLRecsMessage"))
                    {
                        var messagingEvent = EventFactory.CreateCriticalPopupClickedEvent(
                            message.Association,
                            Convert.ToString(message.Id),
                            message.Title,
                            message.SessionId, buttonClicked);
                        await EventLogger.GetInstance().Log(messagingEvent);
                    }
                    else
                    {
                        // When enhanced action arguments are enabled for this message, the click
                        // area, show location and session id are read straight from the raw
                        // arguments. The session id read here replaces the one ParseNotification
                        // set from "telemetry_sessionid", and it is empty if the "SessionId" key
                        // is missing.
                        if (ToastMetricsHelper.GetInstance().IsEnhanceActionArgumentEnabled(message.Id))
                        {
                            var clickArea = GetSpecialKeyValueFromArguments(notificationAction?.Item1?.NotificationArguments, "ClickArea");
                            var showLocation = GetSpecialKeyValueFromArguments(notificationAction?.Item1?.NotificationArguments, "ShowLocation");
                            message.SessionId = GetSpecialKeyValueFromArguments(notificationAction?.Item1?.NotificationArguments, "SessionId");
                            ToastMetricsHelper.GetInstance().SendMessageClickedMetrics(message, buttonClicked, clickArea, showLocation);
                        }
                        else
                        {
                            // This path passes empty strings for the last two event fields, where
                            // the enhanced path supplies the click area and show location.
                            var messagingEvent = EventFactory.CreateMessageClickedEvent(
                                message.Association,
                                message.Id.ToString(),
                                message.Title,
                                message.SessionId, buttonClicked, "", "");
                            await EventLogger.GetInstance().Log(messagingEvent);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error($"NotificationResponder: exception trying to log the clicked metric for notificationId: {notificationId}. ErrMsg:{ex.Message}");
            }
        }

        /// <summary>
        /// The method is synchronous despite its name. It sends the action, serialized as XML, to
        /// the plugin whose name came from the "plugin" key, using the messaging contract and its
        /// receive-action command.
        /// </summary>
        private void DispatchNotificationToPluginAsync(NotificationAction notificationAction)
        {
            try
            {
                // A blank or whitespace-only plugin name means no plugin asked for the click, so
                // nothing is sent.
                if (notificationAction != null &&
                !string.IsNullOrWhiteSpace(notificationAction.PluginName))
                {
                    LogUtil.Logger.Info($" Started dispatching the Notification to the plugin: " +
                        $"{notificationAction.PluginName}");
                    string payload = notificationAction.ToXml();
                    var imcAgent = new ImcRequestAgent();
                    imcAgent.MakeRequest(notificationAction.PluginName,
                    ContractConstants.Get.ContractName,
                    ContractConstants.Get.CommandNameReceiveMessageAction, payload);
                    LogUtil.Logger.Info($"Notification dispatched to the plugin: " +
                        $"{ notificationAction.PluginName}");
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error($"Exception while DispatchNotificationToPluginAsync. ErrMsg: {ex.Message}");
            }
        }

        private void DispatchNotificationToAddin(NotificationAction notificationAction)
        {
            // This check uses IsNullOrEmpty, so a whitespace-only plugin name still fires an event
            // here even though the plugin dispatch above skipped it.
            if (notificationAction == null || string.IsNullOrEmpty(notificationAction.PluginName))
            {
                LogUtil.Logger.Warn("Skip DispatchNotificationToAddinAsync since parameter is null or null/empty pluginName");
                return;
            }
            // The event name is built from the plugin name, so plugin "Foo" raises
            // "Foo_MessagingNotification".
            Event notificationEvent = new Event
            {
                Name = notificationAction.PluginName + "_MessagingNotification",
                EventArgs = notificationAction.ToJson() // Need to be consistent with existing format.
            };
            var ret = Evritra.VantageService.Utilities.EventHub.EventHelper.FireCustomEvent(notificationEvent);
            // A non-zero result is only logged as a warning; the failure is not passed back to the
            // caller.
            if (ret != 0)
            {
                LogUtil.Logger.Warn(string.Format("Failed to DispatchNotificationToAddinAsync. ErrCode: {0}", ret));
            }

            LogUtil.Logger.Info(string.Format("Dispatch Notification To Addin {0}, result : {1}", notificationEvent.Name, ret));
        }

        /// <summary>
        /// if it is protocol, it will do the redirection for some protocol. example: link will redirect to browser
        /// if it is nav protocol, it will redirection to PWA
        /// </summary>
        /// <param name="notificationAction"></param>
        private async Task HandleMessageCenterActionAsync(NotificationAction notificationAction, Message message)
        {
            try
            {
                // A URI is launched only when the arguments are not blank, contain neither
                // "activationType=background" nor "activationType=foreground" (matched as a
                // substring without regard to case), and pass the protocol command check.
                // Background and foreground activations are handled by the plugin and add-in
                // dispatch instead.
                if (!string.IsNullOrWhiteSpace(notificationAction?.NotificationArguments) &&
                    notificationAction?.NotificationArguments.IndexOf("activationType=background", StringComparison.InvariantCultureIgnoreCase) == -1 &&
                    notificationAction?.NotificationArguments.IndexOf("activationType=foreground", StringComparison.InvariantCultureIgnoreCase) == -1 &&
                    ToastActionArgumentHelper.IsValidProtocolCommand(notificationAction.NotificationArguments))
                {
                    Windows.System.LauncherOptions options = new Windows.System.LauncherOptions();
                    if (IsVantageProtocol(notificationAction.NotificationArguments))
                    {
                        // Schemes matched by IsVantageProtocol are pinned to one target package.
                        // That package is taken from the message when it resolved, or from the
                        // fixed family name when it did not.
                        options.TargetApplicationPackageFamilyName = message != null ? message.PackageFamilyName : "E046963F.EvritraCompanion_k1h2ywk1493x8";
                    }
                    // An argument string that is not a valid absolute URI makes the Uri
                    // constructor throw, and the catch below only logs it. The boolean launch
                    // result is logged, not acted on.
                    var result = await Windows.System.Launcher.LaunchUriAsync(new Uri(notificationAction.NotificationArguments), options);
                    LogUtil.Logger.Info(string.Format("HandleMessageCenterActionAsync {0}", result));
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error($"Exception while HandleMessageCenterActionAsync. ErrMsg: {ex.Message}");
            }
        }

        private async Task<Message> GetMessageFromNotificationId(string notificationId)
        {
            Message message = null;

            try
            {
                // An id that is not a valid GUID throws here, and the catch makes the method
                // return null.
                Guid msgId = new Guid(notificationId);

                // Messages of this kind are loaded from resources and never from the local
                // repository.
                if (SLRecsSettingsAgent.GetInstance().IsSLRecsMessage(msgId))
                {
                    message = MessageAcquisitionHelper.GetMessageFromResource(msgId);
                }
                else
                {
                    message = await LocalMessageRespository.GetInstance().GetMessageAsync(msgId);

                    // Fallback: If the message is not in the message center cache,it could be a campaign digest message.
                    if (message == null)
                    {
                        // The campaign digest manager is tried once, before the re-initialization.
                        // After the re-initialization only the local repository is queried again.
                        message = await new CampaignDigestManager().GetMessageAsync(msgId);
                        // if message not in local cache, need force reinit to sync
                        if (message == null)
                        {
                            LogUtil.Logger.Info("The message is not in local cache. need force initialize. message id : " + notificationId);
                            // InitializeAsync(false) resynchronizes the local store so that the
                            // retry on the next line can find a message that was missing from the
                            // cache. If the retry also fails, the method returns null.
                            await MessagingEngine.GetInstance().InitializeAsync(false);
                            message = await LocalMessageRespository.GetInstance().GetMessageAsync(msgId);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("Exception while GetMessage. ErrMsg: " + ex.Message);
            }

            return message;
        }

        private bool IsVantageProtocol(string notificationArguments)
        {
            if (string.IsNullOrWhiteSpace(notificationArguments))
                return false;
            // The scheme is lower-cased so that matching ignores case, e.g. "Evritra-Companion:"
            // counts as a companion protocol.
            string url = notificationArguments.ToLowerInvariant();
            // Only the start of the string is compared, so the colon is part of each match. A
            // scheme that merely begins with one of these names, such as one ending in an extra
            // digit before the colon, does not count.
            return url.StartsWith("evritra-vantage3:") || url.StartsWith("evritra-metro-discovery:")
                || url.StartsWith("evritra-metro-companion:") || url.StartsWith("evritra-companion:") || url.StartsWith("evritra-metro-settings:");
        }
    }
}
