// Stand-in for the Windows Runtime class Windows.System.Power.PowerManager (Windows only), used by
// 053_QuabeTec's GetSystemPowerStatusCommand. It reads the machine's first battery from Linux's
// /sys/class/power_supply/BAT*; with no battery it answers NotPresent, 100 percent and no
// discharge time.
using System;
using System.IO;
using System.Linq;

namespace Windows.System.Power
{
    public static class PowerManager
    {
        // Added for 028_DraneVo's PowerManagerWrapper: nothing here watches the battery, so they are not raised.
        public static event EventHandler<object> RemainingChargePercentChanged;
        public static event EventHandler<object> RemainingDischargeTimeChanged;
        public static event EventHandler<object> BatteryStatusChanged;
        public static event EventHandler<object> PowerSupplyStatusChanged;

        public static string PowerSupplyRoot { get; set; } = "/sys/class/power_supply";

        public static BatteryStatus BatteryStatus
        {
            get
            {
                switch (Read("status"))
                {
                    case null: return BatteryStatus.NotPresent;
                    case "Discharging": return BatteryStatus.Discharging;
                    case "Charging": return BatteryStatus.Charging;
                    default: return BatteryStatus.Idle;
                }
            }
        }

        // Added for 028_DraneVo's PowerManagerWrapper: Adequate while a mains supply (type "Mains")
        // is online, NotPresent while it is offline; a machine with no mains entry runs on mains.
        public static PowerSupplyStatus PowerSupplyStatus
        {
            get
            {
                string mains = Directory.Exists(PowerSupplyRoot)
                    ? Directory.GetDirectories(PowerSupplyRoot).OrderBy(d => d)
                        .FirstOrDefault(d => File.Exists(Path.Combine(d, "type")) && File.ReadAllText(Path.Combine(d, "type")).Trim() == "Mains")
                    : null;
                if (mains == null)
                {
                    return PowerSupplyStatus.Adequate;
                }
                string online = Path.Combine(mains, "online");
                return File.Exists(online) && File.ReadAllText(online).Trim() == "1" ? PowerSupplyStatus.Adequate : PowerSupplyStatus.NotPresent;
            }
        }

        public static int RemainingChargePercent => int.TryParse(Read("capacity"), out int percent) ? percent : 100;

        public static TimeSpan RemainingDischargeTime
        {
            get
            {
                if (BatteryStatus != BatteryStatus.Discharging
                    || !double.TryParse(Read("energy_now") ?? Read("charge_now"), out double now)
                    || !double.TryParse(Read("power_now") ?? Read("current_now"), out double rate) || rate <= 0)
                {
                    return TimeSpan.Zero;
                }
                return TimeSpan.FromHours(now / rate);
            }
        }

        private static string Read(string name)
        {
            string battery = Directory.Exists(PowerSupplyRoot)
                ? Directory.GetDirectories(PowerSupplyRoot, "BAT*").OrderBy(d => d).FirstOrDefault()
                : null;
            string file = battery == null ? null : Path.Combine(battery, name);
            return file != null && File.Exists(file) ? File.ReadAllText(file).Trim() : null;
        }
    }
}
