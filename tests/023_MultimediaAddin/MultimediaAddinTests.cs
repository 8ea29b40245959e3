using System.ComponentModel.Composition.Hosting;
using System.Linq;
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.EventHub.EventArgs;
using GarneVel.Addin;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.MultimediaAddin
{
    /// <summary>
    /// The add-in loaded through MEF, as the host loads it. The audio driver's command line tool
    /// (HKLM\SOFTWARE\Evritra\Audio\Integrated\CmdUtil) is not here, so its features read as unsupported.
    /// </summary>
    public class MultimediaAddinTests
    {
        private readonly IAddin _addin;

        public MultimediaAddinTests()
        {
            var catalog = new AssemblyCatalog(typeof(global::MultimediaAddin.Entry.AddinEntry).Assembly);
            _addin = new CompositionContainer(catalog).GetExportedValues<IAddin>().Single(a => a.Name == "MultimediaAddin");
        }

        private Response Call(string contract, string command, string payload = "") =>
            _addin.HandleRequest(new Request { Contract = contract, Command = command, Payload = payload }, r => { });

        [Fact]
        public void Microphone_WithoutDriverTool_IsNotSupported()
        {
            Assert.Contains("NotSupported", Call("SystemManagement.Audio", "Get-MicrophoneSettings").Payload);
        }

        [Fact]
        public void Dolby_SetVoIP_IsReadBack()
        {
            string set = "{\"SettingList\":[{\"Setting\":[{\"key\":\"VoIPStatus\",\"value\":\"1\"}]}]}";
            Assert.Contains("{\"key\":\"VoIPStatus\",\"value\":\"1\"}", Call("SystemManagement.AudioProfile", "Set-AudioProfileState", set).Payload);
            _addin.OnSessionChange(new SessionChangeEventArgs { Trigger = SessionChangeTrigger.SessionUnlock });
            Assert.Contains("{\"key\":\"VoIPStatus\",\"value\":\"0\"}", Call("SystemManagement.AudioProfile", "Get-AudioProfileState").Payload);
        }

        [Fact]
        public void HealthReport_SetThenDelete()
        {
            var set = JObject.Parse(Call("SystemManagement.SupportSchedule", "Set-HealthReportSchedule", "\"Monday\"").Payload);
            Assert.True((bool)set["HRInit"]);
            Assert.Equal("Monday", (string)set["HRValue"]);
            Assert.False((bool)JObject.Parse(Call("SystemManagement.SupportSchedule", "Delete-HealthReportSchedule").Payload)["HRInit"]);
        }

        [Fact]
        public void UnloadEvent_RestoresCameraAndAppScenario()
        {
            Assert.Equal("True", Call("SystemManagement.Camera", "Set-Camera-Privacy", "true").Payload);
            Assert.Contains("true", Call("SystemManagement.AppScenario", "Set-FeatureStatus", "{\"FeatureName\":\"Meeting\",\"Status\":true}").Payload);
            _addin.OnCustomEvents(new Event { Name = "UnloadBaiyingEvent", EventArgs = "{}" });
            Assert.Contains("false", Call("SystemManagement.AppScenario", "Get-FeatureStatus", "{\"FeatureName\":\"Meeting\"}").Payload);
            // The camera is restored on a task of its own: the test waits for it, thirty seconds at most.
            var deadline = System.DateTime.UtcNow.AddSeconds(30);
            string privacy;
            while ((privacy = Call("SystemManagement.Camera", "Get-Camera-Privacy").Payload) != "False" && System.DateTime.UtcNow < deadline)
                System.Threading.Thread.Sleep(50);
            Assert.Equal("False", privacy);
        }

        [Fact]
        public void BatteryInfo_WithoutPowerDriver()
        {
            Assert.True((bool)JObject.Parse(Call("SystemManagement.SupportSchedule", "Get-BatteryInfo").Payload)["IsPowerDriverMissing"]);
        }

        [Fact]
        public void UnknownCommand_Is404()
        {
            Assert.Equal(404, Call("SystemManagement.Camera", "Nope").ErrorCode);
        }
    }
}
