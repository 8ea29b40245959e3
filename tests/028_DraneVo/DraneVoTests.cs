using DraneVo;
using DraneVo.Config;
using DraneVo.Config.VantageCustomSetting;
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

        [Fact]
        public async System.Threading.Tasks.Task CustomConfigKeepsLaterSettingsWhenAFilterMeetsAMissingDeviceValue()
        {
            // A device without a family: the match filter throws on it, which must not lose the settings after it.
            FilterProcessor.Setup(new Filter());
            try
            {
                var config = new VantageCustomConfig(new CustomData("<VantageSettings><Setting key=\"a\"><Default>1</Default><If family=\"match(Yoga)\">2</If></Setting>" +
                    "<Setting key=\"b\"><Default>3</Default></Setting></VantageSettings>"));
                var all = await config.GetAllConfigsAsync();
                Assert.Equal("1", all["a"]);
                Assert.Equal("3", all["b"]);
            }
            finally
            {
                FilterProcessor.Setup(null);
            }
        }

        private class CustomData : IVantageOnlineConfigUtil
        {
            private readonly string _text;
            public CustomData(string text) => _text = text;
            public string ReadFile(string path) => _text;
            public void WriteFile(string path, string text) { }
            public void DeleteFile(string path) { }
        }
    }
}
