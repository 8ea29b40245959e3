using System;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using Evritra.VantageService.Utilities.Contract;
using GarneVel.Addin;
using Microsoft.Win32;
using Xunit;

namespace Tests.SmartNoiseCancelledAddin
{
    /// <summary>
    /// The add-in loaded through MEF, as the host loads it. The noise-cancelling and earbud
    /// plug-ins are vendor DLLs that are not here, so requests that reach them answer with the
    /// dispatcher's error (DllNotFoundException's HResult).
    /// </summary>
    public class SmartNoiseCancelledAddinTests
    {
        private const int DllNotFound = unchecked((int)0x80131524);
        private readonly IAddin _addin;

        public SmartNoiseCancelledAddinTests()
        {
            var catalog = new AssemblyCatalog(typeof(global::SmartNoiseCancelledAddin.Entry.AddinEntry).Assembly);
            _addin = new CompositionContainer(catalog).GetExportedValues<IAddin>().Single(a => a.Name == "SmartNoiseCancelledAddin");
        }

        private Response Call(string contract, string command, string payload = "{}") =>
            _addin.HandleRequest(new Request { Contract = contract, Command = command, Payload = payload }, r => { });

        [Fact]
        public void NoiseCancelled_OnListedFamily_ReachesPlugin()
        {
            const string bios = @"HKEY_LOCAL_MACHINE\HARDWARE\DESCRIPTION\System\BIOS";
            object old = Registry.GetValue(bios, "SystemFamily", null);
            Registry.SetValue(bios, "SystemFamily", "IdeaPad Pro 5 14IMH9");
            Response r = Call("Vantage.SmartNoiseCancelledAddin", "GetNoiseCancelledStatus");
            if (old != null) Registry.SetValue(bios, "SystemFamily", old);
            else using (var key = Registry.LocalMachine.OpenSubKey(@"HARDWARE\DESCRIPTION\System\BIOS", true)) key?.DeleteValue("SystemFamily", false);
            Assert.Equal(DllNotFound, r.ErrorCode);
            Assert.Contains("SENoiseCancellingPlugin64.dll", r.ErrorDesc);
        }

        [Fact]
        public void EarphoneTws_GetStatus_ReachesPlugin()
        {
            Response r = Call("Vantage.SmartEngine.EarphoneTWS", "GetStatus");
            Assert.Equal(DllNotFound, r.ErrorCode);
            Assert.Contains("EarphoneTWS.dll", r.ErrorDesc);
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
