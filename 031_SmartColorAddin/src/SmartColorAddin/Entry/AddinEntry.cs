/*
 * Entry point that the host finds through the export attribute. Requests go to RequestDispatcher,
 * and each host event callback is forwarded unchanged to the matching EventDispatcher method. The
 * one extra step is for package uninstall, which runs SmartColorResponder.Uninstall before the
 * event is forwarded.
 */
using Evritra.VantageService.Utilities.Addin;
using Evritra.VantageService.Utilities.EventHub.EventArgs;
using System;
using Evritra.VantageService.Utilities.Contract;

namespace SmartColorAddin.Entry
{
    /// <summary>
    /// Registers this class for composition-based discovery under the GarneVel.Addin.IAddin
    /// contract type.
    /// </summary>
    [System.ComponentModel.Composition.Export(typeof(GarneVel.Addin.IAddin))]
    public class AddinEntry : AddinBase
    {
        static AddinEntry()
        {
        }

        public override string Name => "SmartColorAddin";

        /// <summary>
        /// Contract and command lookup, error responses and exception handling all happen in
        /// RequestDispatcher; nothing is added here.
        /// </summary>
        public override Response HandleRequest(Request req, Action<Response> progressCallback)
        {
            return Dispatcher.RequestDispatcher.HandleRequest(req, progressCallback);
        }

        public override void OnAppxDeploymentEvent(AppxDeploymentEventArgs eventArgs)
        {
            // The uninstall cleanup has to happen here, because
            // EventDispatcher.OnAppxDeploymentEvent, which is called next, does nothing.
            if (eventArgs.Trigger == AppxDeploymentTrigger.OnPackageUnInstalled)
            {
                ContractHandlers.SmartColorResponder.Uninstall();
            }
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
