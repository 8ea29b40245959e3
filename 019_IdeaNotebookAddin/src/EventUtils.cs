/*
 * Turns one of four add-in event kinds into a name prefixed with "IdeaNotebookAddin.", publishes
 * it with a string payload through the event hub, and logs each event it sends.
 */
using System;
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.EventHub.EventArgs;
using Evritra.VantageService.Utilities.EventHub;

namespace IdeaNotebookAddin
{
    public class EventUtils
    {
        /// <summary>
        /// Each member maps to a name of the form "IdeaNotebookAddin." followed by the member's own
        /// name.
        /// </summary>
        public enum CustomEventType
        {
            ChargeModeChangeEvent,
            ITSStatusChangeEvent,
            GeekITSStatusChangeEvent,
            KeyboardBacklightChangeEvent
        }

        public static void FireCustomEvent(CustomEventType eventType, string payload)
        {
            // The empty string marks "no match": a value outside the four cases, such as
            // (CustomEventType)7, leaves it empty.
            string customEventName = string.Empty;

            switch (eventType)
            {
                case CustomEventType.ChargeModeChangeEvent:
                    customEventName = "IdeaNotebookAddin.ChargeModeChangeEvent";
                    break;

                case CustomEventType.ITSStatusChangeEvent:
                    customEventName = "IdeaNotebookAddin.ITSStatusChangeEvent";
                    break;
                case CustomEventType.GeekITSStatusChangeEvent:
                    customEventName = "IdeaNotebookAddin.GeekITSStatusChangeEvent";
                    break;
                case CustomEventType.KeyboardBacklightChangeEvent:
                    customEventName = "IdeaNotebookAddin.KeyboardBacklightChangeEvent";
                    break;
                default:
                    break;
            }

            // An unmatched type returns here, so nothing is published or logged.
            if (string.IsNullOrEmpty(customEventName))
            {
                return;
            }

            // The payload is passed through unchanged, with no check for null.
            EventHelper.FireCustomEvent(new Event
            {
                Name = customEventName,
                EventArgs = payload
            });
            // Logging comes after the publish call, so it runs only if that call does not throw.
            LogUtil.Logger.Info($"Custom event fired! Name: {customEventName}, Payload: {payload}");
        }
    }
}
