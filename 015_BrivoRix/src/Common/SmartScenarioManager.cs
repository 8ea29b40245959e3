/*
 * Reads the active smart scenario from the current user's registry key. SmartScenarioModeChanged
 * reads the status, sends it to CustomEventUtil.SmartScenarioEvent, and then raises
 * ScenarioChanged with the scenario. CurrentScenario holds no cache and re-reads the registry on
 * every access, so it always matches the latest registry values.
 */
using Evritra.VantageService.Utilities.LogUtil;
using Evritra.VantageService.Utilities.RegistryUtil;
using System;

namespace BrivoRix.Common
{
    public class SmartScenarioManager
    {
        public const string SmartScenarioModePath = @"HKEY_CURRENT_USER\SOFTWARE\EVRITRA\SMARTENGINE\MODULES\F0900";

        private readonly IRegistryQuery _registry;

        public SmartScenarioManager(IRegistryQuery registry)
        {
            _registry = registry;
        }

        public event Action<SmartScenario> ScenarioChanged;

        /// <summary>
        /// The stored integer is cast without a range check, so a number that is not a defined
        /// scenario passes through unchanged.
        /// </summary>
        public SmartScenario CurrentScenario => (SmartScenario)ReadScenario().Scenario;

        public void SmartScenarioModeChanged(string value)
        {
            var scenarioStatus = ReadScenario();
            // The event utility is called before ScenarioChanged subscribers run.
            Entry.Events.CustomEventUtil.SmartScenarioEvent(scenarioStatus);
            ScenarioChanged?.Invoke((SmartScenario)scenarioStatus.Scenario);
        }

        /// <summary>
        /// scene_mode "2" means automatic, and the predicted value is read from scene_predict;
        /// otherwise scene_mode is the scenario itself. Unreadable or missing values give
        /// Common (3).
        /// </summary>
        private PayloadTypes.V2.SmartScenarioStatus ReadScenario()
        {
            // With no registry query assigned, sceneMode is null, which gives Common with AutoMode
            // false.
            var sceneMode = _registry?.QueryValue(SmartScenarioModePath, "scene_mode", true);
            var result = new PayloadTypes.V2.SmartScenarioStatus { Scenario = (int)SmartScenario.Common };
            if (sceneMode == "2")
            {
                result.AutoMode = true;
                var predicted = _registry?.QueryValue(SmartScenarioModePath, "scene_predict", true);
                Logger.Trace("SmartScenario predict is " + predicted);
                if (int.TryParse(predicted, out var value))
                {
                    result.Scenario = value;
                }
            }
            else
            {
                result.AutoMode = false;
                if (int.TryParse(sceneMode, out var value))
                {
                    result.Scenario = value;
                }
            }
            return result;
        }
    }
}
