using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using System.Reflection;
using BrivoRix.ContractHandlers.Focus;
using BrivoRix.ContractHandlers.Shield;
using BrivoRix.Entry;
using Evritra.VantageService.Utilities.Addin;
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.EventHub;
using Evritra.VantageService.Utilities.EventHub.EventArgs;
using Evritra.VantageService.Utilities.RegistryUtil;
using GarneVel.Addin;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.BrivoRix
{
    /// <summary>
    /// The Smart Modes add-in loaded through MEF by its Name, as the host loads it; each test starts
    /// from no stored settings.
    /// </summary>
    [Collection("BrivoRix")]
    public class BrivoRixAddinTests
    {
        private static readonly string[] StoredKeys =
        {
            "Linkage.Common.Settings", "SmartModes.DistractingDomains.Settings", "SmartModes.Focus.Settings",
            "SmartModes.AutoPromptVPN.Settings", "SmartModes.SsidFencing.Settings"
        };

        private readonly IAddin _addin;

        public BrivoRixAddinTests()
        {
            foreach (var key in StoredKeys)
            {
                AddinSetting.CurrentUser.Delete(key);
            }

            var container = new CompositionContainer(new AssemblyCatalog(typeof(AddinEntry).Assembly));
            _addin = container.GetExportedValues<IAddin>().Single(a => a.Name == "BrivoRix");
        }

        private Response Call(string contract, string command, string payload = "")
        {
            return _addin.HandleRequest(new Request { Contract = contract, Command = command, Payload = payload }, r => { });
        }

        private static JObject Payload(Response response) => JObject.Parse(response.Payload);

        [Fact]
        public void SetStates_ThenGetStates_ReturnsScenarioConfiguration()
        {
            Call("SmartModes.All", "Set-States", "{\"scenario\":4,\"configuration\":{\"configuration\":{\"SsidFencing\":true}}}");

            var states = Payload(Call("SmartModes.All", "Get-States", "{\"scenarios\":[4],\"includePowerMode\":true}"));

            Assert.True((bool)states["configurations"]["4"]["SsidFencing"]);
            Assert.False((bool)states["configurations"]["4"]["Focus"]);
            Assert.Equal("balanced", (string)states["powerMode"]);
        }

        [Fact]
        public void ResetStates_TurnsEveryFeatureOffInEveryScenario()
        {
            Call("SmartModes.All", "Set-States", "{\"scenario\":3,\"configuration\":{\"configuration\":{\"AutoPromptVPN\":true}}}");

            var states = Payload(Call("SmartModes.All", "Reset-States"));

            Assert.Equal(6, ((JObject)states["configurations"]).Count);
            Assert.All(states["configurations"].Values().SelectMany(c => c.Values()), v => Assert.False((bool)v));
        }

        [Fact]
        public void UnknownCommandOrContract_Answers404()
        {
            Assert.Equal(404, Call("SmartModes.All", "Nope").ErrorCode);
            Assert.Equal(404, Call("SmartModes.Nope", "Get-States").ErrorCode);
        }

        [Fact]
        public void DistractingDomains_AddsValidDomainEnabledAndRejectsBadOne()
        {
            var added = Payload(Call("SmartModes.DistractingDomains", "Set-Config", "{\"blockedDomains\":[{\"url\":\"reddit.com\"}]}"));
            var last = added["blockedDomains"].Last();
            Assert.Equal("reddit.com", (string)last["url"]);
            Assert.Equal(5, (int)last["rank"]);
            Assert.True((bool)last["is_blockable"]);

            var rejected = Payload(Call("SmartModes.DistractingDomains", "Set-Config", "{\"blockedDomains\":[{\"url\":\"not a domain\"}]}"));
            Assert.Equal(5, rejected["blockedDomains"].Count());
        }

        [Fact]
        public void DistractingDomains_StoresNoEntryWithoutUrl()
        {
            var kept = Payload(Call("SmartModes.DistractingDomains", "Set-Config", "{\"blockedDomains\":[{\"is_blockable\":true}]}"));
            Assert.Equal(4, kept["blockedDomains"].Count());
            Assert.All(kept["blockedDomains"], d => Assert.NotNull((string)d["url"]));
        }

        [Fact]
        public void DistractingDomains_EditWithoutUrlKeepsTheUrl()
        {
            const string edit = "{\"blockedDomains\":[{\"rank\":1,\"delete\":false,\"is_blockable\":true}]}";
            Call("SmartModes.DistractingDomains", "Set-Config", edit);
            var edited = Payload(Call("SmartModes.DistractingDomains", "Set-Config", edit));
            Assert.NotNull((string)edited["blockedDomains"].First(d => (int)d["rank"] == 1)["url"]);
        }

        [Fact]
        public void Focus_SetConfigKeepsTimer()
        {
            Assert.Equal(30, (int)Payload(Call("SmartModes.Focus", "Get-Config"))["turnOffTimer"]);
            Call("SmartModes.Focus", "Set-Config", "{\"turnOffTimer\":45}");
            Assert.Equal(45, (int)Payload(Call("SmartModes.Focus", "Get-Config"))["turnOffTimer"]);
        }

        [Fact]
        public void Eco_GetStatesReadsPowerSliderOverlay()
        {
            new RegistryHelper().WriteValue(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\Power\User\PowerSchemes",
                "ActiveOverlayAcPowerScheme", "961cc777-2547-4f9d-8174-7d86181b8a7a");
            try
            {
                Assert.Equal("efficiency", (string)Payload(Call("AdaptiveModes.Eco", "Get-States"))["powerMode"]);
            }
            finally
            {
                new RegistryHelper().WriteValue(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\Power\User\PowerSchemes",
                    "ActiveOverlayAcPowerScheme", string.Empty);
            }
        }

        [Fact]
        public void AutoPromptVpn_AddThenDeleteApp()
        {
            var added = Payload(Call("SmartModes.AutoPromptVPN", "Add-Apps", "{\"appList\":[{\"id\":\"X!App\",\"name\":\"X VPN\"}]}"));
            Assert.Contains(added["vpnClients"], c => (string)c["id"] == "X!App");

            var deleted = Payload(Call("SmartModes.AutoPromptVPN", "Delete-Vpn", "{\"id\":\"X!App\",\"name\":\"X VPN\"}"));
            Assert.DoesNotContain(deleted["vpnClients"], c => (string)c["id"] == "X!App");
            Assert.Contains("X VPN", deleted["deletedVpnList"].Values<string>());
        }

        [Fact]
        public void SsidFencing_SetConfigStoresAutoSafety()
        {
            Call("SmartModes.SsidFencing", "Set-Config", "{\"isAutoSafety\":true}");
            Assert.True((bool)Payload(Call("SmartModes.SsidFencing", "Get-Config"))["isAutoSafety"]);
        }

        private class NetworkListener : INetworkChanged
        {
            public int Notified;
            public void NotifyNetworkChanged() => Notified++;
        }

        [Fact]
        public void WlanDisconnect_NotifiesNetworkListeners()
        {
            var listener = new NetworkListener();
            ((List<INetworkChanged>)typeof(AddinEntry).GetField("_networkChanged", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(_addin)).Add(listener);

            _addin.OnWlanEvent(new WlanEventArgs { Trigger = WlanEventTrigger.Disconnected });

            Assert.Equal(1, listener.Notified);
        }

        [Fact]
        public void ScenarioRegistryChange_FiresSmartScenarioEvent()
        {
            const string path = @"HKEY_CURRENT_USER\SOFTWARE\EVRITRA\SMARTENGINE\MODULES\F0900";
            var registry = new RegistryHelper();
            registry.WriteValue(path, "scene_mode", "2");
            registry.WriteValue(path, "scene_predict", "5");
            var fired = new List<Event>();
            Action<Event> onFired = fired.Add;
            EventHelper.CustomEventFired += onFired;
            try
            {
                _addin.OnRegistryChange(new RegistryChangeEventArgs { KeyPath = path.ToLowerInvariant(), NewValue = "2" });
            }
            finally
            {
                EventHelper.CustomEventFired -= onFired;
                registry.WriteValue(path, "scene_mode", string.Empty);
            }

            var scenario = fired.Single(e => e.Name == "Evritra.AdaptiveModes.SmartScenarioEvent");
            Assert.Equal(5, (int)JObject.Parse(scenario.EventArgs)["scenario"]);
        }

        [Fact]
        public void BrowserMonitor_BlocksListedDomainAndItsSubdomainsOnly()
        {
            var monitor = new BrowserMonitor(new List<IBrowser>());
            monitor.ResetBlackDomains(new[] { "youtube.com" });

            Assert.True(monitor.IsBlocked("https://www.YouTube.com/watch?v=1"));
            Assert.True(monitor.IsBlocked("m.youtube.com/feed"));
            Assert.False(monitor.IsBlocked("notyoutube.com"));
        }
    }
}
