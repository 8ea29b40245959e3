using System.ComponentModel.Composition.Hosting;
using System.Linq;
using Evritra.VantageService.Utilities.Contract;
using GarneVel.Addin;
using Xunit;

namespace Tests.SmartPanelAddin
{
    /// <summary>
    /// The add-in loaded through MEF. The panel's native DLLs (TconSDK.dll, ACM.dll, BiosOD.dll,
    /// SEAttentionPlugin64.dll) are vendor DLLs that are not here, so requests that reach them
    /// answer with the dispatcher's error.
    /// </summary>
    public class SmartPanelAddinTests
    {
        private const int DllNotFound = unchecked((int)0x80131524);
        private const int TypeInitFailed = unchecked((int)0x80131534);
        private readonly IAddin _addin;

        public SmartPanelAddinTests()
        {
            var catalog = new AssemblyCatalog(typeof(global::SmartPanelAddin.Entry.AddinEntry).Assembly);
            _addin = new CompositionContainer(catalog).GetExportedValues<IAddin>().Single(a => a.Name == "SmartPanelAddin");
        }

        private Response Call(string contract, string command, string payload = null) =>
            _addin.HandleRequest(new Request { Contract = contract, Command = command, Payload = payload }, r => { });

        [Fact]
        public void Tcon_GetAbility_ReachesPanelDlls()
        {
            Assert.Equal(TypeInitFailed, Call("Vantage.SmartEngineTcon", "GetAbility").ErrorCode);
        }

        [Fact]
        public void Attention_Get_ReachesPlugin()
        {
            Response r = Call("Vantage.SmartAttention", "Get-Attention");
            Assert.Equal(DllNotFound, r.ErrorCode);
            Assert.Contains("SEAttentionPlugin64.dll", r.ErrorDesc);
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
