using System;
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.EventHub.EventArgs;
using GarneVel.Addin;

namespace Evritra.VantageService.Utilities.Addin
{
    /// <summary>
    /// Base of every add-in: the host callbacks do nothing unless an add-in overrides them.
    /// </summary>
    public abstract class AddinBase : IAddin
    {
        public abstract string Name { get; }

        public abstract Response HandleRequest(Request req, Action<Response> progressCallback);

        public virtual void OnSessionChange(SessionChangeEventArgs eventArgs) { }

        public virtual void OnUnDelayedSessionChangeEvent(SessionChangeEventArgs eventArgs) { }

        public virtual void OnPowerEvent(PowerEventArgs eventArgs) { }

        public virtual void OnSchedulerEvent(ScheduleEventArgs eventArgs) { }

        public virtual void OnWlanEvent(WlanEventArgs eventArgs) { }

        public virtual void OnCustomEvents(Event e) { }

        public virtual void OnAppxDeploymentEvent(AppxDeploymentEventArgs eventArgs) { }

        public virtual void OnProcMonEvent(ProcessMonitorEventArgs eventArgs) { }

        public virtual void OnRegistryChange(RegistryChangeEventArgs eventArgs) { }

        public virtual void OnNetworkChange(NetworkChangeEventArgs eventArgs) { }

        public virtual void OnDeviceChange(DeviceChangeEventArgs eventArgs) { }

        public virtual void OnExiting() { }
    }
}
