
namespace DeviceSettingsHeartbeatAddin.Model
{
    public enum MenuPage
    {
        Power,
        Audio,
        Display,
        Input,
        Gesture,
        Widget,
        PrivacyProtection,
        AdvancedSettings
    }
}
