/*
 * Works out why a toast message closed, records that reason, and decides whether a message's
 * repeats should stop. The single instance resolves an IMessageCloseReasonAgent from the container
 * and loads AbortRepeatConfig once when first created. IdentifyAndSaveClosureReason maps a display
 * result to a MessageCloseReason, parsing click arguments in AnalysisClickArgument, and stores it
 * through the agent. NeedAbortRepeat later reads those stored click reasons back and compares them
 * with the buttons configured for the message.
 */
namespace GenericMessagingAddin.Utilities
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Linq;
    using System.Web;
    using GenericMessagingAddin.Services.Notify;
    using GenericMessagingAddin.Services.Repositories.Messages;
    using GenericMessagingAddin.Shared;
    using GenericMessagingAddin.Shared.Utilities.Patterns.Ioc;
    using GenericMessagingAddin.Visualization.WindowsNotifications;
    using Evritra.VantageService.Utilities;
    using Evritra.VantageService.Utilities.Addin;
    using Evritra.VantageService.Utilities.SerializeUtil;
    using Newtonsoft.Json;

    public class MessageCloseReasonManager
    {
        /// <summary>
        /// Lazy builds the one instance on the first GetInstance call.
        /// </summary>
        private static readonly Lazy<MessageCloseReasonManager> Instance = new Lazy<MessageCloseReasonManager>(() => new MessageCloseReasonManager());
        private readonly IMessageCloseReasonAgent _messageCloseReasonAgent;
        /// <summary>
        /// Assigned only in the constructor, so config changes after the first GetInstance are not
        /// seen.
        /// </summary>
        private AbortRepeatConfig _abortRepeatConfig;

        private MessageCloseReasonManager()
        {
            InstanceContainer container = InstanceContainer.GetInstance();
            _messageCloseReasonAgent = container.Resolve<IMessageCloseReasonAgent>();
            _abortRepeatConfig = GetCloseReasonManageConfig();
        }

        /// <summary>
        /// Argument recorded for a click that has no buttonclicked value but is a valid protocol
        /// command.
        /// </summary>
        public static string ProtocolClickArgument { get; } = "protocol";

        public static string DNDKey { get; } = "DND";

        public static string XButtonKey { get; } = "xClose";

        public static MessageCloseReasonManager GetInstance()
        {
            return Instance.Value;
        }

        public bool NeedAbortRepeat(Guid msgId, out string description)
        {
            description = string.Empty;
            try
            {
                // An empty rule list, which is also what a missing or failed config load gives,
                // means no message is ever aborted.
                if (_abortRepeatConfig.Messages.Any())
                {
                    // check the msg id should be confirmed.
                    if (!_abortRepeatConfig.Messages.Any(x => x.MessageId == msgId))
                    {
                        return false;
                    }

                    // get the msg id should be confirmed.
                    NeedConfirmToast msgItem = _abortRepeatConfig.Messages.FirstOrDefault(x => x.MessageId == msgId);
                    if (msgItem is null || msgItem.ButtonClicked is null || msgItem.ButtonClicked.Length == 0)
                    {
                        return false;
                    }

                    // verify all the buttons are closed.
                    bool anyButtonCloses = msgItem.ButtonClicked.Contains("*");

                    // Only Click-type reasons are read, so timeout reasons, including the DND one,
                    // never abort repeats.
                    IEnumerable<CloseReasonItem> reasons = this._messageCloseReasonAgent?.GetCloseReasons(msgId, MessageCloseReasonType.Click);
                    if (reasons == null || !reasons.Any())
                    {
                        return false;
                    }

                    // verify the reason whether contains any close button.
                    foreach (var reason in reasons)
                    {
                        // Example: rule ButtonClicked ["later"] and a stored click argument
                        // "Later" match without regard to case, so this returns true with
                        // description "click Later". The first matching stored reason wins.
                        if (anyButtonCloses || msgItem.ButtonClicked.Any(x => x.Equals(reason.Argument, StringComparison.InvariantCultureIgnoreCase)))
                        {
                            description = $"click {reason.Argument}";
                            return true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("Exception while NeedAbortRepeat. ErrMsg: " + ex.Message);
            }

            // default: return false.
            return false;
        }

        public MessageCloseReason IdentifyAndSaveClosureReason(Guid msgId, WindowsNotificationAgent.ModernDisplayResult displayResult)
        {
            MessageCloseReason reason = new MessageCloseReason(MessageCloseReasonType.Unknown, string.Empty);
            try
            {
                // A toast that was displayed without interaction is treated as a timeout. The DND
                // argument is added when focus mode or DND is on at the moment of this check, not
                // when the toast was shown.
                switch (displayResult.Result)
                {
                    case DisplayResult.Displayed:
                        if(FocusAndDNDStateHelper.IsFocusModeOn() || FocusAndDNDStateHelper.IsDNDOn())
                        {
                            reason = new MessageCloseReason(MessageCloseReasonType.Timeout, DNDKey);
                        }
                        else
                        {
                            reason = new MessageCloseReason(MessageCloseReasonType.Timeout, string.Empty);
                        }
                        break;

                    case DisplayResult.DisplayedAndDismissed:
                        reason = new MessageCloseReason(MessageCloseReasonType.Click, XButtonKey);
                        break;

                    case DisplayResult.DisplayedAndClicked:
                        reason = AnalysisClickArgument(displayResult.Args);
                        break;
                }

                // Any other display result leaves the reason Unknown, which is returned but not
                // recorded.
                if (reason.ReasonType != MessageCloseReasonType.Unknown)
                {
                    this._messageCloseReasonAgent?.RecordCloseReason(msgId, reason.ReasonType, reason.Argument);
                }

                LogUtil.Logger.Error($"MessageCloseReasonManager: close reason [{reason.ReasonType.ToString()}]-[{reason.Argument}] for message {msgId}");
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("Exception while IdentifyAndSaveClosureReason. ErrMsg: " + ex.Message);
            }

             // On an exception the reason built so far is returned; if recording throws, the
             // computed reason still comes back.
             return reason;
        }

        private MessageCloseReason AnalysisClickArgument(string actionArgument)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(actionArgument))
                {
                    return new MessageCloseReason(MessageCloseReasonType.Click, string.Empty);
                }

                string parsedReason = string.Empty;
                // Example: "action=open&buttonClicked=later" yields the key buttonClicked, matched
                // without regard to case, giving "later".
                NameValueCollection analysisResult = HttpUtility.ParseQueryString(actionArgument);
                var key = analysisResult.AllKeys?.FirstOrDefault(k => String.Equals(k, "buttonclicked", StringComparison.InvariantCultureIgnoreCase));
                if (!string.IsNullOrEmpty(key))
                {
                    parsedReason = analysisResult[key] ?? string.Empty;
                }

                // The protocol argument is used only when no buttonclicked value was found and
                // IsValidProtocolCommand accepts the whole argument; otherwise the parsed value,
                // possibly empty, is kept.
                if (string.IsNullOrEmpty(parsedReason) &&
                    ToastActionArgumentHelper.IsValidProtocolCommand(actionArgument))
                {
                    return new MessageCloseReason(MessageCloseReasonType.Click, ProtocolClickArgument);
                }
                else
                {
                    return new MessageCloseReason(MessageCloseReasonType.Click, parsedReason);
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("Exception while AnalysisClickArgument. ErrMsg: " + ex.Message);
            }

            return new MessageCloseReason(MessageCloseReasonType.Click, string.Empty);
        }

        private AbortRepeatConfig GetCloseReasonManageConfig()
        {
            try
            {
                // Expected JSON shape: {"Msgs":[{"MsgId":"a
                // GUID","ButtonClicked":["later","*"]}]}. Blank text, a null result or any
                // exception gives an empty config.
                var configString = AddinEnvironment.CloudSettings["AbortRepeatConfig"];
                if (string.IsNullOrWhiteSpace(configString))
                {
                    return new AbortRepeatConfig();
                }

                return JsonConvert.DeserializeObject<AbortRepeatConfig>(configString) ?? new AbortRepeatConfig();
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("Exception while GetNeedConfirmCloseReasonToasts. ErrMsg: " + ex.Message);
            }

            return new AbortRepeatConfig();
        }
    }

    public class MessageCloseReason
    {
        public MessageCloseReason(MessageCloseReasonType type, string argument)
        {
            this.ReasonType = type;
            this.Argument = argument;
        }

        public MessageCloseReasonType ReasonType { get; set; }

        public string Argument { get;  set; }
    }

    public class AbortRepeatConfig
    {
        public AbortRepeatConfig()
        {
            // The empty array default lets NeedAbortRepeat call Any() when the config is missing.
            this.Messages = new NeedConfirmToast[0];
        }

        [JsonProperty("Msgs")]
        public NeedConfirmToast[] Messages { get; set; }
    }

    public class NeedConfirmToast : Serialization<NeedConfirmToast>
    {
        [JsonProperty("MsgId")]
        public Guid MessageId { get; set;  }

        /// <summary>
        /// Click arguments that count as closing the message; "*" matches any click.
        /// </summary>
        [JsonProperty("ButtonClicked")]
        public string[] ButtonClicked { get; set;  }
    }
}
