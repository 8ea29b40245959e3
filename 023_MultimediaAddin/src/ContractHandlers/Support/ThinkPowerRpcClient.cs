using Evritra.VantageService.Utilities.LogUtil;
using System;
using System.Collections.Generic;
using Windows.System.Power;

namespace MultimediaAddin.ContractHandlers.Support
{
    /// <summary>
    /// Thin wrapper over the RPC client. Each getter treats a nonzero RPC return as failure and
    /// falls back to a default value, not an exception.
    /// </summary>
    internal class ThinkPowerRpcClient
    {
        private ThinkPowerClient.RpcClient rpc = new ThinkPowerClient.RpcClient();

        /// <summary>
        /// Initialize RPC client
        /// </summary>
        /// <returns></returns>
        public bool InitializeClient()
        {
            // The RPC layer reports success as 0; this maps it to true.
            return rpc.ClientInitialize() == 0;
        }

        /// <summary>
        /// Update Smart battery status
        /// </summary>
        /// <param name="battnum">Battery Num</param>
        /// <returns>true for successful, false for failure</returns>
        public bool UpdateSmartBatteryStatus(int battnum)
        {
            return rpc.UpdateSmartBatteryStatus(battnum) == 0;
        }

        /// <summary>
        /// Get charge/discharge status of battery
        ///      * -2 : discharging 20% of the current capacity
        ///      * -1 : discharging 10% of the current capacity
        ///      *    0: not charging or discharging
        ///      *    1: charging 10% of the full battery capacity
        ///      *    2: charging 20% of the full battery capacity
        /// </summary>
        /// <param name="battnum">Battery Num</param>
        /// <returns>status value</returns>
        public int GetChargeStatus(int battnum)
        {
            int result = 0;
            int status = 0;

            // get battery status by RPC
            int value;
            bool valid;
            // On RPC failure, 0 is returned, which means "not charging or discharging" rather than
            // an error.
            if (rpc.ClientGetChargeStatus(battnum, out value, out valid) != 0)
            {
                return result;
            }
            // The block that follows is not conditional, since only the assignment depends on
            // valid. With an invalid reading, status stays 0 and the result is 0.
            if (valid)
                status = value;
            {
                // overwrite charge status by power supply status
                if (status == 2 && PowerManager.PowerSupplyStatus != PowerSupplyStatus.NotPresent)
                {
                    // A status of 2 with a power supply present is reported as 3, a value outside
                    // the documented -2..2 range. Callers must accept 3.
                    result = 3;
                }
                else if (status > 2 || status < -2)
                {
                    // Any status outside -2..2 is reported as -1. That collides with "discharging
                    // 10%", so the two cannot be told apart.
                    result = -1;
                }
                else
                {
                    result = status;
                }
            }

            return result;
        }

        /// <summary>
        /// Get battery health
        /// * 0  : good
        /// * 1  : require $service
        /// * 2  : require $replace
        /// * -1 : not found
        /// </summary>
        /// <param name="battnum">Battery Num</param>
        /// <returns>battery health value</returns>
        public int GetHealthStatus(int battnum)
        {
            // A result of 3 means unknown, and is returned on RPC failure or an invalid reading;
            // other values are passed through as the RPC gives them.
            int result = 3; // "Unknown";

            // get battery health by RPC
            int value;
            bool valid;
            if (rpc.ClientGetHealthStatus(battnum, out value, out valid) != 0)
            {
                return result;
            }
            if (valid)
                result = value;

            return result;
        }

        /// <summary>
        /// Get remaining capacity
        /// </summary>
        /// <param name="battnum">Battery Num</param>
        /// <returns>remaining capacity value</returns>
        public int GetRemainingCapacity(int battnum)
        {
            int result = 0;

            // get remaining capacity by RPC
            int value;
            bool valid;
            if (rpc.ClientGetRemainingCapacity(battnum, out value, out valid) != 0)
            {
                return result;
            }
            if (valid)
            {
                // Zero and negative readings are clamped to 0, so 0 means both "empty" and
                // "unavailable".
                if (value > 0)
                    result = value;
            }

            return result;
        }

