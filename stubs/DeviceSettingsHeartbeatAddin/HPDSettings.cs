// Part of the stand-in for the human-presence sensor client (see HumanPresenceDetection.cs): the settings it reports.
namespace SmartSenseHsaRpcClient
{
    public partial class HPDSettings
    {
        public bool Capacity { get; set; }

        public bool? ApproachEnabled { get; set; }

        public bool? ApproachDistanceAutoAdjust { get; set; }

        public ApproachDistanceType? ApproachDistance { get; set; }

        public bool? FaceIdRegistered { get; set; }

        public bool? PresenceLeaveEnabled { get; set; }

        public bool? PresenceLeaveDistanceAutoAdjust { get; set; }

        public PresenceLeaveDistanceType? PresenceLeaveDistance { get; set; }

        public uint PresenceLeaveWaitTime { get; set; }

        public SensorType? SensorType { get; set; }

        public bool? PresenceLeaveCameraAssist { get; set; }

        public bool? VideoAutoPauseResumeEnabled { get; set; }

        public YogaModeType? EnabledYogaMode { get; set; }
    }
}
