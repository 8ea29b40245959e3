/*
 * Reacts to host events for the battery widget. Session changes record the host path in the
 * registry and may start the widget host process. Custom events go to a running host over RPC, and
 * messaging notifications start the host when it is not running. Most event kinds are received and
 * ignored. A current-user setting, falling back to local widget settings, decides whether to
 * launch. A process status lookup, where 0 means running, decides whether the host is up.
 */
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.EventHub.EventArgs;
using System;
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.SerializeUtil;
using WidgetShared;
using WidgetShared.Model;
using WidgetShared.Utilities;

namespace QuabeTec.Entry.Dispatcher
{
    public static class EventDispatcher
    {
        /// <summary>
        /// handle all custom event
        /// </summary>
        /// <param name="event"></param>        
        public static void OnCustomEvents(Event @event)
        {
            // The custom event's name and its EventArgs string are forwarded as they are, and the
            // name selects the path taken in ForwardEventToWidgetHost.
            ForwardEventToWidgetHost(@event.Name, @event.EventArgs);
        }
        /// <summary>
        /// This and the other empty handlers take no action for their event kind.
        /// </summary>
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

        /// <summary>
        /// On this delayed path, logon only records the host path. Unlock only notifies a running
        /// host with the event name SessionUnlock and no payload. Other triggers do nothing.
        /// </summary>
        public static void OnSessionChange(SessionChangeEventArgs eventArgs)
        {
            if (eventArgs.Trigger == SessionChangeTrigger.SessionLogon)
            {
                RegForAmoHelper.RecordHostPathInReg();
            }
            else if (eventArgs.Trigger == SessionChangeTrigger.SessionUnlock)
            {
                ForwardEventToWidgetHost(SessionChangeTrigger.SessionUnlock.ToString(), null);
            }
        }

        /// <summary>
        /// Runs for every undelayed session change. The host path is recorded first, whatever the
        /// trigger, and only logon and unlock can then lead to a launch.
        /// </summary>
        public static void OnUnDelayedSessionChange(SessionChangeEventArgs eventArgs)
        {
            // record host path in reg
            RegForAmoHelper.RecordHostPathInReg();

            // These defaults keep any trigger other than logon or unlock from launching, and leave
            // the startup argument empty.
            bool needLaunchWidget = false;
            string startUpEnv = string.Empty;
            if (eventArgs.Trigger == SessionChangeTrigger.SessionLogon)
            {
                needLaunchWidget = NeedLaunchWidget();
                LogUtil.Logger.Info($"OnUnDelayedSessionChange SessionLogon, needLaunchWidget: {needLaunchWidget}");
                startUpEnv = "--StartInSessionLogon";
            }
            else if (eventArgs.Trigger == SessionChangeTrigger.SessionUnlock)
            {
                needLaunchWidget = NeedLaunchWidget();
                LogUtil.Logger.Info($"OnUnDelayedSessionChange SessionUnlock, needLaunchWidget: {needLaunchWidget}");
                startUpEnv = "--StartInSessionUnlock";
            }

            // The host is started only when settings ask for it and no process is found, so an
            // unlock while the host is running starts nothing.
            if (needLaunchWidget && WidgetProcessNotExist())
            {
                ProcessUtil.LaunchWidget(startUpEnv, eventArgs.Trigger.ToString());
            }
        }

        public static void OnWlanEvent(WlanEventArgs eventArgs)
        {
        }

        /// <summary>
        /// An exact, case-sensitive Enable in the current-user startup setting wins; otherwise the
        /// local widget settings decide. Any exception is logged and yields false, so a failed read
        /// never launches the widget.
        /// </summary>
        private static bool NeedLaunchWidget()
        {
            bool needLaunchWidget = false;
            try
            {
                string oldRunAtStartUpString = Evritra.VantageService.Utilities.Addin.AddinSetting.CurrentUser.Read(AddinConstant.StartUpKey);
                if (!string.IsNullOrEmpty(oldRunAtStartUpString) && oldRunAtStartUpString.Equals("Enable"))
                {
                    needLaunchWidget = true;
                }
                else
                {
                    ILocalSettingsManager localSettings = new LocalSettingsManager();
                    needLaunchWidget = localSettings.IsWidgetEnabled();
                }
            }
            catch (Exception e)
            {
                LogUtil.Logger.Error($"Judge if Need Launch Widget By LastStatus failed error: {e.Message}");
            }
            return needLaunchWidget;
        }

