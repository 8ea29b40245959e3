using System;
using System.Collections.Generic;
using Evritra.VantageService.Utilities.Contract;
using MultimediaAddin.ContractHandlers.Microphone;
using Newtonsoft.Json.Linq;

namespace MultimediaAddin.ContractHandlers.Dolby
{
    public static class DolbyResponder
    {
        public static Response HandleCommand(Request request, Action<Response> reportProgress = null)
        {
            DolbyAccess dolby = DolbyAccess.GetInstance();
            string payload = string.Empty;
            switch (request.Command)
            {
                case "Get-Capability":
                case "Get-CapabilityMetrics":
                    payload = MicrophoneResponder.List("CapabilityList", "Capability", new Dictionary<string, string> { { "IsDolbyAudioProfile", dolby.IsDolbyAudioProfile().ToString() } });
                    break;
                case "Get-AudioProfileState":
                case "Get-AudioProfileStateChange":
                    payload = MicrophoneResponder.List("SettingList", "Setting", dolby.GetState());
                    break;
                case "Set-AudioProfileState":
                    foreach (var setting in JObject.Parse(request.Payload)["SettingList"][0]["Setting"])
                    {
                        dolby.SetState((string)setting["key"], (string)setting["value"]);
                    }
                    payload = MicrophoneResponder.List("SettingList", "Setting", dolby.GetState());
                    break;
                case "Get-DolbyConnection":
                    payload = dolby.GetDolbyConnectionFlag().ToString();
                    break;
            }
            return new Response { ErrorCode = 0, ErrorDesc = "Succeed", Payload = payload, Type = ResponseType.Result };
        }
    }
}
