/*
 * Routes host events to add-in behavior. A specific custom event, or a finished package
 * deployment, restores the display settings and removes the config file through Uninstaller. A
 * resume from sleep or a user logon makes the settings agent re-apply its metrics data. All other
 * event kinds are received and ignored.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Evritra.VantageService.Utilities.LogUtil;
using Evritra.VantageService.Utilities.EventHub.EventArgs;
using Evritra.VantageService.Utilities.SerializeUtil;
using PelvaTia.ContractHandlers.Spectrum.Agents;

namespace PelvaTia.Entry.Dispatcher
{
    [ExcludeFromCodeCoverage]
    public static class EventDispatcher
    {
        public static void OnCustomEvents(Evritra.VantageService.Utilities.EventHub.EventArgs.Event e)
        {
            // The name must match exactly, including case; a null event is skipped through the
            // null-conditional.
            if (e?.Name == "UnloadVelvitorEvent")
            {
                LogUtil.Logger.Info(e.ToIntentedJson());
                LogUtil.Logger.Info("UnloadVelvitorEvent");
                // The success flag returned by the uninstall is not checked here.
                Uninstaller.PerformUninstall();
            }
        }

        /// <summary>
        /// Typically an addin would subscribe to this to detect package state changes 
        /// (ex: install->no install) and can clean up things like event subscriptions 
        /// or reset a state. 
        /// </summary>
        /// <param name="eventArgs"></param>
        public static void OnAppxDeploymentEvent(AppxDeploymentEventArgs eventArgs)
        {
            // Any deployment reported with the DeploymentFinished trigger runs the uninstall
            // restore; a null argument is skipped.
            if (eventArgs?.Trigger == AppxDeploymentTrigger.DeploymentFinished)
            {
                Uninstaller.PerformUninstall();
                return;                
            }
        }

        /// <summary>
        /// Registry, process, device, network, scheduler and WLAN events need no action and are
        /// accepted as no-ops.
        /// </summary>
        public static void OnRegistryChange(RegistryChangeEventArgs eventArgs)
        { }

        public static void OnProcMonEvent(ProcessMonitorEventArgs eventArgs)
        { }

        public static void OnDeviceChange(DeviceChangeEventArgs eventArgs)
        { }

        public static void OnNetworkChange(NetworkChangeEventArgs eventArgs)
        { }

        public static void OnPowerEvent(PowerEventArgs eventArgs)
        {
            LogUtil.Logger.Info("OnPowerEvent: " + eventArgs.Trigger.ToString());
            // Only ResumeAutomatic acts; other power triggers are logged and dropped.
            if (eventArgs.Trigger == PowerTrigger.ResumeAutomatic)
            {
                SpectrumSettingsAgent.SetMetricsData();
            }
        }

        public static void OnSchedulerEvent(ScheduleEventArgs eventArgs)
        { }

        public static void OnSessionChange(SessionChangeEventArgs eventArgs)
        {
            LogUtil.Logger.Info("OnSessionChange: " + eventArgs.Trigger.ToString());
            // Only SessionLogon acts; every other session trigger is just logged.
            if (eventArgs.Trigger == SessionChangeTrigger.SessionLogon)
            {
                SpectrumSettingsAgent.SetMetricsData();
            }
        }

        public static void OnWlanEvent(WlanEventArgs eventArgs)
        { }
    }
}
