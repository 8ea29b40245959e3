// Stand-in for the Windows Runtime enum Windows.System.Power.PowerSupplyStatus (Windows only), used by
// 028_DraneVo's PowerManagerWrapper through PowerManager.PowerSupplyStatus.
namespace Windows.System.Power
{
    public enum PowerSupplyStatus
    {
        NotPresent = 0,
        Inadequate = 1,
        Adequate = 2
    }
}
