/*
 * Serves as the plugin class the host discovers through MEF, and forwards every host request and
 * system event to the static RequestDispatcher or EventDispatcher. Requests go straight to the
 * dispatcher's contract table, and each event override passes its arguments to the EventDispatcher
 * method of the same name. Deployment events also clean up the three responders when the host
 * package is uninstalled.
 */
using System.ComponentModel.Composition;

using EventArgs = Evritra.VantageService.Utilities.EventHub.EventArgs;
using Contract = Evritra.VantageService.Utilities.Contract;

using Evritra.VantageService.Utilities.Addin;
using GarneVel.Addin;
using SmartPanelAddin.Entry.Dispatcher;
using SmartPanelAddin.ContractHandlers;
using Evritra.VantageService.Utilities.LogUtil;
using System;

namespace SmartPanelAddin.Entry
{
    /// <summary>
    /// The MEF Export attribute publishes the class under the IAddin contract, so a composition
    /// container can load it without a direct reference.
    /// </summary>
    [Export(typeof(IAddin))]
    public class AddinEntry : AddinBase
    {
        public override string Name => "SmartPanelAddin";

        /// <summary>
        /// The progress callback is handed on unchanged to whichever handler the dispatcher
        /// selects.
        /// </summary>
        public override Contract.Response HandleRequest(Contract.Request req, System.Action<Contract.Response> progressCallback)
        {
            return RequestDispatcher.HandleRequest(req, progressCallback);
        }

        public override void OnAppxDeploymentEvent(EventArgs.AppxDeploymentEventArgs eventArgs)
        {
            // The dispatcher runs first, so on Uninstall the attention agent is uninstalled before
            // the Tcon, BiosOD and TconColor responders, in that order.
            EventDispatcher.OnAppxDeploymentEvent(eventArgs);

            if (eventArgs.Trigger == EventArgs.AppxDeploymentTrigger.Uninstall)
            {
                TconResponder.Uninstall();
                BiosODResponder.Uninstall();
                TconColorResponder.Uninstall();
            }
        }

        public override void OnRegistryChange(EventArgs.RegistryChangeEventArgs eventArgs)
        {
            EventDispatcher.OnRegistryChange(eventArgs);
        }

        public override void OnProcMonEvent(EventArgs.ProcessMonitorEventArgs eventArgs)
        {
            EventDispatcher.OnProcMonEvent(eventArgs);
        }

        public override void OnCustomEvents(EventArgs.Event e)
        {
            EventDispatcher.OnCustomEvents(e);
        }

        public override void OnDeviceChange(EventArgs.DeviceChangeEventArgs eventArgs)
        {
            EventDispatcher.OnDeviceChange(eventArgs);
        }

        public override void OnNetworkChange(EventArgs.NetworkChangeEventArgs eventArgs)
        {
            EventDispatcher.OnNetworkChange(eventArgs);
        }

        public override void OnPowerEvent(EventArgs.PowerEventArgs eventArgs)
        {
            EventDispatcher.OnPowerEvent(eventArgs);
        }

        public override void OnSchedulerEvent(EventArgs.ScheduleEventArgs eventArgs)
        {
            EventDispatcher.OnSchedulerEvent(eventArgs);
        }

        public override void OnSessionChange(EventArgs.SessionChangeEventArgs eventArgs)
        {
            EventDispatcher.OnSessionChange(eventArgs);
        }

        public override void OnWlanEvent(EventArgs.WlanEventArgs eventArgs)
        {
            EventDispatcher.OnWlanEvent(eventArgs);
        }

        public override void OnExiting()
        {
            EventDispatcher.OnExiting();
        }
    }
}
