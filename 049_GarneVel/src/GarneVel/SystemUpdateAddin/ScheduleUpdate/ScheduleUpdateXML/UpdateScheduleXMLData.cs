using System;
using Evritra.VantageService.Utilities.EventHub.Subscription.SubArgs;

namespace GarneVel.SystemUpdateAddin.ScheduleUpdate.ScheduleUpdateXML
{
    /// <summary>
    /// The content of UpdateSchedule.xml: the automatic update schedule and its switches.
    /// </summary>
    [Serializable]
    public class UpdateScheduleXMLData
    {
        public ScheduleSwitch ScheduleSwitchState { get; set; }
        public RecommendedSwitch RecommendedSwitchState { get; set; }
        public ScheduleFrequency ScheduleFrequencyState { get; set; }
        public DaysOfWeek? DayOfWeekState { get; set; }
        public string UTCTimeToCheck { get; set; }
        public PackageTypeSwitch DriversAndOtherSwitchState { get; set; }
        public PackageTypeSwitch BIOSAndFirmwareSwitchState { get; set; }
    }
}
