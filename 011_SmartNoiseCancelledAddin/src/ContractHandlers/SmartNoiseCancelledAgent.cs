/*
 * Wraps a noise-cancellation service behind a singleton. It sends named commands through
 * SENoiseCancelledAgent.Instance.SyncSendMsg and turns the JSON replies into booleans, integer
 * codes or a NoiseCancelledStatusResponse. Whether the machine qualifies is decided once, in the
 * constructor, from the SMBIOS family, brand, enclosure type and MTM; when it does not, the
 * command methods return false, 0 or a default response without sending anything. Earphone
 * connection changes, audio events, voice ID stop and voice ID removal queue events on EventMerge,
 * where NotifyUIRefresh is registered to re-read the status and fire a NoiseCancelledRefreshEvent.
 * Stopping a voice ID recording has two phases: it waits on a shared handle that SetWaitHandle
 * signals with the final error code.
 */
using Evritra.VantageService.Utilities.DeviceInformation;
using Evritra.VantageService.Utilities.EventHub;
using Evritra.VantageService.Utilities.EventHub.EventArgs;
using Evritra.VantageService.Utilities.LogUtil;
using Evritra.VantageService.Utilities.RegistryUtil;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading;

namespace SmartNoiseCancelledAddin.ContractHandlers
{
    public class SmartNoiseCancelledAgent
    {
        /// <summary>
        /// Created eagerly on first use of the type, so the whitelist check and the event
        /// subscriptions in the constructor run once.
        /// </summary>
        private static readonly SmartNoiseCancelledAgent _instance = new SmartNoiseCancelledAgent();

        /// <summary>
        /// Manual-reset and static: once set, it stays signalled until StopRecordVoiceId resets it,
        /// so a SetWaitHandle call that lands before WaitOne begins still releases the wait.
        /// </summary>
        private static EventWaitHandle waitHandle = new EventWaitHandle(false, EventResetMode.ManualReset);
        /// <summary>
        /// Holds the code passed to SetWaitHandle. StopRecordVoiceId presets it to 1 before each
        /// stop, so a timed-out wait compares that preset rather than a code left by an earlier
        /// stop.
        /// </summary>
        private static int _iWaitHandleErrorCode = 1;
        /// <summary>
        /// Cached result of IsInWhiteList; it is never re-evaluated, so the hardware queries run
        /// only at construction.
        /// </summary>
        private bool _isInWhiteList;

        private SmartNoiseCancelledAgent()
        {
            // Assigned before the subscriptions below, so any callback they trigger already sees
            // the final whitelist state.
            this._isInWhiteList = IsInWhiteList();

            // NotifyUIRefresh becomes the EventMerge callback; the AddEvent calls in this class
            // are what feed it.
            EventMerge.GetInstance().RegisteryCallback(NotifyUIRefresh);
            EarphoneTwsEvent.Instance.OnConnectStatusChangedEvent += RaiseConnectStatusChangedEvent;
        }

        public static SmartNoiseCancelledAgent GetInstance()
        {
            RegistryHelper helper = new RegistryHelper();
            return _instance;
        }

        /// <summary>
        /// The connect status value is not inspected: any change, connect or disconnect, just
        /// queues a refresh when the machine is whitelisted.
        /// </summary>
        public void RaiseConnectStatusChangedEvent(int connectStatus)
        {
            if (!this._isInWhiteList)
            {
                return;
            }

            EventMerge.GetInstance().AddEvent();
        }

