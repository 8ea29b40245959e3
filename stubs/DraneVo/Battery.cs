// Stand-in for the Windows Runtime type Windows.Devices.Power.Battery (Windows only), used by 028_DraneVo.
// The battery report is read from Linux's /sys/class/power_supply/<id>; GetDeviceSelector names that folder.
using System.IO;
using System.Threading.Tasks;

namespace Windows.Devices.Power
{
    public sealed class Battery
    {
        public const string PowerSupplyRoot = "/sys/class/power_supply";

        private readonly string _folder;

        private Battery(string folder) { _folder = folder; }

        public static string GetDeviceSelector() => PowerSupplyRoot;

        public static Task<Battery> FromIdAsync(string deviceId)
        {
            string folder = string.IsNullOrEmpty(deviceId) ? null : Path.Combine(PowerSupplyRoot, Path.GetFileName(deviceId));
            return Task.FromResult(folder != null && Directory.Exists(folder) ? new Battery(folder) : null);
        }

        public BatteryReport GetReport() => new BatteryReport
        {
            Status = Read("status"),
            RemainingCapacityInMilliwattHours = ReadMilli("energy_now"),
            FullChargeCapacityInMilliwattHours = ReadMilli("energy_full"),
            DesignCapacityInMilliwattHours = ReadMilli("energy_full_design"),
            ChargeRateInMilliwatts = ReadMilli("power_now"),
        };

        private string Read(string name)
        {
            string file = Path.Combine(_folder, name);
            return File.Exists(file) ? File.ReadAllText(file).Trim() : null;
        }

        private int? ReadMilli(string name) => long.TryParse(Read(name), out long micro) ? (int?)(micro / 1000) : null;
    }
}
