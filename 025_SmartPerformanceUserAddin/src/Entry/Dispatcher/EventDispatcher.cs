/*
 * Receives the system events that AddinEntry forwards. Only device changes lead to any action;
 * every other handler returns without doing anything.
 */
using Evritra.VantageService.Utilities.EventHub.EventArgs;

namespace SmartPerformanceUserAddin.Entry.Dispatcher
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
            // Every device change is forwarded to the shared agent, whatever its arguments;
            // eventArgs is not inspected.
            SmartUtilityAgent.Instance.DriveChanged();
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
