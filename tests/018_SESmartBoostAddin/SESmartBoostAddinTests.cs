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
    /// The add-in loaded through MEF. Its plug-in SESmartBoostPlugin64.dll is a vendor DLL that is
    /// not here, so what reaches it answers with DllNotFoundException.
    /// </summary>
    public class SESmartBoostAddinTests
    {
        private const int DllNotFound = unchecked((int)0x80131524);
        private readonly IAddin _addin;

        public SESmartBoostAddinTests()
        {
            var catalog = new AssemblyCatalog(typeof(global::SESmartBoostAddin.Entry.AddinEntry).Assembly);
            _addin = new CompositionContainer(catalog).GetExportedValues<IAddin>().Single(a => a.Name == "SESmartBoostAddin");
        }

        private Response Call(string command, string payload = null) =>
            _addin.HandleRequest(new Request { Contract = "Vantage.SESmartBoostAddin", Command = command, Payload = payload }, r => { });

        [Fact]
        public void SetPerformanceState_ReachesPlugin()
        {
            Response r = Call("SetPerformanceState", "2");
            Assert.Equal(DllNotFound, r.ErrorCode);
            Assert.Contains("SESmartBoostPlugin64.dll", r.ErrorDesc);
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
            _addin.OnAppxDeploymentEvent(new AppxDeploymentEventArgs { Trigger = AppxDeploymentTrigger.Install });
            Assert.Throws<DllNotFoundException>(() =>
                _addin.OnAppxDeploymentEvent(new AppxDeploymentEventArgs { Trigger = AppxDeploymentTrigger.Uninstall }));
        }
    }
}
