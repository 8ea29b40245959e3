using System.Reflection;
using DeviceSettingsSystemAddin.ContractHandlers.WMIHandler.Generic;
using DeviceSettingsSystemAddin.Entry;
using Evritra.VantageService.Utilities.Contract;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.DeviceSettingsSystemAddinContrac
{
    public class BatteryDataTests
    {
        private static Response Call(string contract, string command) =>
            new AddinEntry().HandleRequest(new Request { Contract = contract, Command = command, Payload = "" }, null);

        /// <summary>
        /// Without the firmware's WMI classes the capability query fails inside the agent, which
        /// answers success with an empty setting list (what the heartbeat add-in then reads).
        /// </summary>
        [Fact]
        public void GetBatteryDataAnswersTheSettingListWithoutFirmwareSupport()
        {
            Response r = Call("SystemManagement.BatteryDataCollection", "Get-BatteryData");
            Assert.Equal(0, r.ErrorCode);
            Assert.Equal("Succeed", r.ErrorDesc);
            Assert.Empty((JArray)JObject.Parse(r.Payload)["settingList"]);
        }

        [Theory]
        [InlineData("SystemManagement.BatteryDataCollection", "get-batterydata", "CommandNotSupported")]
        [InlineData("SystemManagement.FlipToBoot", "Get-BatteryData", "SystemManagement.FlipToBoot-Get-BatteryData is not supported")]
        public void UnknownCommandOrContractGets404(string contract, string command, string desc)
        {
            Response r = Call(contract, command);
            Assert.Equal(404, r.ErrorCode);
            Assert.Equal(desc, r.ErrorDesc);
        }

        [Fact]
        public void AFailingRequestComesBackAsAnErrorResponse()
        {
            Response r = new AddinEntry().HandleRequest(null, null);
            Assert.NotEqual(0, r.ErrorCode);
            Assert.NotNull(r.ErrorDesc);
        }

        /// <summary>
        /// The lifetime block's little-endian words: signed discharge values lose their sign (the
        /// setting adds "-"), the temperatures from byte 26 on are single bytes.
        /// </summary>
        [Fact]
        public void LifeTimeBlockDecodesItsFields()
        {
            uint[] data = { 0x0FA00FA1, 0, 0, 0, 0, 0x0100FC18, 0x0A2DFF00, 0x37050A14 };
            object result = typeof(BatteryDataCollectionAgent)
                .GetMethod("AnalyzeLifeTimeDataBlock", BindingFlags.NonPublic | BindingFlags.Static)
                .Invoke(null, new object[] { 8u, data });
            var b = (BatteryDataCollectionAgent.BatteryLifeTimeDataBlockResult)result;
            Assert.True(b.Success);
            Assert.Equal(4001, b.Cell_1_max_voltage);
            Assert.Equal(4000, b.Cell_2_max_voltage);
            Assert.Equal(1000, b.Max_discharge_current);
            Assert.Equal(256, b.Max_avg_dsg_power);
            Assert.Equal(45, b.Max_temp_cell);
            Assert.Equal(0x37, b.Max_temp_fet_mosfet);
        }
    }
}