        /// <summary>
        /// Second phase of StopRecordVoiceId. The code is stored before Set so the woken thread
        /// reads it. Both members are static, so a call with no stop pending leaves the handle
        /// signalled until the next stop resets it.
        /// </summary>
        public void SetWaitHandle(int iErrorCode)
        {
            _iWaitHandleErrorCode = iErrorCode;
            waitHandle.Set();
        }
        public bool GetNoiseCancelledAbility()
        {
            if (!this._isInWhiteList)
            {
                return false;
            }

            bool isSuccess = false;
            // A reply that is not valid JSON makes JObject.Parse throw, so callers get an
            // exception rather than false; the same holds for every command below.
            string strGetAbility = SENoiseCancelledAgent.Instance.SyncSendMsg("ability", String.Empty);
            JObject obj = JObject.Parse(strGetAbility);
            if (obj != null)
            {
                // Success here depends on the integer "ability" field rather than error_code,
                // compared with ConstantUtil.Ability.Supported.
                isSuccess = (obj["ability"].Value<int>() == (int)ConstantUtil.Ability.Supported);
            }

            return isSuccess;
        }

        /// <summary>
        /// Same request and reply pattern as most commands: send the command name with an empty
        /// parameter string and report true only when error_code equals
        /// ConstantUtil.ErrorCode.NoError.
        /// </summary>
        public bool RecordChecked()
        {
            if (!this._isInWhiteList)
            {
                return false;
            }

            bool isSuccess = false;
            string strGetAbility = SENoiseCancelledAgent.Instance.SyncSendMsg("record_status_check", String.Empty);
            JObject obj = JObject.Parse(strGetAbility);
            if (obj != null)
            {
                isSuccess = (obj["error_code"].Value<int>() == (int)ConstantUtil.ErrorCode.NoError);
            }
            return isSuccess;
        }

        public bool BeginRecordVoiceId()
        {
            if (!this._isInWhiteList)
            {
                return false;
            }

            bool isSuccess = false;
            string strGetAbility = SENoiseCancelledAgent.Instance.SyncSendMsg("begin_record_voiceid", String.Empty);
            JObject obj = JObject.Parse(strGetAbility);
            if (obj != null)
            {
                isSuccess = (obj["error_code"].Value<int>() == (int)ConstantUtil.ErrorCode.NoError);
            }
            return isSuccess;
        }

        /// <summary>
        /// Reports only the immediate reply; unlike StopRecordVoiceId it neither waits for a second
        /// result nor queues a UI refresh.
        /// </summary>
        public bool FinshRecordVoiceId()
        {
            if (!this._isInWhiteList)
            {
                return false;
            }

            bool isSuccess = false;
            string strGetAbility = SENoiseCancelledAgent.Instance.SyncSendMsg("finish_record_voiceid", String.Empty);
            JObject obj = JObject.Parse(strGetAbility);
            if (obj != null)
            {
                isSuccess = (obj["error_code"].Value<int>() == (int)ConstantUtil.ErrorCode.NoError);
            }
            return isSuccess;
        }

        /// <summary>
        /// Succeeds only if both results are NoError: the immediate reply, and the code delivered
        /// through SetWaitHandle within 20 seconds. A refresh is queued whatever the outcome.
        /// </summary>
        public bool StopRecordVoiceId()
        {
            if (!this._isInWhiteList)
            {
                return false;
            }

            // Reset before sending, so a signal or code left over from an earlier stop cannot
            // satisfy this wait.
            _iWaitHandleErrorCode = 1;
            waitHandle.Reset();

            bool isSuccess = false;
            string strGetAbility = SENoiseCancelledAgent.Instance.SyncSendMsg("stop_record_voiceid", String.Empty);
            JObject obj = JObject.Parse(strGetAbility);
            if (obj != null)
            {
                isSuccess = (obj["error_code"].Value<int>() == (int)ConstantUtil.ErrorCode.NoError);
            }
            // The return value of WaitOne is not used. On a timeout, the check below just sees the
            // preset 1 from before the send.
            waitHandle.WaitOne(20000);
            // Example: the reply reports NoError and SetWaitHandle later passes NoError, so the
            // result is true. If the reply reports an error, the result stays false whatever
            // arrives.
            isSuccess &= (_iWaitHandleErrorCode == (int)ConstantUtil.ErrorCode.NoError);

            EventMerge.GetInstance().AddEvent();
            return isSuccess;
        }

