/*
 * Supplies a changed scheduler time and the Windows active-hours setting, each in its own result
 * type.
 */
using Evritra.VantageService.Utilities.LogUtil;
using Evritra.VantageService.Utilities.RegistryUtil;

namespace GarneVel.SystemUpdateAddin.ScheduleUpdate
{
    public interface IScheduleUpdateActiveHours
    {
        ScheduleUpdateActiveHoursResult GetChangeSchedulerTime();

        GetWindowsActiveHourSettingResult GetActiveHourSetting();
    }
}
