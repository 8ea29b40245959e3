using Evritra.VantageService.Utilities.EventHub;
using Evritra.VantageService.Utilities.EventHub.EventArgs;
using GarneVel.CoreAddin.CustomEvents.BleAdsChangeEvent.FSM;
using GarneVel.CoreAddin.CustomEvents.IdleEvent;
using Newtonsoft.Json.Linq;

namespace GarneVel.CoreAddin.CustomEvents
{
    /// <summary>
    /// Publishes the add-in's own state changes as host custom events: "BleAdsChangeEvent"
    /// ({"enabled": bool}) and "IdleEvent" ({"clientId": ...}).
    /// </summary>
    public class CustomEvents
    {
        public static CustomEvents Instance { get; } = new CustomEvents();

        private bool _started;

        public void Start()
        {
            if (_started) return;
            _started = true;
            BleAdsFsm.Instance.AdsStateChanged += (s, enabled) => EventHelper.FireCustomEvent(new Event
            {
                Name = "BleAdsChangeEvent",
                EventArgs = new JObject { ["enabled"] = enabled }.ToString(Newtonsoft.Json.Formatting.None)
            });
            IdleMonitor.Idle += (s, clientId) => EventHelper.FireCustomEvent(new Event
            {
                Name = "IdleEvent",
                EventArgs = new JObject { ["clientId"] = clientId }.ToString(Newtonsoft.Json.Formatting.None)
            });
        }
    }
}