        /// <summary>
        /// A status of 0 counts as running, as in ForwardEventToWidgetHost, and any other value is
        /// reported as not existing.
        /// </summary>
        private static bool WidgetProcessNotExist()
        {
            string widgetHostExePath = PathUtil.GetWidgetHostExePath();
            int widgetHostStatus = ProcessUtil.GetProcessStatusByName(PathUtil.GetHostName(), widgetHostExePath);
            LogUtil.Logger.Info($"WidgetProcessNotExist, widget process is already running?: {widgetHostStatus}");
            return widgetHostStatus != 0;
        }

        /// <summary>
        /// Only the messaging notification event gets special handling. Its arguments are cleaned,
        /// then sent to a running host or passed on the command line of a newly started host. Every
        /// other event name goes to the host over RPC with its payload untouched. Exceptions are
        /// logged and swallowed, so callers never see a failure.
        /// </summary>
        private static void ForwardEventToWidgetHost(string eventName, string payload)
        {
            try
            {
                if (eventName == "BatteryWidgetAddin_MessagingNotification")
                {
                    string widgetHostExePath = PathUtil.GetWidgetHostExePath();
                    MessagingNotification messagingNotification = Serialization<MessagingNotification>.FromJson(payload);
                    // A leading PARAM? in any letter case is cut by removing exactly six
                    // characters, so param?id=7 becomes id=7. Null payload or null arguments skip
                    // this step.
                    if (messagingNotification?.NotificationArguments?.StartsWith("PARAM?", StringComparison.InvariantCultureIgnoreCase) == true)
                    {
                        messagingNotification.NotificationArguments = messagingNotification.NotificationArguments.Remove(0, 6);
                    }

                    if (ProcessUtil.GetProcessStatusByName(PathUtil.GetHostName(), widgetHostExePath) == 0)
                    {
                        string response = WidgetHostRpcClientHelper.SendContractToHost(AddinConstant.ContractForCustomerEvent, eventName, messagingNotification?.NotificationArguments);
                        LogUtil.Logger.Info($"ForwardEventToWidgetHost {eventName}-{payload} response: {response}");
                    }
                    else
                    {
                        // With entry X and AMO active, the arguments become
                        // --StartByToastNotification --entry X --AMO --msgNotificationArgs "id=7".
                        string widgetExeDir = PathUtil.GetWidgetHostDir();
                        LogUtil.Logger.Info($"begin to restart BatteryWidgetHost by status record");
                        string entry = Evritra.VantageService.Utilities.Addin.AddinSetting.CurrentUser.Read(AddinConstant.WidgetCurrentEntry);
                        string para = "--StartByToastNotification";
                        // Only a missing setting falls back to DefaultEntry; an empty string is
                        // passed on as it is.
                        if (entry == null) entry = AddinConstant.DefaultEntry;
                        para = $"{para} --entry {entry}";
                        if (AmoAgent.GetInstance().IsAmo)
                            para += " --AMO";
                        // Double quotes are removed from the arguments so they stay one quoted
                        // command-line token.
                        para = $"{para} --msgNotificationArgs \"{messagingNotification?.NotificationArguments?.Replace("\"", string.Empty)}\"";
                        var result = ProcessUtil.StartProcess(widgetExeDir, widgetHostExePath, para);
                        if (!result)
                        {
                            LogUtil.Logger.Error($"restart BatteryWidgetHost by status record failed.");
                        }
                    }
                }
                else
                {
                    string response = WidgetHostRpcClientHelper.SendContractToHost(AddinConstant.ContractForCustomerEvent, eventName,
                        payload);
                    LogUtil.Logger.Info($"ForwardEventToWidgetHost {eventName}-{payload} response: {response}");
                }
            }
            catch (Exception e)
            {
                LogUtil.Logger.Error($"ForwardEventToWidgetHost error, eventName: {eventName}, payload: {payload}, error: {e.Message}");
            }
        }
    }
}