        /// <summary>
        /// Get fully charged capacity
        /// </summary>
        /// <param name="battnum">Battery Num</param>
        /// <returns>Full Charge Capacity</returns>
        public int GetFullChargeCapacity(int battnum)
        {
            int result = 0;

            // get full charge capacity by RPC
            int value;
            bool valid;
            if (rpc.ClientGetFullChargeCapacity(battnum, out value, out valid) != 0)
            {
                return result;
            }
            if (valid)
            {
                if (value > 0)
                    result = value;
            }

            return result;
        }

        /// <summary>
        /// Get battery current(mA)
        /// </summary>
        /// <param name="battnum">Battery Num</param>
        /// <returns>current value</returns>
        public int GetCurrent(int battnum)
        {
            int result = 0;

            // get current by RPC
            int value;
            bool valid;
            if (rpc.ClientGetCurrent(battnum, out value, out valid) != 0)
            {
                return result;
            }
            // Current is passed through signed, with no clamp, unlike the capacity getters; its
            // sign may carry the direction of flow.
            if (valid)
                result = value;

            return result;
        }

        /// <summary>
        /// Get battery  voltage(mV)
        /// </summary>
        /// <param name="battnum">Battery Num</param>
        /// <returns>voltage value</returns>
        public int GetVoltage(int battnum)
        {
            int result = 0;

            // get voltage by RPC
            int value;
            bool valid;
            if (rpc.ClientGetVoltage(battnum, out value, out valid) != 0)
            {
                return result;
            }
            if (valid)
                result = value;

            return result;
        }

        /// <summary>
        /// Get battery temperature(centigrade)
        /// </summary>
        /// <param name="battnum">Battery Num</param>
        /// <returns>temperature value</returns>
        public int GetTemperature(int battnum)
        {
            int result = 0;

            // get temperature by RPC
            int value;
            bool valid;
            if (rpc.ClientGetTemperature(battnum, out value, out valid) != 0)
            {
                return result;
            }
            if (valid)
                result = value;

            return result;
        }

        /// <summary>
        /// Get battery cycle count
        /// </summary>
        /// <param name="battnum">Battery Num</param>
        /// <returns>cycle count</returns>
        public int GetCycleCount(int battnum)
        {
            int result = 0;

            // get cycle count by RPC
            int value;
            bool valid;
            if (rpc.ClientGetCycleCount(battnum, out value, out valid) != 0)
            {
                return result;
            }
            if (valid && value > 0)
                result = value;

            return result;
        }

        /// <summary>
        /// Get battery manufacturer 
        /// </summary>
        /// <param name="battnum">Battery Num</param>
        /// <returns>manufacture name</returns>
        public string GetManufactureName(int battnum)
        {
            string result = string.Empty;

            // get manufactures name by RPC
            string value;
            if (rpc.ClientGetManufacturerName(battnum, out value) != 0)
            {
                return result;
            }
            // No validity flag exists for this call, so whatever the RPC puts in value is
            // returned, which may be null.
            result = value;

            return result;
        }

        /// <summary>
        /// Get battery manufacture date
        /// </summary>
        /// <param name="battnum">Battery Num</param>
        /// <returns>manufacture date</returns>
        public string GetManufactureDate(int battnum)
        {
            string result = string.Empty;

            // get manufacturer's date by RPC
            string value;
            if (rpc.ClientGetManufactureDate(battnum, out value) != 0)
            {
                return result;
            }
            result = value;

            return result;
        }

        /// <summary>
        ///  Gets the first charge date of battery for Evritra Smart Battery.
        ///  The format of the returned date is "MM/DD/YYYY", e.g. 07/11/2019.
        /// </summary>
        /// <param name="battnum">Battery Num</param>
        /// <returns>first used date</returns>
        public string GetFirstUseDate(int battnum)
        {
            string result = string.Empty;

            // get first used date by RPC
            string value;
            bool valid;
            if (rpc.ClientGetFirstUsedDate(battnum, out value, out valid) != 0)
            {
                return result;
            }
            // The date is returned only when the battery reports it as valid; otherwise the result
            // is empty.
            if (valid == true)
                result = value;

            return result;
        }

