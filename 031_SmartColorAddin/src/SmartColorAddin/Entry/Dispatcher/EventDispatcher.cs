/*
 * Routes host events to SmartColorManagerAgent actions that update or resync monitor color.
 * Registry changes are split between the color-profile association key and every other key, and
 * changes to other keys are rate-limited. Arrival and removal of one device GUID, session logon
 * and two power triggers each start a sync. The public static _isTriggeringDeviceChangeEvent flag
 * links the handlers: once that device sends any event, power events are ignored until
 * SetTriggeringDeviceChangeEvent(false) is called, and nothing in this class clears it. None of
 * the shared static fields are locked.
 */
using Evritra.VantageService.Utilities.EventHub.EventArgs;
using System;
using SmartColorAddin.ContractHandlers;

namespace SmartColorAddin.Entry.Dispatcher
{
    public static class EventDispatcher
    {

        /// <summary>
        /// Lets other code set or clear the flag that makes OnPowerEvent skip events.
        /// </summary>
        public static void SetTriggeringDeviceChangeEvent(bool status)
        {
            _isTriggeringDeviceChangeEvent = status;
        }

        public static void OnCustomEvents(Event @event)
        {
            LogUtil.Logger.Info("Receive CustomEvent, Name: " + @event.Name + ", EventArgs: " + @event.EventArgs);
            // The two name checks are independent, case-sensitive comparisons; an event that
            // matches neither is only logged.
            if(@event.Name == "PowerStatusChangeEvent")
            {
                ContractHandlers.SmartColorManagerAgent.GetInstance().ACDCChange(@event);
            }

            if(@event.Name == "UnloadBaiyingEvent")
            {
                SmartColorResponder.Uninstall();
            }
        }

        public static void OnAppxDeploymentEvent(AppxDeploymentEventArgs eventArgs)
        {
        }

        /// <summary>
        /// Set to true by OnDeviceChange for the watched device and never reset within this class.
        /// </summary>
        public static bool _isTriggeringDeviceChangeEvent = false;

        /// <summary>
        /// Starting at MinValue makes the first ACM/HDR registry change always pass the interval
        /// check.
        /// </summary>
        static DateTime _lastCallACMHDRTime = DateTime.MinValue;
        /// <summary>
        /// Minimum gap, in milliseconds, between two accepted ACM/HDR syncs.
        /// </summary>
        static int _timeACMHDRInterval = 100;
        public static void OnRegistryChange(RegistryChangeEventArgs eventArgs)
        {
            // Exact, case-sensitive comparison against an uppercase full key path. Any other
            // reported path counts as an ACM/HDR change.
            if (eventArgs.KeyPath == @"HKEY_CURRENT_USER\SOFTWARE\MICROSOFT\WINDOWS NT\CURRENTVERSION\ICM\PROFILEASSOCIATIONS")
            {
                LogUtil.Logger.Info("On RegistryChange -> Internal ColorProfile Change!");
                ContractHandlers.SmartColorManagerAgent.GetInstance().InternalMonitorColorProfileChange();
            }
            else
            {
                LogUtil.Logger.Info("[YogaMonitor] On RegistryChange -> ACM/HDR Change!");

                var time = DateTime.Now;
                // Changes closer than 100 ms to the last accepted one are dropped, not deferred.
                // Example: changes at 0, 40 and 120 ms start syncs at 0 and 120 ms only, since 40
                // - 0 < 100 and 120 - 0 >= 100.
                if ((time - _lastCallACMHDRTime).TotalMilliseconds >= _timeACMHDRInterval)
                {
                    _lastCallACMHDRTime = time;
                    LogUtil.Logger.Info($"[YogaMonitor] Start Recovery P3 from ACM/HDR change for Yoga Monitor");
                    ContractHandlers.SmartColorManagerAgent.GetInstance().OnMultipleMonitorColorSync((int)AddinArrivalDetectionEventEnum.ACM, false);
                }
            }

        }

        public static void OnProcMonEvent(ProcessMonitorEventArgs eventArgs)
        {
        }

        public static void OnDeviceChange(DeviceChangeEventArgs eventArgs)
        {
            // Only this device GUID is handled. Lowercasing the string makes the match independent
            // of the case that ToString produces.
            if(eventArgs.DeviceGuid.ToString().ToLower() == "e6f07b5f-ee97-4a90-b076-33f57bf4eaa7")
            {
                // The flag is set before the trigger checks, so any event from this device, not
                // only arrival or removal, blocks later power events.
                _isTriggeringDeviceChangeEvent = true;
                if(eventArgs.Trigger == DeviceChangeEventArgs.DeviceChangeType.Arrival)
                {
                    LogUtil.Logger.Info($"[YogaMonitor] YogaMonitor arrival");
                    ContractHandlers.SmartColorManagerAgent.GetInstance().OnMultipleMonitorColorSync((int)AddinArrivalDetectionEventEnum.Arrival, true);
                }
                if(eventArgs.Trigger == DeviceChangeEventArgs.DeviceChangeType.Removal)
                {
                    LogUtil.Logger.Info($"[YogaMonitor] YogaMonitor leave");
                    ContractHandlers.SmartColorManagerAgent.GetInstance().OnMultipleMonitorColorSync((int)AddinArrivalDetectionEventEnum.Leave, true);
                }
            }
        }

        public static void OnNetworkChange(NetworkChangeEventArgs eventArgs)
        {
        }

        public static void OnPowerEvent(PowerEventArgs eventArgs)
        {
            if(_isTriggeringDeviceChangeEvent == true)
            {
                LogUtil.Logger.Info($"[YogaMonitor] Current is triggering DeviceEvent, ignore this event");
                return ;
            }

            // Only Suspended and UserPresent are acted on; other power triggers are ignored.
            if (eventArgs.Trigger == PowerTrigger.Suspended || eventArgs.Trigger == PowerTrigger.UserPresent)
            {
                LogUtil.Logger.Info($"[YogaMonitor] OnPowerEvent! S3/S4");
                ContractHandlers.SmartColorManagerAgent.GetInstance().OnMultipleMonitorColorSync((int)AddinArrivalDetectionEventEnum.PowerEvent, false);
            }
        }

        public static void OnSchedulerEvent(ScheduleEventArgs eventArgs)
        {
        }

        public static void OnSessionChange(SessionChangeEventArgs eventArgs)
        {
            // Only logon starts a sync; other session changes are ignored.
            if (eventArgs.Trigger == SessionChangeTrigger.SessionLogon)
            {
                LogUtil.Logger.Info($"[YogaMonitor] OnSessionChange");
                ContractHandlers.SmartColorManagerAgent.GetInstance().OnMultipleMonitorColorSync((int)AddinArrivalDetectionEventEnum.Login, true);
            }
        }

        public static void OnWlanEvent(WlanEventArgs eventArgs)
        {
        }

    }
}
