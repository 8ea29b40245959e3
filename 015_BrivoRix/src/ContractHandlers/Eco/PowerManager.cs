using System;
using System.Runtime.InteropServices;
using Evritra.VantageService.Utilities.LogUtil;
using Evritra.VantageService.Utilities.RegistryUtil;
using BrivoRix.Entry.Events;

namespace BrivoRix.ContractHandlers.Eco
{
    /// <summary>
    /// The Windows power mode (the power slider overlay on top of the active power scheme), read per
    /// power source from the power schemes key and set through the power profile API.
    /// </summary>
    public class PowerManager : IPowerManager
    {
        public const string PowerSchemesPath = @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\Power\User\PowerSchemes";

        private static readonly Guid BestPowerEfficiency = new Guid("961cc777-2547-4f9d-8174-7d86181b8a7a");
        private static readonly Guid BetterPerformance = new Guid("3af9b8d9-7c97-431d-ad78-34a8bfea439f");
        private static readonly Guid BestPerformance = new Guid("ded574b5-45a0-4f42-8737-46345c09c238");

        private readonly IRegistryQuery _registry;

        public PowerManager() : this(new RegistryHelper())
        {
        }

        public PowerManager(IRegistryQuery registry)
        {
            _registry = registry;
        }

        /// <summary>
        /// Any power change (scheme key, power event, power status event) re-reads the mode and
        /// tells the widget.
        /// </summary>
        public static void PowerChanged(string value)
        {
            CustomEventUtil.UpdatePowerModeEvent(new PowerManager().GetPowerMode());
        }

        public PowerMode GetPowerMode()
        {
            var valueName = IsOnBattery() ? "ActiveOverlayDcPowerScheme" : "ActiveOverlayAcPowerScheme";
            var overlay = _registry.QueryValue(PowerSchemesPath, valueName);
            if (string.IsNullOrEmpty(overlay) || !Guid.TryParse(overlay, out var scheme) || scheme == Guid.Empty ||
                scheme == BetterPerformance)
            {
                return PowerMode.Balanced;
            }

            if (scheme == BestPowerEfficiency)
            {
                return PowerMode.Efficiency;
            }

            return scheme == BestPerformance ? PowerMode.Performance : PowerMode.Other;
        }

        public bool SetPowerMode(PowerMode type)
        {
            Guid scheme;
            switch (type)
            {
                case PowerMode.Efficiency:
                    scheme = BestPowerEfficiency;
                    break;
                case PowerMode.Balanced:
                    scheme = Guid.Empty;
                    break;
                case PowerMode.Performance:
                    scheme = BestPerformance;
                    break;
                default:
                    return false;
            }

            try
            {
                return PowerSetActiveOverlayScheme(ref scheme) == 0;
            }
            catch (Exception ex)
            {
                Logger.Error("set power mode failed: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// AC line status 0 is offline; where the power status can't be read, AC is assumed.
        /// </summary>
        private static bool IsOnBattery()
        {
            try
            {
                return GetSystemPowerStatus(out var status) && status.ACLineStatus == 0;
            }
            catch (Exception)
            {
                return false;
            }
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct SystemPowerStatus
        {
            public byte ACLineStatus;
            public byte BatteryFlag;
            public byte BatteryLifePercent;
            public byte SystemStatusFlag;
            public int BatteryLifeTime;
            public int BatteryFullLifeTime;
        }

        [DllImport("kernel32.dll")]
        private static extern bool GetSystemPowerStatus(out SystemPowerStatus status);

        [DllImport("powrprof.dll")]
        private static extern uint PowerSetActiveOverlayScheme(ref Guid overlaySchemeGuid);
    }
}
