using System;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using Evritra.VantageService.Utilities.Addin;
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.EventHub.EventArgs;
using GarneVel.Addin;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using SmartScenarioAddin.ContractHandlers;
using Xunit;

namespace Tests.SmartScenarioAddin
{
    /// <summary>
    /// The add-in loaded through MEF. The scene plug-in SEScenePlugin64.dll is played by
    /// stubs/Native/SEPlugin.c.
    /// </summary>
    public class SmartScenarioAddinTests
    {
        private const string Module = @"SOFTWARE\EVRITRA\SMARTENGINE\MODULES\F0900";
        private readonly IAddin _addin;

        public SmartScenarioAddinTests()
        {
            var catalog = new AssemblyCatalog(typeof(global::SmartScenarioAddin.Entry.AddinEntry).Assembly);
            _addin = new CompositionContainer(catalog).GetExportedValues<IAddin>().Single(a => a.Name == "SmartScenarioAddin");
        }

        private Response Call(string command, string payload = null) =>
            _addin.HandleRequest(new Request { Contract = "Vantage.SmartScenarioAddin", Command = command, Payload = payload }, r => { });

        [Fact]
        public void SetSceneMode_IsKeptAndAnsweredBySceneStatus()
        {
            Assert.Equal("1", Call("GetAbility").Payload);
            Call("SetSceneMode", "5");
            Assert.Equal(5, (int)JObject.Parse(Call("GetSceneStatus").Payload)["scene_mode"]);
        }

        [Fact]
        public void SetDispatch_OnlyOneTurnsItOn()
        {
            Assert.Equal("1", Call("SetDispatch", "1").Payload);
            Assert.True(ScenarioAgent.Instance.IsSupportDispatch);
            Assert.Equal("0", Call("SetDispatch", "true").Payload);
            Assert.False(ScenarioAgent.Instance.IsSupportDispatch);
        }

        [Fact]
        public void SetSceneMode_UnknownMode_AnswersAtOnceAndDropsKeepAlive()
        {
            // The requests are counted for the whole process: other add-ins' tests may have left some.
            while (AddinEnvironment.CancelKeepAlive()) { }
            AddinEnvironment.RequestKeepAlive();
            Response r = Call("SetSceneMode", "7");
            Assert.Equal(0, r.ErrorCode);
            Assert.Equal(string.Empty, r.Payload);
            Assert.False(AddinEnvironment.KeepAlive);
        }

        [Fact]
        public void RegistryChange_KeepsTheShippedDispatchedSettingForTheScene()
        {
            // Put where the add-in reads it, as from beside the host.
            Directory.CreateDirectory(Path.GetDirectoryName(ScenarioAgent.DispatcherConfigFile));
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AddinData", "SmartScenarioAddin", "DispatcherConfigs.xml"), ScenarioAgent.DispatcherConfigFile, true);
            const string Color = @"HKEY_CURRENT_USER\SOFTWARE\Evritra\VantageService\AddinData\SmartColorAddin\ColorManager";
            Registry.CurrentUser.DeleteSubKeyTree(Module, false);
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(Module)) key.SetValue("scene_mode", "5");
            Call("SetDispatch", "1");
            try
            {
                _addin.OnRegistryChange(new RegistryChangeEventArgs { KeyPath = Color, ValueName = "ColorManagerState", NewValue = "4" });
                _addin.OnRegistryChange(new RegistryChangeEventArgs { KeyPath = Color, ValueName = "Other", NewValue = "4" });
                using (RegistryKey store = Registry.CurrentUser.OpenSubKey(Module + @"\Dispatch\5"))
                {
                    Assert.Equal(new[] { Color + @"\ColorManagerState" }, store.GetValueNames());
                    Assert.Equal("4", store.GetValue(Color + @"\ColorManagerState"));
                }
            }
            finally
            {
                Call("SetDispatch", "0");
                Registry.CurrentUser.DeleteSubKeyTree(Module, false);
            }
        }
    }
}