        /// <summary>
        /// Cancels a recording with "interrupt_record_voiceid"; unlike StopRecordVoiceId, it
        /// neither waits nor queues a refresh.
        /// </summary>
        public bool InterruptRecordVocieId()
        {
            if (!this._isInWhiteList)
            {
                return false;
            }

            bool isSuccess = false;
            string strGetAbility = SENoiseCancelledAgent.Instance.SyncSendMsg("interrupt_record_voiceid", String.Empty);
            JObject obj = JObject.Parse(strGetAbility);
            if (obj != null)
            {
                isSuccess = (obj["error_code"].Value<int>() == (int)ConstantUtil.ErrorCode.NoError);
            }
            return isSuccess;
        }

        /// <summary>
        /// Returns the raw error_code instead of a bool so callers can tell reasons apart. It
        /// returns 0 when not whitelisted, and the preset 1 is kept only if no object comes back.
        /// </summary>
        public int BeginPlayVoiceId()
        {
            if (!this._isInWhiteList)
            {
                return 0;
            }

            int iErrorCode = 1;
            string strGetAbility = SENoiseCancelledAgent.Instance.SyncSendMsg("begin_play_voiceid", String.Empty);
            JObject obj = JObject.Parse(strGetAbility);
            if (obj != null)
            {
                iErrorCode = obj["error_code"].Value<int>();
            }
            return iErrorCode;
        }

        /// <summary>
        /// Sends {"settime": time} unchanged; no range check happens here.
        /// </summary>
        public bool SetPlayVoiceIdProgress(int time)
        {
            if (!this._isInWhiteList)
            {
                return false;
            }

            bool isSuccess = false;
            JObject jsonParam = new JObject
            {
                {"settime",time }
            };
            string strGetAbility = SENoiseCancelledAgent.Instance.SyncSendMsg("set_play_voiceid_progress", jsonParam.ToString());
            JObject obj = JObject.Parse(strGetAbility);
            if (obj != null)
            {
                isSuccess = (obj["error_code"].Value<int>() == (int)ConstantUtil.ErrorCode.NoError);
            }
            return isSuccess;
        }

        public int GetVendorID()
        {
            if (!this._isInWhiteList)
            {
                return 0;
            }

            int iVendorID = 0;
            string strGetVendorID = SENoiseCancelledAgent.Instance.SyncSendMsg("get_vendor_id", String.Empty);
            JObject obj = JObject.Parse(strGetVendorID);
            // vendor_id is read only when error_code is NoError. Otherwise, and when not
            // whitelisted, 0 comes back, so a 0 result cannot be told apart from those cases.
            if (obj != null && obj["error_code"].Value<int>() == (int)ConstantUtil.ErrorCode.NoError)
            {
                iVendorID = obj["vendor_id"].Value<int>();
            }
            return iVendorID;
        }

        /// <summary>
        /// Example: mode 2 is sent as {"microphone_mode": 2} with the set_microphone_mode command;
        /// the value is not checked here.
        /// </summary>
        public bool SetMicrophoneMode(int mode)
        {
            if (!this._isInWhiteList)
            {
                return false;
            }

            bool isSuccess = false;
            JObject jsonParam = new JObject
            {
                {"microphone_mode",mode }
            };
            string strGetAbility = SENoiseCancelledAgent.Instance.SyncSendMsg("set_microphone_mode", jsonParam.ToString());
            JObject obj = JObject.Parse(strGetAbility);
            if (obj != null)
            {
                isSuccess = (obj["error_code"].Value<int>() == (int)ConstantUtil.ErrorCode.NoError);
            }
            return isSuccess;
        }