        /// <summary>
        /// Get battery barcode number
        /// </summary>
        /// <param name="battnum">Battery Num</param>
        /// <returns>barcode number</returns>
        public string GetBarCodeNumber(int battnum)
        {
            string result = string.Empty;

            // get barcode number by RPC
            string value;
            bool valid;
            if (rpc.ClientGetBarCodeNumber(battnum, out value, out valid) != 0)
            {
                return result;
            }
            if (valid)
                result = value;

            return result;
        }

        /// <summary>
        ///  Gets the chemistry of device (battery) for Evritra Smart Battery.
        ///  The return values are:
        ///  NI_CD
        ///  NI_MH
        ///  LI_ION
        ///  LI_POLYMER
        /// </summary>
        /// <param name="battnum">Battery Num</param>
        /// <returns>battery chemistry</returns>
        public string GetDeviceChemistry(int battnum)
        {
            string result = "Unknown";

            // get device chemistry by RPC
            int value;
            bool valid;
            if (rpc.ClientGetDeviceChemistry(battnum, out value, out valid) != 0)
            {
                return result;
            }
            if (!valid)
            {
                return result;
            }

            // Codes 0 to 4 map to display names, and anything else becomes "Unknown". The comment
            // on case 4 names a different chemistry than the string returned.
            switch (value)
            {
                case 0://NI_CD
                    result = "NiCd";
                    break;
                case 1://NI_MH
                    result = "NiMH";
                    break;
                case 2://LI_ION
                    result = "Li-Ion";
                    break;
                case 3://LI_POLYMER
                    result = "Li-Polymer";
                    break;
                case 4://SILICON_ZINC
                    result = "Silver-Zinc";
                    break;
                default:
                    result = "Unknown";
                    break;
            }

            return result;
        }

        /// <summary>
        /// Gets the design capacity of battery for Evritra Smart Battery.
        /// </summary>
        /// <param name="battnum">Battery Num</param>
        /// <returns>designed battery capacity</returns>
        public int GetDesignCapacity(int battnum)
        {
            int result = 0;

            // get design capacity by RPC
            int value;
            bool valid;
            if (rpc.ClientGetDesignCapacity(battnum, out value, out valid) != 0)
            {
                return result;
            }
            if (valid && value > 0)
                result = value;

            return result;
        }

        /// <summary>
        /// Gets the design voltage of battery for Evritra Smart Battery.
        /// </summary>
        /// <param name="battnum">Battery Num</param>
        /// <returns>designed voltage value</returns>
        public int GetDesignVoltage(int battnum)
        {
            int result = 0;

            // get design voltage by RPC
            int value;
            bool valid;
            if (rpc.ClientGetDesignVoltage(battnum, out value, out valid) != 0)
            {
                return result;
            }
            if (valid && value > 0)
                result = value;

            return result;
        }

        /// <summary>
        /// Get battery firmware version
        /// </summary>
        /// <param name="battnum">Battery Num</param>
        /// <returns>firmware version</returns>
        public string GetFirmwareVersion(int battnum)
        {
            string result = string.Empty;

            // get firmware version by RPC
            string value;
            if (rpc.ClientGetFirmwareVersion(battnum, out value) != 0)
            {
                return result;
            }
            result = value;

            return result;
        }

        /// <summary>
        /// Gets AC source type.
        /// </summary>
        /// <param name="battnum">Battery Num</param>
        /// <returns>AC source type (usb or other insted), empty if invalid</returns>
        public string GetAcSourceType(int battnum)
        {
            string result = string.Empty;

            bool _time, _acadapter;
            int value;

            // get SbsEx status
            if (rpc.ClientGetSbsExData(battnum, out value, out _time, out _acadapter) != 0)
            {
                return result;
            }

            // The valid flag is not consulted; any successful call gives either "Usb" or "Legacy".
            if (value == 1)
                return "Usb";
            return "Legacy";
        }

