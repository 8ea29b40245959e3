/*
 * Reacts to host system events for the panel features. Custom and deployment events uninstall the
 * attention agent. Registry changes forward a mode value and re-apply a gamut type from
 * per-monitor color settings. Power and session events restore the Esport state and report AC or
 * DC power. Whether the machine supports the Yoga monitor is read once in the static constructor
 * and, when true, suppresses all registry handling; handlers keep no state beyond that flag.
 */
using Evritra.VantageService.Utilities.EventHub.EventArgs;
using static Evritra.VantageService.Utilities.EventHub.EventArgs.ProcessMonitorEventArgs;
using SmartPanelAddin.ContractHandlers;
using Evritra.VantageService.Utilities.LogUtil;
using System;
using System.Windows.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Microsoft.Win32;
using System.Threading;

namespace SmartPanelAddin.Entry.Dispatcher
{
    public static class EventDispatcher
    {
        public static void OnCustomEvents(Evritra.VantageService.Utilities.EventHub.EventArgs.Event @event)
        {
            // The name must match exactly, since string equality here is ordinal and
            // case-sensitive.
            if (@event.Name == "UnloadBaiyingEvent")
            {
                Logger.Info("Event: Baiying Uninstall");
                SmartAttentionAgent.Instance.Uninstall();
            }
        }

        public static void OnAppxDeploymentEvent(Evritra.VantageService.Utilities.EventHub.EventArgs.AppxDeploymentEventArgs eventArgs)
        {
            if (eventArgs.Trigger == AppxDeploymentTrigger.Uninstall)
            {
                Logger.Info("Event: Vantage Uninstall");
                SmartAttentionAgent.Instance.Uninstall();
            }
        }

        /// <summary>
        /// Set once by the static constructor before any handler in the class runs, and not changed
        /// afterwards.
        /// </summary>
        private static bool bIsYogaMonitorMachine;
        /// <summary>
        /// Opened under HKEY_LOCAL_MACHINE, where each subkey is read as one monitor's color
        /// settings.
        /// </summary>
        private const string ACMRegistryPath = @"SYSTEM\\CurrentControlSet\\Control\\GraphicsDrivers\\MonitorDataStore";


        static EventDispatcher()
        {
            bIsYogaMonitorMachine = TconColorResponder.GetIfSupportYogaMonitor();
            Logger.Info("The PC Which Support Yoga Monitor? " + (bIsYogaMonitorMachine ? "Yes" : "No"));
        }

        public static void OnRegistryChange(Evritra.VantageService.Utilities.EventHub.EventArgs.RegistryChangeEventArgs eventArgs)
        {
            // On Yoga-monitor machines nothing below runs, including the mode forwarding and the
            // gamut re-apply.
            if (bIsYogaMonitorMachine)
            {
                Logger.Info("YogaMonitor Machine, need not trigger reg event");
                return;
            }

            Logger.Info("Registry Event Receive! RegValue: " + eventArgs.ValueName + ", OldValue: " + eventArgs.OldValue + ", NewValue: " + eventArgs.NewValue);
            // Whenever the changed value is named Mode, its new value is forwarded to
            // AfterModeChange, "0" included.
            if (eventArgs.ValueName == "Mode")
            {
                if (eventArgs.NewValue == "0")
                {
                    Logger.Info("YMC New value is 0, return");
                }
                SmartAttentionAgent.Instance.AfterModeChange(eventArgs.NewValue);
            }

            Logger.Info("Event: RegistryChange KeyPath: " + eventArgs.KeyPath);
            // The monitor scan runs for every registry event that gets this far, whatever value
            // changed. A missing store key ends the handler without logging.
            using (var regKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(ACMRegistryPath))
            {
                if(regKey == null)
                {
                    return;
                }
                string[] SubKeyNames = regKey.GetSubKeyNames();
                Logger.Info("Registry.LocalMachine.OpenSubKey");
                foreach (string SubKeyName in SubKeyNames)
                {
                    using (var subregKey = regKey.OpenSubKey(SubKeyName))
                    {
                        Logger.Info("OnRegistryChange SubKeyname: " + SubKeyName);
                        if (subregKey != null)
                        {
                            // AdvancedColorEnabled wins over AutoColorManagementEnabled when
                            // present, and 0 is used when neither exists. Example:
                            // AdvancedColorEnabled 0 with AutoColorManagementEnabled 1 gives 0, so
                            // no gamut is set.
                            ulong resultAdvancedValue = 0;
                            object tempAdvancedValue = subregKey.GetValue("AdvancedColorEnabled");
                            object tempAutoColorValue = subregKey.GetValue("AutoColorManagementEnabled");
                            if (tempAdvancedValue != null)
                            {
                                resultAdvancedValue = Convert.ToUInt64(tempAdvancedValue);
                            }
                            else if (tempAutoColorValue != null)
                            {
                                resultAdvancedValue = Convert.ToUInt64(tempAutoColorValue);
                            }
                            // Convert.ToUInt64 returns 0 for a null object, so a missing
                            // AutoColorManagementSupported value counts as unsupported instead of
                            // throwing.
                            ulong resultSuportdValue = Convert.ToUInt64(subregKey.GetValue("AutoColorManagementSupported"));
                            Logger.Info("resultAdvancedValue: " + resultAdvancedValue.ToString());
                            Logger.Info("resultSuportdValue: " + resultSuportdValue.ToString());
                            // Each monitor with both values equal to 1 triggers its own
                            // SetGamutType(1) call, so several qualifying monitors set it several
                            // times.
                            if (resultAdvancedValue == 1 && resultSuportdValue == 1)
                            {
                                int tconGamutType = 1;
                                Logger.Info("On Receive ACM Change, TconAgent.SetGamutType: " + tconGamutType.ToString());
                                int ret = Convert.ToInt32(TconAgent.SetGamutType((ulong)tconGamutType));
                            }
                        }
                    }
                }
            }
        }

