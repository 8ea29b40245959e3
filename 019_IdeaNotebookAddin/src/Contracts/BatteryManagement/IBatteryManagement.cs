namespace Evritra.Modern.Contracts.BatteryManagement
{
    public interface IBatteryManagement
    {
        CapabilityResponse GetCapability();
        BatteryMgmtResponse GetBatteryStatus();
        BatteryMgmtResponse GetBatteryChargeMode();
        BatteryMgmtResponse SetBatteryChargeMode(BatteryMgmtRequest request);
        BatteryMgmtResponse GetBatteryTemporaryMode();
        BatteryMgmtResponse GetBatteryNightChargeMode();
        BatteryMgmtResponse SetBatteryNightChargeMode(BatteryMgmtRequest request);
        void RestoreNightChargeMode();
        void RestoreChargeMode();
        bool IsVantageInstalled();
        bool IsVantageOrLeInstalled();
        bool IsACIn();
    }
}
