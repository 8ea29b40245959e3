// Stand-in for the Windows Runtime enum Windows.System.Power.BatteryStatus (Windows only), used by
// 053_QuabeTec's GetSystemPowerStatusCommand through the PowerManager stand-in beside it.
namespace Windows.System.Power
{
    public enum BatteryStatus
    {
        NotPresent = 0,
        Discharging = 1,
        Idle = 2,
        Charging = 3
    }
}
