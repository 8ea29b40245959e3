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
