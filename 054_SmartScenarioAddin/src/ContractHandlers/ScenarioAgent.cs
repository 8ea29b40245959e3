using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Serialization;
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.LogUtil;
using Evritra.VantageService.Utilities.RegistryUtil;
using Newtonsoft.Json.Linq;

namespace SmartScenarioAddin.ContractHandlers
{
    /// <summary>
    /// The scene add-in's core: passes each command to the native scene plugin (module F0900)
    /// through SEScenarioWrap, keeps the scene mode, and saves the settings that other add-ins
    /// change per scene, to dispatch them again when that scene comes back.
    /// </summary>
    public class ScenarioAgent
    {
        private const string ADDINID = "F0900";
        /// <summary>
        /// Where the scene state is kept (scene_mode: 2 smart, else the manual scene; scene_predict).
        /// </summary>
        public const string ModulePath = @"HKEY_CURRENT_USER\SOFTWARE\EVRITRA\SMARTENGINE\MODULES\F0900";
        private const string DispatchPath = ModulePath + @"\Dispatch\";
        public static readonly string DispatcherConfigFile = Path.Combine(VantageConfigUtil.AddinConfigRoot, "SmartScenarioAddin", "DispatcherConfigs.xml");

        private static readonly object _obj = new object();
        private static ScenarioAgent _instance;
        private readonly RegistryHelper _registry = new RegistryHelper();
        private bool _pluginReady;

        public static ScenarioAgent Instance
        {
            get
            {
                lock (_obj)
                {
                    return _instance ?? (_instance = new ScenarioAgent());
                }
            }
        }

        /// <summary>
        /// Set when a mode switch is done; each wait takes one signal.
        /// </summary>
        public AutoResetEvent SetSceneModeEventSignal { get; } = new AutoResetEvent(false);

        /// <summary>
        /// Whether settings are saved and dispatched per scene (SetDispatch).
        /// </summary>
        public bool IsSupportDispatch { get; set; }

        /// <summary>
        /// True while this add-in writes other add-ins' settings.
        /// </summary>
        public bool _isDispatch;

        public bool SmartMode => SceneMode == 2;

        private int SceneMode => int.TryParse(_registry.QueryValue(ModulePath, "scene_mode"), out int mode) ? mode : 3;

        /// <summary>
        /// The scene whose settings are in use: the predicted one in smart mode.
        /// </summary>
        private int CurrentScene => SmartMode && int.TryParse(_registry.QueryValue(ModulePath, "scene_predict"), out int predict) ? predict : SceneMode;

        private DispatcherConfigs _config;

        /// <summary>
        /// The dispatcher config, read once it is there.
        /// </summary>
        public DispatcherConfigs Config => _config ?? (_config = LoadConfig());

        private static DispatcherConfigs LoadConfig()
        {
            try
            {
                if (File.Exists(DispatcherConfigFile))
                {
                    using (var stream = File.OpenRead(DispatcherConfigFile))
                    {
                        return (DispatcherConfigs)new XmlSerializer(typeof(DispatcherConfigs)).Deserialize(stream);
                    }
                }
                Logger.Info("No dispatcher config at " + DispatcherConfigFile);
            }
            catch (Exception e)
            {
                Logger.Error("Dispatcher config not read: " + e.Message);
            }
            return null;
        }

        private string Send(string action, string data = "")
        {
            lock (_obj)
            {
                if (!_pluginReady)
                {
                    SEScenarioWrap.Instance.RegisterSEMessage(OnPluginMessage);
                    _pluginReady = true;
                }
            }
            string reply = SEScenarioWrap.Instance.SyncSendMsg(ADDINID, action, data);
            Logger.Info($"Plugin {action}({data}): {reply}");
            return reply;
        }

        private static string OnPluginMessage(string moduleId, string action, string data)
        {
            Logger.Info($"Plugin message {moduleId} {action}: {data}");
            return string.Empty;
        }

        public bool GetAbility()
        {
            return (int?)JObject.Parse(Send("ability"))["ability"] == 1;
        }

        public string GetSceneStatus() => Send("get_scene_status");

        public string SetModeSmart() => SetMode(2);
        public string SetModeWork() => SetMode(3);
        public string SetModeStudy() => SetMode(4);
        public string SetModeGame() => SetMode(5);
        public string SetModeVideo() => SetMode(6);
        public string SetModeMeeting() => SetMode(8);
        public string SetModeDcc() => SetMode(9);

