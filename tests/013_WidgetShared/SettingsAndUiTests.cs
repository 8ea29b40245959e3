using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.Addin;
using Evritra.VantageService.Utilities.Contract;
using Newtonsoft.Json.Linq;
using WidgetShared;
using WidgetShared.LocalEnum;
using WidgetShared.Utilities;
using Xunit;

namespace Tests.WidgetShared
{
    /// <summary>
    /// LocalSettingsManager, WidgetHostUiHelper and ProcessUtil: these build once the add-in
    /// settings store (AddinSetting) and Serialization.FromXml are in the shared library.
    /// </summary>
    [Collection("EVRITRA_RPC_PORT")]
    public class SettingsAndUiTests
    {
        [Fact]
        public void StatusIsKeptPerUserAndOnlyOnOrOnButHiddenCountsAsEnabled()
        {
            ILocalSettingsManager settings = new LocalSettingsManager();
            settings.ClearAllCurrentUserSettings();
            Assert.Equal(WidgetStatus.None, settings.GetStatus());

            Assert.True(settings.SetStatus(WidgetStatus.OnButHidden));
            Assert.Equal(WidgetStatus.OnButHidden, settings.GetStatus());
            Assert.True(settings.IsWidgetEnabled());
            settings.SetStatus(WidgetStatus.Off);
            Assert.False(settings.IsWidgetEnabled());
            // Stored text is matched exactly: another case reads as None and as not enabled.
            settings.WriteCurrentUser(AddinConstant.WidgetHostStatuskey, "on");
            Assert.Equal(WidgetStatus.None, settings.GetStatus());
            Assert.False(settings.IsWidgetEnabled());

            settings.RecordEntry("containerwidget");
            Assert.Equal("containerwidget", settings.ReadCurrentUser(AddinConstant.WidgetCurrentEntry));
            settings.ClearAllCurrentUserSettings();
            Assert.Null(settings.ReadCurrentUser(AddinConstant.WidgetCurrentEntry));
        }

        [Fact]
        public void StartUpKeepsTheUserOnceAndTheLastOneOutUnregistersTheEvents()
        {
            ILocalSettingsManager settings = new LocalSettingsManager();
            AddinSetting.LocalMachine.Delete(AddinConstant.StartUpUsersKey);
            using (var service = new ServiceRequestTests.FakeService(r => new Response { ErrorCode = 0 }))
            {
                settings.EnableWidgetAtStartup();
                settings.EnableWidgetAtStartup();
                Assert.Equal("Enable", settings.ReadCurrentUser(AddinConstant.StartUpKey));
                var users = (JArray)JObject.Parse(AddinSetting.LocalMachine.Read(AddinConstant.StartUpUsersKey))["users"];
                Assert.Single(users);

                settings.DisableWidgetAtStartup();
                Assert.Null(settings.ReadCurrentUser(AddinConstant.StartUpKey));
                Assert.Empty((JArray)JObject.Parse(AddinSetting.LocalMachine.Read(AddinConstant.StartUpUsersKey))["users"]);
                var request = Assert.Single(service.Requests);
                Assert.Equal("TriggerUnRegisterSpecificEvent", request.Command);
            }
        }

