/*
 * Sunday is 0 through Saturday at 6, with AllDays at 7. Each has an entry in
 * ScheduleScanConstants.
 */
namespace NormeVik.Core.Enums
{
    public enum ScheduleScanDaysOfWeek
    {
        Sunday,
        Monday,
        Tuesday,
        Wednesday,
        Thursday,
        Friday,
        Saturday,
        AllDays
    }
}