        private string SetMode(int mode)
        {
            try
            {
                string reply = Send("set_scene_mode", new JObject { { "scene_mode", mode } }.ToString());
                _registry.WriteValue(ModulePath, "scene_mode", mode, false, RegistryValueType.String);
                SyncFeaturesSettings(true, 0);
                return reply;
            }
            finally
            {
                SetSceneModeEventSignal.Set();
            }
        }

        public string AutoReset() => Send("auto_reset");

        public string ManualReset() => Send("manual_reset");

        public string RecogPause() => Send("recog_pause");

        public string RecogRestore() => Send("recog_restore");

        public string AutomationTest(string payload) => Send("automation_test", payload);

        public string GetCurrentProfileV2(bool v2) => Send("get_current_profile", v2 ? "2" : "1");

        public string CloseTips() => Send("close_tips");

        public void TriggerPowerChangeEvent() => Send("power_change");

        public void AfterSessionLogon() => Send("session_logon");

        /// <summary>
        /// Resets the plugin and forgets every saved scene setting.
        /// </summary>
        public void Uninstall()
        {
            _registry.DeleteKey(DispatchPath.TrimEnd('\\'));
            Send("uninstall_resetsetting");
        }

        /// <summary>
        /// With apply false, keeps the present values of the configured settings as the scene's;
        /// with apply true, writes the scene's kept values back (plugin features through their
        /// SetValueMap commands). Scene 0 is the current scene. Only when dispatch is on.
        /// </summary>
        public void SyncFeaturesSettings(bool apply, int scene)
        {
            if (!IsSupportDispatch || Config == null)
            {
                return;
            }
            string store = DispatchPath + (scene == 0 ? CurrentScene : scene);
            _isDispatch = apply;
            try
            {
                foreach (FeatureConfig feature in Config.Features)
                {
                    foreach (ChildFeatureConfigs child in feature.ChildFeatureList ?? new List<ChildFeatureConfigs>())
                    {
                        string name = child.Path + "\\" + child.Key;
                        if (!apply)
                        {
                            string now = _registry.QueryValue(child.Path, child.Key);
                            if (now != null && !feature.SEPlugin)
                                _registry.WriteValue(store, name, now);
                            continue;
                        }
                        string saved = _registry.QueryValue(store, name);
                        if (saved == null)
                            continue;
                        if (feature.SEPlugin)
                        {
                            SetValueMap map = child.SetValueMaps.FirstOrDefault(m => m.Value == saved);
                            if (map != null)
                                Send(map.SetCommond, map.SetParams ?? string.Empty);
                        }
                        else
                        {
                            _registry.WriteValue(child.Path, child.Key, saved);
                        }
                    }
                }
            }
            finally
            {
                _isDispatch = false;
            }
        }

        /// <summary>
        /// Keeps a setting another add-in changed as the current scene's, where the dispatcher
        /// config lists it.
        /// </summary>
        public void SaveOtherAddinSetting(string keyPath, string valueName, string value)
        {
            if (Config?.GetFeatureConfigByInfo(keyPath, valueName) == null)
            {
                Logger.Info($"{keyPath}\\{valueName} is not dispatched");
                return;
            }
            _registry.WriteValue(DispatchPath + CurrentScene, keyPath + "\\" + valueName, value);
        }

        /// <summary>
        /// The super resolution value as it is kept: the config's K to V pair for it, else as is.
        /// </summary>
        public string SRMapping(string value)
        {
            KVPair pair = Config?.Features.SelectMany(f => f.ChildFeatureList ?? new List<ChildFeatureConfigs>())
                .Where(c => c.Key == "SuperResolutionStatus").SelectMany(c => c.ValueMapping)
                .FirstOrDefault(p => p.K == value);
            return pair?.V ?? value;
        }

        /// <summary>
        /// Whether the colour manager add-in reports its X-Rite ability (ability 1).
        /// </summary>
        public bool IsXrite()
        {
            try
            {
                var request = new Request { Contract = "Vantage.SmartEngineColorManager", Command = "GetAbility" };
                Response response = Response.FromJson(new GarneVel.RpcClient("8EEFA2E8-D033-4A08-A484-139C0B09371D").MakeRequest(request.ToJson()));
                return response?.ErrorCode == 0 && !string.IsNullOrEmpty(response.Payload)
                    && (int?)JObject.Parse(response.Payload)["ability"] == 1;
            }
            catch (Exception e)
            {
                Logger.Info("Xrite ability not read: " + e.Message);
                return false;
            }
        }
    }
}
