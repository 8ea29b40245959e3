// Stand-in for IdeaPowerAgent.PowerAgent, the vendor power/thermal (ITS) library that talks to
// the EnergyDrv driver and the ITS service. It answers as a machine without that driver: no
// thermal modes, no USB charging control. The ITS registry key is looked up for real.
// Compiled into IdeaNotebookAddin (which holds the contract types it returns), so it builds
// only there (IDEA_NOTEBOOK_ADDIN).
#if IDEA_NOTEBOOK_ADDIN
using Microsoft.Win32;
using Evritra.Modern.Contracts.Power;
using Evritra.Modern.Contracts.PowerProfile;
using ErrorCodeType = Evritra.Modern.Contracts.Keyboard.ErrorCodeType;

namespace IdeaPowerAgent
{
    public class PowerAgent
    {
        public const int SERVICE_STATUS_RUNNING = 0;
        public const int SERVICE_STATUS_NOT_RUNNING = 1;
        public const int SERVICE_STATUS_NOT_INSTALLED = 2;

        private const string ItsServiceKey = @"SYSTEM\CurrentControlSet\Services\LITSSVC";
        private const string ItsMmcKey = @"SYSTEM\CurrentControlSet\Services\LITSSVC\LNBITS\IC\MMC";

        private static readonly PowerAgent instance = new PowerAgent();

        public static PowerAgent GetInstance()
        {
            return instance;
        }

        public static bool DoesITSRegistryExist()
        {
            using (var key = Registry.LocalMachine.OpenSubKey(ItsMmcKey, false))
            {
                return key != null;
            }
        }

        /// <summary>
        /// Not installed without the service's key; no service manager answers here, so an
        /// installed service counts as not running.
        /// </summary>
        public static int GetServiceStatus()
        {
            using (var key = Registry.LocalMachine.OpenSubKey(ItsServiceKey, false))
            {
                return key == null ? SERVICE_STATUS_NOT_INSTALLED : SERVICE_STATUS_NOT_RUNNING;
            }
        }

        public Evritra.Modern.Contracts.Power.CapabilityResponse GetPowerCapability()
        {
            return new Evritra.Modern.Contracts.Power.CapabilityResponse { Capabilities = 0 };
        }

        public PowerSettingsResponse GetAllPowerSettings() { return NoDriver(); }

        public PowerSettingsResponse GetITSMode(PowerSettingsRequest request) { return NoDriver(); }

        public PowerSettingsResponse SetITSMode(PowerSettingsRequest request) { return NoDriver(); }

        public PowerSettingsResponse SetITSAutoTransition(PowerSettingsRequest request) { return NoDriver(); }

        public Evritra.Modern.Contracts.PowerProfile.CapabilityResponse GetPowerProfileCapability()
        {
            return new Evritra.Modern.Contracts.PowerProfile.CapabilityResponse { Capabilities = 0 };
        }

        public PowerProfileResponse GetPowerPlan() { return new PowerProfileResponse(); }

        public void SetPowerPlan(PowerProfileRequest request) { }

        public PowerProfileResponse GetUSBChargingMode() { return new PowerProfileResponse(); }

        public PowerProfileResponse SetUSBChargingMode(PowerProfileRequest request) { return new PowerProfileResponse(); }

        public void ItsAutoTransRestoreDefault() { }

        public void GeekModeRestoreDefault() { }

        private static PowerSettingsResponse NoDriver()
        {
            return new PowerSettingsResponse
            {
                ErrorCode = (int)ErrorCodeType.NoCapability,
                SupportedMmcMode = SupportedMmcModeType.None
            };
        }
    }
}
#endif
