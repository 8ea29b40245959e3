/*
 * Exported through MEF as an add-in and started by the host, this class sets up its subsystems in
 * the constructor and then receives contract requests and system notifications. Requests are
 * logged, tagged with the caller's client id on BleDevicesManager, and passed to
 * RequestDispatcher. Session, scheduler, power and WLAN callbacks translate host triggers into
 * custom events, BLE advertising state-machine triggers, metrics calls, update runs or WLAN
 * monitor start and stop. WlanInfoMonitor is started at construction and on each WLAN connect, and
 * stopped on disconnect and when the host exits.
 */
using GarneVel.Addin;
using GarneVel.CoreAddin.ContractHandlers.AddinSettingContract.LocalSettings;
using GarneVel.CoreAddin.ContractHandlers.BleDeviceContract;
using GarneVel.CoreAddin.ContractHandlers.OOBEContract;
using GarneVel.CoreAddin.ContractHandlers.UpdateOffline;
using GarneVel.CoreAddin.ContractHandlers.UpdateOffline.Utilities;
using GarneVel.CoreAddin.ContractHandlers.WlanInfoContract;
using GarneVel.CoreAddin.CustomEvents;
using GarneVel.CoreAddin.CustomEvents.BleAdsChangeEvent;
using GarneVel.CoreAddin.CustomEvents.BleAdsChangeEvent.FSM;
using GarneVel.CoreAddin.CustomEvents.IdleEvent;
using GarneVel.CoreAddin.Metrics;
using Evritra.VantageService.Utilities.Addin;
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.EventHub;
using Evritra.VantageService.Utilities.EventHub.EventArgs;
using Evritra.VantageService.Utilities.LogUtil;
using Evritra.VantageService.Utilities.SerializeUtil;
using System;
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using Vanara.PInvoke;

namespace GarneVel.CoreAddin.Entry
{
    /// <summary>
    /// MEF composition exports this class under the IAddin contract, so a host importing IAddin
    /// creates it through the parameterless constructor.
    /// </summary>
    [Export(typeof(IAddin))]
    public class AddinEntry : AddinBase
    {
        public AddinEntry()
        {
            // The settings database is set up before any other start-up step; an exception from
            // any call in this constructor propagates out, and no add-in instance is produced.
            LocalSettingsDb.Setup();
            CustomEvents.CustomEvents.Instance.Start();
            OOBETimeCountAgent.StartCounting();
            LinkFileHelper.InitLinkFiles();
            // Folder validation runs on the thread pool and is not awaited, so construction
            // continues at once and the constructor never sees its exceptions.
            Task.Run(WebAppValidator.ValidateAllFoldersForInstalledClients);
            _bleDevicesManager = BleDevicesManager.Instance;
            // The state machine gets its start-up handling here; after that, its triggers come
            // from Fire calls in OnPowerEvent.
            BleAdsFsm.Instance.HandleSwitchState();
            IdleMonitor.Subscribe();
            WlanInfoMonitor.Start();
            MetricsAgent.LogUpdateComponents();
        }

        /// <summary>
        /// Static, so subscribers need no instance; it is raised for both logon and unlock with
        /// this instance as sender and empty arguments.
        /// </summary>
        public static event EventHandler SessionLogonUnlockEvent;

        public override string Name => "VantageCoreAddin";

        private readonly BleDevicesManager _bleDevicesManager;

        public override Response HandleRequest(Request req, Action<Response> progressCallback)
        {
            // Serializing the request for the trace log runs on the thread pool, so it does not
            // delay dispatch and the log line may appear after the response.
            Task.Run(() => Logger.Trace($"Handle contract:{req.ToIntentedJson()}"));
            // ClientId is a static value overwritten by every request, whatever its contract, so
            // it holds the id of the most recent caller.
            BleDevicesManager.ClientId = req.ClientId;
            return RequestDispatcher.HandleRequest(req, progressCallback);
        }

