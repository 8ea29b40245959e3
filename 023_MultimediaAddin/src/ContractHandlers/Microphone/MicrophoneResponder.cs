using System;
using System.Collections.Generic;
using System.Linq;
using Evritra.VantageService.Utilities.Contract;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MultimediaAddin.ContractHandlers.Microphone
{
    /// <summary>
    /// Microphone settings, read and written through the audio driver's command line tool
    /// (MainEntry): "&lt;feature&gt; get" answers the value as exit code, -1 when unsupported.
    /// Payloads are {"SettingList":[{"Setting":[{"key":..,"value":..}]}]} and the capability
    /// form {"CapabilityList":[{"Capability":[...]}]}.
    /// </summary>
    public static class MicrophoneResponder
    {
        public const string RegPath = @"Software\Evritra\VantageService\AddinData\MultimediaAddin\Microphone";

        public static readonly Dictionary<string, string> Features = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "Microphone-KeyboardNoiseSuppression", "kn" },
            { "Microphone-VoiceEffect", "ve" },
            { "Microphone-NoiseSuppression", "ns" },
            { "Microphone-BeamForming", "bf" },
            { "Microphone-FarFieldPickup", "ff" },
            { "Microphone-VoiceRecognition", "vr" },
            { "Microphone-DisableEffect", "dm" },
        };

        public static Response HandleCommand(Request request, Action<Response> reportProgress = null)
        {
            string payload = string.Empty;
            switch (request.Command)
            {
                case "Get-Capability":
                    payload = List("CapabilityList", "Capability", Features.ToDictionary(f => f.Key, f => (MainEntry.Entry("audio", f.Value + " get") >= 0).ToString()));
                    break;
                case "Get-MicMuteCapability":
                    payload = List("CapabilityList", "Capability", new Dictionary<string, string> { { "MicMute", (MainEntry.Entry("audio", "dm get") >= 0).ToString() } });
                    break;
                case "Get-MicrophoneSettings":
                    payload = GetSettings();
                    break;
                case "Set-MicrophoneSettings":
                    foreach (var setting in JObject.Parse(request.Payload)["SettingList"][0]["Setting"])
                    {
                        MainEntry.Entry("audio", Features[(string)setting["key"]] + " set " + (string)setting["value"]);
                    }
                    payload = GetSettings();
                    break;
                case "AppPromotionSet":
                    CommonRequest.WriteRegString(RegPath, "AppPromotion", request.Payload ?? string.Empty);
                    break;
                case "LaunchSettingPanel":
                    payload = Windows.System.Launcher.LaunchUriAsync(new Uri("ms-settings:sound")).Result.ToString();
                    break;
            }
            return new Response { ErrorCode = 0, ErrorDesc = "Succeed", Payload = payload, Type = ResponseType.Result };
        }

        private static string GetSettings()
        {
            var values = Features.ToDictionary(f => f.Key, f => MainEntry.Entry("audio", f.Value + " get").ToString());
            values = values.Where(v => v.Value != "-1").ToDictionary(v => v.Key, v => v.Value);
            values["CurrentMode"] = values.Count == 0 ? "NotSupported" : "Custom";
            return List("SettingList", "Setting", values);
        }

        internal static string List(string listName, string itemName, Dictionary<string, string> values)
        {
            var items = new JArray(values.Select(v => new JObject { { "key", v.Key }, { "value", v.Value } }));
            return new JObject { { listName, new JArray(new JObject { { itemName, items } }) } }.ToString(Formatting.None);
        }
    }
}
