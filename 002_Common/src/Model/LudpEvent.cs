/*
 * Models a LUDP event payload read from JSON with Newtonsoft.Json and checks that it carries what
 * later steps need. The JsonProperty attributes map the snake_case keys and reject explicit nulls
 * for the SDK version, device info, app info and event list. IsValid adds the checks the
 * attributes cannot make: required fields being non-blank, a user being present and at least one
 * event existing.
 */
using Evritra.VantageService.Utilities.SerializeUtil;
using Evritra.VantageService.Utilities.LogUtil;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Common.Model
{
    internal class LudpEvent : Serialization<LudpEvent>
    {
        [JsonProperty(PropertyName = "sdk_ver", Required = Required.DisallowNull)]
        public string SDKVersion { get; set; }

        [JsonProperty(PropertyName = "device_info", Required = Required.DisallowNull)]
        public DeviceInfo DInfo { get; set; }

        /// <summary>
        /// Required.Default lets user_info be missing or null during deserialization; IsValid is
        /// where a missing user is rejected.
        /// </summary>
        [JsonProperty(PropertyName = "user_info", Required = Required.Default)]
        public UserInfo UInfo { get; set; }

        [JsonProperty(PropertyName = "app_info", Required = Required.DisallowNull)]
        public AppInfo AInfo { get; set; }

        [JsonProperty(PropertyName = "events", Required = Required.DisallowNull)]
        public IEnumerable<Event> Events { get; set; }

        /// <summary>
        /// Runs the checks in order and stops at the first failure, logging a warning that names
        /// it; returns true only when the event, device info, app ID, app name, user ID and every
        /// event name are present and non-blank.
        /// </summary>
        public static bool IsValid(LudpEvent e) 
        {
            #pragma warning disable IDE0019 // Use pattern matching
            if (e == null)
            {
                Logger.Warn("LUDP Event: event itself is null");
                return false;
            }

            if (e.DInfo == null)
            {
                Logger.Warn("LUDP Event: Device Info was null");
                return false;
            }
            
            if (e.AInfo == null || String.IsNullOrWhiteSpace(e.AInfo.AppID) || String.IsNullOrWhiteSpace(e.AInfo.AppName))
            {
                Logger.Warn($"LUDP Event: App Info was null ({e.AInfo == null}) or AppID ({e.AInfo?.AppID ?? "<NULL>"}) was empty/null or AppName ({e.AInfo?.AppName ?? "<NULL"}) was empty/null");
                return false;
            }

            if (e.UInfo == null || String.IsNullOrWhiteSpace(e.UInfo.UserID))
            {
                Logger.Warn($"LUDP Event: User Info was null or User ID was null/empty");
                return false;
            }

            // An empty event list fails here as well as a null one.
            if (e.Events == null || e.Events.Any() == false)
            {
                Logger.Warn($"LUDP Event: Events were null or there were none");
                return false;
            }

            if (e.Events.Any(x => String.IsNullOrWhiteSpace(x.EventName)))
            {
                Logger.Warn($"LUDP Event: One of the events had a null/empty event name");
                return false;
            }

            return true;
#pragma warning restore IDE0019 // Use pattern matching
        }
    }
}
