/*
 * Serves as the add-in's entry object for the hosting service. It names the add-in, sets up its
 * environment once, and passes each request and each kind of system event unchanged to
 * RequestDispatcher or EventDispatcher.
 */
using System;
using System.ComponentModel.Composition;
using GarneVel.Addin;
using Evritra.VantageService.Utilities.Addin;
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.EventHub.EventArgs;
using TalviRio.Entry.Dispatcher;

namespace TalviRio.Entry
{
    /// <summary>
    /// Exported through MEF under the IAddin contract, so the host finds it by that interface
    /// rather than by the concrete type.
    /// </summary>
    [Export(typeof(IAddin))]
    public class AddinEntry : AddinBase
    {
        private static readonly string AddinName;

        /// <summary>
        /// The static constructor runs once, before the type is first used, so
        /// AddinEnvironment.Setup receives the name before any request or event handler here runs.
        /// </summary>
        static AddinEntry()
        {
            AddinName = "TalviRio";
            AddinEnvironment.Setup(AddinName);
        }

        public override string Name => AddinName;

        /// <summary>
        /// RequestDispatcher turns unknown commands and handler exceptions into terminal responses,
        /// so this method returns a Response for them instead of throwing.
        /// </summary>
        public override Response HandleRequest(Request req, Action<Response> progressCallback)
        {
            return RequestDispatcher.HandleRequest(req, progressCallback);
        }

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
            // OnSchedulerEventAsync is async void, so this returns as soon as that method reaches
            // its first await, and the daily work goes on after the host's call has finished.
            EventDispatcher.OnSchedulerEventAsync(eventArgs);
        }

        public override void OnSessionChange(SessionChangeEventArgs eventArgs)
        {
            EventDispatcher.OnSessionChange(eventArgs);
        }

        public override void OnWlanEvent(WlanEventArgs eventArgs)
        {
            EventDispatcher.OnWlanEvent(eventArgs);
        }

    }
}
