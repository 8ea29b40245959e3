using SmartInteractAddin.Toast;

namespace SmartInteractAddin.ContractHandlers.EyeCareMode.Utils
{
    /// <summary>
    /// Machines on which eye-care mode must not drive the graphics driver (hypothesis list).
    /// </summary>
    public static class MachineDenyList
    {
        public static bool IsMachineInDenyList()
        {
            return CommonToastFunc.IsHypothesisSupportFeature("{\"var\":\"HypothesisGroups.ECMDenyList\"}");
        }
    }
}
