/*
 * Receives the host events that AddinEntry forwards and only logs them: custom events with their
 * name and arguments, and deployment events only when they are uninstalls. It keeps no state, so
 * the methods can be called in any order.
 */
using Evritra.VantageService.Utilities.EventHub.EventArgs;

namespace SESmartBoostAddin.Entry.Dispatcher
{
    /// <summary>
    /// EventDispatcher
    /// </summary>
    public static class EventDispatcher
    {
        /// <summary>
        /// On custom event
        /// </summary>
        /// <param name="event">event arg</param>
        public static void OnCustomEvents(Event @event)
        {
            LogUtil.Logger.Info("Receive CustomEvent, Name: " + @event.Name + ", EventArgs: " + @event.EventArgs);
        }

        /// <summary>
        /// OnAppxDeploymentEvent
        /// </summary>
        /// <param name="eventArgs">event arg</param>
        public static void OnAppxDeploymentEvent(AppxDeploymentEventArgs eventArgs)
        {
            if (eventArgs.Trigger == AppxDeploymentTrigger.Uninstall)
            {
                LogUtil.Logger.Info("Receive OnAppxDeploymentEvent: Uninstall");
            }
        }

        /// <summary>
        /// Returns at once; the logon notification is sent by AddinEntry before this is called.
        /// </summary>
        public static void OnSessionChange(SessionChangeEventArgs eventArgs)
        {
            return;
        }
    }
}
