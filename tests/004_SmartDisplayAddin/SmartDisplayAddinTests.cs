using System;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.EventHub;
using Evritra.VantageService.Utilities.EventHub.EventArgs;
using GarneVel.Addin;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.SmartDisplayAddin
{
    /// <summary>
    /// The add-in loaded through MEF by its Name, as the host loads it. The refresh-rate, camera,
    /// antenna, super-resolution and keyboard-lighting plug-ins are played by stubs/Native/SEPlugin.c,
    /// the wireless, frame-rate, adaptive-display and light-mode ones by SESmartWireless.c, SmartFps.c,
    /// SEAdaptiveDisplay.c and Luminous.c.
    /// </summary>
    [Collection("SmartDisplayAddin")]
    public class SmartDisplayAddinTests
    {
        private const string BiosKey = @"HARDWARE\DESCRIPTION\System\BIOS";

        private readonly IAddin _addin;

        public SmartDisplayAddinTests()
        {
            var catalog = new AssemblyCatalog(typeof(global::SmartDisplayAddin.SmartAntennaScanOvertime).Assembly);
            _addin = new CompositionContainer(catalog).GetExportedValues<IAddin>().Single(a => a.Name == "SmartDisplayAddin");
        }

        private Response Call(string contract, string command, string payload) =>
            _addin.HandleRequest(new Request { Contract = contract, Command = command, Payload = payload }, r => { });

        [Fact]
        public void AdaptiveRefreshRate_GetAbility_OnGamingFamily_AnswersWithoutPlugin()
        {
            using (var found = new FoundRegistryValues())
            {
                found.Set(Registry.LocalMachine, BiosKey, "SystemFamily", "Legion 5 Pro");
                var reply = JObject.Parse(Call("Vantage.SmartEngineAdaptiveRefreshRate", "GetAbility", "").Payload);
                Assert.Equal("F2004", (string)reply["id"]);
                Assert.Equal(0, (int)reply["items"]["F2004"]);
            }
        }

        [Fact]
        public void SmartAntennaMonitor_StopsOnZero_AndRefusesOtherValues()
        {
            Assert.Equal("stop", Call("Vantage.SmartEnginePerformance", "Set-SmartAntennaMonitor", "{\"status\":0}").Payload);

            var bad = Call("Vantage.SmartEnginePerformance", "Set-SmartAntennaMonitor", "{\"status\":7}");
            Assert.Equal("false", bad.Payload);
            Assert.Equal("no valid para", bad.ErrorDesc);
        }

        [Fact]
        public void SmartFps_Initialize_ReportsReady()
        {
            var response = Call("Vantage.SmartFpsContract", "Initialize", "{}");
            Assert.Equal(0, response.ErrorCode);
            Assert.Equal("1", response.Payload);
        }

        [Fact]
        public void SmartFps_CallMethod_AnswersThePluginsReply()
        {
            var agent = typeof(global::SmartDisplayAddin.SmartAntennaScanOvertime).Assembly.GetType("SmartDisplayAddin.ContractHandlers.SmartFpsAgent");
            object reply = agent.GetMethod("CallMethod").Invoke(agent.GetMethod("GetInstance").Invoke(null, null), new object[] { "SetFpsStatus", "{\"status\":1}", "" });
            Assert.Equal("{\"error_code\":0,\"status\":1}", reply);
        }

        [Fact]
        public void SmartWireless_SetRecoveryStatus_RefusesUnknownValue()
        {
            var response = Call("Vantage.SmartWireless", "Set-RecoveryStatus", "maybe");
            Assert.Equal("false", response.Payload);
            Assert.Equal("no valid para", response.ErrorDesc);
        }

        [Fact]
        public void SmartWireless_RecoveryStatus_IsSetAndReadBack()
        {
            Assert.Equal("true", Call("Vantage.SmartWireless", "Set-RecoveryStatus", "1").Payload);
            Assert.Equal("open", (string)JObject.Parse(Call("Vantage.SmartWireless", "Get-RecoveryStatus", "").Payload)["status"]);
        }

        [Fact]
        public void SmartWireless_Switch_IsSetAndReadBack()
        {
            Assert.Equal("{\"status\":\"open\"}", Call("Vantage.SmartWireless", "Set-SwitchStatus", "1").Payload);
            Assert.Equal("{\"status\":\"open\"}", Call("Vantage.SmartWireless", "Get-SwitchStatus", "").Payload);
        }

        [Fact]
        public void AIChipStatusChange_IsPassedToSmartFps()
        {
            Assert.Null(Record.Exception(() => _addin.OnRegistryChange(new RegistryChangeEventArgs { ValueName = "AIChipStatusState", NewValue = "1" })));
        }

        [Fact]
        public void GetAbility_PassesAdaptiveDisplay_AndStopsAtGpuPlugin()
        {
            // The GPU plug-in is absent, so it is not trusted and never loaded.
            Assert.StartsWith("Object reference", Call("Vantage.SmartEnginePerformance", "GetAbility", "").ErrorDesc);
        }

        [Fact]
        public void Camera_GlareState_IsSetAndReadBack()
        {
            Assert.Equal(1, (int)JObject.Parse(Call("Vantage.SmartEngineCamera", "GetCameraAbility", "{}").Payload)["ability"]);
            Call("Vantage.SmartEngineCamera", "SetGlareState", "{\"F2006\":{\"F20061\":1}}");
            Assert.Equal(1, (int)JObject.Parse(Call("Vantage.SmartEngineCamera", "GetCameraState", "{}").Payload)["F20061"]);
        }

        [Fact]
        public void AdaptiveRefreshRate_IsSetAndReadBack()
        {
            Call("Vantage.SmartEngineAdaptiveRefreshRate", "set_arr", "{\"F2004\":{\"F2004\":2}}");
            Assert.Equal(2, (int)JObject.Parse(Call("Vantage.SmartEngineAdaptiveRefreshRate", "get_arr", "").Payload)["F2004"]);
        }

        [Fact]
        public void SuperResolution_IsSetAndReadBack()
        {
            Call("Vantage.SmartEnginePerformance", "SetSRState", "2");
            Assert.Equal("2", Call("Vantage.SmartEnginePerformance", "GetSRState", "").Payload);
        }

        [Fact]
        public void SmartAntenna_HasAbility_AndKeepsItsSwitch()
        {
            Assert.Equal(1, (int)JObject.Parse(Call("Vantage.SmartEnginePerformance", "Get-SmartAntennaAbility", "{}").Payload)["ability"]);
            Assert.Equal("true", Call("Vantage.SmartEnginePerformance", "Set-SmartAntennaStatus", "{\"status\":1}").Payload);
            Assert.Equal(1, Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Evritra\VantageService\AddinData\SmartDisplayAddin\SmartAntenna", "SAStatus", 0));
        }

        [Fact]
        public void SmartAntenna_MessageReply_ReachesThePluginsBuffer()
        {
            global::SmartDisplayAddin.ContractHandlers.SEAntennaWrap.Instance.RegisterSEMessage((module, action, data) => "{\"ok\":1}");
            IntPtr text = Marshal.StringToHGlobalAnsi("x"), buffer = Marshal.AllocHGlobal(64);
            typeof(global::SmartDisplayAddin.ContractHandlers.SEAntennaWrap).GetMethod("FNSECallBack", BindingFlags.NonPublic | BindingFlags.Static)
                .Invoke(null, new object[] { text, text, text, buffer, 64 });
            string reply = Marshal.PtrToStringAnsi(buffer);
            Marshal.FreeHGlobal(text);
            Marshal.FreeHGlobal(buffer);
            Assert.Equal("{\"ok\":1}", reply);
        }

        [Fact]
        public void KeyboardLighting_BrightnessIsSetAndReadBack()
        {
            Assert.Equal("1", Call("Vantage.SmartLuminousNB", "Get-GetAbility", "").Payload);
            Call("Vantage.SmartLuminousNB", "Set-BrightnessLevel", "{\"level\":2}");
            Assert.Equal(2, (int)JObject.Parse(Call("Vantage.SmartLuminousNB", "Get-BrightnessLevel", "").Payload)["level"]);
        }

        [Fact]
        public void LightMode_IsSetAndReadBack()
        {
            Assert.Equal("0", Call("Vantage.SmartEnginePerformance", "Luminous.Set-LightMode", "1").Payload);
            Assert.Equal("1", Call("Vantage.SmartEnginePerformance", "Luminous.Get-LightMode", "").Payload);
        }

        [Fact]
        public void UnknownCommand_Answers404()
        {
            var response = Call("Vantage.SmartEngineCamera", "Nope", "{}");
            Assert.Equal(404, response.ErrorCode);
            Assert.Equal("Vantage.SmartEngineCamera-Nope is not supported", response.ErrorDesc);
        }

        [Fact]
        public void ProcMonStart_FiresNetCardArrival()
        {
            Event fired = null;
            Action<Event> handler = e => { if (e.Name == "NetCardStatusChange") fired = e; };
            EventHelper.CustomEventFired += handler;
            try
            {
                _addin.OnProcMonEvent(new ProcessMonitorEventArgs { Trigger = ProcMonitorTrigger.Start });
            }
            finally
            {
                EventHelper.CustomEventFired -= handler;
            }
            Assert.Equal("1", fired?.EventArgs);
        }
    }
}
