using SmartInteractAddin.Toast;

namespace SmartInteractAddin.ContractHandlers.EyeCareMode.Utils
{
    /// <summary>
    /// Processors whose displays are set through gamma ramps (ColorCalibration) instead of a graphics
    /// driver interface (hypothesis list).
    /// </summary>
    public static class WhiteList
    {
        public static bool GetVersionSupported()
        {
            return CommonToastFunc.IsHypothesisSupportFeature("{\"var\":\"HypothesisGroups.ECMColorCalibrationCPU\"}");
        }
    }
}