        [Fact]
        public void UiResourcesAreCompleteWhenEachListedPackageHasAVersionOnDisk()
        {
            var offline = Path.Combine(PathUtil.GetWidgetHostDir(), "offline");
            // The UI package shipped beside the widget host is put back afterwards.
            if (Directory.Exists(offline)) Directory.Move(offline, offline + ".shipped");
            var update = Path.Combine(Path.GetTempPath(), "webui-" + Guid.NewGuid().ToString("N"));
            Package(offline, "{\"container\":\"1.1.0\",\"bhmc\":\"1.0.0\",\"clock\":\"1.0\"}", "container", "bhmc", "clock");
            Package(update, "{\"containerwidget\":\"1.2.0\",\"bhmcwidget\":\"1.0.0\",\"gone\":\"9.0\"}", "container", "bhmc");
            var cloudDir = Path.Combine(VantageConfigUtil.AddinConfigRoot, "BatteryWidgetAddin");
            Directory.CreateDirectory(cloudDir);
            var config = "<UIGroups><UIGroup entry=\"containerwidget\" checkMethod=\"entry\">" +
                         "<SubApp name=\"bhmcwidget\" checkMethod=\"required\"/></UIGroup>" +
                         "<UIGroup entry=\"bhmcwidget\" checkMethod=\"entry\"><SubApp name=\"hotkeywidget\" checkMethod=\"amo\"/></UIGroup>" +
                         "<UIGroup entry=\"clockwidget\" checkMethod=\"entry\"><SubApp name=\"chartwidget\" checkMethod=\"required\"/></UIGroup></UIGroups>";
            File.WriteAllText(Path.Combine(cloudDir, "cloudsettings.json"), new JObject { ["WidgetUIConfig"] = config }.ToString());
            AddinEnvironment.Setup("BatteryWidgetAddin");
            try
            {
                using (new ServiceRequestTests.FakeService(r => new Response { ErrorCode = r.Command == "GetLatestFolder" ? 0 : 404, Payload = update }))
                {
                    var helper = WidgetHostUiHelper.GetInstance();
                    Assert.True(helper.IsUiResourceOk());
                    // The newer package wins; on equal versions the offline one stays.
                    Assert.Equal(new[] { Path.Combine(update, "wui-containerwidget.zip"), Path.Combine(offline, "wui-bhmcwidget.zip") },
                        helper.ListUiFilelocationPath.Where(p => !p.Contains("clock")).OrderByDescending(p => p.Contains("container")));

                    // A missing "amo" package is excused on a device without AMO; a "required" one never is.
                    Assert.Equal(!AmoAgent.GetInstance().IsAmo, helper.IsUiResourceOk("bhmcwidget"));
                    Assert.False(helper.IsUiResourceOk("clockwidget"));
                    Assert.False(helper.IsUiResourceOk("nosuchwidget"));
                }
            }
            finally
            {
                Directory.Delete(offline, true);
                if (Directory.Exists(offline + ".shipped")) Directory.Move(offline + ".shipped", offline);
                Directory.Delete(update, true);
                File.Delete(Path.Combine(cloudDir, "cloudsettings.json"));
            }
        }

        private static void Package(string folder, string versions, params string[] names)
        {
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "ui-Versions.json"), versions);
            foreach (var name in names)
            {
                File.WriteAllText(Path.Combine(folder, "wui-" + name + "widget.zip"), "zip");
            }
        }

        [Fact]
        public void HostStatusAndKillGoByNameAndPath()
        {
            // A copy of sleep in a folder of its own: the machine's other sleep processes run from
            // /usr/bin, so they neither count as the host nor are killed with it.
            var folder = Path.Combine(Path.GetTempPath(), "013-" + Guid.NewGuid().ToString("N"));
            var exe = Path.Combine(folder, "sleep");
            Directory.CreateDirectory(folder);
            File.Copy("/usr/bin/sleep", exe);
            try
            {
                using (var sleep = Process.Start(new ProcessStartInfo(exe, "30") { UseShellExecute = false }))
                {
                    Assert.Equal(0, ProcessUtil.GetProcessStatusByName("sleep", exe));
                    Assert.NotEqual(0, ProcessUtil.GetProcessStatusByName("sleep", "/opt/other/sleep"));

                    ProcessUtil.KillProcessByName("sleep", "/opt/other/sleep");
                    Assert.False(sleep.HasExited);
                    ProcessUtil.KillProcessByName("sleep", exe);
                    Assert.True(sleep.WaitForExit(5000));
                    Assert.NotEqual(0, ProcessUtil.GetProcessStatusByName("sleep", exe));
                }
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
