/*
 * Half of the day for a scheduled scan: AM is 0 and PM is 1.
 */
namespace NormeVik.Core.Enums
{
    public enum ScheduleScanTimeOfDay
    {
        AM, 
        PM
    }
}
