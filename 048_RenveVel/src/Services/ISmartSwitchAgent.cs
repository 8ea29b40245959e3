/*
 * Contract to set and read switch states and read Wi-Fi quality.
 */
namespace RenveVel.Services
{
    public interface ISmartSwitchAgent
    {
        bool SetEnableSwitch(bool isEnable);

        bool GetActualSwitchStatus();

        bool SetActualSwitchStatus(bool enable);

        PayloadTypes.WifiQuality GetWifiQuality();
    }
}