        public static void OnProcMonEvent(Evritra.VantageService.Utilities.EventHub.EventArgs.ProcessMonitorEventArgs eventArgs)
        {

        }

        public static void OnDeviceChange(Evritra.VantageService.Utilities.EventHub.EventArgs.DeviceChangeEventArgs eventArgs)
        {

        }

        public static void OnNetworkChange(Evritra.VantageService.Utilities.EventHub.EventArgs.NetworkChangeEventArgs eventArgs)
        {

        }

        public static void OnPowerEvent(Evritra.VantageService.Utilities.EventHub.EventArgs.PowerEventArgs eventArgs)
        {
            // Runs for every power event before the trigger is checked, not only for power status
            // changes.
            TconResponder.RecoveryEsportStatusOnSessionLogon();
            if (eventArgs.Trigger == PowerTrigger.PowerStatusChange)
            {
                // SystemInformation.PowerStatus reads the current state at handling time rather
                // than anything carried in the event. An Unknown line status is logged as an error
                // and nothing is forwarded.
                PowerStatus ps = SystemInformation.PowerStatus;
                if (ps.PowerLineStatus == PowerLineStatus.Online)
                {
                    Logger.Info("Power Mode Change! Current: AC");
                    SmartAttentionAgent.Instance.AfterPowerChange(PowerMode.ACmode);
                }
                else if (ps.PowerLineStatus == PowerLineStatus.Offline)
                {
                    Logger.Info("Power Mode Change! Current: DC");
                    SmartAttentionAgent.Instance.AfterPowerChange(PowerMode.DCmode);
                }
                else
                {
                    Logger.Error("Error!!! Unknown Power Status");
                }
            }
        }

        public static void OnSchedulerEvent(Evritra.VantageService.Utilities.EventHub.EventArgs.ScheduleEventArgs eventArgs)
        {

        }

        public static void OnSessionChange(Evritra.VantageService.Utilities.EventHub.EventArgs.SessionChangeEventArgs eventArgs)
        {
            // Logon notifies the attention agent first and then restores the Esport state. Unlock
            // only restores the Esport state, and other triggers are ignored.
            if (eventArgs.Trigger == SessionChangeTrigger.SessionLogon)
            {
                Logger.Info("Event: SessionLogon");
                SmartAttentionAgent.Instance.AfterSessionLogon();

                TconResponder.RecoveryEsportStatusOnSessionLogon();
            }

            if (eventArgs.Trigger == SessionChangeTrigger.SessionUnlock)
            {
                Logger.Info("Event: SessionUnlock");
                TconResponder.RecoveryEsportStatusOnSessionLogon();
            }
        }

        public static void OnWlanEvent(Evritra.VantageService.Utilities.EventHub.EventArgs.WlanEventArgs eventArgs)
        {

        }


        public static void OnExiting()
        {

        }
    }
}
