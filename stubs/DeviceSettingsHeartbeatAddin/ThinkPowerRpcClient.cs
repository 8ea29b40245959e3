// Stand-in for the client of the Windows power-management service (ThinkPowerClient.RpcClient), which talks
// to a vendor power driver that does not exist here. Each call answers as a machine without that service:
// ClientInitialize fails (non-zero), and every query reports "not capable" with zero values.
namespace ThinkPowerClient
{
    public class RpcClient
    {
        /// <summary>Error returned when the power service is not present on this machine.</summary>
        public const int ServiceNotFound = -1;

        public int ClientInitialize() => ServiceNotFound;
        public int ClientGetChargeStatus(int b, out int value, out bool valid) { value = 0; valid = false; return ServiceNotFound; }
        public int ClientGetHealthStatus(int b, out int value, out bool valid) { value = 0; valid = false; return ServiceNotFound; }
        public int ClientGetRemainingCapacity(int b, out int value, out bool valid) { value = 0; valid = false; return ServiceNotFound; }
        public int ClientGetFullChargeCapacity(int b, out int value, out bool valid) { value = 0; valid = false; return ServiceNotFound; }
        public int ClientGetCurrent(int b, out int value, out bool valid) { value = 0; valid = false; return ServiceNotFound; }
        public int ClientGetVoltage(int b, out int value, out bool valid) { value = 0; valid = false; return ServiceNotFound; }
        public int ClientGetTemperature(int b, out int value, out bool valid) { value = 0; valid = false; return ServiceNotFound; }
        public int ClientGetCycleCount(int b, out int value, out bool valid) { value = 0; valid = false; return ServiceNotFound; }
        public int ClientGetDesignCapacity(int b, out int value, out bool valid) { value = 0; valid = false; return ServiceNotFound; }
        public int ClientGetDesignVoltage(int b, out int value, out bool valid) { value = 0; valid = false; return ServiceNotFound; }
        public int ClientGetAcAdapterWattage(int b, out int value, out bool valid) { value = 0; valid = false; return ServiceNotFound; }
        public int ClientGetChargeCompletionTime(int b, out int value, out bool valid) { value = 0; valid = false; return ServiceNotFound; }
        public int ClientGetRemainingPercentage(int b, out int value, out bool valid) { value = 0; valid = false; return ServiceNotFound; }
        public int ClientGetRemainingTime(int b, out int value, out bool valid) { value = 0; valid = false; return ServiceNotFound; }
        public int ClientGetBarCodeNumber(int b, out string value, out bool valid) { value = null; valid = false; return ServiceNotFound; }
        public int ClientGetDeviceChemistry(int b, out int value, out bool valid) { value = 0; valid = false; return ServiceNotFound; }
        public int ClientGetDeviceName(int b, out string value, out bool valid) { value = null; valid = false; return ServiceNotFound; }
        public int ClientGetFirstUsedDate(int b, out string value, out bool valid) { value = null; valid = false; return ServiceNotFound; }
        public int ClientGetFirmwareVersion(int b, out string value) { value = null; return ServiceNotFound; }
        public int ClientGetManufactureDate(int b, out string value) { value = null; return ServiceNotFound; }
        public int ClientGetManufacturerName(int b, out string value) { value = null; return ServiceNotFound; }
        public int ClientGetDlsPiCapability(int b, out bool value) { value = false; return ServiceNotFound; }
        public int ClientGetTemporaryChargeMode(int b, out bool value) { value = false; return ServiceNotFound; }
        public int ClientGetSbsExData(int b, out int value, out bool time, out bool adapter) { value = 0; time = adapter = false; return ServiceNotFound; }


        public int UpdateSmartBatteryStatus(int batteryIndex) => ServiceNotFound;

        public void ClientGetChargeThreshold(int batteryIndex, ref bool isValid, ref bool isEnabled, ref int start, ref int stop)
        {
            isValid = false;
            isEnabled = false;
            start = 0;
            stop = 0;
        }

        public void ClientIsEasyResumeCapable(out bool capable) => capable = false;

        public void ClientGetEasyResumeEnabled(out bool enabled) => enabled = false;

        public void ClientGetEasyResumeLockTimeout(out int timeout) => timeout = 0;

        public void ClientIsIntelligentCoolingCapable(ref bool capable) => capable = false;

        public void ClientGetIntelligentCooling(ref bool enabled) => enabled = false;

        public void ClientIsIntelligentCoolingAutoModeSupport(ref bool supported) => supported = false;

        public void ClientGetIntelligentCoolingAutoMode(ref bool enabled) => enabled = false;

        public void ClientIntelligentCoolingType(out int coolingType) => coolingType = 0;

        public void ClientIsAlwaysOnUsbCapable(out bool capable) => capable = false;

        public void ClientGetAlwaysOnUSBValue(out int value) => value = 0;
    }
}
