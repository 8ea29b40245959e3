/*
 * Exposes the add-in to its host as an exported IAddin and routes everything it receives to two
 * static dispatchers. Requests go to RequestDispatcher, which looks up a handler by contract and
 * command. Each event override passes its arguments unchanged to the matching EventDispatcher
 * method. The class keeps no state of its own.
 */
using System.ComponentModel.Composition;
using GarneVel.Addin;
using Evritra.VantageService.Utilities.Addin;
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.EventHub.EventArgs;
using System;
using QuabeTec.Entry.Dispatcher;

namespace QuabeTec.Entry
{
    /// <summary>
    /// MEF composition finds the add-in through this export, so removing it or changing the
    /// exported type leaves the class undiscovered.
    /// </summary>
    [Export(typeof(IAddin))]
    public class AddinEntry : AddinBase
    {
        static AddinEntry()
        {
        }

        /// <summary>
        /// The same text starts the custom event name that EventDispatcher handles specially,
        /// BatteryWidgetAddin_MessagingNotification.
        /// </summary>
        public override string Name => "BatteryWidgetAddin";

        /// <summary>
        /// HandleRequest
        /// </summary>
        /// <param name="req"></param>
        /// <param name="progressCallback"></param>
        /// <returns></returns>
        public override Response HandleRequest(Request req, Action<Response> progressCallback)
        {
            // The dispatcher's response comes back unchanged, including its 404 for an unknown
            // contract or command.
            return RequestDispatcher.HandleRequest(req, progressCallback);
        }

        #region Events

        public override void OnAppxDeploymentEvent(AppxDeploymentEventArgs eventArgs)
        {
            EventDispatcher.OnAppxDeploymentEvent(eventArgs);
        }

        public override void OnRegistryChange(RegistryChangeEventArgs eventArgs)
        {
            EventDispatcher.OnRegistryChange(eventArgs);
        }

        public override void OnProcMonEvent(ProcessMonitorEventArgs eventArgs)
        {
            EventDispatcher.OnProcMonEvent(eventArgs);
        }

        public override void OnCustomEvents(Event e)
        {
            EventDispatcher.OnCustomEvents(e);
        }

        public override void OnDeviceChange(DeviceChangeEventArgs eventArgs)
        {
            EventDispatcher.OnDeviceChange(eventArgs);
        }

        public override void OnNetworkChange(NetworkChangeEventArgs eventArgs)
        {
            EventDispatcher.OnNetworkChange(eventArgs);
        }

        public override void OnPowerEvent(PowerEventArgs eventArgs)
        {
            EventDispatcher.OnPowerEvent(eventArgs);
        }

        public override void OnSchedulerEvent(ScheduleEventArgs eventArgs)
        {
            EventDispatcher.OnSchedulerEvent(eventArgs);
        }

        public override void OnSessionChange(SessionChangeEventArgs eventArgs)
        {
            EventDispatcher.OnSessionChange(eventArgs);
        }

        public override void OnWlanEvent(WlanEventArgs eventArgs)
        {
            EventDispatcher.OnWlanEvent(eventArgs);
        }

        /// <summary>
        /// session change event delivered without delay
        /// </summary>
        /// <param name="eventArgs"></param>
        public override void OnUnDelayedSessionChangeEvent(SessionChangeEventArgs eventArgs)
        {
            // Routed to OnUnDelayedSessionChange, which, unlike OnSessionChange, can launch the
            // widget host process.
            EventDispatcher.OnUnDelayedSessionChange(eventArgs);
        }

        #endregion Events
    }
}
