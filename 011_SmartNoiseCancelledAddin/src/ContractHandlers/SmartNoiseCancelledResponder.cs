/*
 * Runs string-payload commands against the SmartNoiseCancelledAgent singleton and wraps each
 * result in a one-time Response. Each public handler logs the payload, parses it where needed (an
 * integer mode or position, or a JSON object for scene events), makes one agent call, and builds
 * the Response from the result. None of these handlers sets an error code: every Response it
 * returns carries ErrorCode 0 and "Succeed", whatever the agent call returned. The outcome travels
 * only in Payload, as "true"/"false", an integer string or serialized status. Apart from the agent
 * instance the handlers share no state, and none of them calls reportProgress.
 */
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.RegistryUtil;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace SmartNoiseCancelledAddin.ContractHandlers
{
    public class SmartNoiseCancelledResponder
    {
        private static readonly string SceneKey = "scene";

        public static Response GetNoiseCancelledStatusCommand(string payload, Action<Response> reportProgress)
        {
            LogUtil.Logger.Info("GetNoiseCancelledStatusCommand " + payload);
            // Payload starts empty and is replaced below by the serialized status, so a caller
            // never sees the empty value unless ToJson returns it.
            Response ret = new Response()
            {
                ErrorCode = 0,
                ErrorDesc = "Succeed",
                Payload = "",
                Type = ResponseType.OneTime
            };

            NoiseCancelledStatusResponse noiseCancelledStatusResponse = SmartNoiseCancelledAgent.GetInstance().GetNoiseCancelledStatus();

            ret.Payload = noiseCancelledStatusResponse.ToJson();

            LogUtil.Logger.Info("GetNoiseCancelledStatusCommand end");
            return ret;
        }

        public static Response GetNoiseCancelledAbilityCommand(string payload, Action<Response> reportProgress)
        {
            LogUtil.Logger.Info("GetNoiseCancelledAbilityCommand " + payload);
            bool ret = SmartNoiseCancelledAgent.GetInstance().GetNoiseCancelledAbility();
            Response response = new Response()
            {
                ErrorCode = 0,
                ErrorDesc = "Succeed",
            };
            // Literal lowercase strings are used because bool.ToString() yields "True"/"False".
            // Every boolean handler in this class follows the same convention.
            response.Payload = ret ? "true" : "false";
            response.Type = ResponseType.OneTime;

            LogUtil.Logger.Info("GetNoiseCancelledAbilityCommand end");
            return response;
        }

        public static Response SetMicrophoneCommand(string payload, Action<Response> reportProgress)
        {
            LogUtil.Logger.Info("SetMicrophoneCommand " + payload);
            int mode;
            // When TryParse fails, mode is set to 0, so the error branch below logs "mode:0" for a
            // non-numeric payload such as "abc".
            bool bRet = int.TryParse(payload, out mode);
            bool set_ret = false;
            // Only modes 0 to 4 reach the agent. For example, payload "7" parses but fails the
            // range check, logs "mode:7 not support" and returns "false" without calling the
            // agent.
            if (bRet && mode > -1 && mode < 5)
            {
                set_ret = SmartNoiseCancelledAgent.GetInstance().SetMicrophoneMode(mode);
            }
            else
            {
                LogUtil.Logger.Error(string.Format("mode:{0} not support", mode));
            }

            Response response = new Response()
            {
                ErrorCode = 0,
                ErrorDesc = "Succeed",
            };
            response.Payload = set_ret ? "true" : "false";
            response.Type = ResponseType.OneTime;

            LogUtil.Logger.Info("SetMicrophoneCommand end");
            return response;
        }

        public static Response SetSpeakerCommand(string payload, Action<Response> reportProgress)
        {
            LogUtil.Logger.Info("SetSpeakerCommand " + payload);
            int mode;
            bool bRet = int.TryParse(payload, out mode);
            bool set_ret = false;
            // The speaker accepts only modes 0 and 1. Anything else, including a failed parse that
            // leaves mode at 0 with bRet false, returns "false".
            if (bRet && mode > -1 && mode < 2)
            {
                set_ret = SmartNoiseCancelledAgent.GetInstance().SetSpeakerMode(mode);
            }
            else
            {
                LogUtil.Logger.Error(string.Format("mode:{0} not support", mode));
            }

            Response response = new Response()
            {
                ErrorCode = 0,
                ErrorDesc = "Succeed",
            };
            response.Payload = set_ret ? "true" : "false";
            response.Type = ResponseType.OneTime;

            LogUtil.Logger.Info("SetSpeakerCommand end");
            return response;
        }

        public static Response SceneEventCommand(string payload, Action<Response> reportProgress)
        {
            LogUtil.Logger.Info("SceneEventCommand " + payload);

            // -999 marks a field that is missing from the JSON. It is passed to the agent
            // unchanged, so the agent receives it for every absent key.
            int set_microphone_status = -999;
            int set_speaker_status = -999;
            int set_enhance_status = -999;
            // reset defaults to 0 rather than -999 when the key is absent.
            int reset = 0;
            // ConvertToJson returns null for unparsable input, and the null-conditional checks
            // then all evaluate false. For example, payload "" leads to the call
            // SceneSetNoiseParameter(-999, -999, -999, 0).
            JObject json = ConvertToJson(payload);
            if (json?.ContainsKey("set_microphone_status") == true)
            {
                // Value<int>() throws if the value can't convert to int, such as "abc", and
                // nothing in this method catches that.
                set_microphone_status = json["set_microphone_status"].Value<int>();
            }

            if (json?.ContainsKey("set_speaker_status") == true)
            {
                set_speaker_status = json["set_speaker_status"].Value<int>();
            }

            if (json?.ContainsKey("set_enhance_status") == true)
            {
                set_enhance_status = json["set_enhance_status"].Value<int>();
            }

            if (json?.ContainsKey("reset") == true)
            {
                reset = json["reset"].Value<int>();
            }

            bool ret = false;
            // All four values go to the agent in a single call, so unspecified fields rely on how
            // the agent treats -999.
            ret = SmartNoiseCancelledAgent.GetInstance().SceneSetNoiseParameter(set_microphone_status, set_speaker_status, set_enhance_status, reset);

            Response response = new Response()
            {
                ErrorCode = 0,
                ErrorDesc = "Succeed",
            };
            response.Payload = ret ? "true" : "false";
            response.Type = ResponseType.OneTime;

            LogUtil.Logger.Info("SceneEventCommand end");
            return response;

        }

        public static Response RecordCheckedCommand(string payload, Action<Response> reportProgress)
        {
            LogUtil.Logger.Info("RecordCheckedCommand " + payload);
            // The payload is only logged. The agent takes no argument, and its boolean result
            // becomes "true"/"false".
            bool ret = SmartNoiseCancelledAgent.GetInstance().RecordChecked();

            return new Response()
            {
                ErrorCode = 0,
                ErrorDesc = "Succeed",
                Payload = ret ? "true" : "false",
                Type = ResponseType.OneTime
            };
        }

        public static Response BeginRecordVoiceIdCommand(string payload, Action<Response> reportProgress)
        {
            LogUtil.Logger.Info("BeginRecordVoiceIdCommand " + payload);
            // The voice-id recording handlers (begin, stop, finish, interrupt) take no input from
            // the payload. Each forwards one call and reports its boolean result.
            bool ret = SmartNoiseCancelledAgent.GetInstance().BeginRecordVoiceId();
            return new Response()
            {
                ErrorCode = 0,
                ErrorDesc = "Succeed",
                Payload = ret ? "true" : "false",
                Type = ResponseType.OneTime
            };
        }

        public static Response StopRecordVoiceIdCommand(string payload, Action<Response> reportProgress)
        {
            LogUtil.Logger.Info("StopRecordVoiceIdCommand " + payload);
            bool ret = SmartNoiseCancelledAgent.GetInstance().StopRecordVoiceId();
            return new Response()
            {
                ErrorCode = 0,
                ErrorDesc = "Succeed",
                Payload = ret ? "true" : "false",
                Type = ResponseType.OneTime
            };
        }

        public static Response FinshRecordVoiceIdCommand(string payload, Action<Response> reportProgress)
        {
            LogUtil.Logger.Info("FinshRecordVoiceIdCommand " + payload);
            bool ret = SmartNoiseCancelledAgent.GetInstance().FinshRecordVoiceId();
            return new Response()
            {
                ErrorCode = 0,
                ErrorDesc = "Succeed",
                Payload = ret ? "true" : "false",
                Type = ResponseType.OneTime
            };
        }

        public static Response InterruptRecordProcessCommand(string payload, Action<Response> reportProgress)
        {
            LogUtil.Logger.Info("InterruptRecordProcessCommand " + payload);
            bool ret = SmartNoiseCancelledAgent.GetInstance().InterruptRecordVocieId();
            return new Response()
            {
                ErrorCode = 0,
                ErrorDesc = "Succeed",
                Payload = ret ? "true" : "false",
                Type = ResponseType.OneTime
            };
        }

        public static Response SetMeetingModeCommand(string payload, Action<Response> reportProgress)
        {
            LogUtil.Logger.Info("SetMeetingModeCommand " + payload);
            int mode;
            bool bRet = int.TryParse(payload, out mode);
            bool set_ret = false;
            // Meeting mode, like speaker mode, accepts only 0 and 1. Any other value logs an error
            // and returns "false" without calling the agent.
            if (bRet && mode > -1 && mode < 2)
            {
                set_ret = SmartNoiseCancelledAgent.GetInstance().SetMettingMode(mode);
            }
            else
            {
                LogUtil.Logger.Error(string.Format("mode:{0} not support", mode));
            }

            return new Response()
            {
                ErrorCode = 0,
                ErrorDesc = "Succeed",
                Payload = set_ret ? "true" : "false",
                Type = ResponseType.OneTime
            };
        }

        public static Response RemoveVoiceIdCommand(string payload, Action<Response> reportProgress)
        {
            LogUtil.Logger.Info("RemoveVoiceIdCommand " + payload);
            // Like the recording handlers, this ignores the payload apart from logging it and
            // reports the agent's boolean result.
            bool ret = SmartNoiseCancelledAgent.GetInstance().RemoveVoiceId();
            return new Response()
            {
                ErrorCode = 0,
                ErrorDesc = "Succeed",
                Payload = ret ? "true" : "false",
                Type = ResponseType.OneTime
            };
        }

        public static Response BeginPlayVoiceIdCommand(string payload, Action<Response> reportProgress)
        {
            LogUtil.Logger.Info("BeginPlayVoiceIdCommand " + payload);
            // The agent returns an int here, and it is sent back as its decimal string rather than
            // "true"/"false".
            int ret = SmartNoiseCancelledAgent.GetInstance().BeginPlayVoiceId();

            return new Response()
            {
                ErrorCode = 0,
                ErrorDesc = "Succeed",
                Payload = ret.ToString(),
                Type = ResponseType.OneTime
            };
        }

        public static Response SetPlayVoiceIdProgressCommand(string payload, Action<Response> reportProgress)
        {
            LogUtil.Logger.Info("SetPlayVoiceIdProgressCommand " + payload);
            bool ret;
            int position;
            // ret first holds the parse result and is then overwritten by the agent's result, so
            // "false" means either an unparsable payload or a rejected position.
            ret = int.TryParse(payload, out position);
            if (ret)
            {
                // No range check is applied to position. Any parsed int, including a negative one,
                // goes to the agent.
                ret = SmartNoiseCancelledAgent.GetInstance().SetPlayVoiceIdProgress(position);
            }

            Response response = new Response()
            {
                ErrorCode = 0,
                ErrorDesc = "Succeed",
            };
            response.Payload = ret ? "true" : "false";
            response.Type = ResponseType.OneTime;

            // This log line runs even when parsing failed, in which case position is 0 and the
            // message reads "set play position 0s".
            LogUtil.Logger.Info(string.Format("set play position {0}s", position));
            return response;
        }

        public static Response GetVendorIDCommand(string payload, Action<Response> reportProgress)
        {
            LogUtil.Logger.Info("GetVendorIDCommand " + payload);
            // The vendor id is returned as a decimal string, such as "5" for 5.
            int ret = SmartNoiseCancelledAgent.GetInstance().GetVendorID();
            return new Response()
            {
                ErrorCode = 0,
                ErrorDesc = "Succeed",
                Payload = ret.ToString(),
                Type = ResponseType.OneTime
            };
        }

        /// <summary>
        /// Returns null instead of throwing, which lets SceneEventCommand treat bad input as "no
        /// fields set". The bare catch covers null input as well as text that is valid JSON but not
        /// an object, such as "[1]" or "5", since JObject.Parse rejects both.
        /// </summary>
        private static JObject ConvertToJson(string str)
        {
            try
            {
                return JObject.Parse(str);
            }
            catch { return null; }
        }

        private static void WriteRegistry(string path, string key, string value)
        {
            try
            {
                RegistryHelper registryHelper = new RegistryHelper();
                registryHelper.WriteValue(path, key, value);
            }
            catch (Exception e)
            {
                LogUtil.Logger.Error("WriteRegistry error: " + e.Message);
            }
        }
    }
}
