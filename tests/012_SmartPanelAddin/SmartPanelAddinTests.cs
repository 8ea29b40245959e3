using System.ComponentModel.Composition.Hosting;
using System.Linq;
using System;
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.EventHub;
using Evritra.VantageService.Utilities.EventHub.EventArgs;
using GarneVel.Addin;
using Microsoft.Win32;
using Xunit;

namespace Tests.SmartPanelAddin
{
    /// <summary>
    /// The add-in loaded through MEF. The panel's native DLLs (TconSDK.dll, ACM.dll, BiosOD.dll,
    /// SEAttentionPlugin64.dll) are played by the stand-ins in stubs/Native.
    /// </summary>
    public class SmartPanelAddinTests
    {
        private readonly IAddin _addin;

        public SmartPanelAddinTests()
        {
            var catalog = new AssemblyCatalog(typeof(global::SmartPanelAddin.Entry.AddinEntry).Assembly);
            _addin = new CompositionContainer(catalog).GetExportedValues<IAddin>().Single(a => a.Name == "SmartPanelAddin");
        }

        private Response Call(string contract, string command, string payload = null) =>
            _addin.HandleRequest(new Request { Contract = contract, Command = command, Payload = payload }, r => { });

        [Fact]
        public void Tcon_DynamicOD_IsSetAndReadBack()
        {
            Assert.Contains("\"dynamicOD\":true", Call("Vantage.SmartEngineTcon", "GetAbility").Payload);
            Call("Vantage.SmartEngineTcon", "SetDynamicOD", "1");
            Assert.Equal("1", Call("Vantage.SmartEngineTcon", "GetDynamicOD").Payload);
        }

        [Fact]
        public void Tcon_Reset_IsWhatTheNextRestoreApplies()
        {
            Call("Vantage.SmartEngineTcon", "SetDynamicOD", "1");
            Assert.Equal(0, Call("Vantage.SmartEngineTcon", "Reset").ErrorCode);
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Evritra\VantageService\AddinData\SmartPanelAddin"))
            {
                Assert.Equal("0", key.GetValue("TconSettings_DynamicOD"));
            }
        }

        [Fact]
        public void BiosOD_IsSetAndReadBack()
        {
            Call("Vantage.SmartEngineBiosOD", "SetODStatus", "1");
            Assert.Equal("1", Call("Vantage.SmartEngineBiosOD", "GetODStatus").Payload);
        }

        [Fact]
        public void TconColor_AutoColorTurnsAcmOn()
        {
            Assert.Equal("true", Call("Vantage.SmartEngineTconColor", "GetIs24H2OrLater").Payload);
            Call("Vantage.SmartEngineTconColor", "SetColorManagerState", "5");
            Assert.Equal("5", Call("Vantage.SmartEngineTconColor", "GetColorManagerState").Payload);
        }

        [Fact]
        public void Attention_Status_IsSetReadBackAndFired()
        {
            Event fired = null;
            Action<Event> handler = e => { if (e.Name == "AttentionEvent") fired = e; };
            EventHelper.CustomEventFired += handler;
            try { Assert.Equal("{\"status\":\"2\"}", Call("Vantage.SmartAttention", "Set-AttentionStatus", "2").Payload); }
            finally { EventHelper.CustomEventFired -= handler; }
            Assert.Contains("\"status\":2", fired?.EventArgs);
            Assert.Contains("\"status\":\"2\"", Call("Vantage.SmartAttention", "Get-Attention").Payload);
        }

        [Theory]
        [InlineData("Set-AttentionDelay", "61")]
        [InlineData("Set-AttentionStatus", "3")]
        public void Attention_OutOfRange_IsRefusedBeforePlugin(string command, string payload)
        {
            Response r = Call("Vantage.SmartAttention", command, payload);
            Assert.Equal(0, r.ErrorCode);
            Assert.Equal("Invalid parameter", r.ErrorDesc);
        }

        [Fact]
        public void UnknownCommand_Is404()
        {
            Response r = Call("Vantage.SmartEngineTcon", "Nope");
            Assert.Equal(404, r.ErrorCode);
            Assert.Equal(ResponseType.Error, r.Type);
        }
    }
}
