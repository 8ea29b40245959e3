/*
 * Two run levels: LeastPrivilege is 0 and HighestAvailable is 1.
 */
namespace NormeVik.Core.Enums
{
    public enum RunLevelEnum
    {
        LeastPrivilege,
        HighestAvailable
    }
}
