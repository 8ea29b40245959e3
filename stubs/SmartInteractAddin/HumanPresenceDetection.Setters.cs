using System;

// Part of the stand-in for the human-presence sensor client SmartSenseHsaRpcClient.HumanPresenceDetection
// (see stubs/DeviceSettingsHeartbeatAddin/HumanPresenceDetection.cs): the setters and the change event that
// 034_SmartInteractAddin's HumanPresenceDetectionRpcClient calls. There is no sensor service here, so every
// setter fails as the client does when the service does not answer, and no change is ever reported.
namespace SmartSenseHsaRpcClient
{
    public partial class HumanPresenceDetection
    {
        public event EventHandler<HumanPresenceDetectionSetting> SettingUpdated;

        public void ResetAllSetting() => throw NoService();

        public void SetApproachEnabled(bool enabled) => throw NoService();

        public void SetApproachDistance(ApproachDistanceType distance) => throw NoService();

        public void SetApproachDistanceAutoAdjust(bool enabled) => throw NoService();

        public void SetPresenceLeaveEnabled(bool enabled) => throw NoService();

        public void SetPresenceLeaveWaitTime(uint waitTime) => throw NoService();

        public void SetPresenceLeaveCameraAssist(bool enabled) => throw NoService();

        public void SetPresenceLeaveDistance(PresenceLeaveDistanceType distance) => throw NoService();

        public void SetPresenceLeaveDistanceAutoAdjust(bool enabled) => throw NoService();

        public void SetVideoAutoPauseResume(bool enabled) => throw NoService();

        public void SetEnabledYogaMode(YogaModeType mode) => throw NoService();

        private static Exception NoService() => new InvalidOperationException("no human-presence sensor service");
    }
}
