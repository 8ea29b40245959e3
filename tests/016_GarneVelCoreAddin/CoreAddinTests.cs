using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Threading;
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.Addin;
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.EventHub;
using Evritra.VantageService.Utilities.EventHub.EventArgs;
using GarneVel.Addin;
using GarneVel.CoreAddin.ContractHandlers.AddinSettingContract.LocalSettings;
using GarneVel.CoreAddin.ContractHandlers.UpdateOffline;
using GarneVel.CoreAddin.ContractHandlers.Vantage.Components;
using GarneVel.CoreAddin.Entry;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using Stubs.Servers;
using Xunit;

namespace Tests.GarneVelCoreAddin
{
    public class CoreAddinTests
    {
        private static readonly string Temp = Path.Combine(Path.GetTempPath(), "core-addin-tests-" + Guid.NewGuid().ToString("N"));
        private static readonly Lazy<IAddin> Addin = new Lazy<IAddin>(() =>
        {
            LocalSettingsDb.DbPath = Path.Combine(Temp, "LocalSettings.db");
            WebAppValidator.UiRoot = Path.Combine(Temp, "UI");
            ListAllComponentsCommand.AddinsFolder = Path.Combine(Temp, "Addins");
            var container = new CompositionContainer(new AssemblyCatalog(typeof(AddinEntry).Assembly));
            return container.GetExportedValues<IAddin>().Single(a => a.Name == "VantageCoreAddin");
        });

        private static Response Call(string contract, string command, string payload = "", string clientId = null) =>
            Addin.Value.HandleRequest(new Request { Contract = contract, Command = command, Payload = payload, ClientId = clientId }, null);

        private static JToken Json(Response r) => JToken.Parse(r.Payload);

        [Fact]
        public void AddinSetting_WritesReadsAndDeletes()
        {
            Assert.Equal(0, Call("GarneVel.AddinSetting", "WriteSetting", "{\"table\":\"A\",\"key\":\"k\",\"value\":\"v\"}").ErrorCode);
            Assert.Equal("v", Call("GarneVel.AddinSetting", "ReadSetting", "{\"table\":\"A\",\"key\":\"k\"}").Payload);
            Assert.Equal("v", (string)Json(Call("GarneVel.AddinSetting", "ReadAllSettings", "{\"table\":\"A\"}"))["k"]);
            Assert.Equal(0, Call("GarneVel.AddinSetting", "DeleteTable", "{\"table\":\"A\"}").ErrorCode);
            Assert.Null(Call("GarneVel.AddinSetting", "ReadSetting", "{\"table\":\"A\",\"key\":\"k\"}").Payload);
            Assert.Equal(400, Call("GarneVel.AddinSetting", "WriteSetting", "{\"key\":\"k\"}").ErrorCode);
        }

        [Fact]
        public void SelfSelect_ReturnsTheStoredConfig()
        {
            Call("CustomerInfo.SelfSelect", "Update-Config", "{\"persona\":\"gamer\"}");
            Assert.Equal("gamer", (string)Json(Call("CustomerInfo.SelfSelect", "Get-Config"))["persona"]);
        }

