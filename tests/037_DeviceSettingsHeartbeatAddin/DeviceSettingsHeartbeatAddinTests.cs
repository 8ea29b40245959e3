using System.ComponentModel.Composition.Hosting;
using System.Linq;
using Evritra.VantageService.Utilities.Contract;
using GarneVel.Addin;
using Microsoft.Win32;
using Newtonsoft.Json;
using Xunit;

namespace Tests.DeviceSettingsHeartbeatAddin
{
    /// <summary>
    /// The heartbeat add-in loaded through MEF as the host loads it; the FileAssistant tag contract
    /// through its HandleRequest, checked in the add-in's own registry key.
    /// </summary>
    public class DeviceSettingsHeartbeatAddinTests
    {
        private const string Contract = "DeviceSettingsHeartbeat.FileAssistantTag";
        private const string Key = @"SOFTWARE\Evritra\VantageService\AddinData\DeviceSettingsHeartbeatAddin";

        private static readonly IAddin Addin =
            new CompositionContainer(new AssemblyCatalog(typeof(global::DeviceSettingsHeartbeatAddin.AddinEntry).Assembly))
                .GetExportedValues<IAddin>().Single(a => a.Name == "DeviceSettingsHeartbeatAddin");

        private static Response Send(string contract, string command) =>
            Addin.HandleRequest(new Request { Contract = contract, Command = command, Payload = "{}" }, null);

        private static object Tag()
        {
            using (var key = Registry.CurrentUser.OpenSubKey(Key))
            {
                return key?.GetValue("FileAssistantTag");
            }
        }

        [Fact]
        public void FileAssistantTagIsSetAndDeleted()
        {
            Assert.Equal(0, Send(Contract, "Enable-FileAssistantTag").ErrorCode);
            Assert.Equal("1", Tag());
            Assert.Equal(0, Send(Contract, "Delete-FileAssistantTag").ErrorCode);
            Assert.Null(Tag());
        }

        [Fact]
        public void UnknownCommandIs404AndMissingContractIsAnError()
        {
            var unknown = Send(Contract, "Nope");
            Assert.Equal(404, unknown.ErrorCode);
            Assert.Equal(Contract + "-Nope is not supported", unknown.ErrorDesc);

            // A null contract throws inside the lookup and comes back as the exception's answer.
            var missing = Send(null, "Enable-FileAssistantTag");
            Assert.NotEqual(0, missing.ErrorCode);
            Assert.NotEqual(404, missing.ErrorCode);
        }

        [Fact]
        public void WifiSecurityStateIsReadFromTheSettingListThatRenveVelAnswers()
        {
            // The payload exactly as 048 writes its Get-State answer; read as the heartbeat reads it.
            string payload = new global::RenveVel.PayloadTypes.WiFiSecurityStateResponse { State = { UserPreference = true, IsEnabled = true, IsSupported = false } }.ToJson();
            var state = JsonConvert.DeserializeObject<Evritra.Modern.Contracts.WiFiSecurity.WiFiSecurityStateResponse>(payload).State;

            Assert.True(state.UserPreference);
            Assert.True(state.IsEnabled);
            Assert.False(state.IsSupported);
            Assert.Null(state.SystemPolicy);
        }
    }
}