        /// <summary>
        /// The parameter key is speaker_status, while GetNoiseCancelledStatus reads the state back
        /// from speaker_mode.
        /// </summary>
        public bool SetSpeakerMode(int mode)
        {
            if (!this._isInWhiteList)
            {
                return false;
            }

            bool isSuccess = false;
            JObject jsonParam = new JObject
            {
                {"speaker_status",mode }
            };
            string strGetAbility = SENoiseCancelledAgent.Instance.SyncSendMsg("set_speaker_status", jsonParam.ToString());
            JObject obj = JObject.Parse(strGetAbility);
            if (obj != null)
            {
                isSuccess = (obj["error_code"].Value<int>() == (int)ConstantUtil.ErrorCode.NoError);
            }
            return isSuccess;
        }

        /// <summary>
        /// Returns the default-valued response when not whitelisted or when no object comes back.
        /// Otherwise each field read below must be present. Each tri-state mode maps to two flags:
        /// Disable gives supported but off, Enable gives supported and on, and any other value
        /// gives unsupported and off.
        /// </summary>
        public NoiseCancelledStatusResponse GetNoiseCancelledStatus()
        {
            NoiseCancelledStatusResponse ResNCStatus = new NoiseCancelledStatusResponse();
            if (!this._isInWhiteList)
            {
                return ResNCStatus;
            }

            string strGetAbility = SENoiseCancelledAgent.Instance.SyncSendMsg("get_nc_status", String.Empty);
            JObject obj = JObject.Parse(strGetAbility);
            if (obj == null)
                return ResNCStatus;

            // The microphone mode is passed through as an integer, unlike the other modes, which
            // become flags.
            ResNCStatus.MicrophoneStatus = obj["microphone_mode"].Value<int>();

            int iSpeakerStatus = obj["speaker_mode"].Value<int>();
            switch (iSpeakerStatus)
            {
                case (int)ConstantUtil.Status.Disable:
                    ResNCStatus.SpeakerStatus = false;
                    ResNCStatus.IsSupportSpeaker = true;
                    break;
                case (int)ConstantUtil.Status.Enable:
                    ResNCStatus.SpeakerStatus = true;
                    ResNCStatus.IsSupportSpeaker = true;
                    break;
                default:
                    ResNCStatus.SpeakerStatus = false;
                    ResNCStatus.IsSupportSpeaker = false;
                    break;
            }

            int iMeetingStatus = obj["mhraw_mode"].Value<int>();
            switch (iMeetingStatus)
            {
                case (int)ConstantUtil.Status.Disable:
                    ResNCStatus.MeetingStatus = false;
                    ResNCStatus.IsSupportRawMode = true;
                    break;
                case (int)ConstantUtil.Status.Enable:
                    ResNCStatus.MeetingStatus = true;
                    ResNCStatus.IsSupportRawMode = true;
                    break;
                default:
                    ResNCStatus.MeetingStatus = false;
                    ResNCStatus.IsSupportRawMode = false;
                    break;
            }


            // The headset mode decides the shared and spacial flags. With hearset_mode Enable,
            // shared mode is off and unsupported and spacial mode is off. Otherwise both are on
            // and shared mode is marked supported, which the next check can still revoke.
            int iHeadsetStatus = obj["hearset_mode"].Value<int>();
            if (iHeadsetStatus == (int)ConstantUtil.Status.Enable)
            {
                ResNCStatus.HeadsetStatus = true;
                ResNCStatus.SharedModeEnabled = false;
                ResNCStatus.IsSupportSharedMode = false;
                ResNCStatus.SpacialModeEnabled = false;
            }
            else
            {
                ResNCStatus.HeadsetStatus = false;
                ResNCStatus.SharedModeEnabled = true;
                ResNCStatus.IsSupportSharedMode = true;
                ResNCStatus.SpacialModeEnabled = true;
            }

            // The variable is reused for a different field. Only NotSupported clears
            // IsSupportSharedMode, so this step can narrow the headset result but never widen it.
            iHeadsetStatus = obj["is_support_shared_mode"].Value<int>();
            if (iHeadsetStatus == (int)ConstantUtil.Ability.NotSupported)
            {
                ResNCStatus.IsSupportSharedMode = false;
            }

            // Set to false whatever the reply holds.
            ResNCStatus.IsSupportVoiceIdInHearset = false;

            // Only Supported counts; any other value, including unknown ones, means unsupported.
            int iProgress = obj["issupport_spacial"].Value<int>();
            if (iProgress == (int)ConstantUtil.Ability.Supported)
            {
                ResNCStatus.IsSupportSpacialMode = true;
            }
            else
            {
                ResNCStatus.IsSupportSpacialMode = false;
            }

            int iVoiceIdStatus = obj["voiceid_mode"].Value<int>();
            switch (iVoiceIdStatus)
            {
                case (int)ConstantUtil.Status.Disable:
                    ResNCStatus.IsSupportVoiceIdMode = true;
                    ResNCStatus.VoiceIdStatus = false;
                    break;
                case (int)ConstantUtil.Status.Enable:
                    ResNCStatus.IsSupportVoiceIdMode = true;
                    ResNCStatus.VoiceIdStatus = true;
                    break;
                default:
                    ResNCStatus.IsSupportVoiceIdMode = false;
                    ResNCStatus.VoiceIdStatus = false;
                    break;
            }

            // Compared with the literal 1, not a ConstantUtil value. If voice ID is not enabled,
            // IsSupportVoiceIdMode is cleared even after voiceid_mode set it. Example:
            // voiceid_mode Enable with voiceid_enabled 0 leaves VoiceIdStatus true but
            // IsSupportVoiceIdMode false.
            int iVoiceIdEnabled = obj["voiceid_enabled"].Value<int>();
            if (iVoiceIdEnabled == 1)
            {
                ResNCStatus.VoiceIdEnabled = true;
            }
            else
            {
                ResNCStatus.VoiceIdEnabled = false;
                ResNCStatus.IsSupportVoiceIdMode = false;
            }

            ResNCStatus.NCVendor = obj["vendorid"].Value<int>();

            // These three fields are read as JSON booleans, unlike the integer modes above.
            ResNCStatus.MicPageEnable = obj["mic_page_enable"].Value<bool>();
            ResNCStatus.IsMicModeVoiceID = obj["is_mic_mode_voiceID"].Value<bool>();
            ResNCStatus.IsMicSetVoiceID = obj["is_mic_set_voiceID"].Value<bool>();
            ResNCStatus.TwsMicVoiceIDUIStatus = obj["tws_mic_voiceID_ui_status"].Value<int>();

            return ResNCStatus;
        }