        /// <summary>
        /// Get the wattage of the AC adapter
        /// </summary>
        /// <param name="battnum">Battery Num</param>
        /// <returns>Value of AC adapter wattage</returns>
        public int GetAcAdapterWattage(int battnum)
        {
            int result = 0;

            // get AC adapter wattage by RPC
            int value;
            bool valid;
            if (rpc.ClientGetAcAdapterWattage(battnum, out value, out valid) != 0)
            {
                return result;
            }
            if (valid && value > 0)
                result = value;

            return result;
        }

        /// <summary>
        /// Analyze the returned ADAPTER_WATTAGE to see which
        /// condition the ac adapter or battery is working
        /// value:
        ///    0x0	Normal
        ///    0x1	High temperature
        ///    0x2	Unsupported battery
        ///    0x4	Trickle charge
        ///    0x8	Overheated battery
        ///    0x10	Permanent error
        ///    0x20	Over charge
        ///    0x40	Assymetry
        ///    0x80	Over charge
        ///    0x100	Handshake fail
        /// </summary>
        /// <param name="battnum">Battery Num</param>
        /// <returns>List contains current condition of either ac adapter and battery</returns>
        public List<string> GetBatteryCondition(int battnum, ref string acAdapterStatus)
        {
            // Each set bit of the wattage status word adds its flag. For example, value 0x0A
            // (0x8|0x2) gives flags 0x2 and 0x8, which become "UnsupportedBattery" and
            // "OverheatedBattery".
            List<int> tempadapterstate = new List<int>();
            int value;
            List<string> adaptertempstate = new List<string>();
            bool valid;
            // These are the single-bit flags tested in order; 0x0 stands for "no bits set" and is
            // added separately below.
            int[] state = { 0x1, 0x2, 0x4, 0x8, 0x10, 0x20, 0x40, 0x80, 0x100 };

            // The valid flag is ignored here; only the RPC return decides whether value is used.
            if (rpc.ClientGetAcAdapterWattage(battnum, out value, out valid) != 0)
            {
                return adaptertempstate;
            }

            // Zero has no bit to test, so it is added explicitly to mark the normal case.
            if (value == 0)
            {
                tempadapterstate.Add(0x0);
            }

            //add bit
            foreach (int i in state)
            {
                // Testing (i & value) == i checks that bit i is fully set; with single-bit masks
                // this is the same as testing that the bit is nonzero.
                if ((i & value) == i)
                {
                    tempadapterstate.Add(i);
                }
            }

            // Bit 0x40 decides the adapter status on its own, before and apart from the battery
            // conditions below.
            if (tempadapterstate.Contains(0x40))
            {
                acAdapterStatus = "NotSupported";
            }
            else
            {
                acAdapterStatus = "Supported";
            }

            if (tempadapterstate.Contains(0x0))
            {
                adaptertempstate.Add("Normal");
                return adaptertempstate;
            }
            else
            {
                // High temperature is left out when the overheated flag is also set, so only the
                // more severe one is reported.
                if (tempadapterstate.Contains(0x1) && !tempadapterstate.Contains(0x8))
                {
                    adaptertempstate.Add("HighTemperature");
                }
                if (tempadapterstate.Contains(0x2))
                {
                    adaptertempstate.Add("UnsupportedBattery");
                }
                if (tempadapterstate.Contains(0x4))
                {
                    adaptertempstate.Add("TrickleCharge");
                }
                if (tempadapterstate.Contains(0x8))
                {
                    adaptertempstate.Add("OverheatedBattery");
                }
                if (tempadapterstate.Contains(0x10))
                {
                    adaptertempstate.Add("PermanentError");
                }
                // 0x80, or else 0x20 or 0x2, adds "UnsupportedBattery", unless 0x2 already added it
                // above.
                if (tempadapterstate.Contains(0x80))
                {
                    if (!adaptertempstate.Contains("UnsupportedBattery"))
                        adaptertempstate.Add("UnsupportedBattery");
                }
                else
                {
                    if ((tempadapterstate.Contains(0x20) || tempadapterstate.Contains(0x2)) && !adaptertempstate.Contains("UnsupportedBattery"))
                    {
                        adaptertempstate.Add("UnsupportedBattery");
                    }
                }
                // Bit 0x100 has its own entry for a non-Evritra USB power adapter, separate from
                // the battery flags.
                if (tempadapterstate.Contains(0x100))
                {
                    adaptertempstate.Add("NonEvritraUsbPowerAdapter");
                }
                return adaptertempstate;
            }
        }

