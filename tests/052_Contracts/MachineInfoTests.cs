using Evritra.VantageService.DeviceInfo.Contract;
using Xunit;

namespace Tests.Contracts
{
    public class MachineInfoTests
    {
        [Fact]
        public void ReadsTheMemoriesThatTheDeviceInfoProducerWrites()
        {
            // The shape that VantageService.DeviceInfo (016) writes: its memory list goes under "memorys".
            MachineInfo info = MachineInfo.FromJson(
                "{\"isGaming\":true,\"deviceId\":\"d1\",\"memorys\":[{\"type\":\"DDR5\",\"sizeInBytes\":8589934592}]}");

            Assert.True(info.IsGaming);
            Assert.Equal("d1", info.DeviceId);
            Assert.Equal(8589934592, Assert.Single(info.Memories).SizeInBytes);
        }
    }
}