        /// <summary>
        /// Sends {"F4006": {"enhance": mode}} as a set_nc command; the same enhance key inside
        /// F4006 is also built by SceneSetNoiseParameter.
        /// </summary>
        public bool SetMettingMode(int mode)
        {
            if (!this._isInWhiteList)
            {
                return false;
            }

            bool isSuccess = false;
            JObject jsonParam = new JObject
            {
                {"F4006",  new JObject
                    {
                        {"enhance",mode }
                    } }
            };
            string strGetAbility = SENoiseCancelledAgent.Instance.SyncSendMsg("set_nc", jsonParam.ToString());

            JObject obj = JObject.Parse(strGetAbility);
            if (obj != null)
            {
                isSuccess = (obj["error_code"].Value<int>() == (int)ConstantUtil.ErrorCode.NoError);
            }

            return isSuccess;
        }

        /// <summary>
        /// -999 marks a parameter to leave out. The remaining pieces are joined into a relaxed JSON
        /// body with unquoted keys, which Json.NET's parser accepts. Example: (1, -999, 0, 1)
        /// builds "F40061: 1,enhance: 0,reset: 1", sent as
        /// {"profile":{"F4006":{"F40061":1,"enhance":0,"reset":1}}}.
        /// </summary>
        public bool SceneSetNoiseParameter(int microphone_status, int speaker_status, int enhance_status, int reset)
        {
            if (!this._isInWhiteList)
            {
                return false;
            }

            bool isSuccess = false;
            string microphoneStatus = string.Empty;
            if (microphone_status != -999)
            {
                microphoneStatus += $"F40061: {Convert.ToString(microphone_status)}";
            }

            if (speaker_status != -999)
            {
                // A comma goes in only when something precedes it, so the list never starts with a
                // separator whichever parameters are skipped.
                if (microphoneStatus.Length > 0)
                {
                    microphoneStatus += ",";
                }
                microphoneStatus += $"F40062: {Convert.ToString(speaker_status)}";
            }
            if (enhance_status != -999)
            {
                if (microphoneStatus.Length > 0)
                {
                    microphoneStatus += ",";
                }
                microphoneStatus += $"enhance: {Convert.ToString(enhance_status)}";
            }
            // reset is appended only when at least one other value is present. With all three at
            // -999, F4006 becomes an empty object and reset is not sent.
            if (microphoneStatus.Length > 0)
            {
                microphoneStatus += $",reset: {Convert.ToString(reset)}";
            }

            // The template uses unquoted keys too; only its F4006 object is replaced before
            // sending.
            const string profileString = "{profile:{F4006:{}}}";
            var profileJsonParam = JObject.Parse(profileString);
            profileJsonParam["profile"]["F4006"] = JObject.Parse($"{{{microphoneStatus}}}");
            string strGetAbility = SENoiseCancelledAgent.Instance.SyncSendMsg("scene_state", profileJsonParam.ToString());
            JObject obj = JObject.Parse(strGetAbility);
            if (obj != null)
            {
                isSuccess = (obj["error_code"].Value<int>() == (int)ConstantUtil.ErrorCode.NoError);
            }
            return isSuccess;
        }

