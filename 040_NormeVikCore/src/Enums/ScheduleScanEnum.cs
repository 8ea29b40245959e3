/*
 * Scheduled scan cadence: weekly, monthly or quarterly, numbered 0 to 2.
 */
namespace NormeVik.Core.Enums
{
    public enum ScheduleScanEnum
    {
        OnceAWeek,
        OnceAMonth, 
        OnceAQuarter    
    }
}
