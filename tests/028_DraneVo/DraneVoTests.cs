using DraneVo;
using DraneVo.Features.Storage;
using DraneVo.Utilities;
using Xunit;

namespace Tests.DraneVo
{
    public class DraneVoTests
    {
        [Fact]
        public void BareAmoLaunchIsHotKey_AnyStartFlagIsNot()
        {
            Assert.True(CommandLineHelper.IsLaunchedByAmoHotKey(new Options { Entry = "containerwidget", AMO = true }));
            Assert.False(CommandLineHelper.IsLaunchedByAmoHotKey(new Options { Entry = "containerwidget", AMO = true, StartInSessionLogon = true }));
            Assert.False(CommandLineHelper.IsLaunchedByAmoHotKey(null));
        }

        [Fact]
        public void SettingsAgentKeepsValuePerContainer()
        {
            SettingsAgent.SetValue("MetricsFeature", "UserIdentifier", "u-1");
            Assert.Equal("u-1", SettingsAgent.GetValue("MetricsFeature", "UserIdentifier"));
            Assert.True(SettingsAgent.ContainsKey("MetricsFeature", "useridentifier"));
            Assert.Null(SettingsAgent.GetValue("Notification", "UserIdentifier"));
        }
    }
}
