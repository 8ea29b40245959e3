// Part of the stand-in for the human-presence sensor client (see stubs/DeviceSettingsHeartbeatAddin/HPDSettings.cs):
// the video auto pause/resume feature version that 034_SmartInteractAddin reports; null without a sensor.
namespace SmartSenseHsaRpcClient
{
    public partial class HPDSettings
    {
        public int? VideoAutoPauseResumeVersion { get; set; }
    }
}
