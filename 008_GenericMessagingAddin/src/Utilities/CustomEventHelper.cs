/*
 * Fires a named custom event with a string payload through the event hub and reports success only
 * when the returned error code is zero. An empty or null name, or any exception, gives false, and
 * each attempt is logged with its payload.
 */
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.EventHub;
using System;

namespace GenericMessagingAddin.Utilities
{
    public class CustomEventHelper
    {
        public static bool FireCustomEvent(string eventName, string payload)
        {
            if (string.IsNullOrEmpty(eventName))
            {
                return false;
            }

            try
            {
                var errCode = EventHelper.FireCustomEvent(new Evritra.VantageService.Utilities.EventHub.EventArgs.Event() { Name = eventName, EventArgs = payload });
                LogUtil.Logger.Info(string.Format("FireCustomEvent result: EventName: {0}, ErrCode: {1}, Payload: {2}", eventName, errCode, payload));
                return errCode == 0;
            }
            catch (Exception exc)
            {
                LogUtil.Logger.Error("Failed to FireCustomEvent. EventName: " + eventName + ", Payload: " + payload + ", Error message: " + exc.Message);
            }

            return false;
        }
    }
}
