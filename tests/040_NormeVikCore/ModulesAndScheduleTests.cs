using System;
using System.Linq;
using System.Net.NetworkInformation;
using NormeVik.Core;
using NormeVik.Core.Enums;
using NormeVik.Core.Modules;
using Xunit;

namespace Tests.NormeVikCore
{
    public class ModulesAndScheduleTests
    {
        /// <summary>Every listed module has its own id, a hardware-scan contract and a test key.</summary>
        [Fact]
        public void EveryAvailableModuleHasItsOwnIdContractAndKey()
        {
            var modules = AvailableModules.GetAvailableModules;

            Assert.Equal(16, modules.Count);
            Assert.Equal(modules.Count, modules.Select(m => m.ModuleId).Distinct().Count());
            Assert.All(modules, m =>
            {
                Assert.StartsWith("SystemManagement.HardwareScan.", m.ContractName);
                Assert.False(string.IsNullOrEmpty(m.Key));
                Assert.False(string.IsNullOrEmpty(m.ModuleName));
            });
            Assert.Equal("2.0.0.0", ContractConstants.Get.ContractVersion);
        }

        /// <summary>The wireless module asks to leave airplane mode only when no Wi-Fi adapter is up.</summary>
        [Fact]
        public void WirelessWarnsBeforeScanOnlyWithoutAWorkingWifiAdapter()
        {
            bool wifiUp = NetworkInterface.GetAllNetworkInterfaces().Any(a =>
                a.OperationalStatus == OperationalStatus.Up && a.NetworkInterfaceType == NetworkInterfaceType.Wireless80211);

            var messages = new WirelessModule().PreScanMessages;

            Assert.Equal(wifiUp ? 0 : 1, messages.Count);
            Assert.All(messages, m => Assert.Equal("enable-wifi", m.Id));
            Assert.Empty(new CPUModule().PreScanMessages);
        }

        /// <summary>Each schedule type names its scheduled task, and the task name leads back to it.</summary>
        [Fact]
        public void ScheduleTypesMapToTheirTaskNamesAndBack()
        {
            Assert.Equal("GarneVel.HardwareScan.SScan", ScheduleType.Basic.ToTaskSchedulerName());
            Assert.Equal("GarneVel.HardwareScan.SScanNoToastPostpone", ScheduleType.TempPostpone.ToTaskSchedulerName());
            foreach (ScheduleType type in Enum.GetValues(typeof(ScheduleType)))
                Assert.Equal(type, type.ToTaskSchedulerName().ToScheduleType());
        }

        [Fact]
        public void UnknownTaskNameIsRejectedAndUnnamedValueHasNoTask()
        {
            Assert.Throws<ArgumentException>(() => "GarneVel.HardwareScan.Other".ToScheduleType());
            Assert.Throws<ArgumentException>(() => ((string)null).ToScheduleType());
            Assert.Equal(string.Empty, ((ScheduleType)99).ToTaskSchedulerName());
        }
    }
}
