using System;
using System.Globalization;
using System.Linq;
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

        public UpdateScheduleXMLData Clone()
        {
            var copy = (UpdateScheduleXMLData)MemberwiseClone();
            copy.DriversAndOtherSwitchState = CloneSwitch(DriversAndOtherSwitchState);
            copy.BIOSAndFirmwareSwitchState = CloneSwitch(BIOSAndFirmwareSwitchState);
            return copy;
        }

        /// <summary>
        /// Takes the values of a request; the day, time and package switches only where the request has them.
        /// </summary>
        public void Merge(UpdateScheduleXMLData other)
        {
            ScheduleSwitchState = other.ScheduleSwitchState;
            RecommendedSwitchState = other.RecommendedSwitchState;
            ScheduleFrequencyState = other.ScheduleFrequencyState;
            DayOfWeekState = other.DayOfWeekState ?? DayOfWeekState;
            UTCTimeToCheck = other.UTCTimeToCheck ?? UTCTimeToCheck;
            DriversAndOtherSwitchState = CloneSwitch(other.DriversAndOtherSwitchState) ?? DriversAndOtherSwitchState;
            BIOSAndFirmwareSwitchState = CloneSwitch(other.BIOSAndFirmwareSwitchState) ?? BIOSAndFirmwareSwitchState;
        }

        /// <summary>
        /// 0 when equal, 1 when the task's schedule changes (switch, frequency, day or time),
        /// 2 when only the update switches change.
        /// </summary>
        public int Compare(UpdateScheduleXMLData other)
        {
            if (ScheduleSwitchState != other.ScheduleSwitchState || ScheduleFrequencyState != other.ScheduleFrequencyState
                || DayOfWeekState != other.DayOfWeekState || UTCTimeToCheck != other.UTCTimeToCheck)
            {
                return 1;
            }
            if (RecommendedSwitchState != other.RecommendedSwitchState
                || !SameSwitch(DriversAndOtherSwitchState, other.DriversAndOtherSwitchState)
                || !SameSwitch(BIOSAndFirmwareSwitchState, other.BIOSAndFirmwareSwitchState))
            {
                return 2;
            }
            return 0;
        }

        /// <summary>
        /// A weekly trigger on the saved day at the saved UTC time, as a task scheduler trigger.
        /// </summary>
        public ScheduleTrigger ToScheduleTrigger()
        {
            DateTime start = DateTime.Today;
            if (!string.IsNullOrEmpty(UTCTimeToCheck) && DateTime.TryParse(UTCTimeToCheck, CultureInfo.InvariantCulture,
                DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out DateTime utc))
            {
                start = DateTime.SpecifyKind(DateTime.Today.Add(utc.TimeOfDay), DateTimeKind.Utc).ToLocalTime();
            }
            int flags = (int)(DayOfWeekState ?? DaysOfWeek.Monday);
            string days = string.Join("", Enumerable.Range(0, 7).Where(d => (flags & (1 << d)) != 0)
                .Select(d => "<" + (DayOfWeek)d + " />"));
            string xml = "<Triggers><CalendarTrigger><StartBoundary>" + start.ToString("s", CultureInfo.InvariantCulture)
                + "</StartBoundary><Enabled>" + (ScheduleSwitchState == ScheduleSwitch.ON).ToString().ToLowerInvariant()
                + "</Enabled><ScheduleByWeek><DaysOfWeek>" + days + "</DaysOfWeek><WeeksInterval>1</WeeksInterval></ScheduleByWeek></CalendarTrigger></Triggers>";
            return ScheduleTrigger.CreateXmlTrigger(xml);
        }

        private static PackageTypeSwitch CloneSwitch(PackageTypeSwitch s) =>
            s == null ? null : new PackageTypeSwitch { IsSwitchOn = s.IsSwitchOn, IsSwitchActive = s.IsSwitchActive };

        private static bool SameSwitch(PackageTypeSwitch a, PackageTypeSwitch b) =>
            a == null ? b == null : b != null && a.IsSwitchOn == b.IsSwitchOn && a.IsSwitchActive == b.IsSwitchActive;
    }
}
