using VPPComponent;
using Xunit;

namespace Tests.VPPComponent
{
    public class VppFunctionsTests
    {
        // Driver dates come from WMI as yyyyMMddHHmmss...; a missing or short one gets the placeholder.
        [Fact]
        public void ConvertToDate_KeepsTheDatePartOrGivesThePlaceholder()
        {
            var vpp = new VppFunctions();
            Assert.Equal("2023-04-15", vpp.ConvertToDate("20230415000000.******+000"));
            Assert.Equal("1900-01-01", vpp.ConvertToDate("2023041"));
            Assert.Equal("1900-01-01", vpp.ConvertToDate(null));
        }
    }
}
