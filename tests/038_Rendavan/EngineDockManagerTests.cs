using System.IO;
using Rendavan.Engine;
using Rendavan.WMI.Dock;
using Xunit;

namespace Tests.Rendavan
{
    public class EngineDockManagerTests
    {
        [Fact]
        public void DockPackageIsKeptAcrossReadsUntilCleared()
        {
            DockManagerWMIHelper helper = DockManagerWMIHelper.Instance;
            helper.InitializeData(new DockPackgeInfo { packageID = "dock1fw", dockManager = new DockManager { DockId = "SN1", NewVersion = "2.0" } });
            helper.Save();
            helper.Update("Success", "0", "2026-01-01");
            Assert.True(File.Exists(DockManagerWMIHelper.DataPath));
            Assert.Equal("dock1fw", helper.GetDockPackageID());
            Assert.Equal("2.0", helper.GetNewVersion());

            helper.Clear();
            Assert.Equal(string.Empty, helper.GetDockPackageID());
            Assert.False(File.Exists(DockManagerWMIHelper.DataPath));
        }
    }
}
