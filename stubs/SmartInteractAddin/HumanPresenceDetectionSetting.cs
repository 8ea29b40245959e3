// Part of the stand-in for the human-presence sensor client (see stubs/DeviceSettingsHeartbeatAddin/HumanPresenceDetection.cs):
// the settings carried by its SettingUpdated event.
namespace SmartSenseHsaRpcClient
{
    public class HumanPresenceDetectionSetting : HPDSettings
    {
    }
}
