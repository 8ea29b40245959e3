/*
 * Holds the string names of one contract and its commands as constants, so dispatch code and
 * callers match on the same literals. Each command string equals its own field name, and a match
 * is made on the exact text, so changing a string changes the command that callers must send.
 */
namespace SmartNoiseCancelledAddin
{
    public class ContractConstants
    {
        /// <summary>
        /// Unlike the command constants, this value carries a dotted prefix and names the contract
        /// as a whole rather than one command.
        /// </summary>
        public const string ContractName = "Vantage.SmartNoiseCancelledAddin";

        public const string GetNoiseCancelledAbility = "GetNoiseCancelledAbility";

        public const string GetNoiseCancelledStatus = "GetNoiseCancelledStatus";
        
        public const string RecordStatusCheck = "RecordStatusCheck";

        public const string BeginRecordVoiceId = "BeginRecordVoiceId";
        
        public const string StopRecordVoiceId = "StopRecordVoiceId";
        
        public const string FinishRecordVoiceId = "FinishRecordVoiceId";
        
        public const string InterruptRecordVoiceId = "InterruptRecordVoiceId";
        
        public const string BeginPlayVoiceId = "BeginPlayVoiceId";
        
        public const string SetPlayVoiceIdProgress = "SetPlayVoiceIdProgress";

        public const string SetMicrophoneStatus = "SetMicrophoneStatus";
        
        public const string SetSpeakerStatus = "SetSpeakerStatus";
        
        public const string SceneEvent = "SceneEvent";
        
        public const string SetMeetingStatus = "SetMeetingStatus";
        
        public const string RemoveVoiceId = "RemoveVoiceId"; 

        public const string GetVendorID = "GetVendorID";
    }
}
