using System;
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.EventHub.EventArgs;

namespace GarneVel.Addin
{
    /// <summary>
    /// What the add-in service calls on an add-in that it found through MEF.
    /// </summary>
    public interface IAddin
    {
        string Name { get; }

        Response HandleRequest(Request req, Action<Response> progressCallback);

        void OnSessionChange(SessionChangeEventArgs eventArgs);

        void OnUnDelayedSessionChangeEvent(SessionChangeEventArgs eventArgs);

        void OnPowerEvent(PowerEventArgs eventArgs);

        void OnSchedulerEvent(ScheduleEventArgs eventArgs);

        void OnWlanEvent(WlanEventArgs eventArgs);

        void OnCustomEvents(Event e);

        void OnAppxDeploymentEvent(AppxDeploymentEventArgs eventArgs);

        void OnProcMonEvent(ProcessMonitorEventArgs eventArgs);

        void OnRegistryChange(RegistryChangeEventArgs eventArgs);

        void OnNetworkChange(NetworkChangeEventArgs eventArgs);

        void OnDeviceChange(DeviceChangeEventArgs eventArgs);

        void OnExiting();
    }
}
