/*
 * Lists process priority settings from realtime down to idle; some classes have numbered variants,
 * and the values run from zero in declaration order.
 */
namespace NormeVik.Core.Enums
{
    public enum SettingsPriorityEnum
    {
        RealtimePriorityClass,
        HighPriorityClass,
        AboveNormalPriorityClass1,
        AboveNormalPriorityClass2,
        NormalPriorityClass1,
        NormalPriorityClass2,
        NormalPriorityClass3,
        BelowNormalPriorityClass1,
        BelowNormalPriorityClass2,
        IdlePriorityClass1,
        IdlePriorityClass2
    }
}
