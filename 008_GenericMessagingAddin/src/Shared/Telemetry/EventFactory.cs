namespace GenericMessagingAddin.Shared.Telemetry
{
    /// <summary>Builds the messaging metrics that the add-in logs.</summary>
    public static class EventFactory
    {
        public static class Constants
        {
            public enum ActionType
            {
                None, All, Displayed, Read, Error, Timeout, XButton, EffectiveArea, AudienceTest, OnlyCategory, OnlyRules
            }
        }

        public static MessagingEvent CreateMessageActionEvent(string association, string messageId, string title, string sourceType,
            string sessionId, Constants.ActionType action, string reason, string reasonDescription, string extraInfo = "")
        {
            return Create("MessageAction", association, messageId, title, sessionId,
                ("SourceType", sourceType), ("Action", action.ToString()), ("Reason", reason), ("ReasonDescription", reasonDescription), ("ExtraInfo", extraInfo));
        }

        public static MessagingEvent CreateVantageInappMessageActionEvent(string association, string messageId, string title, string sourceType,
            string sessionId, Constants.ActionType action, string category, string initiative, string reason, string reasonDescription, string extraInfo)
        {
            return Create("VantageInappMessageAction", association, messageId, title, sessionId,
                ("SourceType", sourceType), ("Action", action.ToString()), ("Category", category), ("Initiative", initiative),
                ("Reason", reason), ("ReasonDescription", reasonDescription), ("ExtraInfo", extraInfo));
        }

        public static MessagingEvent CreateMessageClickedEvent(string association, string messageId, string title, string sessionId,
            string option, string clickArea, string showLocation)
        {
            return Create("MessageClicked", association, messageId, title, sessionId,
                ("Option", option), ("ClickArea", clickArea), ("ShowLocation", showLocation));
        }

        public static MessagingEvent CreateCriticalPopupClickedEvent(string association, string messageId, string title, string sessionId, string buttonClicked)
        {
            return Create("CriticalPopupClicked", association, messageId, title, sessionId, ("Option", buttonClicked));
        }

        public static MessagingEvent CreateCriticalPopupDisplayEvent(string association, string messageId, string title, string sessionId)
        {
            return Create("CriticalPopupDisplay", association, messageId, title, sessionId);
        }

        public static MessagingEvent CreateAddNewNotificationEvent(string association, string messageId, string initiative, string timestamp, string title = null)
        {
            return Create("AddNewNotification", association, messageId, title, null, ("Initiative", initiative), ("Timestamp", timestamp));
        }

        /// <summary>The daily focus and do-not-disturb state metric; state is the JSON of both flags.</summary>
        public static MetricEvent CreateFocusAndDNDStateCheckActionEvent(string state)
        {
            return new MetricEvent
            {
                EventName = "FocusAndDNDStateCheck",
                EventData = new System.Collections.Generic.Dictionary<string, string> { ["State"] = state }
            };
        }

        public static MessagingEvent CreateMessageDisplayedDetailsActionEvent(string association, object details)
        {
            var evt = Create("MessageDisplayedDetails", association, null, null, null);
            evt.Data["Details"] = Newtonsoft.Json.JsonConvert.SerializeObject(details);
            return evt;
        }

        private static MessagingEvent Create(string name, string association, string messageId, string title, string sessionId, params (string Key, string Value)[] values)
        {
            var evt = new MessagingEvent(name);
            evt.Data["Association"] = association;
            evt.Data["MessageId"] = messageId;
            evt.Data["Title"] = title;
            evt.Data["SessionId"] = sessionId;
            foreach (var (key, value) in values)
            {
                evt.Data[key] = value;
            }
            return evt;
        }
    }
}
