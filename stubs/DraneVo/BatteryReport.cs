// Stand-in for the Windows Runtime type Windows.Devices.Power.BatteryReport (Windows only), used by 028_DraneVo.
// 
namespace Windows.Devices.Power
{
    public sealed class BatteryReport
    {
        public int? ChargeRateInMilliwatts { get; set; }
        public int? DesignCapacityInMilliwattHours { get; set; }
        public int? FullChargeCapacityInMilliwattHours { get; set; }
        public int? RemainingCapacityInMilliwattHours { get; set; }
        public string Status { get; set; }
    }
}