        /// <summary>
        /// Get device name of Battery
        /// </summary>
        /// <param name="battnum">Battery Num</param>
        /// <returns>device name</returns>
        public string GetDeviceName(int battnum)
        {
            string result = string.Empty;

            // get device name by RPC
            string value;
            bool valid;
            if (rpc.ClientGetDeviceName(battnum, out value, out valid) != 0)
            {
                return result;
            }
            if (valid)
                result = value;

            return result;
        }

        /// <summary>
        /// Get Charge Completion Time of battery
        /// </summary>
        /// <param name="battnum">Battery Num</param>
        /// <returns></returns>
        public int GetChargeCompletionTime(int battnum)
        {
            int result = 0;

            // get T10
            int value;
            bool valid;
            if (rpc.ClientGetChargeCompletionTime(battnum, out value, out valid) != 0)
            {
                return result;
            }
            if (valid)
                result = value;

            return result;
        }

        /// <summary>
        /// Get DLS(Dynamic Load Support) capability for Battery Power Limiter(BPL)
        /// </summary>
        /// <param name="battnum">Battery Num</param>
        /// <returns>Value of Dynamic Load Support</returns>
        public bool GetDlsPiCapability(int battnum)
        {
            //dynamic Load support
            try
            {
                // The try/catch makes any failure from the RPC layer read as "no capability".
                bool result = false;
                bool capability;
                if (rpc.ClientGetDlsPiCapability(battnum, out capability) != 0)
                {
                    return result;
                }
                result = capability;
                return result;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Get whether the battery is in Temporary Charge Mode
        /// </summary>
        /// <param name="battnum">Battery Num</param>
        /// <returns></returns>
        public bool GetTemporaryChargeMode(int battnum)
        {
            //temporary charge mode
            try
            {
                bool result = false;
                bool mode;
                if (rpc.ClientGetTemporaryChargeMode(battnum, out mode) != 0)
                {
                    return result;
                }
                result = mode;
                return result;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Get Battery Remaining Time
        /// </summary>
        /// <param name="battnum">Battery Num</param>
        /// <returns></returns>
        public int GetRemainingTime(int battnum)
        {
            //get remaining time
            try
            {
                int result = 0;
                int remaining_time;
                bool valid;
                // Any RPC failure, invalid reading or exception yields 0, which is the same as a
                // real remaining time of zero.
                if (rpc.ClientGetRemainingTime(battnum, out remaining_time, out valid) != 0)
                {
                    return result;
                }
                if (valid)
                    result = remaining_time;
                return result;
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Get remaining percentage of battery
        /// </summary>
        /// <param name="battnum">Battery Num</param>
        /// <returns></returns>
        public int GetRemainingPercentage(int battnum)
        {
            //get remaining percentage
            try
            {
                int result = 0;
                int remaining_percentage;
                bool valid;
                // 0 is returned on failure, the same as a genuinely empty battery.
                if (rpc.ClientGetRemainingPercentage(battnum, out remaining_percentage, out valid) != 0)
                {
                    return result;
                }
                if (valid)
                    result = remaining_percentage;
                return result;
            }
            catch
            {
                return 0;
            }
        }
    }
}
