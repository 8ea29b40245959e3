/*
 * Receives each host event that AddinEntry forwards. Every handler body here is empty, so appx,
 * registry, process, device, network, power, scheduler, session, WLAN and custom events have no
 * effect on the add-in's state or on the metrics it reports.
 */
using Evritra.VantageService.Utilities.EventHub.EventArgs;

namespace SEHeartBeatAddin.Entry.Dispatcher
{
    public static class EventDispatcher
    {
        public static void OnCustomEvents(Event @event)
        {

        }

        public static void OnAppxDeploymentEvent(AppxDeploymentEventArgs eventArgs)
        {

        }

        public static void OnRegistryChange(RegistryChangeEventArgs eventArgs)
        {
        }

        public static void OnProcMonEvent(ProcessMonitorEventArgs eventArgs)
        {
        }


        public static void OnDeviceChange(DeviceChangeEventArgs eventArgs)
        {
        }

        public static void OnNetworkChange(NetworkChangeEventArgs eventArgs)
        {
        }

        public static void OnPowerEvent(PowerEventArgs eventArgs)
        {
        }

        public static void OnSchedulerEvent(ScheduleEventArgs eventArgs)
        {
        }

        public static void OnSessionChange(SessionChangeEventArgs eventArgs)
        {
        }

        public static void OnWlanEvent(WlanEventArgs eventArgs)
        {
        }
    }
}
