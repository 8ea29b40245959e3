using System;
using System.Linq;
using System.Xml.Linq;
using Evritra.VantageService.Utilities.EventHub.Subscription.SubArgs;

namespace GarneVel.SystemUpdateAddin.ScheduleUpdate.ScheduleUpdateXML
{
    /// <summary>
    /// The schedule data a trigger stands for: on, weekly or monthly, its days and its UTC time.
    /// </summary>
    public static class ScheduleTriggerExtensions
    {
        public static UpdateScheduleXMLData ToXMLData(this ScheduleTrigger scheduleTrigger)
        {
            var data = new UpdateScheduleXMLData
            {
                ScheduleSwitchState = ScheduleSwitch.ON,
                RecommendedSwitchState = RecommendedSwitch.OFF,
                ScheduleFrequencyState = scheduleTrigger.Type == ScheduleTypes.Monthly ? ScheduleFrequency.Monthly : ScheduleFrequency.Weekly,
                UTCTimeToCheck = scheduleTrigger.TriggerTime.ToUniversalTime().ToString("HH:mm:ss")
            };
            if (!string.IsNullOrEmpty(scheduleTrigger.TriggerXml))
            {
                int days = XDocument.Parse(scheduleTrigger.TriggerXml).Descendants()
                    .Where(e => e.Name.LocalName == "DaysOfWeek").SelectMany(e => e.Elements())
                    .Select(e => Enum.TryParse(e.Name.LocalName, out DaysOfWeek d) ? (int)d : 0)
                    .Aggregate(0, (all, d) => all | d);
                if (days != 0)
                {
                    data.DayOfWeekState = (DaysOfWeek)days;
                }
            }
            return data;
        }
    }
}
