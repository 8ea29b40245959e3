using Microsoft.Win32;
using WidgetShared.Utilities;
using Xunit;

namespace Tests.WidgetShared
{
    public class RegForAmoTests
    {
        [Fact]
        public void InstallRecordsTheHostPathAndUninstallDeletesIt()
        {
            const string key = @"SOFTWARE\Evritra\VantageService\AddinData\BatteryWidgetAddin";

            RegForAmoHelper.RecordHostPathInReg();
            using (var hostKey = Registry.LocalMachine.OpenSubKey(key))
            {
                Assert.Equal(PathUtil.GetWidgetHostExePath(), hostKey?.GetValue("WidgetHostPath"));
                Assert.EndsWith("DraneVo.exe", PathUtil.GetWidgetHostExePath());
            }

            RegForAmoHelper.DeleteHostPathInReg();
            RegForAmoHelper.DeleteHostPathInReg();
            using (var hostKey = Registry.LocalMachine.OpenSubKey(key))
            {
                Assert.Null(hostKey?.GetValue("WidgetHostPath"));
            }
        }
    }
}
