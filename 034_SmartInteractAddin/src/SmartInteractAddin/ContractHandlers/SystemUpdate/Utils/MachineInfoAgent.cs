using Evritra.VantageService.Utilities.DeviceInformation;
using Evritra.VantageService.Utilities.DeviceInformation.Smbios.Model;
using SmartInteractAddin.Toast;

namespace SmartInteractAddin.ContractHandlers.SystemUpdate.Utils
{
    /// <summary>
    /// What kind of machine this is, for the eye-care feature: the brand from SMBIOS and the device
    /// lists kept in the hypothesis (device filter) of the service.
    /// </summary>
    public static class MachineInfoAgent
    {
        /// <summary>
        /// Think-brand machines and machines in the gaming list have their own display tools.
        /// </summary>
        public static bool IsThinkOrGaming()
        {
            return Device.Smbios.Brand == BrandType.Think || !ShouldGamingShowECMUI();
        }

        public static bool IsYB9()
        {
            return CommonToastFunc.IsHypothesisSupportFeature("{\"var\":\"HypothesisGroups.ECMYB9\"}");
        }

        /// <summary>
        /// False for a machine in the gaming list, whose own tool owns the colour temperature.
        /// </summary>
        public static bool ShouldGamingShowECMUI()
        {
            return !CommonToastFunc.IsHypothesisSupportFeature("{\"var\":\"HypothesisGroups.ECMGamingBlackList\"}");
        }
    }
}
