/*
 * Routes events passed on by the add-in entry point. A custom event named
 * "SmartDisplayAddin_MessagingNotification" goes to SmartWirelessAgent. A process-monitor Start or
 * Stop is treated as a net card arrival or removal. It is re-broadcast as a "NetCardStatusChange"
 * custom event with "1" or "0" and also recorded in SmartWirelessAgent. The remaining handlers
 * have empty bodies.
 */
namespace SmartDisplayAddin.Entry.Dispatcher
{
    using Evritra.VantageService.Utilities;
    using Evritra.VantageService.Utilities.EventHub;
    using Evritra.VantageService.Utilities.EventHub.EventArgs;
    using SmartWirelessAddin.ContractHandlers;
    using System;

    public static class EventDispatcher
    {
        /// <summary>
        /// The name is compared with ==, so the match is exact and case-sensitive. Any other custom
        /// event is only logged.
        /// </summary>
        public static void OnCustomEvents(Evritra.VantageService.Utilities.EventHub.EventArgs.Event @event)
        {
            LogUtil.Logger.Info("Receive CustomEvent, Name: " + @event.Name + ", EventArgs: " + @event.EventArgs);
            if (@event.Name == "SmartDisplayAddin_MessagingNotification")
            {
                SmartWirelessAgent.GetInstance().MessagingNotificationEventHandle(@event);
            }
        }

        public static void OnAppxDeploymentEvent(AppxDeploymentEventArgs eventArgs)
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

        /// <summary>
        /// Start maps to arrival ("1", true) and Stop to removal ("0", false). The returns keep
        /// either case from reaching the final log. Any other trigger logs an error and changes no
        /// state.
        /// </summary>
        public static void OnProcMonEvent(ProcessMonitorEventArgs eventArgs)
        {
            LogUtil.Logger.Info("Event: OnProcMonEvent");
            if (eventArgs.Trigger == ProcMonitorTrigger.Start)
            {
                LogUtil.Logger.Info("Event: netcard arrival!");
                Evritra.VantageService.Utilities.EventHub.EventArgs.Event arrivalEvent = new Evritra.VantageService.Utilities.EventHub.EventArgs.Event
                {
                    Name = "NetCardStatusChange",
                    EventArgs = "1"
                };
                LogUtil.Logger.Info("netCardStatusChangeEvent: Name = " + arrivalEvent.Name + ", EventArgs = " + arrivalEvent.EventArgs);
                // The custom event is fired before the agent's net card status is set.
                EventHelper.FireCustomEvent(arrivalEvent);
                SmartWirelessAgent.GetInstance().SetNetCardStatus(true);
                return;
            }
            if (eventArgs.Trigger == ProcMonitorTrigger.Stop)
            {
                LogUtil.Logger.Info("Event: netcard removal!");
                Evritra.VantageService.Utilities.EventHub.EventArgs.Event removalEvent = new Evritra.VantageService.Utilities.EventHub.EventArgs.Event
                {
                    Name = "NetCardStatusChange",
                    EventArgs = "0"
                };
                LogUtil.Logger.Info("netCardStatusChangeEvent: Name = " + removalEvent.Name + ", EventArgs = " + removalEvent.EventArgs);
                EventHelper.FireCustomEvent(removalEvent);
                SmartWirelessAgent.GetInstance().SetNetCardStatus(false);
                return;
            }
            LogUtil.Logger.Info("Error: Unknow Behaviour!");
        }

        public static void OnRegistryChange(RegistryChangeEventArgs eventArgs)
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
