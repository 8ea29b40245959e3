using System;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using System.Reflection;
using Evritra.VantageService.Utilities.Contract;
using GarneVel.Addin;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.SmartNoiseCancelledAddin
{
    /// <summary>
    /// The add-in loaded through MEF, as the host loads it. The noise-cancelling, recording and
    /// earbud plug-ins are played by stubs/Native/SEPlugin.c.
    /// </summary>
    public class SmartNoiseCancelledAddinTests
    {
        private readonly IAddin _addin;

        public SmartNoiseCancelledAddinTests()
        {
            var catalog = new AssemblyCatalog(typeof(global::SmartNoiseCancelledAddin.Entry.AddinEntry).Assembly);
            _addin = new CompositionContainer(catalog).GetExportedValues<IAddin>().Single(a => a.Name == "SmartNoiseCancelledAddin");
        }

        private Response Call(string contract, string command, string payload = "{}") =>
            _addin.HandleRequest(new Request { Contract = contract, Command = command, Payload = payload }, r => { });

        /// <summary>Runs the calls on a machine of that family (SystemFamily in the BIOS values), then puts the family back.</summary>
        private static void OnFamily(string family, Action run)
        {
            using (var found = new FoundRegistryValues())
            {
                found.Set(Registry.LocalMachine, @"HARDWARE\DESCRIPTION\System\BIOS", "SystemFamily", family);
                run();
            }
        }

        [Fact]
        public void NoiseCancelled_OnListedFamily_SettingsAreSetAndReadBack()
        {
            const string nc = "Vantage.SmartNoiseCancelledAddin";
            Response set = null, speaker = null, meeting = null, scene = null, stop = null;
            JObject r = null, afterScene = null;
            OnFamily("IdeaPad Pro 5 14IMH9", () =>
            {
                set = Call(nc, "SetMicrophoneStatus", "2");
                speaker = Call(nc, "SetSpeakerStatus", "1");
                meeting = Call(nc, "SetMeetingStatus", "1");
                r = JObject.Parse(Call(nc, "GetNoiseCancelledStatus").Payload);
                scene = Call(nc, "SceneEvent", "{\"set_microphone_status\":3,\"set_speaker_status\":0}");
                afterScene = JObject.Parse(Call(nc, "GetNoiseCancelledStatus").Payload);
                stop = Call(nc, "StopRecordVoiceId");
            });
            Assert.Equal(new[] { "true", "true", "true", "true" }, new[] { set.Payload, speaker.Payload, meeting.Payload, scene.Payload });
            Assert.Equal(2, (int)r["MicrophoneStatus"]);
            Assert.True((bool)r["SpeakerStatus"]);
            Assert.True((bool)r["MeetingStatus"]);
            Assert.Equal(3, (int)afterScene["MicrophoneStatus"]);
            Assert.False((bool)afterScene["SpeakerStatus"]);
            Assert.Equal("true", stop.Payload); // the plug-in's F0006 callback ended the wait
        }

        [Fact]
        public void EarphoneTws_OnShippedFamily_HasTheAbility()
        {
            // The agent reads the family list (config.json beside the add-in) and the family once, when made.
            FieldInfo instance = typeof(global::SmartNoiseCancelledAddin.ContractHandlers.EarphoneTwsAgent).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static);
            Response r = null;
            OnFamily("ThinkPad X9-14 Gen 1", () =>
            {
                instance.SetValue(null, null);
                r = Call("Vantage.SmartEngine.EarphoneTWS", "GetEarphoneTWSAbility");
                instance.SetValue(null, null);
            });
            Assert.Equal("true", r.Payload);
        }

        [Fact]
        public void EarphoneTws_GetBattery_AnswersFromPlugin()
        {
            Response r = Call("Vantage.SmartEngine.EarphoneTWS", "GetBattery");
            Assert.Equal(0, r.ErrorCode);
            Assert.Equal(0, (int)JObject.Parse(r.Payload)["battery_case"]);
        }

        [Fact]
        public void EarphoneTws_AudioToSetting_Succeeds()
        {
            Assert.Equal(0, Call("Vantage.SmartEngine.EarphoneTWS", "AudioToSetting").ErrorCode);
        }

        [Fact]
        public void UnknownCommand_Is404()
        {
            Response r = Call("Vantage.SmartNoiseCancelledAddin", "Nope");
            Assert.Equal(404, r.ErrorCode);
            Assert.Equal(ResponseType.SingleResponse, r.Type);
        }
    }
}
