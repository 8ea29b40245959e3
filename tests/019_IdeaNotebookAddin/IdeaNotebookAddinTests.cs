using System;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using Evritra.VantageService.Utilities.Contract;
using GarneVel.Addin;
using IdeaNotebookAddin.Entry;
using IdeaNotebookAddin.ToastUtils;
using IdeaPowerAgent;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.IdeaNotebookAddin
{
    /// <summary>
    /// The add-in as the host loads it (MEF). There is no EnergyDrv driver here, so each contract
    /// answers what its code computes for a machine without it.
    /// </summary>
    public class IdeaNotebookAddinTests
    {
        private readonly IAddin _addin = new CompositionContainer(new AssemblyCatalog(typeof(AddinEntry).Assembly)).GetExportedValue<IAddin>();

        private Response Call(string contract, string command, string payload = "{}")
        {
            return _addin.HandleRequest(new Request { Contract = contract, Command = command, Payload = payload }, r => { });
        }

        [Fact]
        public void BatteryInformationIsReadFromThePowerSupplies()
        {
            string root = Path.Combine(Path.GetTempPath(), "supplies-" + Guid.NewGuid().ToString("N")), battery = Path.Combine(root, "BAT0");
            Directory.CreateDirectory(battery);
            foreach (var value in new[] { "type=Battery", "status=Charging", "capacity=55", "energy_full=45", "energy_full_design=50" })
                File.WriteAllText(Path.Combine(battery, value.Split('=')[0]), value.Split('=')[1] + "\n");
            BatteryAgent.PowerSupplyRoot = root;
            try
            {
                var info = JObject.Parse(Call("SystemInformation.Battery", "Get-BatteryInformation").Payload)["BatteryInformationList"].Single();
                Assert.Equal(new[] { 1, 55, 90 }, new[] { (int)info["ChargeStatus"], (int)info["RemainingPercent"], (int)info["LifePercent"] });
            }
            finally
            {
                BatteryAgent.PowerSupplyRoot = "/sys/class/power_supply";
                Directory.Delete(root, true);
            }
        }

        [Fact]
        public void ChargeModeWithoutDriverIsUnknown()
        {
            var res = Call("SystemManagement.BatteryMgmt", "Get-BatteryChargeMode");
            Assert.Equal(ResponseType.COMPLETED, res.Type);
            Assert.Equal(JTokenType.Null, JObject.Parse(res.Payload)["BatteryChargeMode"].Type);
        }

        [Fact]
        public void CapabilityMetricsReportNoDriverAndNoIts()
        {
            var list = (JArray)JObject.Parse(Call("SystemManagement.BatteryMgmt", "Get-CapabilityMetrics").Payload)["CapabilityList"];
            Assert.Contains(list, c => (string)c["key"] == "IsEmDriverInstalled" && (string)c["value"] == "False");
            Assert.Contains(list, c => (string)c["key"] == "BiosSupportRapidCharge" && (string)c["value"] == "null");
            Assert.Contains(list, c => (string)c["key"] == "SupportIts" && (string)c["value"] == "False");
        }

        [Fact]
        public void NeverPopNightChargeToastIsStored()
        {
            Assert.Equal(0, Call("SystemManagement.BatteryMgmt", "Set-NeverPopNightChargeToast").ErrorCode);
            Assert.True(NightChargeToastUtils.RegQueryNeverPopNightChargeToast());
            NightChargeToastUtils.RegSetNeverPopNightChargeToast(false);
            Assert.False(NightChargeToastUtils.RegQueryNeverPopNightChargeToast());
        }

        [Fact]
        public void ItsModeWithoutDriverIsNotSupported()
        {
            var its = JObject.Parse(Call("SystemManagement.Power", "Get-ITSMode").Payload);
            Assert.NotEqual(0, (int)its["ErrorCode"]);
            Assert.Equal(0, (int)its["SupportedMmcMode"]);
        }

        [Fact]
        public void UsbChargingModeAnswers()
        {
            Assert.Equal(ResponseType.COMPLETED, Call("SystemManagement.PowerProfile", "Get-USBChargingMode").Type);
        }

        [Fact]
        public void KeyboardWithoutDriverHasNoCapabilities()
        {
            var res = Call("SystemManagement.Keyboard", "Get-Capabilities");
            Assert.Empty((JArray)JObject.Parse(res.Payload)["List"]["Items"]);
        }

        [Fact]
        public void FnLockWithoutDriverSaysNoCapability()
        {
            var item = JObject.Parse(Call("SystemManagement.Keyboard", "Get-FnLockStatus").Payload)["List"]["Items"][0];
            Assert.Equal("FnLockStatus", (string)item["key"]);
            Assert.Equal("NoCapability", (string)item["errorCode"]);
        }

        [Fact]
        public void BacklightReserveWithoutSupportIsRefused()
        {
            var res = Call("SystemManagement.Keyboard", "Set-KeyboardBacklightReserve",
                "{\"List\":{\"Items\":[{\"key\":\"KeyboardBacklightReserve\",\"value\":\"True\"}]}}");
            Assert.Equal(1, res.ErrorCode);
            Assert.Equal("NoCapability", res.ErrorDesc);
        }

        [Fact]
        public void UnknownCommandIs404()
        {
            var res = Call("SystemManagement.Power", "Set-Nothing");
            Assert.Equal(404, res.ErrorCode);
            Assert.Equal("SystemManagement.Power-Set-Nothing is not supported", res.ErrorDesc);
        }
    }
}
