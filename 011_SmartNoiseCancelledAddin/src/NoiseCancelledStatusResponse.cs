/*
 * Carries the noise-cancelling status sent back to callers as a JSON object through
 * Newtonsoft.Json, with conversion supplied by the Serialization base. Its properties are flags
 * for the modes the machine supports and the modes that are enabled, plus device states and
 * numeric status and vendor values.
 */
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace SmartNoiseCancelledAddin
{
    [JsonObject]
    public class NoiseCancelledStatusResponse : Serialization<NoiseCancelledStatusResponse>
    {
        /// <summary>
        /// MicrophoneStatus, NCVendor and TwsMicVoiceIDUIStatus are integers rather than flags, so
        /// each can carry more than two states. All other properties serialize as JSON booleans.
        /// </summary>
        public int MicrophoneStatus { get; set; }

        public bool SpeakerStatus { get; set; }

        public bool MeetingStatus { get; set; }

        public bool VoiceIdStatus { get; set; }

        public bool IsSupportSpeaker { get; set; }

        public bool IsSupportRawMode { get; set; }

        public bool IsSupportSpacialMode { get; set; }

        public bool IsSupportVoiceIdMode { get; set; }

        public bool IsSupportVoiceIdInHearset { get; set; }

        public bool HeadsetStatus { get; set; }

        public bool VoiceIdEnabled { get; set; }
        
        public bool SpacialModeEnabled { get; set; }

        public bool SharedModeEnabled { get; set; }

        //计算机是否支持SharedMode模式
        public bool IsSupportSharedMode { get; set; }
      
        public int NCVendor { get; set; }

        public bool MicPageEnable { get; set; } 

        public bool IsMicModeVoiceID { get; set; }
        
        public bool IsMicSetVoiceID { get; set; }

        public int TwsMicVoiceIDUIStatus { get; set; } 
    }
}
