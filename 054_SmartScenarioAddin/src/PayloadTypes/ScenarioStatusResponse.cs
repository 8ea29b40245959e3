/*
 * Carries two integers, CurrentMode and PredictScenario, serialized through the Serialization
 * base.
 */
using Evritra.VantageService.Utilities.SerializeUtil;

namespace SmartScenarioAddin.PayloadTypes
{
    public class ScenarioStatusResponse : Serialization<ScenarioStatusResponse>
    {
        public int CurrentMode { get; set; }
        public int PredictScenario { get; set; }
    }
}