        [Fact]
        public void KeyChildren_SetUnderEvritraOnly_ThenGetReadsBack()
        {
            var set = "{\"keyList\":[{\"location\":\"HKCU\\\\SOFTWARE\\\\Evritra\\\\CoreTest\",\"keyChildren\":[{\"name\":\"a\",\"value\":\"1\"}]}," +
                      "{\"location\":\"HKCU\\\\SOFTWARE\\\\Other\",\"keyChildren\":[{\"name\":\"b\",\"value\":\"2\"}]}]}";
            Assert.Equal(0, Call("SystemUtilities.Registry-Get-KeyChildren", "Set-KeyChildren", set).ErrorCode);
            Assert.Null(Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Other")?.GetValue("b"));
            var got = Json(Call("SystemUtilities.Registry-Get-KeyChildren", "Get-KeyChildren", "{\"keyList\":[{\"location\":\"HKCU\\\\SOFTWARE\\\\Evritra\\\\CoreTest\"}]}"));
            Assert.Equal("1", (string)got["keyList"][0]["keyChildren"].Single(c => (string)c["name"] == "a")["value"]);
        }

        [Fact]
        public void KeyChildren_AFailedWriteAnswers498()
        {
            var set = "{\"keyList\":[{\"location\":\"HKCU\\\\SOFTWARE\\\\Evritra\\\\CoreTest\",\"keyChildren\":[{\"name\":\"n\",\"value\":\"notanumber\",\"type\":\"DWord\"}]}]}";
            Assert.Equal(498, Call("SystemUtilities.Registry-Get-KeyChildren", "Set-KeyChildren", set).ErrorCode);
        }

        [Fact]
        public void RegistryEvent_FiresOnAChangedValue()
        {
            var key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Evritra\CoreRegEvent");
            key.SetValue("v", "old");
            var fired = new ManualResetEventSlim();
            JObject args = null;
            Action<Event> handler = e => { if (e.Name == "RegistryChangeEvent") { args = JObject.Parse(e.EventArgs); fired.Set(); } };
            EventHelper.CustomEventFired += handler;
            try
            {
                Assert.Equal("1", Call("GarneVel.RegistryEvent", "SubscribeRegChange", "{\"keyPath\":\"HKLM\\\\SOFTWARE\\\\Evritra\\\\CoreRegEvent\",\"valueName\":\"v\"}").Payload);
                Thread.Sleep(500);
                key.SetValue("v", "new");
                Assert.True(fired.Wait(TimeSpan.FromSeconds(15)));
                Assert.Equal("new", (string)args["NewValue"]);
            }
            finally
            {
                EventHelper.CustomEventFired -= handler;
                Call("GarneVel.RegistryEvent", "UnSubscribeRegChange", "{\"keyPath\":\"HKLM\\\\SOFTWARE\\\\Evritra\\\\CoreRegEvent\",\"valueName\":\"v\"}");
            }
        }

        [Fact]
        public void DeviceInfo_DisksAndMachineInfo()
        {
            Assert.NotEmpty(Json(Call("VantageService.DeviceInfo", "Get-DiskInfo"))["disks"]);
            var machine = Json(Call("VantageService.DeviceInfo", "Get-DeviceInfo"));
            Assert.NotNull(machine["bios"]);
            Assert.NotNull(machine["os"]["version"]);
        }

        [Fact]
        public void QuietPeriod_Answers()
        {
            Assert.NotNull(Json(Call("VantageService.OOBE", "Calc-QuietPeriod"))["isQuietPeriod"]);
        }

        /// <summary>
        /// The add-in in an application domain of its own, as the host loads it, so that its OOBE counter
        /// starts with these cloud settings: new Windows, a quiet period of one count of one minute.
        /// </summary>
        public class OobeDomain : MarshalByRefObject
        {
            public bool IsQuietPeriod()
            {
                if (AddinEnvironment.CloudSettings == null)
                {
                    typeof(AddinEnvironment).GetProperty("CloudSettings").SetValue(null, new Dictionary<string, string>
                        { ["NewWindowsMinVersion"] = "0.0", ["QuietPeriodMinutes"] = "1", ["OobeTimeCountIntervalMinutes"] = "1" });
                }
                return (bool)Json(Call("VantageService.OOBE", "Calc-QuietPeriod"))["isQuietPeriod"];
            }

            /// <summary>
            /// The count that the add-in's counter thread keeps in the registry, as this domain's
            /// registry sees it.
            /// </summary>
            public string OobeTimeCount()
            {
                using (var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\WOW6432Node\Evritra\OOBE"))
                {
                    return key?.GetValue("OobeTimeCount") as string;
                }
            }
        }

        [Fact]
        public void QuietPeriod_EndsWhenTheOobeCountReachesIt()
        {
            const string key = @"SOFTWARE\WOW6432Node\Evritra\OOBE";
            Registry.LocalMachine.DeleteSubKeyTree(key, false);
            AppDomain domain = AppDomain.CreateDomain("oobe", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                var oobe = (OobeDomain)domain.CreateInstanceAndUnwrap(typeof(OobeDomain).Assembly.FullName, typeof(OobeDomain).FullName);
                Assert.True(oobe.IsQuietPeriod());
                // One count a minute, once setup is complete: the counter thread writes it when its
                // minute is over, and the test waits for that write, three minutes at most.
                var deadline = DateTime.UtcNow.AddMinutes(3);
                while (oobe.OobeTimeCount() != "1" && DateTime.UtcNow < deadline)
                    Thread.Sleep(500);
                Assert.False(oobe.IsQuietPeriod());
            }
            finally
            {
                AppDomain.Unload(domain);
                Registry.LocalMachine.DeleteSubKeyTree(key, false);
            }
        }

        [Fact]
        public void ABParams_KeepOneUserIdAndEchoTheApp()
        {
            var first = Json(Call("GarneVel.ConfigInfo", "Get-ABParams", "{\"appName\":\"X\"}"));
            Assert.Equal("X", (string)first["a_name"]);
            Assert.Equal((string)first["u_uid"], (string)Json(Call("GarneVel.ConfigInfo", "Get-ABParams", "{}"))["u_uid"]);
        }

        [Fact]
        public void Components_ListTheHighestVersion()
        {
            Addin.Value.ToString();
            foreach (var v in new[] { "1.9.0", "1.10.0", "notes" })
                Directory.CreateDirectory(Path.Combine(ListAllComponentsCommand.AddinsFolder, "AddinA", v));
            var list = Json(Call("Vantage.Components", "List-All"));
            Assert.Equal("1.10.0", (string)list.Single(c => (string)c["name"] == "AddinA")["version"]);
        }

        [Fact]
        public void CommonShell_SetThenGet()
        {
            Call("Vantage.CommonShell", "Set-RunningShellInfo", "{\"shellName\":\"s1\",\"pid\":5}");
            Assert.Equal(5, (int)Json(Call("Vantage.CommonShell", "Get-RunningShellInfo", "{\"shellName\":\"s1\"}"))["pid"]);
            Assert.Equal(404, Call("Vantage.CommonShell", "Get-RunningShellInfo", "{\"shellName\":\"none\"}").ErrorCode);
        }

        [Fact]
        public void BleMonitor_StartStop_IdleClearsOnlyTheClientsDevices()
        {
            Call("Vantage.BleDeviceMonitor", "Start", "{\"devices\":[\"d1\",\"d2\"]}", "a");
            Call("Vantage.BleDeviceMonitor", "Start", "{\"devices\":[\"d3\"]}", "b");
            Assert.Equal(new[] { "d2", "d3" }, Json(Call("Vantage.BleDeviceMonitor", "Stop", "{\"devices\":[\"d1\"]}"))["devices"].Select(d => (string)d));
            Call("Vantage.BleDeviceMonitor", "NotifyIdle", "", "a");
            Assert.Equal(new[] { "d3" }, Json(Call("Vantage.BleDeviceMonitor", "GetMonitorDevices"))["devices"].Select(d => (string)d));
            Call("Vantage.BleDeviceMonitor", "NotifyIdle", "", "b");
        }

        [Fact]
        public void SleepPowerEvent_TurnsBleAdvertisingOff()
        {
            var fired = new ManualResetEventSlim();
            Action<Event> handler = e => { if (e.Name == "BleAdsChangeEvent" && !(bool)JObject.Parse(e.EventArgs)["enabled"]) fired.Set(); };
            EventHelper.CustomEventFired += handler;
            try
            {
                Addin.Value.OnPowerEvent(new PowerEventArgs { Trigger = PowerTrigger.WmPowerSettingSleep });
                Assert.True(fired.IsSet);
            }
            finally
            {
                EventHelper.CustomEventFired -= handler;
                Addin.Value.OnPowerEvent(new PowerEventArgs { Trigger = PowerTrigger.WmPowerSettingWakeUp });
            }
        }

        [Fact]
        public void UpdateUI_FetchesThePackage_NeedsRefreshUntilTheFolderIsRead()
        {
            Addin.Value.ToString();
            var root = Path.Combine(Temp, "server");
            Directory.CreateDirectory(root);
            File.WriteAllText(Path.Combine(root, "ui-Versions.json"), "{\"container\":\"1.2.0\",\"bhmcwidget\":\"1.0.0\"}");
            File.WriteAllText(Path.Combine(root, "wui-containerwidget.zip"), "c");
            File.WriteAllText(Path.Combine(root, "wui-bhmcwidget.zip"), "b");
            var settings = Path.Combine(VantageConfigUtil.AddinConfigRoot, "VantageCoreAddin", "cloudsettings.json");
            var old = File.Exists(settings) ? File.ReadAllText(settings) : null;
            using (var server = new LocalWebServer(root))
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(settings));
                File.WriteAllText(settings, new JObject { ["WebUIUpdateServer"] = server.BaseUrl }.ToString());
                AddinEnvironment.Setup("VantageCoreAddin");
                Assert.Equal(404, Call("Vantage.UpdateUI", "GetLatestFolder", "", "c1").ErrorCode);
                var folder = Call("Vantage.UpdateUI", "TriggerUpdate", "", "c1").Payload;
                Assert.Equal(Path.Combine(WebAppValidator.UiRoot, "c1", "1.2.0"), folder);
                Assert.Equal("b", File.ReadAllText(Path.Combine(folder, "wui-bhmcwidget.zip")));
                Assert.Equal("true", Call("Vantage.UpdateUI", "NeedRefresh", "", "c1").Payload);
                Assert.Equal(folder, Call("Vantage.UpdateUI", "GetLatestFolder", "", "c1").Payload);
                Assert.Equal("false", Call("Vantage.UpdateUI", "NeedRefresh", "", "c1").Payload);
            }
            finally
            {
                if (old == null) File.Delete(settings); else File.WriteAllText(settings, old);
            }
        }

        [Fact]
        public void Udc_UnreachableTargetAndMissingCommand()
        {
            Assert.Equal(408, Call("Vantage2Udc", "MakeRequest", "{\"targetId\":\"no-such-target\",\"command\":\"c\",\"timeout\":200}").ErrorCode);
            Assert.Equal(404, Call("Vantage2Udc", "MakeRequest", "{\"targetId\":\"t\"}").ErrorCode);
        }

        [Fact]
        public void WlanBssList_WithoutWlanServiceIsEmptySuccess()
        {
            var r = Call("System.Utilities.CoreWlan", "Get-WlanBSSList");
            Assert.Equal(0, r.ErrorCode);
            Assert.Null(r.Payload);
        }

        [Fact]
        public void UnknownContract_Is404()
        {
            Assert.Equal(404, Call("No.Such", "X").ErrorCode);
        }
    }
}
