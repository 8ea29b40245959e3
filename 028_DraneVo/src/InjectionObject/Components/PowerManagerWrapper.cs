/*
 * Exposes battery and power-supply state to script and forwards the four matching PowerManager
 * change notifications as events of the same names. Property getters read PowerManager live on
 * every access. They turn enums into ints and durations into milliseconds, so script needs no
 * WinRT types.
 */
using System.ComponentModel.Design;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Devices.Enumeration;
using Windows.System.Power;
using WidgetShared.Utilities;

namespace DraneVo.InjectionObject.Components
{
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    [System.Runtime.InteropServices.ComVisible(true)]
    public sealed class PowerManagerWrapper : EventListener
    {
        public PowerManagerWrapper(IVantageUiDispatcher dispatcher) : base(dispatcher)
        {

            // These are static system events; each handler below re-raises through DispatchEvent
            // with a fixed name and passes on the event args object.
            PowerManager.RemainingChargePercentChanged += OnRemainingChargePercentChanged;
            PowerManager.RemainingDischargeTimeChanged += OnRemainingDischargeTimeChanged;
            PowerManager.BatteryStatusChanged += OnBatteryStatusChanged;
            PowerManager.PowerSupplyStatusChanged += OnPowerSupplyStatusChanged;
        }

        public int RemainingChargePercent
        {
            get
            {
                return PowerManager.RemainingChargePercent;
            }
        }


        public double RemainingDischargeTime
        {
            get
            {
                // Whole and fractional milliseconds, e.g. 1 h 30 min becomes 5400000.
                return PowerManager.RemainingDischargeTime.TotalMilliseconds;
            }
        }

        public int BatteryStatus
        {
            get
            {
                // Script receives the numeric enum value, so it must use the same numbering as
                // BatteryStatus; PowerSupplyStatus below works the same way.
                return (int)PowerManager.BatteryStatus;
            }
        }

        public int PowerSupplyStatus
        {
            get
            {
                return (int)PowerManager.PowerSupplyStatus;
            }               
        }

        /// <summary>
        /// Returns the device selector string for battery devices, for use in device enumeration
        /// queries.
        /// </summary>
        public string GetBatterySelector()
        {
            return Windows.Devices.Power.Battery.GetDeviceSelector();
        }

        private void OnPowerSupplyStatusChanged(object sender, object e)
        {
            DispatchEvent("PowerSupplyStatusChanged", e);
        }

        private void OnBatteryStatusChanged(object sender, object e)
        {
            DispatchEvent("BatteryStatusChanged", e);
        }

        private void OnRemainingDischargeTimeChanged(object sender, object e)
        {
            DispatchEvent("RemainingDischargeTimeChanged", e);
        }

        private void OnRemainingChargePercentChanged(object sender, object e)
        {
            DispatchEvent("RemainingChargePercentChanged", e);
        }
    }
}
