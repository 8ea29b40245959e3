/*
 * Publishes adaptive-modes state changes to other components as named custom events with JSON
 * payloads, sent through EventHelper. Power-mode and dispatcher-mode updates share one event name,
 * set a different field of ModeStates, and are sent only while a widget host process runs in this
 * process's session. The smart-scenario, focus and SSID events are always fired.
 */
using System.Diagnostics;
using System.Linq;
using Evritra.VantageService.Utilities.EventHub;
using Evritra.VantageService.Utilities.EventHub.EventArgs;
using BrivoRix.ContractHandlers.Eco;
using BrivoRix.PayloadTypes;
using static Evritra.VantageService.Utilities.LogUtil.Logger;
using BrivoRix.PayloadTypes.V2;
namespace BrivoRix.Entry.Events
{
    public static class CustomEventUtil
    {
        private const string UpdateModesStateEventName = "Evritra.AdaptiveModes.UpdateModesStateEvent";
        private const string SmartScenarioEventName = "Evritra.AdaptiveModes.SmartScenarioEvent";
        private const string FocusStatusChangedName = "Evritra.AdaptiveModes.FocusStatusChanged";
        private const string UpdateSsidProfileEventName = "Evritra.AdaptiveModes.UpdateSsidProfileEvent";
        private const string AddSsidProfileEventName = "Evritra.AdaptiveModes.AddSsidProfileEvent";

        public static void SmartScenarioEvent(SmartScenarioStatus scenario)
        {
            EventHelper.FireCustomEvent(new Event
            {
                Name = SmartScenarioEventName,
                EventArgs = scenario.ToJson()
            });
        }

        public static void UpdatePowerModeEvent(PowerMode mode)
        {
            // When no widget host is found, the update is traced and dropped rather than queued.
            if(!CheckWidgetIsRunning())
            {
                Trace("Channel update Event Power Mode");
                return;
            }

            // Only PowerMode is set; UpdateDispatcherModeEvent sends the same event name with
            // DispatcherMode set instead.
            var payload = new ModeStates
            {
                PowerMode = mode
            }.ToJson();
            Trace("Update Event Power Mode is " + payload);
            EventHelper.FireCustomEvent(new Event
            {
                Name = UpdateModesStateEventName,
                EventArgs = payload
            });
        }

        public static void UpdateDispatcherModeEvent(PowerMode mode)
        {
            if (!CheckWidgetIsRunning())
            {
                Trace("Channel update Event Dispatcher Mode");
                return;
            }

            var payload = new ModeStates
            {
                DispatcherMode = mode
            }.ToJson();
            Trace("Update Event Dispatcher Mode is " + payload);
            EventHelper.FireCustomEvent(new Event
            {
                Name = UpdateModesStateEventName,
                EventArgs = payload
            });
        }

        public static void FocusStatusChanged(bool value)
        {
            var payload = new FocusStatus
            {
                Running = value
            }.ToJson();
            Trace("Update Focus Status Changed is " + payload);
            EventHelper.FireCustomEvent(new Event
            {
                Name = FocusStatusChangedName,
                EventArgs = payload
            });
        }

        public static void UpdateSsidProfileEvent(SafeSsid safeSsid)
        {
            var payload = safeSsid.ToJson();
            Trace("Ssid Safe Status Changed is " + payload);
            EventHelper.FireCustomEvent(new Event
            {
                Name = UpdateSsidProfileEventName,
                EventArgs = payload
            });
        }

        public static void AddSsidProfileEvent(SsidProfile ssidProfile)
        {
            var payload = ssidProfile.ToJson();
            Trace("Add Ssid Profile is " + payload);
            EventHelper.FireCustomEvent(new Event
            {
                Name = AddSsidProfileEventName,
                EventArgs = payload
            });
        }

        /// <summary>
        /// Compares the session of every BatteryWidgetHost and EvritraVelvitorWidgetHost process
        /// with the current process's session. Example: if only EvritraVelvitorWidgetHost runs, and
        /// it runs in another session, the result is false.
        /// </summary>
        private static bool CheckWidgetIsRunning()
        {
            int sessionId;
            // The current process handle is disposed as soon as its session id has been read.
            using (Process current = Process.GetCurrentProcess())
            {
                sessionId = current.SessionId;
            }
            Process[] hosts = Process.GetProcessesByName("BatteryWidgetHost")
                .Concat(Process.GetProcessesByName("EvritraVelvitorWidgetHost")).ToArray();
            try
            {
                return hosts.Any((Process p) => p.SessionId == sessionId);
            }
            finally
            {
                // Every Process object gathered is disposed, whether or not the check finishes
                // normally.
                foreach (Process p in hosts)
                {
                    p.Dispose();
                }
            }
        }
    }
}
