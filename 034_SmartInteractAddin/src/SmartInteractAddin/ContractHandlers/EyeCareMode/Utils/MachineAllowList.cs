using SmartInteractAddin.Toast;

namespace SmartInteractAddin.ContractHandlers.EyeCareMode.Utils
{
    /// <summary>
    /// Machines allowed to use the Intel CUI path (hypothesis list).
    /// </summary>
    public static class MachineAllowList
    {
        public static bool IsMachineInAllowList()
        {
            return CommonToastFunc.IsHypothesisSupportFeature("{\"var\":\"HypothesisGroups.ECMCUIAllowList\"}");
        }
    }
}
