using System;
using Evritra.VantageService.Utilities;
using Vanara.PInvoke;

namespace GarneVel.CoreAddin.CustomEvents.BleAdsChangeEvent.FSM
{
    /// <summary>
    /// Decides whether BLE advertising may run from two sides: the power state (last trigger:
    /// Charge, Drain or LowPower) and the sleep state (Sleep or Resume). Advertising is on while the
    /// device is awake and not in low power; AdsStateChanged is raised when that answer changes.
    /// </summary>
    public class BleAdsFsm
    {
        public static BleAdsFsm Instance { get; } = new BleAdsFsm();

        private readonly object _locker = new object();

        public PowerStateTriggers PowerState { get; private set; } = PowerStateTriggers.Charge;

        public SleepStateTriggers SleepState { get; private set; } = SleepStateTriggers.Resume;

        public bool AdsEnabled => SleepState == SleepStateTriggers.Resume && PowerState != PowerStateTriggers.LowPower;

        public event EventHandler<bool> AdsStateChanged;

        /// <summary>
        /// Sets the starting power state from the AC line status.
        /// </summary>
        public void HandleSwitchState()
        {
            try
            {
                if (Kernel32.GetSystemPowerStatus(out var powerStatus))
                {
                    Fire(powerStatus.ACLineStatus == Kernel32.AC_STATUS.AC_OFFLINE ? PowerStateTriggers.Drain : PowerStateTriggers.Charge);
                }
            }
            catch (Exception e)
            {
                LogUtil.Logger.Warn($"BleAdsFsm: power status unknown: {e.Message}");
            }
        }

        public void Fire(PowerStateTriggers trigger) => Change(() => PowerState = trigger);

        public void Fire(SleepStateTriggers trigger) => Change(() => SleepState = trigger);

        private void Change(Action apply)
        {
            bool before, after;
            lock (_locker)
            {
                before = AdsEnabled;
                apply();
                after = AdsEnabled;
            }
            if (before != after)
            {
                AdsStateChanged?.Invoke(this, after);
            }
        }
    }
}
