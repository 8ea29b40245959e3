/*
 * Only Day to Quarter, 0 to 3, are distinct. Every later name is an alias; for example, Weekly and
 * NweeksEveryweek both equal Week.
 */
namespace NormeVik.Core.Enums
{
    public enum ScheduleScanIntervalFrequency
    {
        Day, 
        Week,
        Month,
        Quarter,
        Daily = Day,
        Weekly = Week,
        Monthly = Month,
        Quarterly = Quarter,
        NdayEveryoneMonths = Month,
        NweeksEveryweek = Week
    }
}
