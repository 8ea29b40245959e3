using System;
using System.Collections.Generic;
using System.Linq;
using GarneVel.SystemUpdateAddin.ScheduleUpdate.ScheduleUpdateXML;

namespace Evritra.Modern.Contracts.SystemOptimization.SystemUpdate
{
    /// <summary>
    /// Request of Set-UpdateSchedule; also the content of UpdateSchedule.xml.
    /// </summary>
    public class SetScheduleRequest
    {
        public List<ScheduleItem> ScheduleleItem { get; set; } = new List<ScheduleItem>();

        public UpdateScheduleXMLData ToUpdateScheduleXMLData()
        {
            var data = new UpdateScheduleXMLData();
            foreach (var item in ScheduleleItem)
            {
                switch (item.name)
                {
                    case "SchedulerAbility":
                        data.ScheduleSwitchState = Parse(item.value, ScheduleSwitch.ON);
                        break;
                    case "RecommendedAutoUpdates":
                        data.RecommendedSwitchState = Parse(item.value, RecommendedSwitch.OFF);
                        break;
                    case "Frequency":
                        data.ScheduleFrequencyState = Parse(item.value, ScheduleFrequency.Weekly);
                        break;
                    case "DayOfWeek":
                        if (Enum.TryParse(item.value, true, out Evritra.VantageService.Utilities.EventHub.Subscription.SubArgs.DaysOfWeek day))
                        {
                            data.DayOfWeekState = day;
                        }
                        break;
                    case "UTCTimeToCheck":
                        data.UTCTimeToCheck = item.value;
                        break;
                    case "DriversAndOtherAutoUpdates":
                        data.DriversAndOtherSwitchState = ToSwitch(item.value);
                        break;
                    case "BIOSAndFirmwareAutoUpdates":
                        data.BIOSAndFirmwareSwitchState = ToSwitch(item.value);
                        break;
                }
            }
            return data;
        }

        public static SetScheduleRequest FromUpdateScheduleXMLData(UpdateScheduleXMLData data)
        {
            var request = new SetScheduleRequest();
            request.ScheduleleItem.Add(new ScheduleItem { name = "SchedulerAbility", value = data.ScheduleSwitchState.ToString() });
            request.ScheduleleItem.Add(new ScheduleItem { name = "RecommendedAutoUpdates", value = data.RecommendedSwitchState.ToString() });
            request.ScheduleleItem.Add(new ScheduleItem { name = "Frequency", value = data.ScheduleFrequencyState.ToString() });
            if (data.DayOfWeekState.HasValue)
            {
                request.ScheduleleItem.Add(new ScheduleItem { name = "DayOfWeek", value = data.DayOfWeekState.Value.ToString() });
            }
            if (data.UTCTimeToCheck != null)
            {
                request.ScheduleleItem.Add(new ScheduleItem { name = "UTCTimeToCheck", value = data.UTCTimeToCheck });
            }
            if (data.DriversAndOtherSwitchState != null)
            {
                request.ScheduleleItem.Add(new ScheduleItem { name = "DriversAndOtherAutoUpdates", value = FromSwitch(data.DriversAndOtherSwitchState) });
            }
            if (data.BIOSAndFirmwareSwitchState != null)
            {
                request.ScheduleleItem.Add(new ScheduleItem { name = "BIOSAndFirmwareAutoUpdates", value = FromSwitch(data.BIOSAndFirmwareSwitchState) });
            }
            return request;
        }

        private static T Parse<T>(string value, T fallback) where T : struct =>
            Enum.TryParse(value, true, out T parsed) ? parsed : fallback;

        // The values read by the agent: "ON", "OFF", "OnAndInactive", "OffAndInactive".
        private static PackageTypeSwitch ToSwitch(string value) =>
            new PackageTypeSwitch { IsSwitchActive = !value.Contains("Inactive"), IsSwitchOn = value == "ON" || value == "OnAndInactive" };

        private static string FromSwitch(PackageTypeSwitch s) =>
            s.IsSwitchActive ? (s.IsSwitchOn ? "ON" : "OFF") : (s.IsSwitchOn ? "OnAndInactive" : "OffAndInactive");
    }
}
