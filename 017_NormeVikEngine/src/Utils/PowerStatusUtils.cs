namespace NormeVik.Engine.Utils
{
    using System.Windows.Forms;

    /// <summary>
    /// Class to retrieve information about current power status.
    /// </summary>
    internal static class PowerStatusUtils
    {
        /// <summary>
        /// Gets a value indicating whether the device is currently running on battery.
        /// </summary>
        public static bool IsRunningOnBattery
        {
            get
            {
                // Offline AC alone is not enough: a desktop with no battery also reports not
                // online, so battery presence is required too.
                return !IsPowerLineOnline && IsBatteryPresent;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the device is connected to AC power (plugged into power line).
        /// </summary>
        public static bool IsPowerLineOnline
        {
            get
            {
                // Unknown power line status counts as not online here, which with a battery
                // present reads as running on battery.
                return SystemInformation.PowerStatus.PowerLineStatus == PowerLineStatus.Online;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the device has a battery.
        /// </summary>
        public static bool IsBatteryPresent
        {
            get
            {
                // The NoSystemBattery flag is tested with HasFlag because BatteryChargeStatus can
                // combine several flags at once.
                return !SystemInformation.PowerStatus.BatteryChargeStatus.HasFlag(BatteryChargeStatus.NoSystemBattery);
            }
        }

        /// <summary>
        /// Gets the approximate amount of full charge battery remaining. (from 0 % to 100 %)
        /// </summary>
        public static float BatteryChargePercentage
        {
            get
            {
                // BatteryLifePercent is a fraction from 0 to 1, so 0.42 becomes 42; an unknown
                // reading may not fall in 0 to 100.
                return SystemInformation.PowerStatus.BatteryLifePercent * 100;
            }
        }
    }
}
