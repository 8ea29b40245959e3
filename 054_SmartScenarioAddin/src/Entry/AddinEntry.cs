/*
 * Receives every request and system event the host hands to the add-in and passes each one
 * straight to a static dispatcher. Requests go to RequestDispatcher, which returns the response,
 * and events go to EventDispatcher, which acts on a few of them. The class keeps no state of its
 * own, so any shared state sits behind ScenarioAgent.Instance inside the dispatchers.
 */
using Evritra.VantageService.Utilities.Addin;
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.EventHub.EventArgs;
using Evritra.VantageService.Utilities.LogUtil;
using SmartScenarioAddin.ContractHandlers;
using SmartScenarioAddin.Entry.Dispatcher;
using System;
using System.ComponentModel.Composition;
using System.Security.Cryptography;
using Microsoft.Win32;


namespace SmartScenarioAddin.Entry
{
    /// <summary>
    /// MEF export under the IAddin contract type; without it, a composition container looking for
    /// that type would not find this class.
    /// </summary>
    [Export(typeof(GarneVel.Addin.IAddin))]
    public class AddinEntry : AddinBase
    {
        public override string Name => "SmartScenarioAddin";

        /// <summary>
        /// The progress callback is passed through untouched, so a handler can send interim
        /// responses before the final one is returned.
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

        public override void OnCustomEvents(Evritra.VantageService.Utilities.EventHub.EventArgs.Event e)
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
    }
}
