using System;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.EventHub.EventArgs;
using GarneVel.Addin;
using Xunit;

namespace Tests.SESmartBoostAddin
{
    /// <summary>
    /// The add-in loaded through MEF. Its plug-in SESmartBoostPlugin64.dll is played by
    /// stubs/Native/SEPlugin.c.
    /// </summary>
    public class SESmartBoostAddinTests
    {
        private readonly IAddin _addin;

        public SESmartBoostAddinTests()
        {
            var catalog = new AssemblyCatalog(typeof(global::SESmartBoostAddin.Entry.AddinEntry).Assembly);
            _addin = new CompositionContainer(catalog).GetExportedValues<IAddin>().Single(a => a.Name == "SESmartBoostAddin");
        }

        private Response Call(string command, string payload = null) =>
            _addin.HandleRequest(new Request { Contract = "Vantage.SESmartBoostAddin", Command = command, Payload = payload }, r => { });

        [Fact]
        public void PerformanceState_IsSetAndReadBack()
        {
            Assert.Equal("true", Call("SetPerformanceState", "2").Payload);
            Assert.Equal("2", Call("GetPerformanceState").Payload);
        }

        [Fact]
        public void UnknownCommand_Is404Async()
        {
            Response r = Call("Nope");
            Assert.Equal(404, r.ErrorCode);
            Assert.Equal(ResponseType.Async, r.Type);
        }

        [Fact]
        public void OnlyUninstall_ResetsThePlugin()
        {
            Call("SetPerformanceState", "2");
            _addin.OnAppxDeploymentEvent(new AppxDeploymentEventArgs { Trigger = AppxDeploymentTrigger.Install });
            Assert.Equal("2", Call("GetPerformanceState").Payload);
            _addin.OnAppxDeploymentEvent(new AppxDeploymentEventArgs { Trigger = AppxDeploymentTrigger.Uninstall });
            Assert.Equal("0", Call("GetPerformanceState").Payload);
        }
    }
}
