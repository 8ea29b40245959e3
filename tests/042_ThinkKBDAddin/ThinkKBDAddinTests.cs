using System.ComponentModel.Composition.Hosting;
using System.Linq;
using Evritra.VantageService.Utilities.Contract;
using GarneVel.Addin;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.ThinkKBDAddin
{
    /// <summary>
    /// The add-in as the service loads it (MEF). Here no keyboard driver is installed, so every
    /// driver call answers with the code's own failure.
    /// </summary>
    public class ThinkKBDAddinTests
    {
        private const string KBD = "SystemManagement.KBDManager";
        private const string QC = "SystemManagement.QuickClean";

        private static readonly IAddin Addin = new CompositionContainer(new AssemblyCatalog(typeof(global::ThinkKBDAddin.Entry.AddinEntry).Assembly))
            .GetExportedValues<IAddin>().Single(a => a.Name == "ThinkKBDAddin");

        private static Response Call(string contract, string command, string payload = "")
        {
            return Addin.HandleRequest(new Request { Contract = contract, Command = command, Payload = payload }, r => { });
        }

        private static JObject Payload(Response response) => JObject.Parse(response.Payload);

        private static string UdkRequest(string type, string action, string fileId = null) =>
            "{\"List\":[{\"Items\":[{\"key\":\"FnLock\",\"value\":\"True\"}]}],\"RequestList\":[{\"Items\":[{\"key\":\"Type\",\"value\":\"1\"}]}],\"UDKTypeList\":[{\"Items\":[{\"UDKSettingsList\":[{\"Items\":[" +
            "{\"key\":\"UserDefinedKeyType\",\"value\":\"" + type + "\"},{\"key\":\"UserDefinedKeyActionType\",\"value\":\"" + action + "\"}]}]" +
            (fileId == null ? "" : ",\"UDKFileList\":[{\"Items\":[{\"key\":\"" + fileId + "\"}]}]") + "}]}]}";

        [Fact]
        public void GetCapabilities_WithoutDriver_ListsNoFnKeysAndFalseForTheRest()
        {
            var items = Payload(Call(KBD, "Get-Capabilities"))["List"]["Items"];

            Assert.Equal(new[] { "FnCtrlSwap", "FnAsCtrl", "UserDefinedKey", "KeyboardMap" }, items.Select(i => (string)i["key"]));
            Assert.All(items, i => Assert.Equal("False", (string)i["value"]));
        }

        [Fact]
        public void SetKBDManagerSettings_WritesUserDefinedKeyAction_GetReadsItBack()
        {
            Assert.Equal("0", (string)Payload(Call(KBD, "Initialize"))["ErrorCode"]);
            Response set = Call(KBD, "Set-KBDManagerSettings", UdkRequest("2", "1"));

            Assert.Equal("0", (string)Payload(set)["ErrorCode"]);
            var types = Payload(Call(KBD, "Get-KBDManagerSettings"))["UDKTypeList"]["Items"];
            var type2 = types.Single(t => (string)t["UDKSettingsList"][0]["Items"][0]["value"] == "2");
            Assert.Equal("1", (string)type2["UDKSettingsList"][0]["Items"][1]["value"]);
            Assert.Equal(4, types.Count());
        }

        [Fact]
        public void SetKBDManagerSettingsLong_UntrustedAppSelector_ClearsSelection()
        {
            var udkType = Payload(Call(KBD, "Set-KBDManagerSettingsLong", UdkRequest("0", "0")))["UDKTypeList"]["Items"][0];

            Assert.Empty(udkType["UDKFileList"][0]["Items"]);
            Assert.Equal("", (string)udkType["UDKSettingsList"][0]["Items"][0]["key"]);
        }

        [Fact]
        public void DeleteUserDefinedKeyApplication_UnknownFile_ReportsError()
        {
            Response response = Call(KBD, "Delete-UserDefinedKeyApplication", UdkRequest("0", "0", "{not-there}"));

            Assert.Equal("1", (string)Payload(response)["ErrorCode"]);
        }

        [Fact]
        public void RestartMachine_WithoutDriver_ReportsFailureInPayload()
        {
            Response response = Call(KBD, "Restart-Machine");

            Assert.Equal(0, response.ErrorCode);
            Assert.Equal("1", (string)Payload(response)["ErrorCode"]);
        }

        [Fact]
        public void PrivacyGuard_WithoutDriver_CapabilitiesFalseAndNoSettings()
        {
            var caps = Payload(Call(KBD, "Get-PrivacyGuardCapabilities"))["List"]["Items"];

            Assert.Equal(new[] { "False", "False" }, caps.Select(c => (string)c["value"]));
            Assert.Empty(Payload(Call(KBD, "Get-PrivacyGuardSettings"))["List"]["Items"]);
        }

        [Fact]
        public void SetPrivacyGuardSettings_NegativeLevel_FailsTheRequest()
        {
            Response response = Call(KBD, "Set-PrivacyGuardSettings", "{\"List\":[{\"Items\":[{\"key\":\"PrivacyGuard\",\"value\":\"-1\"}]}]}");

            Assert.NotEqual(0, response.ErrorCode);
        }

        [Fact]
        public void GetHotkeyVOIPSettings_UnknownKeyboard_NoCapabilityButBothApps()
        {
            JObject payload = Payload(Call(KBD, "Get-HotkeyVOIPSettings"));

            Assert.Equal(-1, (int)payload["ErrorCode"]);
            Assert.Equal(5, (int)payload["KeyboardVersion"]);
            Assert.Equal(new[] { "Skype", "Microsoft_Teams" }, payload["Items"].Select(i => (string)i["AppName"]));
        }

        [Fact]
        public void SetF4MuteKeyStatus_ServiceNotRestarted_KeepsPreviousMode()
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Evritra\MicMute"))
            {
                key.SetValue("MuteMethod", 1);
            }

            Assert.False((bool)Payload(Call(KBD, "Set-F4MuteKeyStatus", "0"))["Result"]);
            Assert.False((bool)Payload(Call(KBD, "Set-F4MuteKeyStatus", "2"))["Result"]);
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Evritra\MicMute"))
            {
                Assert.Equal(1, key.GetValue("MuteMethod"));
            }
            Assert.Equal(-1, (int)Payload(Call(KBD, "Get-F4MuteKeyStatus"))["ErrorCode"]);
        }

        [Fact]
        public void SpecialKeyMonitor_StartsAndEnds()
        {
            Assert.Equal("0", (string)Payload(Call(KBD, "Start-SpecialKeyMonitor", "{\"Path\":\"/tmp\"}"))["ErrorCode"]);
            Assert.Equal("0", (string)Payload(Call(KBD, "End-SpecialKeyMonitor"))["ErrorCode"]);
        }

        [Fact]
        public void QuickClean_LockTimeRunsDownAndZeroUnlocks()
        {
            Assert.False((bool)Payload(Call(QC, "Get-IsSupport"))["IsSupport"]);
            Call(QC, "Set-LockTime", "{\"LockTime\":30}");

            Assert.True((bool)Payload(Call(QC, "Get-LockState"))["IsLocked"]);
            Assert.InRange((int)Payload(Call(QC, "Get-TimeRemaining"))["TimeRemaining"], 28, 30);
            Call(QC, "Set-LockTime", "{\"LockTime\":0}");
            Assert.False((bool)Payload(Call(QC, "Get-LockState"))["IsLocked"]);
        }

        [Fact]
        public void UnknownCommand_Answers404()
        {
            Assert.Equal(404, Call(KBD, "Get-Nothing").ErrorCode);
        }
    }
}
