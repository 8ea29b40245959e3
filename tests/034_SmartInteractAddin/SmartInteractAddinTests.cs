using System.ComponentModel.Composition.Hosting;
using System.Linq;
using System.Reflection;
using Evritra.VantageService.Utilities.Contract;
using GarneVel.Addin;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.SmartInteractAddin
{
    /// <summary>
    /// The add-in loaded through MEF as the host loads it, each contract through HandleRequest. The machine
    /// has no touchpad driver, human-presence sensor or graphics colour interface, so the answers are the
    /// code's own for such a machine; the gesture engine is the native stand-in.
    /// </summary>
    public class SmartInteractAddinTests
    {
        private static readonly IAddin Addin =
            new CompositionContainer(new AssemblyCatalog(Assembly.Load("SmartInteractAddin")))
                .GetExportedValues<IAddin>().Single(a => a.Name == "SmartInteractAddin");

        private static Response Send(string contract, string command, string payload = null) =>
            Addin.HandleRequest(new Request { Contract = contract, Command = command, Payload = payload }, null);

        [Fact]
        public void PrecisionTouchPadStatusIsReadFromTheRegistry()
        {
            const string key = @"SOFTWARE\Microsoft\Windows\CurrentVersion\PrecisionTouchPad\Status";
            using (var k = Registry.CurrentUser.CreateSubKey(key)) k.SetValue("Enabled", 1);
            try
            {
                var res = Send("SystemManagement.PrecisionTouchPad", "Get-PrecisionTouchPad");
                Assert.Equal(0, res.ErrorCode);
                Assert.Equal(1, (int)JObject.Parse(res.Payload)["status"]);
                Assert.False((bool)JObject.Parse(res.Payload)["support"]);
            }
            finally
            {
                Registry.CurrentUser.DeleteSubKeyTree(key, false);
            }
            Assert.Equal(-1, (int)JObject.Parse(Send("SystemManagement.PrecisionTouchPad", "Get-PrecisionTouchPad").Payload)["status"]);
        }

        [Fact]
        public void ZeroTouchWithoutSensor()
        {
            var metrics = Send("SystemManagement.ZeroTouch", "Get-CapabilityMetrics");
            Assert.Contains("\"SupportCVDSPZeroTouch\"", metrics.Payload);
            Assert.Contains("\"False\"", metrics.Payload);

            // Every setter fails without the sensor service; only -255 counts as an error.
            var set = Send("SystemManagement.ZeroTouch", "Set-Settings", "{\"settingList\":{\"SetApproachEnabled\":\"true\"}}");
            Assert.Equal(0, set.ErrorCode);
            Assert.Equal("false", set.Payload);

            Assert.Equal("{\"approach\":{},\"leave\":{}}", Send("SystemManagement.ZeroTouch", "Get-HPDDistanceDefinition").Payload);
        }

        [Fact]
        public void ZeroTouchEarlierFailedSettingIsNotHiddenByALaterOne()
        {
            // The approach setter fails (-1); the unknown key after it is taken as written (0).
            var set = Send("SystemManagement.ZeroTouch", "Set-Settings", "{\"settingList\":{\"SetApproachEnabled\":\"true\",\"SetUnknown\":\"1\"}}");
            Assert.Equal("false", set.Payload);
        }

        [Fact]
        public void VisionProtectionReportsNoGraphicsInterface()
        {
            var metrics = JObject.Parse(Send("SystemManagement.VisionProtection", "Get-CapabilityMetrics").Payload);
            Assert.All(metrics["CapabilityList"], c => Assert.Equal("False", (string)c["value"]));

            var settings = Send("SystemManagement.VisionProtection", "Get-CTempSettings",
                "{\"ctempSettings\":{\"settings\":[{\"key\":\"Source\",\"value\":\"5.X\"}]}}");
            var items = JObject.Parse(settings.Payload)["ctempSettings"]["settings"];
            Assert.Equal("NotAvailable", (string)items.Single(i => (string)i["key"] == "Capability")["value"]);
            Assert.Equal("False", (string)items.Single(i => (string)i["key"] == "APICapability")["value"]);

            // A request without its settings list fails inside the try and answers an empty list.
            Assert.Empty(JObject.Parse(Send("SystemManagement.VisionProtection", "Get-CTempSettings", "{}").Payload)["ctempSettings"]["settings"]);
        }

        [Fact]
        public void PrivacyProtectionAbilityComesFromTheFusionService()
        {
            try
            {
                var items = JObject.Parse(Send("SystemManagement.PrivacyProtection", "Get-AllSettings").Payload)["settingList"];
                Assert.Equal(1, (int)items.Single(i => (string)i["Key"] == "PrivacyProtectionSupported")["Value"]);
            }
            finally
            {
                Registry.CurrentUser.DeleteSubKeyTree(@"Software\Evritra\VantageService\AddinData\SmartInteractAddin\PrivacyProtection", false);
            }
        }

        [Fact]
        public void PrivacyStatusIsReadFromTheSensorServiceKey()
        {
            const string hpd = @"SYSTEM\CurrentControlSet\Services\SmartSense\Parameters\HPD";
            using (var k = Registry.LocalMachine.CreateSubKey(hpd)) k.SetValue("PrivacyAlert", 0);
            try
            {
                var items = JObject.Parse(Send("SystemManagement.PrivacyProtection", "Get-AllSettings").Payload)["settingList"];
                // Off in the sensor service's key; the add-in's own default is on.
                Assert.Equal(0, (int)items.Single(i => (string)i["Key"] == "PrivacyAlertStatus")["Value"]);
            }
            finally
            {
                // The add-in keeps the status it read: read the default back before the key goes.
                using (var k = Registry.LocalMachine.CreateSubKey(hpd)) k.SetValue("PrivacyAlert", 1);
                Send("SystemManagement.PrivacyProtection", "Get-AllSettings");
                Registry.LocalMachine.DeleteSubKeyTree(hpd, false);
                Registry.CurrentUser.DeleteSubKeyTree(@"Software\Evritra\VantageService\AddinData\SmartInteractAddin\PrivacyProtection", false);
            }
        }

        [Fact]
        public void UnknownCommandAndMalformedPayload()
        {
            var unknown = Send("SystemManagement.ZeroTouch", "Nope");
            Assert.Equal(404, unknown.ErrorCode);
            Assert.Equal("SystemManagement.ZeroTouch-Nope is not supported", unknown.ErrorDesc);

            // A payload that is not JSON throws in the handler and comes back as the exception's answer.
            Assert.NotEqual(0, Send("SystemManagement.VisionProtection", "Set-CTempSettings", "not json").ErrorCode);
        }
    }
}
