/*
 * Reacts to host events by calling into the shared ScenarioAgent instance. Uninstall runs on
 * either a custom UnloadBaiyingEvent or an appx uninstall, a custom PowerStatusChangeEvent
 * triggers power change handling, and a session logon calls AfterSessionLogon. Registry changes
 * are copied to other add-in settings only while dispatch is supported and not in progress.
 * Process, device, network, power, scheduler and WLAN events are accepted with no action.
 */
using Evritra.VantageService.Utilities.EventHub.EventArgs;
using Evritra.VantageService.Utilities.LogUtil;
using SmartScenarioAddin.ContractHandlers;
using System;
using Microsoft.Win32;

namespace SmartScenarioAddin.Entry.Dispatcher
{
    public static class EventDispatcher
    {
        public static void OnCustomEvents(Event @event)
        {
            if (@event.Name == "UnloadBaiyingEvent")
            {
                ScenarioAgent.Instance.Uninstall();
            }
            else if (@event.Name == "PowerStatusChangeEvent")
            {
                ScenarioAgent.Instance.TriggerPowerChangeEvent();
            }
            // Logged after the branch runs, for every event name whether matched or not; an
            // exception from Uninstall or TriggerPowerChangeEvent skips this line.
            Logger.Info("Custom Event: " + @event.Name);
        }
        public static void OnAppxDeploymentEvent(Evritra.VantageService.Utilities.EventHub.EventArgs.AppxDeploymentEventArgs eventArgs)
        {
            if (eventArgs.Trigger == AppxDeploymentTrigger.Uninstalled)
            {
                Logger.Info("Event: Uninstall");
                ScenarioAgent.Instance.Uninstall();
            }
        }

        public static void OnRegistryChange(Evritra.VantageService.Utilities.EventHub.EventArgs.RegistryChangeEventArgs eventArgs)
        {
            // Both log lines are written before any check, so changes are logged even when nothing
            // is saved.
            Logger.Info("Event: RegistryChange: " + eventArgs.ValueName);
            Logger.Info("OldValue: "+eventArgs.OldValue+", NewValue: "+eventArgs.NewValue);
            if (ScenarioAgent.Instance.IsSupportDispatch)
            {
                // While _isDispatch is set, no change is saved, whichever value changed.
                if (ScenarioAgent.Instance._isDispatch)
                {
                    Logger.Info("In Dispatch, Do not SaveOtherAddinSetting");
                }
                else
                {
                    if (eventArgs.ValueName == "SuperResolutionStatus")
                    {
                        // Saved only when the old and new values map to different results, and the
                        // mapped value is stored rather than the raw one; if both map to the same
                        // result, nothing is saved.
                        if(ScenarioAgent.Instance.SRMapping(eventArgs.OldValue) != ScenarioAgent.Instance.SRMapping(eventArgs.NewValue))
                           ScenarioAgent.Instance.SaveOtherAddinSetting(eventArgs.KeyPath, eventArgs.ValueName, ScenarioAgent.Instance.SRMapping(eventArgs.NewValue));
                    }
                    else if (eventArgs.ValueName == "user_current_scenery")
                    {
                        if (ScenarioAgent.Instance.IsXrite())
                            ScenarioAgent.Instance.SaveOtherAddinSetting(eventArgs.KeyPath, eventArgs.ValueName, eventArgs.NewValue);
                    }
                    else
                    {
                        // Any other value name is saved with its raw new value.
                        ScenarioAgent.Instance.SaveOtherAddinSetting(eventArgs.KeyPath, eventArgs.ValueName, eventArgs.NewValue);
                    }
                }
            }
        }

        public static void OnProcMonEvent(Evritra.VantageService.Utilities.EventHub.EventArgs.ProcessMonitorEventArgs eventArgs)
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
            if (eventArgs.Trigger == SessionChangeTrigger.SessionLogon)
            {
                Logger.Info("Event: SessionLogon");
                ScenarioAgent.Instance.AfterSessionLogon();
            }
        }

        public static void OnWlanEvent(WlanEventArgs eventArgs)
        {

        }
    }
}