        /// <summary>
        /// Queues a UI refresh even when removal fails, so the displayed state is re-read either
        /// way.
        /// </summary>
        public bool RemoveVoiceId()
        {
            if (!this._isInWhiteList)
            {
                return false;
            }

            bool isSuccess = false;
            string strGetAbility = SENoiseCancelledAgent.Instance.SyncSendMsg("remove_voiceid", String.Empty);
            JObject obj = JObject.Parse(strGetAbility);
            if (obj != null)
            {
                isSuccess = (obj["error_code"].Value<int>() == (int)ConstantUtil.ErrorCode.NoError);
            }

            EventMerge.GetInstance().AddEvent();
            return isSuccess;
        }

        /// <summary>
        /// Sends uninstall_resetsetting and reports the reply; no refresh is queued afterwards.
        /// </summary>
        public bool Reset()
        {
            if (!this._isInWhiteList)
            {
                return false;
            }

            bool isSuccess = false;
            string strGetAbility = SENoiseCancelledAgent.Instance.SyncSendMsg("uninstall_resetsetting", String.Empty);
            JObject obj = JObject.Parse(strGetAbility);
            if (obj != null)
            {
                isSuccess = (obj["error_code"].Value<int>() == (int)ConstantUtil.ErrorCode.NoError);
            }
            return isSuccess;
        }

        /// <summary>
        /// The event argument is not inspected; every audio change just queues a refresh on a
        /// whitelisted machine.
        /// </summary>
        internal void AudioChangedEventHandle(Event @event)
        {
            if (!this._isInWhiteList)
            {
                return;
            }

            EventMerge.GetInstance().AddEvent();
        }
        /// <summary>
        /// Reads the current status and fires it as JSON in a NoiseCancelledRefreshEvent. On a
        /// machine that is not whitelisted, the event still fires with default values. An exception
        /// from the status query propagates out of this callback.
        /// </summary>
        internal void NotifyUIRefresh()
        {
            NoiseCancelledStatusResponse ncStatus = SmartNoiseCancelledAgent.GetInstance().GetNoiseCancelledStatus();
            Event e = new Event()
            {
                Name = "NoiseCancelledRefreshEvent",
                EventArgs = ncStatus.ToJson()
            };
            Logger.Info("Fire Custom Event: Name = " + e.Name + ", EventArgs = " + e.EventArgs);
            EventHelper.FireCustomEvent(e);
        }

