/*
 * Keeps per-scenario on/off switches for linked features, stored under "Linkage.{scenario}", and
 * applies the current scenario's switches to the ILinkageFeature handlers. Switches are reapplied
 * when the scenario changes, which also sends an onboarding toast, and when network safety
 * changes. A base-safety update reapplies only the one feature it names. Reading a scenario that
 * has no stored entry returns defaults without saving them.
 */
using BrivoRix.PayloadTypes.V2;
using System;
using System.Collections.Generic;

namespace BrivoRix.Common
{
    public class LinkageManager
    {
        private readonly IStorage _storage;
        private readonly SmartScenarioManager _scenarioManager;
        /// <summary>
        /// Only features that have a handler here are applied, or kept by SetScenarioConfiguration.
        /// </summary>
        private readonly Dictionary<SmartModesFeature, ILinkageFeature> _actions;
        private readonly ToastManager _toastManager;

        public LinkageManager(IStorage storage, SmartScenarioManager scenarioManager, Dictionary<SmartModesFeature, ILinkageFeature> actions, ToastManager toastManager)
        {
            _storage = storage;
            _scenarioManager = scenarioManager;
            _actions = actions;
            _toastManager = toastManager;
            _scenarioManager.ScenarioChanged += OnSmartScenarioChanged;
            NetworkIsSafeManager.OnCurrentNetworkSafeChanged += Refresh;
            EnableBaseSafetyManagement.OnBaseSafetySettingUpdated += OnSettingUpdated;
        }

        /// <summary>
        /// Keys are the integer values of the scenarios; a scenario that appears twice makes
        /// Dictionary.Add throw.
        /// </summary>
        public Dictionary<int, Dictionary<SmartModesFeature, bool>> GetConfigurations(IEnumerable<SmartScenario> scenarios)
        {
            var result = new Dictionary<int, Dictionary<SmartModesFeature, bool>>();
            foreach (var scenario in scenarios)
            {
                result.Add((int)scenario, GetScenarioConfiguration(scenario).Configuration);
            }
            return result;
        }

        public ScenarioConfiguration GetScenarioConfiguration(SmartScenario scenario)
        {
            // Uses the stored entry when GetConfig reports success or fills in a non-null value;
            // otherwise returns all-false defaults.
            if (_storage.GetConfig<ScenarioConfiguration>($"Linkage.{scenario}", out var configuration) || configuration != null)
            {
                return configuration;
            }

            return DefaultScenarioConfiguration(scenario);
        }

        /// <summary>
        /// Merges into the existing switches. Input features without a handler are dropped, and
        /// features missing from the input keep their old value. Switches are applied immediately
        /// only when this is the current scenario; the merged result is then saved. Example: stored
        /// {Focus: true, SsidFencing: true} plus input {Focus: false} saves {Focus: false,
        /// SsidFencing: true}.
        /// </summary>
        public void SetScenarioConfiguration(SmartScenario scenario, ScenarioConfiguration configuration)
        {
            var currentConfig = GetScenarioConfiguration(scenario);
            foreach (var pair in configuration.Configuration)
            {
                if (_actions.ContainsKey(pair.Key))
                {
                    currentConfig.Configuration[pair.Key] = pair.Value;
                    if (scenario == _scenarioManager.CurrentScenario)
                    {
                        _actions[pair.Key].SetState(pair.Value);
                    }
                }
            }
            _storage.SetConfig($"Linkage.{scenario}", currentConfig);
        }

        /// <summary>
        /// Writes defaults for every SmartScenario value, then reapplies the current scenario, so
        /// every handled feature is switched to its default.
        /// </summary>
        public Dictionary<int, Dictionary<SmartModesFeature, bool>> ResetConfigurations()
        {
            var result = new Dictionary<int, Dictionary<SmartModesFeature, bool>>();
            foreach (SmartScenario scenario in Enum.GetValues(typeof(SmartScenario)))
            {
                result.Add((int)scenario, ResetScenarioConfiguration(scenario).Configuration);
            }

            EnableFeatures(_scenarioManager.CurrentScenario);

            return result;
        }

        public ScenarioConfiguration ResetScenarioConfiguration(SmartScenario scenario)
        {
            var config = DefaultScenarioConfiguration(scenario);
            _storage.SetConfig($"Linkage.{scenario}", config);
            return config;
        }

        public void Refresh()
        {
            EnableFeatures(_scenarioManager.CurrentScenario);
        }

        /// <summary>
        /// Builds a new instance on each call, so callers can change it without affecting later
        /// defaults.
        /// </summary>
        private ScenarioConfiguration DefaultScenarioConfiguration(SmartScenario scenario)
        {
            return new ScenarioConfiguration
            {
                Configuration = new Dictionary<SmartModesFeature, bool>
                {
                    { SmartModesFeature.AutoPromptVPN, false },
                    { SmartModesFeature.Focus, false },
                    { SmartModesFeature.DistractingDomains, false },
                    { SmartModesFeature.SsidFencing, false },
                }
            };
        }

        /// <summary>
        /// Reapplies the stored value of only the feature that changed, and only when the current
        /// scenario's switches contain it and a handler exists.
        /// </summary>
        private void OnSettingUpdated(SmartModesFeature feature)
        {
            var configuration = GetScenarioConfiguration(_scenarioManager.CurrentScenario);
            if (configuration?.Configuration?.ContainsKey(feature) == true)
            {
                var value = configuration.Configuration[feature];
                if (_actions.ContainsKey(feature))
                {
                    _actions[feature].SetState(value);
                }
            }
        }

        private void OnSmartScenarioChanged(SmartScenario scenario)
        {
            EnableFeatures(scenario);
            // Baiying always uses "zh-hans"; otherwise the OS locale in lower case, which may be
            // null.
            var locale = AdaptiveModesEnvironment.GetVantageType(false) == VantageType.Baiying ? "zh-hans" : Evritra.VantageService.Utilities.DeviceInformation.Device.Os.CurrentLocale?.ToLowerInvariant();
            var placeholders = new Dictionary<string, string>
            {
                { "%scenario%", ToastResource.GetResource(scenario.ToString(), locale) },
                { "%image%", string.Format(@"file:///{0}\Image\{1}.png", AdaptiveModesEnvironment.AssemblyDirectory, scenario) }
            };

            _toastManager.SendToast(SmartModesToastType.OnBoarding, placeholders);
        }

        private void EnableFeatures(SmartScenario scenario)
        {
            var configuration = GetScenarioConfiguration(scenario);
            foreach (var pair in configuration.Configuration)
            {
                if (_actions.ContainsKey(pair.Key))
                {
                    _actions[pair.Key].SetState(pair.Value);
                }
            }
        }
    }
}
