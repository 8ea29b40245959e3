/*
 * Add-in entry point that the host discovers through MEF as an IAddin. Every request is handed to
 * RequestDispatcher.HandleRequest, and each host event callback is forwarded unchanged to the
 * EventDispatcher method of the same name.
 */
using System;
using System.ComponentModel.Composition;
using Evritra.VantageService.Utilities.Addin;
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.EventHub.EventArgs;
using GarneVel.Addin;

namespace SEHeartBeatAddin.Entry
{
    /// <summary>
    /// Without this Export attribute, MEF composition would not find the class as an IAddin
    /// implementation.
    /// </summary>
    [Export(typeof(IAddin))]
    public class AddinEntry : AddinBase
    {
        public override string Name
        {
            // Constant name the host uses to identify the add-in.
            get { return "SEHeartBeatAddin"; }
        }

        static AddinEntry()
        {
        }

        /// <summary>
        /// Exceptions raised by command handlers are converted into error responses inside
        /// RequestDispatcher, so they do not reach the host from here.
        /// </summary>
        public override Response HandleRequest(Request req, Action<Response> progressCallback)
        {
            return Dispatcher.RequestDispatcher.HandleRequest(req, progressCallback);
        }

        /// <summary>
        /// This and the following overrides are pure one-to-one forwards with no filtering.
        /// </summary>
        public override void OnAppxDeploymentEvent(AppxDeploymentEventArgs eventArgs)
        {
            Dispatcher.EventDispatcher.OnAppxDeploymentEvent(eventArgs);
        }

        public override void OnRegistryChange(RegistryChangeEventArgs eventArgs)
        {
            Dispatcher.EventDispatcher.OnRegistryChange(eventArgs);
        }

        public override void OnProcMonEvent(ProcessMonitorEventArgs eventArgs)
        {
            Dispatcher.EventDispatcher.OnProcMonEvent(eventArgs);
        }
        public override void OnCustomEvents(Event e)
        {
            Dispatcher.EventDispatcher.OnCustomEvents(e);
        }

        public override void OnDeviceChange(DeviceChangeEventArgs eventArgs)
        {
            Dispatcher.EventDispatcher.OnDeviceChange(eventArgs);
        }

        public override void OnNetworkChange(NetworkChangeEventArgs eventArgs)
        {
            Dispatcher.EventDispatcher.OnNetworkChange(eventArgs);
        }

        public override void OnPowerEvent(PowerEventArgs eventArgs)
        {
            Dispatcher.EventDispatcher.OnPowerEvent(eventArgs);
        }

        public override void OnSchedulerEvent(ScheduleEventArgs eventArgs)
        {
            Dispatcher.EventDispatcher.OnSchedulerEvent(eventArgs);
        }

        public override void OnSessionChange(SessionChangeEventArgs eventArgs)
        {
            Dispatcher.EventDispatcher.OnSessionChange(eventArgs);
        }

        public override void OnWlanEvent(WlanEventArgs eventArgs)
        {
            Dispatcher.EventDispatcher.OnWlanEvent(eventArgs);
        }
    }
}