        private bool IsInWhiteList()
        {
            // Conditions are tried in order and the first match wins, so a family rejected by
            // IsFamilyPrefixInWhiteList can still be accepted by the checks after it.
            string strFamilyName = Device.Smbios.Family.ToString();

            if (IsFamilyPrefixInWhiteList(strFamilyName))
            {
                return true;
            }

            if (IsFamilyNameInWhiteList(strFamilyName))
            {
                return true;
            }

            if (IsFamilyPrefixAndSuffixInWhiteList(strFamilyName))
            {
                return true;
            }

            // Brand, enclosure type and MTM are read only when all three family checks fail.
            string strBrandsName = Device.Smbios.Brand.ToString();
            string strEnclosureTypesName = Device.Smbios.EvritraEnclosureType.ToString();
            string strMTMName = Device.Smbios.Mtm.ToString();

            if (IsDesktopMtmInWhiteList(strBrandsName, strEnclosureTypesName, strMTMName))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Rejects family names ending in 7 or in 7 plus one character before any prefix is tested.
        /// Example: names ending "IRU7" or "7A" fail here whatever their prefix, though the exact
        /// list in IsFamilyNameInWhiteList can still accept some of them.
        /// </summary>
        private bool IsFamilyPrefixInWhiteList(string strFamilyName)
        {
            string excludedFamilyEnding = @"7(.)?$";
            if (Regex.IsMatch(strFamilyName, excludedFamilyEnding, RegexOptions.IgnoreCase))
            {
                return false;
            }

            bool isMatch = false;
            HashSet<string> familyPrefixes = new HashSet<string>();
            // The trailing + repeats only the last letter, so each entry still works as a
            // case-insensitive starts-with test; text that appears later in the name does not
            // match.
            familyPrefixes.Add(@"^IdeaPad+");
            familyPrefixes.Add(@"^Yoga+");
            familyPrefixes.Add(@"^Legion+");
            familyPrefixes.Add(@"^LOQ+");
            familyPrefixes.Add(@"^Evritra+");
            familyPrefixes.Add(@"^Slim+");
            familyPrefixes.Add(@"^Flex+");
            familyPrefixes.Add(@"^G5000+");

            foreach (var item in familyPrefixes)
            {
                if (Regex.IsMatch(strFamilyName, item, RegexOptions.IgnoreCase))
                {
                    isMatch = true;
                    break;
                }
            }
            return isMatch;
        }

        private bool IsFamilyNameInWhiteList(string strFamilyName)
        {
            bool isMatch = false;
            // Anchored at both ends, so the whole family string must match. Each Gen alternation
            // accepts either one digit in its listed range or a number of two or more digits
            // without a leading zero. With [6-9], Gen 6 and Gen 12 pass, but Gen 5 and Gen 05 do
            // not.
            HashSet<string> familyPatterns = new HashSet<string>((new List<string>()
            {
                @"^IdeaPad 1 15IRU7$",
                @"^IdeaPad 15 IRU7$",
                @"^IdeaPad 3 17IRU7$",
                @"^ThinkPad E14 Gen ([1-9]\d+|[6-9])$",
                @"^ThinkPad E16 Gen ([1-9]\d+|[2-9])$",
                @"^ThinkPad R14 Gen ([1-9]\d+|[6-9])$",
                @"^ThinkPad T14p Gen ([1-9]\d+|[1-9])$",
                @"^ThinkPad X9-15 Gen ([1-9]\d+|[1-9])$",
                @"^ThinkPad X9-14 Gen ([1-9]\d+|[1-9])$",
                @"^ThinkBook Plus G6 Rollable$",
                @"^ThinkPad L14p Gen ([1-9]\d+|[6-9])$",
                @"^ThinkPad X14 Gen ([1-9]\d+|[1-9])$",
                @"^ThinkPad X9-15p Gen ([1-9]\d+|[1-9])$",
            }).ToArray());


            foreach (var item in familyPatterns)
            {
                if (Regex.IsMatch(strFamilyName, item, RegexOptions.IgnoreCase))
                {
                    isMatch = true;
                    break;
                }
            }
            return isMatch;
        }

        /// <summary>
        /// Both tests must pass: a prefix anchored at the start, and a suffix code found anywhere,
        /// since the suffix patterns are not anchored. Example: a name starting with a listed
        /// prefix and containing "IRL" passes, and the same name without any listed code fails. ^V+
        /// admits every name beginning with V.
        /// </summary>
        private bool IsFamilyPrefixAndSuffixInWhiteList(string strFamilyName)
        {
            bool isMatch = false;
            bool hasSuffix = false;
            HashSet<string> familyPrefixes = new HashSet<string>();
            familyPrefixes.Add(@"^ThinkBook+");
            familyPrefixes.Add(@"^ThinkPad E+");
            familyPrefixes.Add(@"^ThinkPad T14p+");
            familyPrefixes.Add(@"^V+");
            familyPrefixes.Add(@"^K14+");
            familyPrefixes.Add(@"^ZhaoYang+");

            HashSet<string> familySuffixes = new HashSet<string>((new List<string>() {@"IRU+" , @"IRH+" , @"APH+" , @"IMP+" , @"IRL+" , @"ARP+" , @"APO+" , @"ABP+" , 
                                    @"IRP+" , @"IRU+" , @"IAN+" , @"AMN+" , @"APX+" , @"ABU+" , @"IRX+" , @"IMH+" , @"AHP+" , @"IAH+" , @"IML+" , @"IMU+" , 
                                    @"IAX+" , @"ASP+" , @"AKP+" , @"LNL+" , @"QOY+" , @"ASK+" , @"IAU+" , @"IAL+" , @"ADR+" , @"AFR+" , @"IPL+" , @"IRL-SE+" , @"IRR+" , @"AHR+" , @"AGP+" , @"IPH+", @"IPD+", @"IAR+", @"Q8Y+", @"IWC+"}).ToArray());

            foreach (var item in familyPrefixes)
            {
                if (Regex.IsMatch(strFamilyName, item, RegexOptions.IgnoreCase))
                {
                    isMatch = true;
                    break;
                }
            }

            if (!isMatch)
            {
                return isMatch;
            }

            foreach (var suffix in familySuffixes)
            {
                if (Regex.IsMatch(strFamilyName, suffix, RegexOptions.IgnoreCase))
                {
                    hasSuffix = true;
                    break;
                }
            }

            return hasSuffix;
        }
        /// <summary>
        /// All three must hold: the brand is not exactly "think", the enclosure type is exactly
        /// "desktop", and the MTM starts with 21N9. Each comparison ignores case, so a 21N9 desktop
        /// with brand "Think" is rejected.
        /// </summary>
        private bool IsDesktopMtmInWhiteList(string strBrandsName, string strEnclosureTypesName, string strMTMName)
        {
            if (Regex.IsMatch(strBrandsName, @"^think$", RegexOptions.IgnoreCase))
            {
                return false;
            }

            if (!Regex.IsMatch(strEnclosureTypesName, @"^desktop$", RegexOptions.IgnoreCase))
            {
                return false;
            }

            if (!Regex.IsMatch(strMTMName, @"^21N9+", RegexOptions.IgnoreCase))
            {
                return false;
            }
            return true;
        }
    }
}
