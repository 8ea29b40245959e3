/*
 * Stored as short, with January 1 to December 12. AllMonths takes 13 and Everymonth is its alias;
 * neither has an entry in the month map.
 */
namespace NormeVik.Core.Enums
{
    public enum ScheduleScanMonthsOfYear : short
    {
        January = 1,
        February = 2,
        March = 3,
        April = 4,
        May = 5,
        June = 6,
        July = 7,
        August = 8,
        September = 9,
        October = 10,
        November = 11,
        December = 12,
        AllMonths,
        Everymonth = AllMonths
    }
}
