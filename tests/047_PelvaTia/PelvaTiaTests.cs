using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Reflection;
using dotnetClassLibraryExport;
using Evritra.VantageService.Utilities.Addin;
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.EventHub.EventArgs;
using GarneVel.Addin;
using Newtonsoft.Json.Linq;
using PelvaTia.ContractHandlers.Spectrum.Agents;
using Xunit;

namespace Tests.PelvaTia
{
    /// <summary>
    /// The add-in as the service loads it (MEF). No OLED panel is attached here: the engine finds
    /// none and keeps its dimmer settings in a scratch ModeConfig.ini.
    /// </summary>
    public class PelvaTiaTests
    {
        private const string Spectrum = "SystemManagement.Spectrum";

        private static readonly IAddin Addin = new CompositionContainer(new AssemblyCatalog(typeof(global::PelvaTia.Entry.AddinEntry).Assembly))
            .GetExportedValues<IAddin>().Single(a => a.Name == "PelvaTia");

        public PelvaTiaTests()
        {
            AddinEnvironment.Setup("PelvaTia");
            Module1.ConfigFile = Path.Combine(Path.GetTempPath(), "PelvaTiaTests", "ModeConfig.ini");
            Module1.ahv();
        }

        private static Response Call(string command, string payload = "{}")
        {
            return Addin.HandleRequest(new Request { Contract = Spectrum, Command = command, Payload = payload }, r => { });
        }

        private static JToken Setting(string key) =>
            JObject.Parse(Call("Get-DisplaySettings").Payload)["SettingList"]["Items"].Single(i => (string)i["key"] == key);

        private const string SetTaskbarHalfIdle =
            "{\"SettingList\":{\"Items\":[{\"key\":\"TaskbarDimmer\",\"value\":\"50\",\"enabled\":\"True\",\"timer\":\"0\",\"trigger\":\"KeyMouseIdleHalf\"}]}}";

        [Fact]
        public void GetCapability_WithoutOledPanel_AnswersEmpty()
        {
            Response response = Call("Get-Capability");

            Assert.Equal(0, response.ErrorCode);
            Assert.Equal(string.Empty, response.Payload);
        }

        [Fact]
        public void SetDisplaySettings_KeyMouseIdleHalf_IsKeptAsKeyMouseIdleAfter300s()
        {
            Assert.Equal("0", (string)JObject.Parse(Call("Set-DisplaySettings", SetTaskbarHalfIdle).Payload)["ErrorCode"]);

            Assert.True(AddinEnvironment.KeepAlive);
            JToken taskbar = Setting("TaskbarDimmer");
            Assert.Equal("KeyMouseIdle", (string)taskbar["trigger"]);
            Assert.Equal("300", (string)taskbar["timer"]);
            Assert.Equal("50", (string)taskbar["value"]);
            Assert.Equal("None", (string)Setting("DisplayDimmer")["trigger"]);
        }

        [Fact]
        public void ResetDisplaySettings_AnswersEveryFeatureWithoutTrigger()
        {
            Call("Set-DisplaySettings", SetTaskbarHalfIdle);

            var items = JObject.Parse(Call("Reset-DisplaySettings").Payload)["SettingList"]["Items"];

            Assert.Equal(new[] { "TaskbarHide", "TaskbarDimmer", "BackgroundDimmer", "DisplayDimmer", "DisplayOff", "Gamut" }, items.Select(i => (string)i["key"]));
            Assert.All(items, i => Assert.Equal("None", (string)i["trigger"]));
        }

        [Fact]
        public void UnloadEvent_RestoresTheDimmers()
        {
            Call("Set-DisplaySettings", SetTaskbarHalfIdle);

            Addin.OnCustomEvents(new Event { Name = "UnloadVelvitorEvent" });

            Assert.Equal("None", (string)Setting("TaskbarDimmer")["trigger"]);
        }

        [Fact]
        public void SetDisplaySettings_EmptyPayload_FailsWithCode1()
        {
            Assert.Equal(1, Call("Set-DisplaySettings", "").ErrorCode);
        }

        [Fact]
        public void GetDisplaySettingsOnSystemChange_AnswersTheSettings()
        {
            Response r = Call("Get-DisplaySettingsOnSystemChange");
            Assert.Equal(0, r.ErrorCode);
            Assert.NotEmpty(JObject.Parse(r.Payload)["SettingList"]["Items"]);
        }

        [Fact]
        public void GetDisplaySettingsOnSystemChange_WithDuration_AnswersTheSettingsAfterIt()
        {
            using (new System.Threading.EventWaitHandle(false, System.Threading.EventResetMode.AutoReset, "Spectrum_StatusChanged_Event"))
            {
                Response r = Call("Get-DisplaySettingsOnSystemChange", "{\"SettingList\":{\"Items\":[{\"key\":\"IntermediateResponseDuration\",\"value\":\"00:00:01\"}]}}");
                Assert.NotEmpty(JObject.Parse(r.Payload)["SettingList"]["Items"]);
            }
        }

        [Fact]
        public void UnknownCommand_Answers404()
        {
            Assert.Equal(404, Call("Get-Brightness").ErrorCode);
        }

        [Fact]
        public void CloudWhiteList_TakesPanelIdAlone_ButEdidOnlyWithItsBios()
        {
            typeof(AddinEnvironment).GetProperty("CloudSettings").SetValue(null, new Dictionary<string, string>
            {
                ["Spectrum"] = "{\"WhiteList\":[{\"PANELID\":\"sdc4161\"},{\"EDID\":\"LGD0705\",\"BIOS\":[\"N1ET\"]}]}"
            });
            Module1.Panels.AddRange(new[] { "SDC4161", "LGD0705" });
            Module1.BiosHeader = "N2ET";
            // Held as Init holds it, so the add-in's own delayed Init does not take these panels.
            object agentLock = typeof(SpectrumSettingsAgent).GetField("_lock", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            lock (agentLock)
            try
            {
                bool capable = (bool)typeof(SpectrumSettingsAgent).GetMethod("GetCapabilityFromCloudSettings", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);

                Assert.True(capable);
                Assert.Equal(new[] { "SDC4161" }, Module1.AcceptedPanels);
            }
            finally
            {
                Module1.Panels.Clear();
                Module1.BiosHeader = string.Empty;
                AddinEnvironment.Setup("PelvaTia");
            }
        }

        [Fact]
        public void CloudWhiteList_JsonNull_IsNotCapable()
        {
            typeof(AddinEnvironment).GetProperty("CloudSettings").SetValue(null, new Dictionary<string, string> { ["Spectrum"] = "null" });
            try
            {
                Assert.False((bool)typeof(SpectrumSettingsAgent).GetMethod("GetCapabilityFromCloudSettings", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null));
            }
            finally
            {
                AddinEnvironment.Setup("PelvaTia");
            }
        }
    }
}
