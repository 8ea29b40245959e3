using System;
using GarneVel.ConfigService.ConfigService.Entity;
using Newtonsoft.Json;
using Xunit;

namespace Tests.GarneVelConfigServiceConfigServi
{
    public class CloudConfigTests
    {
        [Fact]
        public void DefaultReadsTheBuiltInSettings()
        {
            var config = VantageServiceCloudConfig.Default;

            Assert.Equal("https://updates.example", config.OtaSettings.SecondaryServerUrl);
            Assert.Equal(300u, config.SilenceDuration);
            Assert.Contains("chrome.exe", config.EventPumpSettings.ProcessMonitorSettings.AllowedImageNamesLowerCase);
            Assert.Equal("always", config.AddinLifecycleSettings.KeepAliveSettings["VantageCoreAddin"]);
            Assert.Equal(8u, config.AddinLifecycleSettings.IdleTimeoutSettings["default"]);
            Assert.Equal(new Version(1, 1, 0, 0), config.HostRemap["X86"]["GenericMessagingAddin"].MaxVersion);
            Assert.Equal("0x00150001", config.FeatureTags[1].CapabilityId);
            Assert.Equal(new[] { "EvritraBatteryGaugeAddin" }, config.InstallAddinList);
        }

        [Fact]
        public void HostRemapFallsBackToTheBuiltInRemapWithOpenBounds()
        {
            var config = VantageServiceCloudConfig.FromJson("{'silence-timeout': 10}");

            var smartBe = config.HostRemap["X86"]["SmartBEAddin"];
            Assert.Equal("EX", smartBe.Replace);
            Assert.Equal(new Version(0, 0, 0, 0), smartBe.MinimumVersion);
            Assert.Equal(new Version(65534, 65534, 65534, 65534), smartBe.MaxVersion);
        }

        [Fact]
        public void CloudRemapReplacesTheBuiltInOne()
        {
            var config = VantageServiceCloudConfig.FromJson(
                "{'addin-host-remap': {'ARM64': {'A': {'minVer': '2.0', 'maxVer': null, 'replace': 'X'}}}}");

            Assert.False(config.HostRemap.ContainsKey("X86"));
            Assert.Equal(new Version(2, 0), config.HostRemap["ARM64"]["A"].MinimumVersion);
        }

        [Fact]
        public void NegativeIdleTimeoutIsRefused()
        {
            Assert.ThrowsAny<JsonException>(() =>
                VantageServiceCloudConfig.FromJson("{'addin-lifecycle': {'idle-timeout': {'default': -1}}}"));
        }
    }
}