        public override void OnSessionChange(SessionChangeEventArgs eventArgs)
        {
            // With null eventArgs the log shows an empty trigger, the base is still called with
            // null, and the switch matches no case.
            Logger.Info($"OnSessionChange: Trigger: {eventArgs?.Trigger.ToString()}");
            base.OnSessionChange(eventArgs);
            switch (eventArgs?.Trigger)
            {
                case SessionChangeTrigger.SessionUnlock:
                case SessionChangeTrigger.SessionLogon:
                    // Subscribers run synchronously; an exception from one stops the metrics call
                    // below and leaves this method.
                    SessionLogonUnlockEvent?.Invoke(this, EventArgs.Empty);
                    MetricsAgent.LogDotNetFrameworkVersion();
                    break;
            }
        }

        public override void OnSchedulerEvent(ScheduleEventArgs eventArgs)
        {
            Logger.Info($"OnSchedulerEvent: Trigger: {eventArgs?.TaskName}");
            // Task names are compared exactly and case-sensitively; any other name is logged and
            // ignored.
            switch (eventArgs?.TaskName)
            {
                case "VantageCoreAddinWeekScheduleTask":
                    UpdateScheduler.Trigger();
                    break;
                case "VantageCoreAddinDailyScheduleTask":
                    MetricsAgent.LogUpdateComponents();
                    break;
            }
        }

        public override void OnPowerEvent(PowerEventArgs eventArgs)
        {
            Logger.Info($"OnPowerEvent: Trigger: {eventArgs?.Trigger.ToString()}");
            switch (eventArgs?.Trigger)
            {
                // The custom event is broadcast before the AC line is queried, so it fires even
                // when the status query fails.
                case PowerTrigger.WmPowerSettingChange:
                    EventHelper.FireCustomEvent(new Event
                    {
                        Name = "PowerStatusChangeEvent"
                    });
                    // When the query fails, or the line status is neither offline nor online, no
                    // state-machine trigger is fired.
                    if (Kernel32.GetSystemPowerStatus(out var powerStatus))
                    {
                        if(powerStatus.ACLineStatus == Kernel32.AC_STATUS.AC_OFFLINE)
                        {
                            BleAdsFsm.Instance.Fire(PowerStateTriggers.Drain);
                        }
                        else if (powerStatus.ACLineStatus == Kernel32.AC_STATUS.AC_ONLINE)
                        {
                            BleAdsFsm.Instance.Fire(PowerStateTriggers.Charge);
                        }
                    }
                    break;
                case PowerTrigger.WmPowerSettingWakeUp:
                    // Wake-up maps to Resume, host sleep to LowPower, and quiet-idle exit to
                    // Sleep, as the cases below show.
                    BleAdsFsm.Instance.Fire(SleepStateTriggers.Resume);
                    MetricsAgent.LogDotNetFrameworkVersion();
                    break;
                case PowerTrigger.WmPowerSettingSleep:
                    BleAdsFsm.Instance.Fire(PowerStateTriggers.LowPower);
                    break;
                case PowerTrigger.PowSettingQsIdleExit:
                    BleAdsFsm.Instance.Fire(SleepStateTriggers.Sleep);
                    break;
                case PowerTrigger.PbtApmStatusChange:
                    // eventArgs is not null here because the switch matched a trigger, so the
                    // whole argument object is forwarded as JSON.
                    EventHelper.FireCustomEvent(new Event
                    {
                        Name = "SystemResumeEvent",
                        EventArgs = eventArgs.ToJson()
                    });
                    break;
            }
        }

        public override void OnWlanEvent(WlanEventArgs eventArgs)
        {
            // The conditional gives a nullable trigger, so null eventArgs logs empty text instead
            // of throwing.
            Logger.Info($"OnWlanEvent: Trigger: {(eventArgs == null ? (WlanEventTrigger?) null : eventArgs.Trigger)}");
            switch (eventArgs?.Trigger)
            {
                case WlanEventTrigger.Connected:
                    WlanInfoMonitor.Start();
                    MetricsAgent.LogDotNetFrameworkVersion();
                    break;
                case WlanEventTrigger.Disconnected:
                    WlanInfoMonitor.Stop();
                    MetricsAgent.LogDotNetFrameworkVersion();
                    break;
            }
        }

        public override void OnExiting()
        {
            // Stops the WLAN monitor that the constructor and Connected events start.
            WlanInfoMonitor.Stop();
        }
    }
}
