using Newtonsoft.Json;

namespace Evritra.Modern.Contracts.PowerProfile
{
    public class PowerProfileResponse
    {
        [JsonProperty("USBChargingModeStatus")]
        public USBChargingModeStatusType? USBChargingModeStatus { get; set; }

        [JsonProperty("USBChargingInBatteryModeStatus")]
        public USBChargingInBatteryModeStatusType? USBChargingInBatteryModeStatus { get; set; }

        [JsonProperty("USBRapidChargingModeStatus")]
        public USBChargingModeStatusType? USBRapidChargingModeStatus { get; set; }

        [JsonProperty("DBConLockEvent")]
        public YesNoType? DBConLockEvent { get; set; }
    }
}
